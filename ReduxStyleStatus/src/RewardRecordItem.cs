/*
 * Sets one record label's text and alignment, middle-left by default.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardRecordItem : MonoBehaviour {
	public Text text;

	public void SetContent(string t, TextAnchor align = TextAnchor.MiddleLeft) {
		text.text = t;
		text.alignment = align;
	}
}
