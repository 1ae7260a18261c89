/*
 * Drives the home screen from the HomePageReducer's status. Start gets the reducer and registers
 * its status with WatchForStatus. It then seeds the nickname and title, wires each button to a
 * reducer action and requests the home config, after which ShowActivity waits for hasLoadedConfig.
 * Update refreshes the device labels and game-mode availability every frame, and redraws the
 * avatar, hints, VIP icon, level bar and message badge only while isDirty is set. Through
 * IShortcutHandler, arrow keys cycle a highlight through btns, Enter invokes the highlighted
 * button and Esc closes open alerts.
 */
using System.Collections;
using System.Collections.Generic;
using ReduxStyleStatus;
using SmartHTTP;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Utils;

public class HomePageComponent : UIComponent, IShortcutHandler
{
	public Button personalBtn;
	public Text nicknameText;

	public Image avatarImage;
	public Text titleText;
	public Image vipIcon;

	public Text lvText;
	public Text expText;
	public Image expImg;


	public Button fieldRacingBtn;
	public Text fieldRacingHintText;
	/// <summary>
	/// The Inner object is shown while the mode is available and the Dis object while it is not;
	/// Update always toggles each pair together, and the same pattern holds for road, training and
	/// free riding.
	/// </summary>
	public GameObject fieldInnerGo;
	public GameObject fieldDisGo;

	public Button roadChallengeBtn;
	public Text roadChallengeHintText;
	public GameObject roadInnerGo;
	public GameObject roadDisGo;

	public Button trainingBtn;
	public Text trainingHintText;
	public GameObject trainingInnerGo;
	public GameObject trainingDisGo;

	public Button freeRidingBtn;
	public Text freeRidingHintText;
	public GameObject freeRidingInnerGo;
	public GameObject freeRidingDisGo;

	public Button teamMatchBtn;
	public Text teammatchHintText;

	public Button settingBtn;
	public Button taskBtn;
	public Image taskDot;
	public Button vipBtn;

	public GameObject activityGo;

	/// <summary>
	/// Each label's parent object is shown only when deviceList has an entry at that index; see
	/// Update.
	/// </summary>
	public Text[] deviceTexts;
	public Button teamBtn;
	public Button matchBtn;
	public Button[] deviceBtns;
	public Button equipBtn; // 装备中心按钮

	[Header("CustomService")]
	public Button homePage_CustomServiceBtn;
	public GameObject CustomServicePage;

	public Text messageCountText;
	public GameObject messageCountGo;
	/// <summary>
	/// Three badge backgrounds chosen by digit count: index 0 below 10, index 1 below 100, index 2
	/// otherwise; Update shows exactly one of them, so at least three are needed.
	/// </summary>
	public Image[] messageBgs;
	public bool isClearMessageCount = false;

	HomePageReducer homePageReducer;

	public GameObject createTeamMatchAlert;

	public GameObject PersonalInfoPanel;
	/// <summary>
	/// Button currently highlighted by keyboard navigation; it is null until the first arrow press
	/// and is cleared again after Enter.
	/// </summary>
	public Button selectedBtn;
	public GameObject FTPAlertGo;

	public Button riderLevelBtn;
	/// <summary>
	/// Arrow-key navigation order; the code treats index 4 as teamMatchBtn, present only while the
	/// player is in a team.
	/// </summary>
	public List<Button> btns = new List<Button>();


