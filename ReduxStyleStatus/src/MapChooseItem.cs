/*
 * Selectable entry in the room dialog's map list. Start shows the map's icon and name over a
 * transparent background, and hover makes the background opaque unless the item is selected. A
 * click marks the item selected and reports it to CreateRoomDialog.MapSelected, which turns the
 * previously chosen item back off through SetInactive.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MapChooseItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler {

	public Image backG;
	public Image frontG;

	public CreateRoomDialog theDialog;
	public MapInfo theMap;

	public Text text;

	bool isActive = false;

	Color actColor = new Color(1f, 1f, 1f, 1f);
	Color inActColor = new Color(1f, 1f, 1f, 0f);

	// Use this for initialization
	void Start() {
		frontG.sprite = theMap.icon;
		backG.color = inActColor;
		text.text = theMap.name;
	}

	// Update is called once per frame
	void Update() {

	}

	public void SetInactive() {
		isActive = false;
		backG.color = inActColor;
	}

	void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) {
		if (!isActive) {
			backG.color = actColor;
		}
	}

	void IPointerExitHandler.OnPointerExit(PointerEventData eventData) {
		if (!isActive) {
			backG.color = inActColor;
		}
	}

	void IPointerClickHandler.OnPointerClick(PointerEventData eventData) {
		isActive = true;
		backG.color = actColor;
		theDialog.MapSelected(this);
	}
}
