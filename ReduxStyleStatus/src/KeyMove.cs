/*
 * Moves a key sprite along an arc as rate goes from 0 to 1, until the Animator's scale flag stops
 * the motion. DestroySelf refreshes the activity reducer before removing the object.
 */
using UnityEngine;
using Utils;
using ReduxStyleStatus;
using NCmd;

/// <summary>
/// Makes Start and Update run in the editor as well as in play mode.
/// </summary>
[ExecuteInEditMode]
public class KeyMove : MonoBehaviour {
	public float distanceX;
	public float distanceY;
	public float rate;
	public Animator anim;
	Vector3 oriPos;
	GameObject key;

	// Use this for initialization
	void Start () {
		key = GameObject.FindWithTag("Key");
		distanceX = transform.position.x - key.transform.position.x;
		oriPos = transform.localPosition;
	}
	public void Play() {
		anim.Play("KeyFly");
	}
	// Update is called once per frame
	void Update () {
		if (anim.GetBool("scale")) {
			return;
		}
		// x moves linearly by distanceX. y rises to distanceY at rate 0.5 and falls back by rate
		// 1, so with distanceY 100, rates 0.25 and 0.75 both give +50.
		float posX = oriPos.x - rate * distanceX;
		float posY = 0f;
		if (rate <= 0.5f) {
			posY = oriPos.y + (rate / 0.5f) * distanceY;
		} else {
			posY = oriPos.y + distanceY - ((rate - 0.5f) / 0.5f) * distanceY;
		}
		transform.localPosition = new Vector3(posX, posY, transform.localPosition.z);
	}
	public void PlayScaleAlphaTween() {
		anim.SetBool("scale", true);
	}
	public void DestroySelf() {
		GameStatusManager.Inst().GetReducer<ActivityReducer>().Refresh();
		Destroy(gameObject);
	}
}
