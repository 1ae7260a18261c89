/*
 * Switches the home screen between its child pages according to IndexReducer state, and on start
 * loads the user's home data and picks an initial page. Start fires the home request, wires the
 * device panel callbacks, then chooses a page from the name flag, the first-launch flag and any
 * back-anchor link. The reducer calls made there only reach the screen through Update, which
 * redraws only when the inherited isDirty flag is set. The home response fills subscription and
 * shop state on GameController.manager and may trigger a second shop request. The single live
 * instance is exposed through Instance for other panels.
 */
using System;
using SmartHTTP;
using LitJson;
using Utils;
using UnityEngine;
using UnityEngine.UI;
using ReduxStyleStatus;

//只负责新版本的界面，页面界面切换
public class IndexPageCtrl : UIComponent
{
    /// <summary>
    /// Also reached by ExchangeUI through Instance, to reload events after a match join.
    /// </summary>
    public IndexUI indexUI;
    public DeviceUICtrl deviceUI;
    public OnLineMatchUI onLineMatchUI;
    public EquipmentUI equipUI;
    public RewardUI rewardUI;
    public CompetitionBasicUI competitionUI;
    public WorkoutUI workoutUI;
    /// <summary>
    /// Public, but overwritten in Start from GameStatusManager, so any Inspector value is not used.
    /// </summary>
    public IndexReducer reducer;
    public ChangeNamePanel changeNamePanel;
    public ServiceUI serviceUI;
    public MatchDetailUI matchDetailUI;
    public CashBuyUI CashBuyUI;
    public SceneUI SceneUI;
    public PrefectUserInfoUI prefectUserInfo;
    public RouteMinMap routeMinMap;

    public static IndexPageCtrl Instance;

