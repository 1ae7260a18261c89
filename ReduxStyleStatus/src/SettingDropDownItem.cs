/*
 * Highlights a dropdown entry. Hovering swaps in the background and dark text, and each frame the
 * outline shows only while this entry's text matches the selected option.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SettingDropDownItem : MonoBehaviour ,IPointerEnterHandler, IPointerExitHandler
{
	public Image bgImage;
	public Image outline;
	public Text showText;
	public Dropdown dropDown;

	private Color normalColor = Color.white;
	private Color selectColor = Color.black;
	// Use this for initialization
	void Start(){

	}
	void Update () {
		// The Count check guards the index lookup on an empty list. Matching is by label text, so
		// options with identical text all get the outline.
		if (dropDown.options.Count != 0 && dropDown.options [dropDown.value].text == showText.text) {
			outline.enabled = true;
		} else {
			outline.enabled = false;
		}
	}

	public void OnPointerEnter(PointerEventData data)
	{
		bgImage.enabled = true;
		showText.color = selectColor;
	}

	public void OnPointerExit(PointerEventData data)
	{
		bgImage.enabled = false;
		showText.color = normalColor;
	}
}
