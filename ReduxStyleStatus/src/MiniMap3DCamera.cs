/*
 * Keeps the camera at a fixed offset in the target's local axes, aimed at the target. A null
 * target is ignored.
 */
using UnityEngine;


public class MiniMap3DCamera : MonoBehaviour {

	public float forward = -0.5f;
	public float right = 0.5f;
	public float up = 0.5f;


	public void UpdateCameraPos(Transform target)
	{
		if(target == null)
		{
			return;
		}
		transform.position = target.position + target.forward * forward + target.right * right + up * target.up;
		transform.LookAt(target);
	}
}