    void Awake()
    {
        // The first instance to wake is kept; any later one destroys its whole GameObject, not
        // just this component.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    void CheckQualitySetting()
    {
        // Shown only when the check flag is unset, quality is above 0 and SystemInfo reports under
        // 6000 MB of memory. Either callback stops later prompts: one sets quality to 0, which
        // fails the second condition, and the other stores the flag.
        if(PlayerPrefs.GetInt("SystemQualityChecked", 0) == 0 && GameController.manager.settingInfo.graphQuality != 0 &&SystemInfo.systemMemorySize < 6000) {
            GameController.manager.infoConfirmAlert.ShowWithText(
                I18N.manager.GetText("BLS_951"),
                () => {
                    GameController.manager.settingInfo.graphQuality = 0;
                },
                () => {
                    PlayerPrefs.SetInt("SystemQualityChecked", 1);
                },
                I18N.manager.GetText("BLS_952"),
                I18N.manager.GetText("BLS_754"));
        }
    }

    void Start()
    {
        CheckQualitySetting();
        // 刷新体验店权限限制
        GameController.manager.expShopMan = new ExperienceShopMode();

        reducer = GameStatusManager.Inst().GetReducer<IndexReducer>();
        WatchForStatus(reducer.GetCurrentStatus());

        // Started on GameController.manager, so this request and its callback keep running even if
        // this page is destroyed. The nested shop request below runs on this component and stops
        // with it.
        GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(
        NetworkController.manager.HttpReqUrl + "/api/v2/match/home",
        GameController.manager.serverToken,
        (JsonData dt) =>
        {
            try
            {
                // A missing or non-bool flag is swallowed and leaves the profile status unchanged.
                bool needComplete = (bool)dt["need_complete_profile"];
                reducer.SetPerfectUserInfoStatus(needComplete);
            }
            catch (Exception e)
            {

            }

            // Not guarded: if the subscribe block or its expiry is missing, the exception ends
            // this callback here, and the shop checks and button setup below never run.
            long newExpireDate = (long)dt["subscribe"]["expired_at"];
            GameController.manager.subscribeMan.subscribeTime = newExpireDate;

            try
            {
                // A readable distance marks a new user; any failure to read it resets the pair to
                // 0 and false.
                float distance = (float)(float)(dt["subscribe"]["distance"]);
                GameController.manager.subscribeMan.newUserDistance = distance;
                GameController.manager.subscribeMan.isNewUser = true;
            }
            catch (Exception e)
            {
                GameController.manager.subscribeMan.newUserDistance = 0;
                GameController.manager.subscribeMan.isNewUser = false;
            }

            // 如果已经到期 则解绑所有外设
            if (!GameController.manager.subscribeMan.IsDuringSubscribeTime())
            {
                // Checked after subscribeTime is updated above, so the decision uses the fresh
                // expiry.
                BLEBridge.manager.UnlinkAllDevice();
            }

            // 体验店信息检查
            try {
                Debug.LogWarning(dt["shop"].ToJson());
                // If a read fails, the fields not yet read keep the values of the
                // ExperienceShopMode created earlier in Start.
                GameController.manager.expShopMan.isShop = (bool)dt["shop"]["is_shop_user"];
                GameController.manager.expShopMan.expiredAt = (long)dt["shop"]["expired_at"];
            }
            catch (Exception e)
            {
            }

            if(GameController.manager.expShopMan.isShop) { // 如果是体验店模式 则拉取体验店信息
                // The shop-mode choice is stored per user id, and any positive value means on.
                GameController.manager.expShopMan.isShopMode = PlayerPrefs.GetInt("ShopMode" + GameController.manager.userInfo.id, 0) > 0;
                StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/shop/home", GameController.manager.serverToken,
                (JsonData data) => {
                    GameController.manager.expShopMan.createUrl = (string)data["create_match_addr"];
                    GameController.manager.expShopMan.sid = (long)data["sid"];
                    GameController.manager.expShopMan.name = (string)data["name"];
                },
                (long code) => {}));
            }
            // Runs as soon as the shop request has been started, not when it returns, so the
            // buttons are set up before createUrl, sid and name arrive.
            indexUI.SetupExperienceShopBtns();

        },
        (long code) =>
        {
            Debug.Log(code);
        }));

        // Both callbacks close the device panel and go back to Index; only closing also resets
        // revertRiding to noneActivity.
        deviceUI.onClose = () =>
        {
            reducer.SetDeviceStatus(false);
            reducer.SetShowPage(PageType.Index);
            GameController.manager.revertRiding = GameController.manager.noneActivity;
        };

        deviceUI.onNext = () =>
        {
            reducer.SetDeviceStatus(false);
            reducer.SetShowPage(PageType.Index);
        };

        // The name reminder takes priority over the first-launch device page.
        if (GameController.manager.changeNameFlag) //提醒完善姓名
        {
            reducer.SetShowPage(PageType.ChangeName);
        }
        else if (GameController.manager.firstComeIn)
        {
            // 处理从外部链接跳转过来时界面只能显示登录页面的bug
            GameController.manager.backAnchorInfo = null;
            // Clearing backAnchorInfo above makes the anchor routing below skip on first launch;
            // bicycle mode is preset for the device page.
            reducer.SetSportTypePanelStatus(false);
            reducer.SetShowPage(PageType.Device);
            BLEBridge.manager.SetMode(ConnectMode.Bicycle);
        }

        // Runs after the branch above, so a back link can replace the ChangeName page. Anchor
        // types not listed here leave the page as it is.
        if (GameController.manager.backAnchorInfo != null)
        {
            if (GameController.manager.backAnchorInfo.type == MatchType.Competition) //处理某个赛事的链接
            {
                ReduxStyleStatus.GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Competition);
                return;
            }
            if (GameController.manager.backAnchorInfo.type == MatchType.RoadChallenge)
            {
                ReduxStyleStatus.GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.OnLineMatch);
                return;
            }
            if (GameController.manager.backAnchorInfo.type == MatchType.Match || GameController.manager.backAnchorInfo.type == MatchType.TeamWorkout)
            {
                ReduxStyleStatus.GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Index);
                return;
            }
            if (GameController.manager.backAnchorInfo.type == MatchType.Workout)
            {
                if (!GameController.manager.trainingMan.isWorkoutInfoJoin)
                {
                    // If the workout hasn't been joined yet, the workout page opens with its
                    // detail status set to false; once joined, Index is shown instead.
                    ReduxStyleStatus.GameStatusManager.Inst().GetReducer<WorkoutReducer>().SetDetailPageStatus(false, -1, true);
                    ReduxStyleStatus.GameStatusManager.Inst().GetReducer<WorkoutReducer>().SetCatStatus(true);
                    ReduxStyleStatus.GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Workout);
                }else
                {
                    ReduxStyleStatus.GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Index);
                }
                return;
            }
        }
    }

    void Update()
    {
        // Nothing is redrawn until the inherited isDirty flag is set.
        if (!isDirty)
            return;
        IndexStatus status = reducer.GetCurrentStatus();
        // Each page is active only for its own pageType. For example, pageType Workout shows
        // workoutUI and hides the others.
        indexUI.gameObject.SetActiveFast(status.pageType == PageType.Index);
        deviceUI.gameObject.SetActiveFast(status.pageType == PageType.Device);
        onLineMatchUI.gameObject.SetActiveFast(status.pageType == PageType.OnLineMatch);
        equipUI.gameObject.SetActiveFast(status.pageType == PageType.Equip);
        rewardUI.gameObject.SetActiveFast(status.pageType == PageType.Reward);
        changeNamePanel.gameObject.SetActiveFast(status.pageType == PageType.ChangeName);
        competitionUI.gameObject.SetActiveFast(status.pageType == PageType.Competition);
        workoutUI.gameObject.SetActiveFast(status.pageType == PageType.Workout);
        matchDetailUI.gameObject.SetActiveFast(status.pageType == PageType.MatchAndTeamWorkout);
        // The route mini-map is shared by two pages: it shows for both OnLineMatch and
        // MatchAndTeamWorkout.
        routeMinMap.gameObject.SetActiveFast(status.pageType == PageType.OnLineMatch || status.pageType == PageType.MatchAndTeamWorkout);
        // The profile-completion panel follows showPerfectUser rather than the page type, so it
        // can appear over any page.
        prefectUserInfo.gameObject.SetActiveFast(status.showPerfectUser);
    }

    void OnDestroy() {
        // Leaving the page clears cached images and calls SetupHTTPCache with the same home URL
        // that Start requests.
        Util.ClearImageCache();
        SmartHTTP.SmartHTTP.SetupHTTPCache(NetworkController.manager.HttpReqUrl + "/api/v2/match/home");
    }
}
