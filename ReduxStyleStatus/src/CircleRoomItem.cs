/*
 * Shows one room row in the room list and mirrors the reducer's selection. A click stores this row
 * as the status's selItem and refreshes the reducer. Each row's Update then compares selItem with
 * itself to switch between the normal and selected colors.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ReduxStyleStatus;
using Utils;
using Sicily.NCmd;
using NCmd;
using UnityEngine.EventSystems;

public class CircleRoomItem : MonoBehaviour, IPointerClickHandler {
	public Text nameText, typeText, statusText, createrText, numberText;
	public List<Text> texts;
    public CircleRoomInfo info;
    public CanvasGroup cg;
	bool isSelect = false;
	public Image backgroundImage;

	Color normalBgColor = Util.ColorFromString("#000000C8");
	Color selectBgColor = Color.white;
	Color normalTextColor = Util.ColorFromString("#dadadaff");
	Color selectTextColor = Color.black;
	/// <summary>
	/// A null info hides the row through its canvas group and resets the highlight. Otherwise the
	/// labels are filled: state 0 shows as waiting and any other state as in progress. Capacity is
	/// 2 for CircleTwo rooms and 12 for all other types.
	/// </summary>
	public void SetContent(CircleRoomInfo _info) {
		info = _info;
		Util.SetCanvasGroupState(info != null, cg);
		if (info != null) {
			nameText.text = info.name;
			typeText.text = GameController.manager.combatMan.getMatchName(info.type);
			statusText.text = (info.state == 0) ? I18N.manager.GetText("Waiting") : I18N.manager.GetText("Progressing");
			createrText.text = info.creater;
			numberText.text = info.number + "/" + ((info.type == (int)CircleRoomType.CircleTwo) ? "2" : "12");
		} else {
			isSelect = false;
			backgroundImage.color = normalBgColor;
			foreach (Text t in texts) {
				t.color = normalTextColor;
			}
		}
	}

	public void OnPointerClick(PointerEventData data) {
        // Empty rows cannot become the selection.
        if (info == null) {
            return;
        }
        GameStatusManager.Inst().GetReducer<CircleReducer>().GetCurrentStatus().selItem = this;
        GameStatusManager.Inst().GetReducer<CircleReducer>().Refresh();
	}
	
    void Update() {
		// isSelect remembers the look last applied, so colors are rewritten only when the
		// selection changes.
		if (isSelect) {
			if (GameStatusManager.Inst().GetReducer<CircleReducer>().GetCurrentStatus().selItem != this) {
				isSelect = false;
				backgroundImage.color = normalBgColor;
				foreach (Text t in texts) {
					t.color = normalTextColor;
				}
			}
		} else {
			if (GameStatusManager.Inst().GetReducer<CircleReducer>().GetCurrentStatus().selItem == this) {
				isSelect = true;
				backgroundImage.color = selectBgColor;
				foreach (Text t in texts) {
					t.color = selectTextColor;
				}
			}
		}
    }
}
