/*
 * Shows one category tile in the speed-level popup. Pointer enter and exit track hover. A click
 * makes this tile the alert's selected tile and has SpeedDes list the levels for its category.
 * Update picks colours every frame with selected over hover over normal, and only the selected
 * tile shows its outline.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using I18NManagerNamespace;
using Utils;

public class SpeedTypeItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {

	public Image outline;
	public Image background;
	public Text nameText;
	bool isHover = false;

	public string  typeName;
	public string originalName;

	public SpeedDes speedDes;

	public SelectSpeedLevelAlert selectSpeedLevelAlert;

	/// <summary>
	/// All six colours come from the same hex string. Active and hover values are identical here,
	/// so the two states differ only in the outline.
	/// </summary>
	Color actColor = "#ffffff".ColorFromString(.2f);
	Color hovColor = "#ffffff".ColorFromString(.2f);
	Color norColor = "#ffffff".ColorFromString(.2f);
	Color actTextColor = "#ffffff".ColorFromString();
	Color hovTextColor = "#ffffff".ColorFromString();
	Color norTextColor = "#ffffff".ColorFromString(.5f);


	#region IPointerEnterHandler implementation

	void IPointerEnterHandler.OnPointerEnter (PointerEventData eventData)
	{
		isHover = true;
	}

	#endregion

	#region IPointerExitHandler implementation

	void IPointerExitHandler.OnPointerExit (PointerEventData eventData)
	{
		isHover = false;
	}

	#endregion

	#region IPointerClickHandler implementation

	void IPointerClickHandler.OnPointerClick (PointerEventData eventData)
	{
		selectSpeedLevelAlert.selected = this;
		// originalName, the untranslated key, is passed because SpeedDes looks stations up by that
		// key, not by the displayed text.
		speedDes.Show (originalName);
	}

	#endregion

	void Update () {
		if (selectSpeedLevelAlert.selected == this) {
			outline.gameObject.SetActiveFast (true);
			nameText.color = actTextColor;
			background.color = actColor;
		} else if (isHover) {
			outline.gameObject.SetActiveFast (false);
			nameText.color = hovTextColor;
			background.color = hovColor;
		} else {
			outline.gameObject.SetActiveFast (false);
			nameText.color = norTextColor;
			background.color = norColor;
		}
	}

	/// <summary>
	/// Keeps the raw key for lookups and shows its translation, which I18N resolves once at this
	/// call.
	/// </summary>
	public void SetName (string n) {
		originalName = n;
		typeName = I18N.manager.GetText (n);

		nameText.text = typeName;
	}

	void Start () {
		
	}
}