	// Use this for initialization
	void Start ()
	{
		// Update reads this reducer every frame, so it must be assigned here, since Unity runs
		// Start before the first Update.
		homePageReducer = GameStatusManager.Inst ().GetReducer<HomePageReducer> ();
		WatchForStatus (homePageReducer.GetCurrentStatus ());
        
		homePageReducer.SetNickName (GameController.manager.userInfo.nickname);
		homePageReducer.SetTitle (GameController.manager.userInfo.achievementInfo.name);

		//riderLevel
		riderLevelBtn.onClick.AddListener (() => {
			RiderLevelControl.instance.Show();
		});

		personalBtn.onClick.AddListener (() => {
			homePageReducer.ShowPersonalPage ();
		});

		teamBtn.onClick.AddListener (() => {
			homePageReducer.ShowTeamPage ();
		});

		matchBtn.onClick.AddListener (() => {
			homePageReducer.ShowMatchPage ();
		});

		foreach (Button deviceBtn in deviceBtns) {
			deviceBtn.onClick.AddListener (() => {
				homePageReducer.ShowSelectDevice ();
			});
		}



		fieldRacingBtn.onClick.AddListener (() => {
			homePageReducer.ShowCircleMatch ();
		});

		trainingBtn.onClick.AddListener (() => {
			homePageReducer.ShowTrainingPage ();
		});

		freeRidingBtn.onClick.AddListener (() => {
			homePageReducer.ShowFreeRidingPage ();
		});

		// Road challenge is refused with a localized tips alert while the player is in a team;
		// otherwise road selection opens.
		roadChallengeBtn.onClick.AddListener (() => {
			if (GameController.manager.teamMan.currentTeam != null) {
				GameController.manager.infoConfirmAlert.ShowWithText (I18N.manager.GetText ("CannotEnterRC"), null, null, I18N.manager.GetText ("OK"), string.Empty, 1, false, I18N.manager.GetText ("tips"), true);
			} else {
				homePageReducer.ShowSelectRoad (false);
			}
		});

		teamMatchBtn.onClick.AddListener (() => {
			
		});

		//equipBtn装备中心的监听事件
		equipBtn.onClick.AddListener (() => {
			homePageReducer.ShowEquipment();
		});
        
		// Opens the create-team-match alert, which EscKeyOnClick can close again.
		teamMatchBtn.onClick.AddListener (() => {
			createTeamMatchAlert.gameObject.SetActiveFast (true);
		});

		settingBtn.onClick.AddListener (() => {
			homePageReducer.ShowSetting ();
		});

		taskBtn.onClick.AddListener (() => {
			homePageReducer.ShowTask ();
		});

		vipBtn.onClick.AddListener (() => {
			homePageReducer.ShowVip ();
		});

		// Opening customer service zeroes the unread count directly in the live status and then
		// calls Refresh so the badge can redraw.
		homePage_CustomServiceBtn.onClick.AddListener (() => {
			CustomServicePage.SetActiveFast(true);
			homePageReducer.GetCurrentStatus ().messageCount = 0;
			homePageReducer.Refresh ();
		});

	    // The request runs as a coroutine on GameController rather than on this component, so
	    // disabling this object does not stop it. On success the data is parsed before
	    // ShowActivity starts; on failure only the code is logged.
	    GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/home", GameController.manager.serverToken, data =>
	        {
	            Debug.Log(data.ToJson());
	            homePageReducer.ParseHomeConfigData(data);
	            GameController.manager.StartCoroutine(ShowActivity());
	        }, code =>
	        {
	            Debug.LogError("ERROR: " + code);
	        }, null));

		// After a move to another server, the client walks back to originalIp, and the flag is
		// cleared only in the success callback.
		if (GameController.manager.isInOtherServer) {
            NetworkController.manager.WalkToIp (GameController.manager.originalIp, string.Empty, () => {
                GameController.manager.isInOtherServer = false;
            }, null);


		}

        // Syncs the navigation list with team membership. Example: with four buttons and
        // currentTeam set, teamMatchBtn becomes the fifth entry; outside a team, a fifth entry is
        // removed.
        if (GameController.manager.teamMan.currentTeam != null)
        {
            btns.Add(teamMatchBtn);
        }
        else if (btns.Count == 5)
        {
            btns.RemoveAt(4);
        }
    }



    /// <summary>
    /// Waits for the config flag, then counts the enabled entries in showActivitys and turns each
    /// one on in the reducer except index 2, which is still counted. Example: flags {false, false,
    /// true} give actCount 1 with no ChangeActivityStatus call, so activityGo stays visible; all
    /// false hides it.
    /// </summary>
    IEnumerator ShowActivity()
    {
        yield return  new WaitUntil(() =>
        {
            return homePageReducer.GetCurrentStatus().hasLoadedConfig;
        });
        int actCount = 0;
        for (int i = 0; i < homePageReducer.GetCurrentStatus().showActivitys.Length; ++i)
        {
            if (homePageReducer.GetCurrentStatus().showActivitys[i])
            {
                if(i != 2)
                    homePageReducer.ChangeActivityStatus(true, i);
                actCount++;
            }

        }

        if (actCount == 0)
        {
            activityGo.SetActive(false);
        }
    }


	// Update is called once per frame
	void Update ()
	{
        // KeypadPlus disables the CustomSevice component on the service page.
        if (Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            CustomServicePage.GetComponent<CustomSevice>().enabled = false;
        }
		var currentStatus = homePageReducer.GetCurrentStatus ();
		List<string> deviceList = currentStatus.deviceList;
		// Example: three labels and two devices give names on labels 0 and 1 with their parents
		// shown, while label 2's parent is hidden.
		for (int i = 0; i < deviceTexts.Length; i++) {
			if (i < deviceList.Count) {
				deviceTexts [i].text = deviceList [i];
				deviceTexts [i].transform.parent.gameObject.SetActiveFast (true);
			} else {
				deviceTexts [i].transform.parent.gameObject.SetActiveFast (false);
			}
		}

		// Modes need all info initialised and a connection status of at least TimeSynced, which
		// relies on the ConnectionStatus ordering.
		if (currentStatus.hasAllInfoInit && NetworkController.manager.status >= ConnectionStatus.TimeSynced) {
			// Players who are solo or the team's creator get all four modes; any other team member
			// gets them disabled and the team-match button hidden.
			if (GameController.manager.teamMan.currentTeam == null || (GameController.manager.teamMan.currentTeam != null && GameController.manager.teamMan.currentTeam.createrID == GameController.manager.userInfo.id)) {
				freeRidingBtn.SetInteractable (true);
				trainingBtn.SetInteractable (true);
				roadChallengeBtn.SetInteractable (true);
				fieldRacingBtn.SetInteractable (true);
				fieldDisGo.SetActiveFast(false);
				fieldInnerGo.SetActiveFast(true);
				roadDisGo.SetActiveFast(false);
				roadInnerGo.SetActiveFast(true);
				trainingDisGo.SetActiveFast(false);
				trainingInnerGo.SetActiveFast(true);
				freeRidingDisGo.SetActiveFast(false);
				freeRidingInnerGo.SetActiveFast(true);
				// The team-match button is visible only to a team creator.
				teamMatchBtn.gameObject.SetActiveFast (GameController.manager.teamMan.currentTeam != null);
			} else {
				freeRidingBtn.SetInteractable (false);
				trainingBtn.SetInteractable (false);
				roadChallengeBtn.SetInteractable (false);
				fieldRacingBtn.SetInteractable (false);
				fieldDisGo.SetActiveFast(true);
				fieldInnerGo.SetActiveFast(false);
				roadDisGo.SetActiveFast(true);
				roadInnerGo.SetActiveFast(false);
				trainingDisGo.SetActiveFast(true);
				trainingInnerGo.SetActiveFast(false);
				freeRidingDisGo.SetActiveFast(true);
				freeRidingInnerGo.SetActiveFast(false);
				teamMatchBtn.gameObject.SetActiveFast (false);
			}
		} else {
			// Before initialisation, only interactability is cleared; the Inner and Dis objects
			// keep whatever state they last had.
			freeRidingBtn.SetInteractable (false);
			trainingBtn.SetInteractable (false);
			roadChallengeBtn.SetInteractable (false);
			fieldRacingBtn.SetInteractable (false);
		}


		// Everything below redraws only when the watched status is dirty.
		if (!isDirty) {
			return;
		}

		//设置头像
		try
		{
			EquipResource resource = GameController.manager.equipMan.GetResourceByIdDirect(GameController.manager.userInfo.avatar);
			EquipMan.MakeSureResourceExist(resource);
			avatarImage.sprite = resource.theIcon;
		}
		catch (System.Exception e)
		{
			avatarImage.sprite = null;
		}

		// gameModeHints needs at least four entries, ordered field racing, road challenge,
		// training, free riding.
		fieldRacingHintText.text = currentStatus.gameModeHints[0];
		roadChallengeHintText.text = currentStatus.gameModeHints[1];
		trainingHintText.text = currentStatus.gameModeHints[2];
		freeRidingHintText.text = currentStatus.gameModeHints[3];

		nicknameText.text = currentStatus.nickname;
		titleText.text = currentStatus.titleInUse;

		// A negative vid hides the VIP icon; otherwise a failed icon load only blanks the sprite.
		if (GameController.manager.memberShipInfo.vid < 0) {
			vipIcon.gameObject.SetActiveFast (false);
		} else {

			try
			{
				vipIcon.gameObject.SetActiveFast (true);
				EquipResource resource = GameController.manager.equipMan.GetResourceByIdDirect (GameController.manager.memberShipInfo.icon);
				EquipMan.MakeSureResourceExist(resource);
				vipIcon.sprite = resource.theIcon;
			}
			catch (System.Exception e)
			{
				vipIcon.sprite = null;
			}
		}

		// The level bar and message badge are drawn only after the config has loaded.
		if (currentStatus.hasLoadedConfig) {
			MemberShip.LevelStatus status = GameController.manager.memberShipInfo.CurrentLevelStatus;
			lvText.text = "Lv." + status.level.ToString ();
			expText.text = status.current_exp.ToString () + "/" + status.next_exp.ToString ();
			// Example: prev 100, current 150, next 300 gives 50 / 200 = 0.25; the 1f factor forces
			// float division.
			expImg.fillAmount = (status.current_exp - status.prev_exp) * 1f / (status.next_exp - status.prev_exp);

			messageCountText.text = currentStatus.messageCount > 99 ? "99+" : currentStatus.messageCount.ToString();


			// The badge is hidden at zero. The background follows digit count: 5 uses
			// messageBgs[0], 42 uses [1] and 150 uses [2].
			messageCountGo.SetActive(currentStatus.messageCount != 0);
			foreach (Image messageBg in messageBgs)
			{
				messageBg.gameObject.SetActiveFast(false);
			}

			if (currentStatus.messageCount < 10)
			{
				messageBgs[0].gameObject.SetActiveFast(true);
			}
			else if (currentStatus.messageCount < 100)
			{

				messageBgs[1].gameObject.SetActiveFast(true);
			}
			else
			{
				messageBgs[2].gameObject.SetActiveFast(true);
			}
		}
	    
		taskDot.gameObject.SetActiveFast(currentStatus.task>0);

	}

	

   



    /// <summary>
    /// Becomes the active shortcut target each time it is enabled. If a button was selected, it
    /// re-syncs btns with team membership, clears every HomepageShortcut flag and reselects
    /// selectedBtn, so only one highlight remains.
    /// </summary>
    void OnEnable()
    {
        ShortcutKeyCenter.center.currentInterface = this;
        if (selectedBtn != null)
        {
            if (GameController.manager.teamMan.currentTeam != null && btns.Count == 4)
            {
                btns.Add(teamMatchBtn);
            }
            else if (GameController.manager.teamMan.currentTeam == null && btns.Count == 5)
            {
                btns.RemoveAt(4);
            }
            for (int i = 0; i < btns.Count; i++)
            {
                btns[i].GetComponent<HomepageShortcut>().selected = false;
            }
            selectedBtn.GetComponent<HomepageShortcut>().SelectThisItem();
        }
    }
    /// <summary>
    /// Closes the FTP alert through its panel's close button when its alpha is exactly 1; otherwise
    /// it hides the team-match alert if that is open, and else does nothing.
    /// </summary>
    void IShortcutHandler.EscKeyOnClick()
    {
        if (FTPAlertGo.GetComponent<CanvasGroup>().alpha == 1)
        {
            FTPAlertGo.transform.parent.GetComponent<FTPPanel>().ftpCloseButton.onClick.Invoke();
        }
        else if (createTeamMatchAlert.activeSelf)
        {
            createTeamMatchAlert.SetActive(false);
        }
    }

    void IShortcutHandler.TabKeyOnClick()
    {
    }

    /// <summary>
    /// Invokes the highlighted button, then clears the selection and every highlight flag, so the
    /// next arrow press starts again at fieldRacingBtn.
    /// </summary>
    void IShortcutHandler.EnterKeyOnClick()
    {
        Debug.Log("HomePageEnterKeyDown");
        if (selectedBtn == null)
        {
            Debug.Log("null --- ");
            return;
        }
        selectedBtn.onClick.Invoke();
        selectedBtn = null;
        for (int i = 0; i < btns.Count; i++)
        {
            btns[i].GetComponent<HomepageShortcut>().selected = false;
        }
    }

    /// <summary>
    /// The first press only sets fieldRacingBtn as the selection. Later presses find selectedBtn's
    /// index and highlight the previous or next active button through
    /// HomepageShortcut.SelectThisItem.
    /// </summary>
    void IShortcutHandler.ArrowKeyOnPress(KeyCode key)
    {
        Debug.Log("HomePageArrowKeyDown");
        if (selectedBtn == null)
            selectedBtn = fieldRacingBtn;
        else if (key == KeyCode.LeftArrow || key == KeyCode.UpArrow)
        {
            // idx stays 0 if selectedBtn is not in btns.
            int idx = 0;
            for (int i = 0; i < btns.Count; i++)
            {
                if (btns[i] == selectedBtn)
                {
                    idx = i;
                    break;
                }
            }
            FindBtn(false, idx).GetComponent<HomepageShortcut>().SelectThisItem();
        }
        else if (key == KeyCode.RightArrow || key == KeyCode.DownArrow)
        {
            int idx = 0;
            for (int i = 0; i < btns.Count; i++)
            {
                if (btns[i] == selectedBtn)
                {
                    idx = i;
                    break;
                }
            }
            FindBtn(true, idx).GetComponent<HomepageShortcut>().SelectThisItem();
        }
    }
    void IShortcutHandler.ArrowKeyOnRelease(KeyCode key)
    {
    }
    /// <summary>
    /// Steps cyclically from idx and skips inactive buttons. Going back adds Count − 1 before the
    /// modulo to avoid negatives: idx 0 with five buttons gives 4. btns must be non-empty and hold
    /// at least one active button.
    /// </summary>
    UnityEngine.UI.Button FindBtn(bool next,int idx)
    {
        if (next)
        {
            idx = (idx + 1) % btns.Count;
            while (!btns[idx].gameObject.activeSelf)
                idx = (idx + 1) % btns.Count;
            return btns[idx];
        }
        else
        {
            idx = (idx + btns.Count - 1) % btns.Count;
            while (!btns[idx].gameObject.activeSelf)
                idx = (idx + btns.Count - 1) % btns.Count;
            return btns[idx];
        }
    }
}
