/*
 * Makes the attached camera render a depth texture at start, keeping any depth mode already set.
 */
using UnityEngine;

[RequireComponent (typeof(Camera))]
public class EnableCameraDepthInForward : MonoBehaviour {



	// Use this for initialization
	void Start () {
		Set ();
	}

	void Set(){

			if (this.GetComponent<Camera> ().depthTextureMode == DepthTextureMode.None) {
				this.GetComponent<Camera> ().depthTextureMode = DepthTextureMode.Depth;
			}


	}
}
