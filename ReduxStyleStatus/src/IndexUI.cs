/*
 * Drives the home screen. Start wires the main buttons either to flags in the shared IndexReducer
 * or to direct actions, then loads server configuration and home status over HTTP. Update redraws
 * panels, dots, badges and labels from the reducer's current status, so a flag set by a handler or
 * callback becomes visible only on a frame where isDirty is set. The config request must succeed
 * before the home-status request is sent, and that response in turn triggers the event fetch. A
 * failed config load sets an error flag that Update turns into a timed retry. Event cards are
 * rebuilt whenever a fetch sets freshCard, and the player's outfit follows the recommended or own
 * choice kept in indexDressInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using SmartHTTP;
using Utils;
using ReduxStyleStatus;

public class IndexUI : UIComponent
{
    public Button bikeDeviceBtn, onLineMatchBtn, expShopModeBtn,
                    expPersonalModeBtn, createMatchBtn,
                    avatarBtn, settingBtn, serviceBtn, activeBtn, subscribeBtn, 
                    exchanegBtn, equipBtn, rewardBtn, competitionBtn, workOutBtn, abilityBtn;
    public Text subscribeBtnText;
    public GameObject subscribeExpireIcon, background, devicePanel;
    public Text levelText;
    public Sprite[] sportTypeSps, subMiniSps, rewardBtnSps;
    public Text nameText;
    public Image avatarImage, equipDot, rewardDot, activeDot, subscribeDot, subscribeMiniIcon;
    public AvatarAlert avatarAlert;
    public SportTypeUI sportTypePanel;
    public DeviceTypeUI deviceTypePanel;
    public SportsAbilityUI sportsTestPanel;
    public ActivityUI acticePanel;
    public SettingUI settingUI;
    public QuestionUI questionUI;
    public ChooseFirstBike chooseFirstBike;
    public ChangeNamePanel changeNamePanel;
    public ExchangeUI exchangeUI;
    public Text messageCountText;
    public GameObject warn1Imag, warn2Imag;

    public ScrollRect eventScrollView;
    public Transform eventTransform;
    public EventItem eventItemPrefab;

    private IndexReducer reducer;

    /// <summary>
    /// Filled once in Start by tag. Unity's tag search returns only active objects, so objects with
    /// the IndexUI_Bicycle tag that are inactive at that moment are never switched on by Update.
    /// </summary>
    private GameObject[] indexUI_Bicycle;
    public Button recommendEquipBtn;

    public Button changeEquipBtn;
    public Text recommendEquipBtnText, changeEquipBtnText;
    /// <summary>
    /// Stays true until near the end of Start, and GetEvents does nothing while it is true. Unity
    /// runs OnEnable before Start, so the GetEvents call in OnEnable sends no request on the first
    /// enable.
    /// </summary>
    bool firstIn = true;

    public float timer;
    /// <summary>
    /// Retry state for the config request. Update arms it when the status reports
    /// loadedConfigError, then adds frame time until the retry fires.
    /// </summary>
    float configRetryTimer = 0;
    bool configRetryPending = false;
    // Use this for initialization
    void Start()
    {
        // The loading overlay is hidden in this class only at the end of the home-status callback,
        // so it stays up while a failing config request keeps retrying.
        GameController.manager.loadingUI.ShowWithText("", 0);
        GameController.manager.posAlert.gameObject.SetActive(false);
        GameController.manager.gamePosType = Utils.Util.GamePosType.Index;
        reducer = GameStatusManager.Inst().GetReducer<IndexReducer>();
        indexUI_Bicycle = GameObject.FindGameObjectsWithTag("IndexUI_Bicycle");

        WatchForStatus(reducer.GetCurrentStatus());

        bikeDeviceBtn.onClick.AddListener(() =>
        {
            // The saved mode is stored per user. "--" is the default when nothing is saved, and in
            // that case the sport type panel opens so one can be chosen. A saved value must be an
            // integer, because int.Parse converts it to a ConnectMode and throws otherwise.
            string sportTypeMode = PlayerPrefs.GetString("SportTypeMode" + GameController.manager.userInfo.id, "--");
            if (sportTypeMode != "--")
            {
                reducer.SetShowPage(PageType.Device);
                reducer.SetSportTypePanelStatus(false);
                BLEBridge.manager.SetMode((ConnectMode)int.Parse(sportTypeMode));
            }
            else
            {
                reducer.SetSportTypePanelStatus(true);
            }

        });

        competitionBtn.onClick.AddListener(() =>
        {
            reducer.SetShowPage(PageType.Competition);
        });

        onLineMatchBtn.onClick.AddListener(() =>
        {
            reducer.SetShowPage(PageType.OnLineMatch);
        });

        rewardBtn.onClick.AddListener(() =>
        {
            reducer.SetShowPage(PageType.Reward);
        });

        subscribeBtn.onClick.AddListener(() =>
        {
            GameController.manager.subscribeUI.gameObject.SetActiveFast(true);
            reducer.SetDotStatus(DotType.Subscribe, false);
        });

        workOutBtn.onClick.AddListener(() =>
        {
            reducer.SetShowPage(PageType.Workout);
            GameStatusManager.Inst().GetReducer<WorkoutReducer>().SetDetailPageStatus(false, -1, true);
        });

        abilityBtn.onClick.AddListener(() =>
        {
            GameController.manager.riderLevelAlert.showLevelAlert();
        });

        equipBtn.onClick.AddListener(() =>
        {
            reducer.SetShowPage(PageType.Equip);
            reducer.SetDotStatus(DotType.Equip, false);
            // The click time is stored as a whole-number string of server time. The home-status
            // callback parses it and shows the equip dot only for last_new_equipment newer than
            // this click.
            PlayerPrefs.SetString("eqipLastClickTime" + GameController.manager.userInfo.id,
                NetworkController.manager.GetServerTime(Time.fixedTime).ToString("0"));
        });

        recommendEquipBtn.onClick.AddListener(() =>
        {
            // Sets the static EquipmentUI.equipInfo and then replays equipBtn's click, so the page
            // switch, dot clearing and timestamp run exactly as for a direct click.
            EquipmentUI.equipInfo = new EquipmentInfo();
            EquipmentUI.equipInfo.scene = "normal";
            EquipmentUI.equipInfo.type = "dress";
            equipBtn.onClick.Invoke();
        });

        changeEquipBtn.onClick.AddListener(() =>
        {
            // Toggles between the recommended outfit and the user's own. The status object is
            // changed in place and the same instance is passed to ChangeIndexDressInfo at the end,
            // so Update's button labels follow the new showType.
            if(reducer.GetCurrentStatus().indexDressInfo == null)
            { return; }
            if(reducer.GetCurrentStatus().indexDressInfo.showType == IndexDressShowType.Recommend)
            {
                reducer.GetCurrentStatus().indexDressInfo.showType = IndexDressShowType.Mine;
                PlayerControl.player.ChangeBikes(GameController.manager.userInfo);
                PlayerControl.player.ChangeDress(GameController.manager.userInfo, false);
            }
            else
            {
                // Switching to the recommended outfit needs an equipment id. Without one, the
                // toggle returns and leaves the state unchanged.
                if(reducer.GetCurrentStatus().indexDressInfo.eid == null)
                { return; }
                IndexDressInfo newIndexDressInfo = reducer.GetCurrentStatus().indexDressInfo;
                newIndexDressInfo.showType = IndexDressShowType.Recommend;
                PlayerControl.player.ChangeDress(newIndexDressInfo.eid, newIndexDressInfo.rid, true);
            }
            reducer.ChangeIndexDressInfo(reducer.GetCurrentStatus().indexDressInfo);
        });

        exchanegBtn.onClick.AddListener(() =>
        {
            reducer.SetExchangeUIStatus(true);
        });

        avatarBtn.onClick.AddListener(() =>
        {
            reducer.SetAvatarPanelStatus(true);
        });

        settingBtn.onClick.AddListener(() =>
        {
            reducer.SetSettingStatus(true, false);
        });

        activeBtn.onClick.AddListener(() =>
        {
            reducer.SetActivePanelStatus(true);
        });

        serviceBtn.onClick.AddListener(() =>
        {
            // The user id and a JSON fragment holding the nickname are appended as query
            // parameters. The JSON is URL-escaped so its quotes and any spaces survive in the
            // query.
            Application.OpenURL("https://webchat.7moor.com/wapchat.html?accessId=YOUR_ACCESS_ID&fromUrl=mageneutility&urlTitle=mageneutility&clientId=" + GameController.manager.userInfo.id + "&otherParams=" + WWW.EscapeURL("{\"nickName\":\"" + GameController.manager.userInfo.nickname + "\"}"));
        });

        // Starts the load chain: config first, then home status, then events.
        SendGetConfigRequest();

        // A user with no bicycle entry in equipmentDict gets the first-bike chooser, which also
        // hides the background in Update.
        if (!GameController.manager.userInfo.equipmentDict.ContainsKey("bicycle"))
        {
            reducer.SetSelectFirstBikeStatus(true);
        }
        // From here on GetEvents sends requests. The timer coroutine started below makes the first
        // such request at once.
        firstIn = false;
        GameController.manager.eventManager.selectedInfo = null;

		// Runs on GameController.manager rather than on this component, as the HTTP requests also
		// do.
		GameController.manager.StartCoroutine(RevertRidingConnect());
        GameController.manager.isLimitRecreate = false;
        StartCoroutine(GetEventsTimer());
    }

    /// <summary>
    /// For shop users, the two mode buttons act as a toggle. The personal-mode button shows only in
    /// shop mode and the shop-mode button only in personal mode, while createMatchBtn follows shop
    /// mode. Each switch also swaps the title, hides the exchange button in shop mode and refetches
    /// events, which then carry the shop's sid. Non-shop users get all three buttons hidden.
    /// </summary>
    public void SetupExperienceShopBtns()
    {
        if (GameController.manager.expShopMan.isShop)
        {
            subscribeBtn.gameObject.SetActive(false);

            expPersonalModeBtn.gameObject.SetActive(GameController.manager.expShopMan.isShopMode);
            expShopModeBtn.gameObject.SetActive(!GameController.manager.expShopMan.isShopMode);
            createMatchBtn.gameObject.SetActive(GameController.manager.expShopMan.isShopMode);

            expPersonalModeBtn.onClick.AddListener(() =>
            {
                GameController.manager.expShopMan.isShopMode = false;

                expPersonalModeBtn.gameObject.SetActive(GameController.manager.expShopMan.isShopMode);
                expShopModeBtn.gameObject.SetActive(!GameController.manager.expShopMan.isShopMode);
                createMatchBtn.gameObject.SetActive(GameController.manager.expShopMan.isShopMode);

                expShopText.gameObject.SetActive(false);
                normalActTitle.gameObject.SetActive(true);
                exchanegBtn.gameObject.SetActive(true);

                GetEvents();
            });
            expShopModeBtn.onClick.AddListener(() =>
            {
                GameController.manager.expShopMan.isShopMode = true;

                expPersonalModeBtn.gameObject.SetActive(GameController.manager.expShopMan.isShopMode);
                expShopModeBtn.gameObject.SetActive(!GameController.manager.expShopMan.isShopMode);
                createMatchBtn.gameObject.SetActive(GameController.manager.expShopMan.isShopMode);

                expShopText.gameObject.SetActive(true);
                normalActTitle.gameObject.SetActive(false);
                exchanegBtn.gameObject.SetActive(false);

                GetEvents();
            });
            createMatchBtn.onClick.AddListener(() =>
            {
                Application.OpenURL(GameController.manager.expShopMan.createUrl);
            });
        }
        else
        {
            expPersonalModeBtn.gameObject.SetActive(false);
            expShopModeBtn.gameObject.SetActive(false);
            createMatchBtn.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Waits for revertRiding, which the home-status callback sets on first arrival only when there
	/// are no activities, and clears it at once. It then hands DelayExecute a restore action
	/// together with a condition requiring the config to be loaded and the device panel to be
	/// hidden.
	/// </summary>
	IEnumerator RevertRidingConnect()
	{
		// wait util get config of server
		yield return new WaitUntil (() => GameController.manager.revertRiding);
		GameController.manager.revertRiding = false;

        // delay and execute
        Utils.Util.DelayExecute(new Utils.Util.NoneParamFunction(() =>
        {
            LanveviaSTManager otm = new LanveviaSTManager();
            otm.TryToRestoreRecordInIndex();
        }), () => 
        {
            IndexStatus currentStatus = reducer.GetCurrentStatus();
            return currentStatus.hasLoadedConfig && !currentStatus.showDevice;
        });
	}

    /// <summary>
    /// The status flags move through three states. They are (false, false) when the request starts
    /// and (true, false) once parsing finishes. They become (false, true) on a network error or on
    /// any exception while parsing, which Update turns into a retry. The home request is sent only
    /// after a successful parse.
    /// </summary>
    private void SendGetConfigRequest()
    {
        reducer.SetLoadedConfigStatus(false, false);

        GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/boot/config", GameController.manager.serverToken, (JsonData data) => {
            try
            {
                Debug.Log(data.ToJson());

                // Copies each speedWkgLimit element into the existing power_limit_stand array by
                // index. The array is not resized here.
                int limitCount = data["speedWkgLimit"].Count;
                for (int i = 0; i < limitCount; i++)
                {
                    Utils.Util.power_limit_stand[i] = (float)data["speedWkgLimit"][i];
                }

                //breakWind
                JsonData gtData = data["breakWind"];
                limitCount = gtData.Count;
                // Copies exactly the first 15 breakWind values into winds_para.
                for (int i = 0; i < 15; i++)
                { Utils.Util.winds_para[i]  = (float)gtData[i]; }

                GameController.manager.SetWeightChangeLimit((int)data["limit"]["weight"]);
                LimitChecker.setWKGLimit(data["wkgLimit"]);

                //experience_levels
                gtData = data["level"];
                limitCount = gtData.Count;

                // The level table is rebuilt from scratch with 0 in front. For example, end_EXP
                // values 100 and 300 give the list [0, 100, 300].
                GameController.manager.memberShipInfo.experience_levels.Clear();
                GameController.manager.memberShipInfo.experience_levels.Add(0);
                for (int i = 0; i < limitCount; i++)
                {
                    GameController.manager.memberShipInfo.experience_levels.Add((int)gtData[i]["end_EXP"]);
                }

                //vip_levels
                gtData = data["vip"];
                limitCount = gtData.Count;

                GameController.manager.memberShipInfo.vip_levels.Clear();
                for (int i = 0; i < limitCount; i++)
                {
                    // Keyed by vid, with the name and icon stored together as a pair.
                    GameController.manager.memberShipInfo.vip_levels.Add((int)gtData[i]["vid"], new KeyValuePair<string, string>((string)gtData[i]["name"], (string)gtData[i]["icon"]));
                }

                //team_workout_quota
                gtData = data["team_workout_quota"];
                GameController.manager.trainingMan.ParseTeamWorkoutParams(gtData);

                foreach (string resourceName in data["equipment"].Keys)
                {
                    GameController.manager.equipMan.ParseLocalEquip(resourceName, data["equipment"][resourceName]);
                }

                // Marked as loaded before the home request is sent. This lets
                // RevertRidingConnect's condition and Update's level label proceed even if the
                // home request later fails.
                reducer.SetLoadedConfigStatus(true, false);

                // This callback runs later, outside the surrounding try. An exception while
                // reading home status therefore does not set the config error flag, and a failed
                // request is only logged.
                GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/home", GameController.manager.serverToken, (JsonData dt) =>
                {
                    Debug.Log(dt.ToJson());
                    // A missing stored click time counts as 0, so a user who never opened the
                    // equip page sees the dot for any positive last_new_equipment.
                    reducer.SetDotStatus(DotType.Equip, (long)dt["status"]["last_new_equipment"] > long.Parse(PlayerPrefs.GetString("eqipLastClickTime" + GameController.manager.userInfo.id, "0")));

                    bool anyNewActive = false;

                    JsonData activities = dt["activities"];
                    GameController.manager.noneActivity = activities.Count <= 0;
                    // Each activity id is looked up under a per-user key, and any stored value
                    // other than "--" marks it as seen. An unseen id sets its activeDotDic entry
                    // and, through anyNewActive, the activity dot.
                    for (int i = 0; i < activities.Count; i++)
                    {
                        string actId = (string)activities[i];
                        if (!PlayerPrefs.GetString("ActiveId" + actId + "_" + GameController.manager.userInfo.id, "--").Equals("--"))
                        {
                            GameController.manager.activeDotDic["ActiveId" + actId + "_" + GameController.manager.userInfo.id] = false;
                        }
                        else
                        {
                            anyNewActive = true;
                            GameController.manager.activeDotDic["ActiveId" + actId + "_" + GameController.manager.userInfo.id] = true;
                        }
                    }

                    // Only on the first arrival: the activity panel opens when activities exist.
                    // Otherwise revertRiding is set so RevertRidingConnect can continue; with
                    // activities present it stays unset here.
                    if (GameController.manager.firstComeIn)
                    {
                        acticePanel.firstComeIn = true;
                        reducer.SetActivePanelStatus(activities.Count > 0);
                        GameController.manager.revertRiding = (activities.Count <= 0);
                    }

                    GameController.manager.firstComeIn = false;
                    activeBtn.gameObject.SetActiveFast(activities.Count != 0 );

                    reducer.SetDotStatus(DotType.Activity, anyNewActive);
                    reducer.SetDotStatus(DotType.Reward, (long)dt["status"]["have_gold_award"] > 0);
                    reducer.SetDotStatus(DotType.Shop, (long)dt["status"]["last_new_goods"] > long.Parse(PlayerPrefs.GetString("shopLastClickTime" + GameController.manager.userInfo.id, "0")));

                    reducer.SetActivityStatus((bool)dt["is_award_activity"]);
                    // bind
                    try
                    {
                        // Each binding's partner is trimmed and lower-cased, and the entry is
                        // appended to bindingInfoList. A malformed entry stops the loop there and
                        // is only logged, while entries already added are kept.
                        JsonData gtBind = dt["binding"];
                        for (int i = 0; i < gtBind.Count; i++)
                        {
                            BindingInfo bind = new BindingInfo();
                            bind.partner = ((string)gtBind[i]["partner"]).Trim().ToLower();
                            bind.bindingTime = (long)gtBind[i]["bind_at"];
                            GameController.manager.subscribeMan.bindingInfoList.Add(bind);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Debug.Log(ex.ToString());
                    }

                    long expiredAt = (long)dt["subscribe"]["expired_at"];
                    GameController.manager.subscribeMan.subscribeTime = expiredAt;

                    try
                    {
                        // A readable distance marks a new user. If reading it fails for any
                        // reason, the distance becomes 0 and the user is treated as not new; a
                        // distance of 0 still passes Update's under-100 check for the Expire
                        // countdown.
                        float dis = (float)dt["subscribe"]["distance"];
                        GameController.manager.subscribeMan.newUserDistance = dis;
                        GameController.manager.subscribeMan.isNewUser = true;
                    }
                    catch (System.Exception)
                    {
                        GameController.manager.subscribeMan.newUserDistance = 0;
                        GameController.manager.subscribeMan.isNewUser = false;
                    }

                    // Outside the subscription period, all BLE devices are unlinked.
                    if (!GameController.manager.subscribeMan.IsDuringSubscribeTime())
                    {
                        BLEBridge.manager.UnlinkAllDevice();
                    }

                    System.Collections.IDictionary jdt = dt;
                    // firstShowInfoDress is a one-time switch. The first home response decides the
                    // outfit from the "dress" object, and later responses only re-apply the choice
                    // already held in the reducer.
                    if (GameController.manager.firstShowInfoDress)
                    {
                        GameController.manager.firstShowInfoDress = false;
                        if (jdt.Contains("dress"))
                        {
                            JsonData dressJson = dt["dress"];
                            IndexDressInfo indexDress = new IndexDressInfo();

                            // If eid, rid or name cannot be read as strings, the catch switches to
                            // Mine and shows the user's own dress when one exists.
                            try
                            {
                                indexDress.eid = (string)dressJson["eid"];
                                indexDress.rid = (string)dressJson["rid"];
                                indexDress.name = (string)dressJson["name"];
                                indexDress.showType = IndexDressShowType.Recommend;
                                PlayerControl.player.ChangeDress(indexDress.eid, indexDress.rid, true);
                            }
                            catch
                            {
                                indexDress.showType = IndexDressShowType.Mine;
                                if(GameController.manager.userInfo.dressInfo != null)
                                {
                                    PlayerControl.player.ChangeDress(GameController.manager.userInfo, false);
                                }
                            }

                            // A missing or unreadable current value becomes an empty string.
                            try
                            {
                                indexDress.current = (string)dressJson["current"];
                            }
                            catch (System.Exception)
                            {
                                indexDress.current = "";
                            }
                            reducer.ChangeIndexDressInfo(indexDress);
                        }
                        else
                        {
                            reducer.ChangeIndexDressInfo(null);
                        }
                        Debug.Log("firstShowInfoDress");
                    }
                    else
                    {
                        IndexDressInfo currentDressInfo = reducer.GetCurrentStatus().indexDressInfo;
                        if(currentDressInfo != null)
                        {
                            if (currentDressInfo.showType == IndexDressShowType.Recommend)
                            {
                                PlayerControl.player.ChangeDress(currentDressInfo.eid, currentDressInfo.rid, true);
                            }
                            else
                            {
                                PlayerControl.player.ChangeBikes(GameController.manager.userInfo);
                                PlayerControl.player.ChangeDress(GameController.manager.userInfo, false);
                            }
                        }
                    }

                    // The overlay is hidden and events are fetched only when the home callback
                    // gets this far without an exception.
                    GameController.manager.loadingUI.Hide();
                    GetEvents();
                }, (long code) => {
                    Debug.Log(code);
                }));
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                // Setting the error flag makes Update send the config request again after 5
                // seconds, for as long as the request keeps failing.
                reducer.SetLoadedConfigStatus(false, true);
            }
        }, (long code) => {
            Debug.Log(code);
            reducer.SetLoadedConfigStatus(false, true);
        }));
    }

    /// <summary>
    /// Fetches events immediately and then every 60 seconds of unscaled time, so setting
    /// Time.timeScale to zero does not pause it.
    /// </summary>
    IEnumerator GetEventsTimer()
    {
        while (true)
        {
            GetEvents();
            yield return new WaitForSecondsRealtime(60);
        }
    }

    public Text expShopText;
    public Image normalActTitle;

    void Update()
    {
        bikeDeviceBtn.gameObject.SetActiveFast(true);

        // A failed config load is requested again after 5 seconds.
        if (configRetryPending)
        {
            configRetryTimer += Time.deltaTime;
            if (configRetryTimer > 5f)
            {
                configRetryPending = false;
                SendGetConfigRequest();
            }
        }

        // The retry check above runs every frame. Everything below runs only while isDirty is set.
        if (!isDirty) { return; }
        long sNow = NetworkController.manager.GetServerTime(Time.fixedTime);
        // subscribeTime is multiplied by 1000 before the server time is subtracted. At or below
        // zero the state is Common. Below 864000000 with a new-user distance under 100, the state
        // is Expire and the countdown uses integer math: 432000000 remaining gives 5, and anything
        // under 86400000 gives 0.
        long remainTime = (GameController.manager.subscribeMan.subscribeTime * 1000) - sNow;
        if (remainTime <= 0)
        {
            GameStatusManager.Inst().GetReducer<IndexReducer>().SetSubscribeSate(SubscribeState.Common);
        }
        else if (remainTime < 864000000 && GameController.manager.subscribeMan.newUserDistance < 100)
        {
            GameStatusManager.Inst().GetReducer<IndexReducer>().SetSubscribeSate(SubscribeState.Expire);
            subscribeBtnText.text = string.Format(I18N.manager.GetText("RemainSubscribeTime"), remainTime * 10 / 864000000);
        }
        else
        {
            GameStatusManager.Inst().GetReducer<IndexReducer>().SetSubscribeSate(SubscribeState.Subscribe);
        }


        // Panel visibility mirrors the status flags on each dirty frame. To open or close a panel,
        // set its flag through the reducer, because a direct toggle of the object is overwritten
        // here.
        IndexStatus curStatus = reducer.GetCurrentStatus();

        avatarAlert.gameObject.SetActiveFast(curStatus.showAvatar);
        devicePanel.gameObject.SetActiveFast(curStatus.showDevice);
        sportTypePanel.gameObject.SetActiveFast(curStatus.showSportType);
        deviceTypePanel.gameObject.SetActiveFast(curStatus.showDeviceType);
        sportsTestPanel.gameObject.SetActiveFast(curStatus.showSportsAbilityUI);
        acticePanel.gameObject.SetActiveFast(curStatus.showActive);
        exchangeUI.gameObject.SetActiveFast(curStatus.showExchange);
        // The background is hidden while the sport-type panel or the first-bike chooser is
        // showing.
        background.gameObject.SetActiveFast(!curStatus.showSportType && !curStatus.showSelectFirstBike);
        settingUI.gameObject.SetActiveFast(curStatus.showSetting);
        questionUI.gameObject.SetActiveFast(curStatus.showQuestionUI);
        chooseFirstBike.gameObject.SetActiveFast(curStatus.showSelectFirstBike);
        equipDot.gameObject.SetActiveFast(curStatus.newEquip);
        rewardDot.gameObject.SetActiveFast(curStatus.newGoldAward);
        activeDot.gameObject.SetActiveFast(curStatus.newActive);
        subscribeDot.gameObject.SetActiveFast(curStatus.newRece);

        // The count defaults to -1 when nothing is stored, which hides the counter and both
        // warning images. Counts 1 to 9 show warn1 and 10 or more show warn2. Above 99 the text
        // reads "99+".
        int messageCount = PlayerPrefs.GetInt("messageCount" + GameController.manager.userInfo.id, -1);
        messageCountText.text = messageCount > 99 ? "99+" : messageCount + "";

        messageCountText.gameObject.SetActiveFast(messageCount > 0);
        warn1Imag.gameObject.SetActiveFast(messageCount < 10 && messageCount > 0);
        warn2Imag.gameObject.SetActiveFast(messageCount >= 10);

        // rewardBtnSps needs at least two sprites: index 1 is used during an award activity and
        // index 0 otherwise. subMiniSps likewise uses index 1 for Expire.
        rewardBtn.GetComponent<Image>().sprite = curStatus.isAwardActivity ? rewardBtnSps[1] : rewardBtnSps[0];

        subscribeMiniIcon.gameObject.SetActiveFast(curStatus.subscribeState != SubscribeState.Common);
        subscribeMiniIcon.sprite = curStatus.subscribeState == SubscribeState.Expire ? subMiniSps[1] : subMiniSps[0];
        subscribeExpireIcon.SetActiveFast(curStatus.subscribeState == SubscribeState.Expire);
        foreach (GameObject go in indexUI_Bicycle)
        {
            go.SetActive(true);
        }
        
        equipBtn.gameObject.SetActiveFast(true);
        activeBtn.gameObject.SetActiveFast(true);
        rewardBtn.gameObject.SetActiveFast(true);

        // Resets the error flag to (false, false) at once, so each reported failure arms the retry
        // only once.
        if (curStatus.loadedConfigError)
        {
            reducer.SetLoadedConfigStatus(false, false);
            configRetryTimer = 0;
            configRetryPending = true;
        }

        // freshCard is cleared directly on the status object rather than through the reducer, so
        // the cards are rebuilt once per fetch that sets it.
        if (curStatus.freshCard)
        {
            curStatus.freshCard = false;
            InitEventItems();
        }

        if (curStatus.hasLoadedConfig)
        {
            levelText.text = "LV" + GameController.manager.memberShipInfo.CurrentLevelStatus.level;
        }

        // In Recommend mode, the recommend button shows the recommended outfit's name. In Mine
        // mode, it shows current only when the user's dressInfo exists and is visible. In every
        // other case, including no dress info at all, it shows the GKC_843 text. The toggle button
        // shows GKC_841 in Recommend mode and GKC_842 otherwise.
        if(curStatus.indexDressInfo != null)
        {
            string dressBtnChangeStr = I18N.manager.GetText("GKC_843");
            if(curStatus.indexDressInfo.showType == IndexDressShowType.Recommend)
            {
                dressBtnChangeStr = curStatus.indexDressInfo.name;
            }
            else
            {
                if (curStatus.indexDressInfo.current != null && GameController.manager.userInfo.dressInfo != null && 
                    GameController.manager.userInfo.dressInfo.visible)
                {
                    
                    dressBtnChangeStr = curStatus.indexDressInfo.current;
                }
            }
            recommendEquipBtnText.text = dressBtnChangeStr;
            changeEquipBtnText.text = curStatus.indexDressInfo.showType == IndexDressShowType.Recommend ? I18N.manager.GetText("GKC_841") : I18N.manager.GetText("GKC_842");
        }
        else
        {
            recommendEquipBtnText.text = I18N.manager.GetText("GKC_843");
            changeEquipBtnText.text = I18N.manager.GetText("GKC_842");
        }

        nameText.text = GameController.manager.userInfo.nickname;
        // Any exception while finding or loading the avatar resource clears the sprite, so it
        // never escapes from Update.
        try
        {
            EquipResource er = GameController.manager.equipMan.GetResourceByIdDirect(GameController.manager.userInfo.avatar);
            EquipMan.MakeSureResourceExist(er);
            avatarImage.sprite = er.theIcon;
        }
        catch
        {
            avatarImage.sprite = null;
        }
    }

    /// <summary>
    /// Rebuilds the event strip. It removes the existing children, adds plan workout cards unless
    /// the shop is in shop mode, then adds one card per eventDict entry and passes the running
    /// index to SetContent. When backAnchorInfo is a team workout, workout or match, the card whose
    /// id matches it is clicked.
    /// </summary>
    void InitEventItems()
    {
        Utils.Util.DeleteChildren(eventTransform, 0);

        string clickEventId = "";
        if(GameController.manager.backAnchorInfo != null)
        {
            if(GameController.manager.backAnchorInfo.type == MatchType.TeamWorkout ||
                GameController.manager.backAnchorInfo.type == MatchType.Workout ||
                GameController.manager.backAnchorInfo.type == MatchType.Match)
            {
                clickEventId = GameController.manager.backAnchorInfo.GetId();
            }
        }

        if (!GameController.manager.expShopMan.isShop || !GameController.manager.expShopMan.isShopMode)
        {
            for (int i = 0; i < GameController.manager.trainingMan.planWorkoutInfos.Count; i++)
            {
                EventItem item = Instantiate<EventItem>(eventItemPrefab, eventTransform, false);
                PlanWorkoutInfo workoutInfo = GameController.manager.trainingMan.planWorkoutInfos[i];
                item.SetPlanWorkoutContent(workoutInfo);

                if (GameController.manager.backAnchorInfo != null)
                {
                    if (clickEventId == workoutInfo.wid.ToString())
                    {
                        item.ClickSelf();
                    }
                }
            }
        }

        for (int i = 0; i < GameController.manager.eventManager.eventDict.Keys.Count; i++)
        {
            EventItem item = Instantiate<EventItem>(eventItemPrefab, eventTransform, false);
            EventInfo info = GameController.manager.eventManager.eventDict[GameController.manager.eventManager.eventDict.Keys.ToList()[i]];
            item.SetContent(info, i);

            if (GameController.manager.backAnchorInfo != null)
            {
                if (clickEventId == info.eid.ToString())
                {
                    item.ClickSelf();
                }
            }
        }
    }

    /// <summary>
    /// Waits the given number of end-of-frames before reading the widths. The target offset is 10
    /// plus 310 per item, divided by how much wider the content is than the viewport. For example,
    /// 2 items give 630, and with 2000-wide content in a 1000-wide view that is 0.63.
    /// </summary>
    IEnumerator eventScrollFuc(int scrollItemCount, int frames)
	{
		for(int i = 0; i < frames; i++)
		{
			yield return new WaitForEndOfFrame();
		}

        float targetNormalizedX = 10 + scrollItemCount * 310;
        float difDis = eventTransform.GetComponent<RectTransform>().rect.width - eventScrollView.GetComponent<RectTransform>().rect.width;
        eventScrollView.horizontalNormalizedPosition = targetNormalizedX / difDis;
	}
    
    /// <summary>
    /// Adds the shop's sid only when the user is a shop in shop mode. A successful fetch parses the
    /// events and sets freshCard, so Update rebuilds the cards, and the optional callback then
    /// runs. Apart from the request, the camera switches to the index view and the outfit is
    /// re-applied. The recommended outfit is used only for Recommend mode with a non-empty rid;
    /// otherwise the user's own bikes and dress are used.
    /// </summary>
    public void GetEvents(Utils.Util.NoneParamFunction callBack = null)
    {
        if (!firstIn)
        {
            string urlStr = "";
            urlStr = NetworkController.manager.HttpReqUrl + "/api/v2/match/events";

            if (GameController.manager.expShopMan.isShop && GameController.manager.expShopMan.isShopMode)
            {
                urlStr = urlStr + "?sid=" + GameController.manager.expShopMan.sid;
            }

            GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(urlStr, GameController.manager.serverToken, (JsonData _dt) =>
            {
                Debug.Log(_dt.ToJson());
                GameController.manager.eventManager.ParseEvents(_dt);
                reducer.FreshCardStatus(true);
                if (callBack != null)
                {
                    callBack();
                }
            }, (long code) =>
            {

                Debug.Log("code : " + code);
            }));
            IndexPageCtrl.Instance.SceneUI.ChangeCameraToIndex();

            var dressInfo = GameStatusManager.Inst().GetReducer<IndexReducer>().GetCurrentStatus().indexDressInfo;
            if (dressInfo != null && dressInfo.rid != null && dressInfo.rid != "")
            {
                if (dressInfo.showType == IndexDressShowType.Recommend)
                {
                    PlayerControl.player.ChangeDress(dressInfo.eid, dressInfo.rid, true);
                }
                else
                {
                    PlayerControl.player.ChangeBikes(GameController.manager.userInfo);
                    PlayerControl.player.ChangeDress(GameController.manager.userInfo, false);
                }
            }
            else
            {
                PlayerControl.player.ChangeBikes(GameController.manager.userInfo);
                PlayerControl.player.ChangeDress(GameController.manager.userInfo, false);
            }
        }
    }

    /// <summary>
    /// Uses the same pattern for plan workouts: it parses them into trainingMan and sets freshCard
    /// so Update rebuilds the strip. There is no firstIn check, so it sends a request even on the
    /// first enable.
    /// </summary>
    public void GetEventsPlan(Utils.Util.NoneParamFunction callBack = null)
    {
        string urlStr = NetworkController.manager.HttpReqUrl + "/api/v2/match/events/plan";
        GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(urlStr, GameController.manager.serverToken, (JsonData _dt) =>
        {
            Debug.Log(_dt.ToJson());
            GameController.manager.trainingMan.ParseAllPlanWorkout(_dt);
            reducer.FreshCardStatus(true);
            if (callBack != null)
            {
                callBack();
            }
        }, (long code) =>
        {

            Debug.Log("code : " + code);
        }));
    }

    /// <summary>
    /// Each enable refreshes plans and events. On the first enable only the plan request goes out,
    /// because firstIn is still true.
    /// </summary>
    void OnEnable()
    {
        GetEventsPlan();
        GetEvents();
    }

    void OnDisable()
    {
        IndexPageCtrl.Instance.SceneUI.RestoreIndexTransform();
    }
}
