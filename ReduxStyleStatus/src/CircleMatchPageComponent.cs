/*
 * Drives the circle match page. On enable it disables the three match buttons and fetches season
 * statistics over HTTP. On success it fills the shared summary, picks the pre-rank or rank panel
 * and enables the buttons according to the opening-time window. Button clicks and Escape only call
 * the CircleReducer. The panels themselves change in Update, which reads the reducer's status
 * whenever the base component flags it dirty. Arrow keys move focus through btns, and Enter clicks
 * the focused button if it is interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using ReduxStyleStatus;
using Utils;
using Sicily.NCmd;
using NCmd;

public class CircleMatchPageComponent : UIComponent, IShortcutHandler {
	public Button backBtn;
	public Button quickBtn, rankBtn;
	public Button createBtn;
	public GameObject roomListPanel, roomDetailPanel;
	public RankMatchComponent rankMatchPanel;
	public GameObject preRankPanel, rankPanel;
	public Text seasonNameText, numberText;
	public Text[] enableTimeTexts;
	public Text scoreText;
    public CircleSelected selected;
    public CircleSelected[] btns;
    public Button tutorialBtn;

	private CircleReducer reducer;
	/// <summary>
	/// Number of placement matches. With 10, a count of 10 still shows the pre-rank panel, 11 shows
	/// the rank panel, and numberText reads for example "7/10".
	/// </summary>
	private int edgeValue = 10;

	private void OnEnable() {
		// The buttons stay disabled until the season request succeeds. The failure callback only
		// logs the code, so on failure they remain disabled.
		quickBtn.SetInteractable(false);
		rankBtn.SetInteractable(false);
		createBtn.SetInteractable(false);
		StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/track", GameController.manager.serverToken, delegate (LitJson.JsonData data) {
			GameController.manager.combatMan.summaryInfo.seasonName = (string)data["season"];
			GameController.manager.combatMan.summaryInfo.seasonScore = (int)data["statistics"]["eloScore"];
			GameController.manager.combatMan.summaryInfo.win = (int)data["statistics"]["win"];
			GameController.manager.combatMan.summaryInfo.fail = (int)data["statistics"]["fail"];
			int count = GameController.manager.combatMan.summaryInfo.TotalMatchCount;
			preRankPanel.gameObject.SetActiveFast(count <= edgeValue);
			rankPanel.gameObject.SetActiveFast(count > edgeValue);
			numberText.text = count.ToString() + "/" + edgeValue.ToString();
			scoreText.text = GameController.manager.combatMan.summaryInfo.seasonScore.ToString();
			seasonNameText.text = GameController.manager.combatMan.summaryInfo.seasonName;
			quickBtn.SetInteractable(isCircleEnable());
			rankBtn.SetInteractable(isCircleEnable());
			createBtn.SetInteractable(true);
			foreach (Text t in enableTimeTexts) { 
				t.text =I18N.manager.GetText("OpeningTime") + " " +  GameController.manager.circleTimeLimit[0] + "-" + GameController.manager.circleTimeLimit[1];
			}
		}, delegate (long code) {
			Debug.Log(code);
		}));
		// Registers this page as the receiver of Esc, Enter and arrow keys.
		ShortcutKeyCenter.center.currentInterface = this;
	}
	private void OnDisable() {

	}
	private bool isCircleEnable() {
		// Server time is read as milliseconds since the Unix epoch in UTC and converted to local
		// time. It is then formatted as zero-padded HH:mm for the window test below.
		System.DateTime now = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddMilliseconds(NetworkController.manager.GetServerTime(Time.fixedTime)).ToLocalTime();
		string nowstring = now.Hour.ToString("00") + ":" + now.Minute.ToString("00");
		// Plain string comparison orders zero-padded HH:mm values by time. Both bounds are
		// exclusive: with limits 12:00 and 22:00, 14:05 is open, while exactly 12:00 or 22:00 is
		// closed.
		if (nowstring.CompareTo(GameController.manager.circleTimeLimit[0]) > 0 && nowstring.CompareTo(GameController.manager.circleTimeLimit[1]) < 0) {
			return true;
		}
		return false;
	}
	void Start () {
		reducer = GameStatusManager.Inst().GetReducer<CircleReducer>();
		WatchForStatus(reducer.GetCurrentStatus());
		backBtn.onClick.AddListener(()=>{
			GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowHomePage();
		});
		quickBtn.onClick.AddListener(()=>{
			reducer.ShowMatchPanel();
		});
		rankBtn.onClick.AddListener(()=>{
			reducer.ShowRankPanel();
		});
		createBtn.onClick.AddListener(()=>{
			reducer.ChangeRoomList(true);
		});
        tutorialBtn.onClick.AddListener(() => {
            TutorialControl.instance.gameObject.SetActive(true);
            TutorialControl.instance.ShowTutorialStep(TutorialID.CircleIntroPage1);
        });
        // Tutorial slot 3 set to 0 means the circle intro has not been shown. It plays once by
        // invoking the tutorial button, then the slot is set to 1 and published, so later visits
        // skip it.
        if (GameController.manager.tutorialList[3] == 0) {
            tutorialBtn.onClick.Invoke();
            GameController.manager.tutorialList[3] = 1;
            GameController.manager.UpdateTutorialValue();
            NetworkController.manager.PublishTutorialValue(GameController.manager.tutorialValue);
        }
	}
    void Update () {
		// The panels are reapplied only when the base component has flagged the status dirty, not
		// on every frame.
		if (!isDirty) {
			return;
		}

		CircleStatus status = reducer.GetCurrentStatus();
		roomListPanel.gameObject.SetActiveFast(status.showRoomList);
		roomDetailPanel.gameObject.SetActiveFast(status.showRoomDetail);
		// The match type is set before the rank panel is activated.
		rankMatchPanel.SetMatchType(status.roomType);
		rankMatchPanel.gameObject.SetActiveFast(status.showRankMatchPanel);
	}

	void IShortcutHandler.EscKeyOnClick() {
		// Escape closes the innermost open layer first: the room list, then the rank match panel.
		// Otherwise it leaves the page through the back button.
		CircleStatus status = reducer.GetCurrentStatus();
		if (status.showRoomList) {
			reducer.ChangeRoomList(false);
		} else if (status.showRankMatchPanel) {
			reducer.HideRankMatchPanel();
		} else {
			backBtn.onClick.Invoke();
		}
	}
	void IShortcutHandler.TabKeyOnClick() {
	}
	void IShortcutHandler.EnterKeyOnClick() {
		if (selected != null && selected.GetComponent<Button>().interactable) {
            selected.GetComponent<Button>().onClick.Invoke();
		}
	}
	void IShortcutHandler.ArrowKeyOnPress(KeyCode key) {
		// The first arrow press in any direction only focuses btns[0].
		if (selected == null) {
			selected = btns[0];
		} else {
			if (key == KeyCode.LeftArrow || key == KeyCode.UpArrow) {
				// If selected is not in btns, idx stays 0 and navigation continues from the first
				// button.
				int idx = 0;
				for (int i = 0; i < btns.Length; i++) {
					if (selected == btns[i]) {
						idx = i;
						break;
					}
				}
				// Adds 3 - 1 before the modulo so the index never goes negative. With three
				// buttons, from index 0 this gives (0 + 2) % 3 = 2, wrapping to the last button.
				selected = btns[(idx + 3 - 1) % btns.Length];
			} else if (key == KeyCode.RightArrow || key == KeyCode.DownArrow) {
				int idx = 0;
				for (int i = 0; i < btns.Length; i++) {
					if (selected == btns[i]) {
						idx = i;
						break;
					}
				}
				selected = btns[(idx + 1) % btns.Length];
			}
        }
	}
	void IShortcutHandler.ArrowKeyOnRelease(KeyCode key) {
	}
}
