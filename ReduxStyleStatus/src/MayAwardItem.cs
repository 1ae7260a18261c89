/*
 * Shows one reward row of the new-user event and sends its claim request. SetContent sets text,
 * colours, sprites and whether the button can be pressed from a status value. A click sends a GET
 * with idx as the level, stores the reply through activityMan and refreshes ActivityReducer so the
 * page can redraw its rows. It then shows a confirm dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ReduxStyleStatus;
using Utils;
using Sicily.NCmd;
using NCmd;
using SmartHTTP;
using LitJson;

public class MayAwardItem : MonoBehaviour {
	/// <summary>
	/// idx is the level sent in the claim URL; SetContent does not change it.
	/// </summary>
	public int idx;
	int status;
	public List<Text> allText;
	public Button getBtn;
	public Image backgroundImage;
	/// <summary>
	/// btnSps and bgSps each need at least two sprites, since indexes 0 and 1 are used.
	/// </summary>
	public Sprite[] btnSps;
	public Sprite[] bgSps;

	/// <summary>
	/// Status 0 is locked, 1 can be claimed, 2 has been claimed; any other value leaves the item
	/// unchanged.
	/// </summary>
	public void SetContent(int _status) {
		status = _status;
		switch (status) {
			case 0:
				getBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("Unlock");
				getBtn.GetComponentInChildren<Text>().color = Util.ColorFromString("#97969DFF");
				getBtn.GetComponent<Image>().sprite = btnSps[0];
				foreach(Text t in allText) {
					t.color = Util.ColorFromString("#DADADAFF");
				}
				backgroundImage.sprite = bgSps[0];
				getBtn.interactable = false;
				break;
			// Claimable shares the text colours and background of the locked state and differs
			// only in label, button sprite and interactable.
			case 1:
				getBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("Getit");
				getBtn.GetComponentInChildren<Text>().color = Color.white;
				getBtn.GetComponent<Image>().sprite = btnSps[1];
				foreach(Text t in allText) {
					t.color = Util.ColorFromString("#DADADAFF");
				}
				backgroundImage.sprite = bgSps[0];
				getBtn.interactable = true;
				break;
			case 2:
				getBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("Gotit");
				getBtn.GetComponentInChildren<Text>().color = Util.ColorFromString("#97969DFF");
				getBtn.GetComponent<Image>().sprite = btnSps[0];
				foreach(Text t in allText) {
					t.color = Util.ColorFromString("#EE6338FF");
				}
				backgroundImage.sprite = bgSps[1];
				getBtn.interactable = false;
				break;
			default:
				break;
		}
	}

	// Use this for initialization
	void Start () {
		// Claims the reward for level idx. The button stays disabled until the request succeeds or
		// fails.
		getBtn.onClick.AddListener (() => {
			getBtn.interactable = false;
			Debug.Log(NetworkController.manager.HttpReqUrl + "/topic/2018/NewUserThirty/award?level=" + idx);
			StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/topic/2018/NewUserThirty/award?level=" + idx, GameController.manager.serverToken, delegate (JsonData data) {
				// The reply updates the shared level data before the refresh, so the redraw reads
				// this row's new status.
				GameController.manager.activityMan.ChangeMayLevelInfo(data);
				ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ActivityReducer>().Refresh();
				getBtn.interactable = true;
				// The second button of the confirm dialog closes the activity and opens the
				// equipment page.
				GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("MayActAward"), delegate() {
				}, delegate () {
                    GameStatusManager.Inst().GetReducer<HomePageReducer>().ChangeActivityStatus(false, -1);
					GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowEquipment();
				}, I18N.manager.GetText("OK"), I18N.manager.GetText("MayCheck"), -1, false, string.Empty, true);
			}, delegate (long code) {
				// On failure nothing is refreshed, so the row keeps its old status and the button
				// can be pressed again.
				Debug.Log(code);
				getBtn.interactable = true;
			}));
		});
	}
}
