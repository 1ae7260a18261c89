/*
 * Runs a horizontal carousel that shifts its buttons by one slot per click. A click clones the
 * button at one end onto the opposite side, records every button's start position in buttonPosList
 * at the same index, and sets slide. Update then eases all buttons one offset toward the target
 * until the first button arrives, and then destroys the surplus button at the far end. While slide
 * is true, more clicks are ignored, so only one shift runs at a time.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlideButtonGroup : MonoBehaviour {

	bool slide = false;

	public List<SlideButton> buttonList = new List<SlideButton> ();

	public List<Vector3> buttonPosList = new List<Vector3> ();

	/// <summary>
	/// Width of one slot in local units. Every clone position and slide target is a multiple of it.
	/// </summary>
	float offset = 151f;

	SlideStatus status = SlideStatus.None;

	public float smoothing = 15f;
	
	void Start () {
		
	}

	public void leftButtonOnClick () {
		if (slide) {
			return;
		}
		// The clone of the first button is placed past the last one. With 4 buttons it sits at x =
		// 3 * 151 = 453, so after everything slides left by 151 it fills the vacated end slot.
		SlideButton newButton = Instantiate (buttonList [0]);
		newButton.transform.parent = transform;
		newButton.transform.localScale = Vector3.one;
		newButton.transform.localPosition = new Vector3((buttonList.Count - 1) * offset , 0, 0);

		print (buttonList [0].transform.name);

		newButton.transform.name = buttonList [0].transform.name;

		buttonList.Add (newButton);

		// buttonPosList grows only when needed and is otherwise overwritten, so its index i always
		// matches buttonList index i for the slide.
		for (int i = 0; i < buttonList.Count; i++) {
			if (buttonPosList.Count <= i) {
				buttonPosList.Add (buttonList [i].transform.localPosition);
			} else {
				buttonPosList [i] = buttonList [i].transform.localPosition;
			}
		}
		slide = true;
		status = SlideStatus.Left;
	}




	public void rightButtonOnClick () {
		if (slide) {
			return;
		}
		SlideButton newButton = Instantiate (buttonList [buttonList.Count - 1]);
		newButton.transform.parent = transform;
		newButton.transform.localScale = Vector3.one;
		// The clone of the last button goes two slots left of the origin, at x = -302, and is
		// inserted first so it slides in from the left.
		newButton.transform.localPosition = new Vector3 (-2 * offset, 0, 0);

		print (buttonList [buttonList.Count - 1].transform.name);

		newButton.transform.name = buttonList [buttonList.Count - 1].transform.name;

		buttonList.Insert (0, newButton);

		for (int i = 0; i < buttonList.Count; i++) {
			if (buttonPosList.Count <= i) {
				buttonPosList.Add (buttonList [i].transform.localPosition);
			} else {
				buttonPosList [i] = buttonList [i].transform.localPosition;
			}
		}
		slide = true;
		status = SlideStatus.Right;
	}

	void Update () {
		if (slide) {
			if (status == SlideStatus.Left) {
				for (int i = 0; i < buttonList.Count; i++) {
					// Lerp moves each button a fraction of its remaining distance per frame. At 60
					// fps with smoothing 15, that is 0.25 each frame, so motion slows as it nears
					// the target.
					buttonList [i].transform.localPosition = Vector3.Lerp (buttonList [i].transform.localPosition,
						new Vector3 (buttonPosList [i].x - offset, buttonPosList [i].y, buttonPosList [i].z),
						Time.deltaTime * smoothing);
				}

				// The slide ends only once the first button's x is approximately equal to its
				// target, which depends on the easing closing the gap to float precision.
				if (Mathf.Approximately (buttonList [0].transform.localPosition.x, buttonPosList [0].x - offset)) {
					slide = false;
					for (int i = 0; i < buttonPosList.Count; i++) {
						buttonPosList [i] = new Vector3 (buttonPosList [i].x - offset, buttonPosList [i].y, buttonPosList [i].z);
					}
					status = SlideStatus.None;
					// RemoveAt only drops the list entry, so the GameObject is destroyed first.
					Destroy (buttonList [0].gameObject);
					buttonList.RemoveAt (0);
				}
			} else if (status == SlideStatus.Right) {
				for (int i = 0; i < buttonList.Count; i++) {
					buttonList [i].transform.localPosition = Vector3.Lerp (buttonList [i].transform.localPosition,
						new Vector3 (buttonPosList [i].x + offset, buttonPosList [i].y, buttonPosList [i].z),
						Time.deltaTime * smoothing);
				}
				if (Mathf.Approximately (buttonList [0].transform.localPosition.x, buttonPosList [0].x + offset)) {
					slide = false;
					for (int i = 0; i < buttonPosList.Count; i++) {
						buttonPosList [i] = new Vector3 (buttonPosList [i].x - offset, buttonPosList [i].y, buttonPosList [i].z);
					}
					status = SlideStatus.None;
					// After a right slide, the button pushed past the right end is destroyed and
					// dropped from the list.
					Destroy (buttonList [buttonList.Count - 1].gameObject);
					buttonList.RemoveAt (buttonList.Count - 1);
				}
			}
		}
	}
}
