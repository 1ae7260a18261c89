/*
 * Shows the new-user activity page. On enable it picks a title sprite by language and fetches the
 * activity data, which the activity manager parses before the ActivityReducer is refreshed. When
 * the page is flagged dirty, Update fills the reward items, level texts and experience bar, and
 * restarts a one-second countdown over the shared remaining time. Every frame, Update also scrolls
 * the list by scrollRate, which the Up and Down arrow handlers set and clear.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ReduxStyleStatus;
using Utils;
using Sicily.NCmd;
using NCmd;
using SmartHTTP;
using LitJson;

public class MayActivityPage : UIComponent, IShortcutHandler{
	public Button closeBtn, trainingBtn, raceBtn, trankBtn;
	public Slider expSlider;
	public Text expText, leftLevelText, rightLevelText;
	public Image titleImage;
	public Sprite[] titles;
	public List<Text> countDownText;
	public List<MayAwardItem> itemList;
	ActivityReducer reducer;
	public ScrollRect sc;
	public float scrollRate;

	void OnEnable() {
		switch (I18N.manager.currentLang) {
			// Both Chinese locales use titles[0]; every other language uses titles[1].
			case "zh-cn":
			case "zh-tw":
				titleImage.sprite = titles[0];
				break;
			default:
				titleImage.sprite = titles[1];
				break;
		}
		Debug.Log (NetworkController.manager.HttpReqUrl + "/topic/2018/NewUserThirty");
		StartCoroutine (SmartHTTP.SmartHTTP.GET (NetworkController.manager.HttpReqUrl + "/topic/2018/NewUserThirty", GameController.manager.serverToken, delegate (LitJson.JsonData data) {
			Debug.Log(data.ToJson());
			GameController.manager.activityMan.ParseMayActivityInfo(data);
			ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ActivityReducer>().Refresh();
		}, delegate (long code) {
			Debug.Log (code);
		}));
		// Registered while the page is enabled and cleared again in OnDisable.
		ShortcutKeyCenter.center.currentInterface = this;
	}
	
	void OnDisable() {
		ShortcutKeyCenter.center.currentInterface = null;
	}

	void Start () {
		reducer = GameStatusManager.Inst().GetReducer<ActivityReducer>();
		WatchForStatus(reducer.GetCurrentStatus());
		// The close button passes 1 to ChangeActivityStatus. The three navigation buttons pass -1
		// and then open their target page.
		closeBtn.onClick.AddListener(()=>{
			GameStatusManager.Inst().GetReducer<HomePageReducer>().ChangeActivityStatus(false, 1);
		});
		trainingBtn.onClick.AddListener (() => {
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ChangeActivityStatus(false, -1);
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowTrainingPage();
		});
		raceBtn.onClick.AddListener (() => {
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ChangeActivityStatus(false, -1);
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowMatchPage();
		});
		trankBtn.onClick.AddListener (() => {
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ChangeActivityStatus(false, -1);
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowSelectRoad(false);
		});
	}

	void Update () {
		// Steps by scrollRate only while the matching end is not yet reached. It then clamps to
		// 0..1, because a single step can overshoot.
		if ((scrollRate > 0 && sc.verticalNormalizedPosition < 1) || (scrollRate < 0 && sc.verticalNormalizedPosition > 0)) {
			sc.verticalNormalizedPosition += scrollRate;
		}
		if (sc.verticalNormalizedPosition > 1) {
			sc.verticalNormalizedPosition = 1;
		}
		if (sc.verticalNormalizedPosition < 0) {
			sc.verticalNormalizedPosition = 0;
		}

		if (!isDirty) {
			return;
		}
		// Item i takes levels[i], so once levels is non-empty it must hold at least itemList.Count
		// entries.
		if (GameController.manager.activityMan.mayInfo.levels.Count != 0) {
			for (int i = 0; i < itemList.Count; i++) {
				itemList[i].SetContent(GameController.manager.activityMan.mayInfo.levels[i]);
			}
		}
		leftLevelText.text = GameController.manager.memberShipInfo.CurrentLevelStatus.level.ToString();
		rightLevelText.text = (GameController.manager.memberShipInfo.CurrentLevelStatus.level + 1).ToString();
		expText.text = "<color=fa3c00>" + GameController.manager.activityMan.mayInfo.experience + "</color>/" + GameController.manager.memberShipInfo.CurrentLevelStatus.next_exp;
		Debug.Log (GameController.manager.activityMan.mayInfo.experience);
		Debug.Log (GameController.manager.memberShipInfo.CurrentLevelStatus.next_exp);
		// Float division gives the bar fill; for example, 30 experience of 120 needed gives 0.25.
		expSlider.value = (float)GameController.manager.activityMan.mayInfo.experience / (float)GameController.manager.memberShipInfo.CurrentLevelStatus.next_exp;
		// Stopping by name before starting keeps only one countdown running across repeated dirty
		// updates.
		StopCoroutine("countDown");
		StartCoroutine("countDown");
	}
	private void SetTimeText(int time) {
		// Splits seconds into days, hours and minutes. For example, 90061 gives 1 day with 3661
		// left, then 1 hour with 61 left, then 1 minute, so the string is "010101". Each label
		// takes one character, so countDownText may hold at most six entries. One hundred or more
		// days adds a digit and shifts the rest.
		int days = time / 60 / 60 / 24;
		time -= days * 60 * 24 * 60;
		int hours = time / 60 / 60;
		time -= hours * 60 * 60;
		int minutes = time / 60;
		string data = days.ToString("00") + hours.ToString("00") + minutes.ToString("00");
		for(int i = 0; i < countDownText.Count; i++) {
			countDownText[i].text = data[i].ToString();
		}
	}
	IEnumerator countDown() {
		while(true) {
			// The first tick comes after one second. Remaining is decremented in the shared
			// activity info and floored at 0.
			yield return new WaitForSeconds(1);
			if (GameController.manager.activityMan.mayInfo.remaining > 0) {
				GameController.manager.activityMan.mayInfo.remaining--;
			} else {
				GameController.manager.activityMan.mayInfo.remaining = 0;
			}
			SetTimeText(GameController.manager.activityMan.mayInfo.remaining);
		}
	}
	public void EscKeyOnClick() {
		closeBtn.onClick.Invoke();
	}
	public void TabKeyOnClick() {
	}
	public void EnterKeyOnClick() {
	}
	public void ArrowKeyOnPress(KeyCode key) {
		if (key == KeyCode.UpArrow) {
			// A press at an end already reached leaves scrollRate unchanged.
			if (sc.verticalNormalizedPosition == 1) {
				return;
			}
			scrollRate = 0.01f;
		} else if (key == KeyCode.DownArrow) {
			if (sc.verticalNormalizedPosition == 0) {
				return;
			}
			scrollRate = -0.01f;
		}
	}
	public void ArrowKeyOnRelease(KeyCode key) {
		// Releasing either vertical arrow stops the scrolling.
		if (key == KeyCode.UpArrow || key == KeyCode.DownArrow) {
			scrollRate = 0;
		}
	}
}
