/*
 * Scrolls an opened dropdown list toward the selected option, waiting until the end of the frame
 * before reading the value and setting the position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DropDownAutoScroll : MonoBehaviour
{

	private ScrollRect rect;

	public Dropdown dropDown;


	void OnEnable()
	{
		if (rect == null) {
			rect = this.GetComponent<ScrollRect>();
		}
		StartCoroutine(slide());
	}

	IEnumerator slide()
	{
		yield return new WaitForEndOfFrame();
		int nIndex = dropDown.value;
		if (rect != null)
		{
			// Example with 10 options: value 0 gives (10-0-2)/10 = 0.8, value 8 gives 0, and value
			// 9 gives -0.1.
			rect.verticalNormalizedPosition = (dropDown.options.Count - nIndex - 2) * 1.0f / (dropDown.options.Count);
		}
	}
}
