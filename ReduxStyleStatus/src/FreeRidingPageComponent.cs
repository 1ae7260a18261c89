/*
 * Drives the free-riding map selection page on top of a RidingPageReducer whose status holds
 * has_inited and selected_idx. InitFreeRidingInfo fetches the room list and binds each map button
 * to the room at the same index. Those buttons, and the arrow-key shortcuts that click them,
 * change the selection only through reducer.SelectMap. Update redraws the outlines and map details
 * from the reducer status when the component is dirty and the data has loaded. The start button
 * enters the selected room, either as a team free ride or as a solo free ride that clears training
 * state and loads the road scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using ReduxStyleStatus;

public class FreeRidingPageComponent : UIComponent, IShortcutHandler {

    private RidingPageReducer reducer;

	public Button[] mapBtns;
	public Sprite[] sps;
	public Image[] outlinesNor;
	public Image[] outlinesSel;
	public Text titleText;
	public Text typeText;
	public Text descText;
	public Text yellowText;
	public Text greenText;
	public Text dotText;
	public Text distanceText;
	public Text eleDisText;
	public Text eleHeightText;

	public Button startBtn;
	public Button backBtn;
    public Button selectedBtn;
    public Button tutorialBtn;

	private Vector3 selScale = new Vector3 (1.1f, 1.1f, 1.1f);

	// Use this for initialization
	void Start () {
		// WatchForStatus is handed the reducer's current status; Update later reads the status
		// fresh from the reducer.
		reducer = GameStatusManager.Inst ().GetReducer<RidingPageReducer> ();
        WatchForStatus(reducer.GetCurrentStatus());
		startBtn.onClick.AddListener (delegate() {
            var status = reducer.GetCurrentStatus();
            MapRoom nowRoom = GameController.manager.roomMan.rooms[status.selected_idx];
            MapInfo nowMap = nowRoom.info;

            // When the user is in a team, only the team start request is sent, and only its
            // failure is handled here; a solo ride enters the room directly.
            if (GameController.manager.teamMan.currentTeam != null)
            {
                NetworkController.manager.SendTeamStartFreeRiding(GameController.manager.teamMan.currentTeam.teamID, GameController.manager.userInfo.id, nowRoom.id, nowMap.id, delegate {
                    GameController.manager.ShowWarningAlert("Team Start Failed, Retry");
                });
            }
            else {
                NetworkController.manager.SendEnterRoom(MatchType.FreeRiding, (uint)nowMap.id, 0, true, nowRoom.id, delegate () {
                GameController.manager.roomMan.SetSelectedRoom(nowMap.id, nowRoom.id, nowRoom.type, nowRoom.rstart, nowRoom.distance, 0, false, 0/*默认骑行课程类型*/, false);
                    // Clearing the workout, both mode flags and the class id resets any training
                    // or FTP test state before the road scene loads.
                    GameController.manager.trainingMan.selectedWorkout = null;
                    GameController.manager.inTrainingMode = false;
                    GameController.manager.inFTPTestMode = false;
                    GameController.manager.trainingClsId = 0;
                    SceneManager.LoadScene((int)Utils.Scenes.ROAD);
                }, delegate () {
                    GameController.manager.ShowWarningAlert(I18N.manager.GetText("EnterRoomFailed"));
                });
            }
        });
		backBtn.onClick.AddListener (delegate() {
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowHomePage();
        });
        tutorialBtn.onClick.AddListener(delegate ()
        {
            TutorialControl.instance.gameObject.SetActive(true);
            TutorialControl.instance.ShowTutorialStep(TutorialID.FreeRidingIntroPage1);
        });
        // Gives the arrow-key navigation a starting point at the first map.
        selectedBtn = mapBtns[0];
	}

	public void InitFreeRidingInfo () {
        // The reducer is fetched here as well, so this public method works even if it is called
        // before Start.
        if (reducer == null)
        {
            reducer = GameStatusManager.Inst().GetReducer<RidingPageReducer>();
        }
        NetworkController.manager.SendListRoomReq (delegate () {
            reducer.DataOk();
			for (int i = 0; i < mapBtns.Length; i++)
			{
				MapRoom nowRoom = GameController.manager.roomMan.rooms[i];
				// Map ids index sps from 1, e.g. mapId 1 uses sps[0]. rooms must hold at least as
				// many entries as mapBtns.
				mapBtns [i].GetComponent<Image> ().sprite = sps [nowRoom.mapId - 1];
				mapBtns [i].GetComponentInChildren<Text> ().text = nowRoom.name;
                // Removing old listeners keeps repeated calls from stacking SelectMap handlers.
                // Copying i into select_idx gives each closure its own index instead of the loop's
                // final value.
                mapBtns[i].onClick.RemoveAllListeners();
				int select_idx = i;
				mapBtns [i].onClick.AddListener (delegate() {
                    reducer.SelectMap(select_idx);
				});
			}
		});
	}

	void Update () {
        if (!isDirty)
        {
            return;
        }
		var status = reducer.GetCurrentStatus();
        // Nothing is drawn until the reducer reports that the room data has loaded.
        if (!status.has_inited)
        {
            return;
        }
		for (int i = 0; i < mapBtns.Length; i++) {
			if (i == status.selected_idx) {
				outlinesNor [i].gameObject.SetActive (false);
				outlinesSel [i].gameObject.SetActive (true);
			} else {
				outlinesNor [i].gameObject.SetActive (true);
				outlinesSel [i].gameObject.SetActive (false);
			}
		}
		MapRoom room = GameController.manager.roomMan.rooms [status.selected_idx];
		MapInfo map = room.info;
		titleText.text = map.name;
		typeText.text = map.type;
		descText.text = map.desc;
		distanceText.text = map.totalDistanceKm.ToString ("0.0") + "<size=16>km</size>";
		// elevationDistance is divided by 1000 before display, e.g. 12500 shows as "12.5km".
		eleDisText.text = (map.elevationDistance/1000f).ToString("0.0") + "<size=16>km</size>";
		eleHeightText.text = map.elecationHeight.ToString ("0") + "<size=16>m</size>";
		// An empty leader name shows as "--", and the same rule applies to the sprint and climb
		// leaders.
		yellowText.text = (room.loopingLeader == string.Empty) ? "--" : room.loopingLeader;
		greenText.text = (room.sprintingLeader == string.Empty) ? "--" : room.sprintingLeader;
		dotText.text = (room.climbingLeader == string.Empty) ? "--" : room.climbingLeader;
	}

	void IShortcutHandler.EscKeyOnClick()
	{
		backBtn.onClick.Invoke();
	}

	void IShortcutHandler.TabKeyOnClick()
	{
	}

	void IShortcutHandler.EnterKeyOnClick()
	{
		startBtn.onClick.Invoke();
	}

	void OnEnable()
	{
		// Registering on enable routes Esc, Enter and arrow keys to this page's handlers.
		ShortcutKeyCenter.center.currentInterface = this;
	}

	void IShortcutHandler.ArrowKeyOnPress(KeyCode key)
	{
		if (key == KeyCode.RightArrow || key == KeyCode.DownArrow)
		{
			if (selectedBtn == null)
			{
				selectedBtn = mapBtns[0];
			}
			else
			{
				// If selectedBtn is not among mapBtns, the search leaves index 0. Moving forward
				// wraps, e.g. with three buttons index 2 goes to 0.
				int selectIndex = 0;
				for (int i = 0; i < mapBtns.Length; i++)
				{
					if (mapBtns[i] == selectedBtn)
					{
						selectIndex = i;
						break;
					}
				}
				selectIndex = (selectIndex + 1) % mapBtns.Length;
				selectedBtn = mapBtns[selectIndex];
			}
			selectedBtn.GetComponent<MapShortcut>().SelectThisItem();
			// Clicking the button runs its SelectMap listener, so keyboard moves change the
			// reducer selection just as mouse clicks do.
			selectedBtn.onClick.Invoke();
		}
		else if (key == KeyCode.LeftArrow || key == KeyCode.UpArrow)
		{
			if (selectedBtn == null)
			{
				selectedBtn = mapBtns[0];
			}
			else
			{
				int selectIndex = 0;
				for (int i = 0; i < mapBtns.Length; i++)
				{
					if (mapBtns[i] == selectedBtn)
					{
						selectIndex = i;
						break;
					}
				}
				// Adding mapBtns.Length keeps the modulo non-negative, e.g. with three buttons
				// index 0 goes to (3 + 0 - 1) % 3 = 2.
				selectIndex = (mapBtns.Length + selectIndex - 1) % mapBtns.Length;
				selectedBtn = mapBtns[selectIndex];
			}
			selectedBtn.GetComponent<MapShortcut>().SelectThisItem();
			selectedBtn.onClick.Invoke();
		}
	}

	void IShortcutHandler.ArrowKeyOnRelease(KeyCode key)
	{

	}
}
