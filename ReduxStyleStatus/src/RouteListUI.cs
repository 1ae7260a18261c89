/*
 * Drives the leaderboard screen for the route held in SelfExerciseUI.selectedExerItem. It requests
 * ranking pages for the period "month", "year" or "all" and passes each reply to
 * onlineMatchMan.ParseRouteList. It then refreshes the RoadChallengeReducer, and when the
 * component is dirty Update rebuilds the rows from routeRankListInfo. Scrolling to the bottom
 * fetches the next page, keyed by the last row's time, and the requestData flag keeps these
 * requests from overlapping. Each frame the detail panel is filled from the static selectedItem.
 * The start button either starts a solo ride or, after confirmation, downloads the chosen rider's
 * FIT file so the ride can race it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using ReduxStyleStatus;
using UnityEngine.SceneManagement;
using System.IO;

public class RouteListUI : UIComponent
{
    public Button refreshBtn;
    public Animator refreshAnim;
    public Text routeName;
    public RouteListItem routeListItemPrefab;
    public RouteListItem selfItem;
    /// <summary>
    /// Static, so RouteListItem rows can set it on click while this class reads it each frame. It
    /// is cleared on disable, on refresh and when the period changes.
    /// </summary>
    public static RouteListItem selectedItem;
    public Transform routeItemParent;

    public Dropdown dropdown;
    public ScrollRect scrollview;
    public Text flagRankText;
    public Text flagNicknameText;
    public Text flagTimeText;
    public Image flagAvatar;
    public Text flagHeightText;
    public Text flagWeightText;
    public Text flagDeviceText;
    public Text flagWKGText;
    public Button flagStartBtn;
    public Text flagAlertHeightText;
    public Text flagAlertWeightText;
    public Text flagAlertWKGText;
    public Text flagAlertTimeText;
    public Text flagAlertConText;
    public Button challengeAlertBackBtn;
    public GameObject challengeAlert;
    public Button challengeAlertConfirmBtn;

    public Text selfRankText;
    public Text selfNameText;
    public Image selfAvatar;
    public Text selfTimeText;

    /// <summary>
    /// Values for the period query parameter, indexed by the dropdown value. Their order must match
    /// the three option labels (BLS_307, BLS_308, BLS_309) added in Start and OnEnable.
    /// </summary>
    List<string> ops = new List<string>() { "month", "year", "all" };
    /// <summary>
    /// True while a ranking request is in flight. It blocks scroll paging and holds back the
    /// empty-list fallback in Update until the reply arrives.
    /// </summary>
    bool requestData;
    /// <summary>
    /// On the first activation OnEnable runs before Start, so Start builds the dropdown options and
    /// this flag stops OnEnable from building them too. Later enables rebuild them in OnEnable.
    /// </summary>
    bool firstComeIn = true;

    RoadChallengeReducer reducer;
    void OnEnable() {
        ResetUI();
        // Index 0 is "month", which matches the period of the request sent below.
        if (dropdown.options.Count > 0) {
            dropdown.value = 0;
        }
        requestData = true;
        // Loads the first page for the month period. On success it parses the list, puts the self
        // summary row into its no-record state and refreshes the reducer so Update redraws. On
        // failure it only clears the in-flight flag.
        StartCoroutine(
            SmartHTTP.SmartHTTP.GET(
                NetworkController.manager.HttpReqUrl + "/api/v2/match/line/rank/" + SelfExerciseUI.selectedExerItem.info.lid + "?period=month",
                GameController.manager.serverToken,
                (data) =>
                {
                    GameController.manager.onlineMatchMan.ParseRouteList(data);
					EmptyFlagContent();
					requestData = false;
                    GameStatusManager.Inst().GetReducer<RoadChallengeReducer>().Refresh();
                },
                (code) =>
                {
                    requestData = false;
                    Debug.Log("code : " + code + "请求错误");
                },
            null));

        routeName.text = SelfExerciseUI.selectedExerItem.info.name;

         // Rebuilt on every enable after the first, so the labels follow the current I18N texts.
         if (!firstComeIn) {
             List<string> options = new List<string>();
             options.Add(I18N.manager.GetText("BLS_307"));
             options.Add(I18N.manager.GetText("BLS_308"));
             options.Add(I18N.manager.GetText("BLS_309"));
             dropdown.ClearOptions();
             dropdown.AddOptions(options);
         }
         
    }
    
    void Start() {
        // Keeps the reducer whose Refresh is called after each response, and registers this
        // component with its current status.
        reducer = GameStatusManager.Inst().GetReducer<RoadChallengeReducer>();
        WatchForStatus(reducer.GetCurrentStatus());

        refreshBtn.onClick.AddListener(
            () =>
            {
                // Refresh clears the selection and replays the dropdown handler for the current
                // period, which reloads page one.
                selectedItem = null;
                dropdown.onValueChanged.Invoke(dropdown.value);
            }
            );

        flagStartBtn.onClick.AddListener(
            () =>
            {
                Debug.Log(">>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>");
                // A selected row with info means racing a recorded ride and asks for confirmation
                // first. Otherwise, or with no row selected yet, the ride starts at once with no
                // opponent.
                if (selectedItem != null && selectedItem.info != null)
                {
                    challengeAlert.SetActive(true);
                }
                else {
                    // Solo ride: enters a RoadChallenge room on the route's first line and
                    // direction. On success it turns mirror mode off, stores every line id of the
                    // route and loads scene 2.
                    NetworkController.manager.SendEnterRoom(MatchType.RoadChallenge, 6, SelfExerciseUI.selectedExerItem.info.lines[0], SelfExerciseUI.selectedExerItem.info.directions[0], 0, delegate
                    {
                        GameController.manager.onlineMatchMan.isChallengeMirror = false;
                        GameController.manager.predefined_lines = SelfExerciseUI.selectedExerItem.info.lines.ToArray();
                        SceneManager.LoadScene(2);
                    }, null);
                }
            }
            );
        challengeAlertBackBtn.onClick.AddListener(
            () => {
                // Closes the confirmation alert without changing the selection.
                challengeAlert.SetActive(false);
            }
            );

        challengeAlertConfirmBtn.onClick.AddListener(
            () => {
                // The alert only opens while a row with info is selected, and the info check is
                // repeated here at confirm time.
                if (selectedItem.info != null) {
                    GameController.manager.mirrorInfo = selectedItem.info;

                    // The FIT file is saved per user, as persistentDataPath/<user
                    // id>/<Util.mirrorFitName>. The folder is created on first use, so the same
                    // file name is overwritten by each challenge.
                    string savePath = Path.Combine(Application.persistentDataPath, GameController.manager.userInfo.id.ToString());
                    if (!Directory.Exists(savePath))
                    {
                        Directory.CreateDirectory(savePath);
                    }

                    savePath = Path.Combine(savePath, Util.mirrorFitName);
                    GameController.manager.fileDownloading = true;
                    GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"));

                    StartCoroutine(
                        Util.DownLoadFile(
                            selectedItem.info.fitUrl,
                            savePath,
                            () =>
                            {
                                GameController.manager.loadingUI.Hide();
                                GameController.manager.CurMatchType = MatchType.RoadChallenge;
                                GameController.manager.onlineMatchMan.isChallengeMirror = true;
                                GameController.manager.fitDataList.Clear();
                                // Reads the downloaded file with the recorded time converted to
                                // milliseconds (3723.5 s becomes 3723500) and the route distance.
                                // Only after reading finishes does it enter the room and load
                                // scene 2, with isChallengeMirror already set to true.
                                GameController.manager.fitReader.ReadFitSource(
                                    savePath,
                                    (long)(GameController.manager.mirrorInfo.time *1000.0), 
                                    SelfExerciseUI.selectedExerItem.info.distance,
                                    () =>
                                    {
                                        NetworkController.manager.SendEnterRoom(MatchType.RoadChallenge, 6, SelfExerciseUI.selectedExerItem.info.lines[0], SelfExerciseUI.selectedExerItem.info.directions[0], 0, delegate
                                        {
                                            GameController.manager.predefined_lines = SelfExerciseUI.selectedExerItem.info.lines.ToArray();
                                            SceneManager.LoadScene(2);
                                        }, null);
                                    },
                                    null);
                                
                            }, ()=> {
                                // A failed download hides the loading overlay and shows the
                                // BLS_306 alert. Mirror info is left set, but no scene is loaded.
                                GameController.manager.loadingUI.Hide();
                                GameController.manager.infoConfirmAlert.ShowWithText(
                                    I18N.manager.GetText("BLS_306"),
                                    null,
                                    null,
                                    "",
                                    "",
                                    -1,
                                    false,
                                    ""
                                    );
                            })
                        );
                }
            }
            );

        
        // Indices 0 to 2 of these labels line up with the ops entries.
        List<string> options = new List<string>();
        options.Add(I18N.manager.GetText("BLS_307"));
        options.Add(I18N.manager.GetText("BLS_308"));
        options.Add(I18N.manager.GetText("BLS_309"));
        dropdown.ClearOptions();
        dropdown.AddOptions(options);
        dropdown.onValueChanged.AddListener(
            (index) =>
            {
                // Changing the period scrolls back to the top and drops the selection. The reply
                // is passed to ParseRouteList without the second argument, unlike the paging call
                // below.
                scrollview.verticalNormalizedPosition = 1;
                requestData = true;
                selectedItem = null;
                StartCoroutine(
                    SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/line/rank/"+ SelfExerciseUI.selectedExerItem.info.lid + "?period="+ops[index],
                    GameController.manager.serverToken,
                    (data) =>
                    {
                        Debug.Log(data.ToJson());
                        GameController.manager.onlineMatchMan.ParseRouteList(data);
                        requestData = false;
                        EmptyFlagContent();
                        reducer.Refresh();
                    },
                    (code) =>
                    {
                        requestData = false;
                        Debug.Log("code:" + code + "请求错误");
                    },
                    null));

            }
            );

        firstComeIn = false;
        scrollview.onValueChanged.AddListener(
            (value)=> {
                // Paging fires when the view reaches the bottom (y at or below 0), no request is
                // pending and the list already has rows. The next page is requested with score set
                // to the last row's time, and ParseRouteList gets true as its second argument.
                if (value.y <=0 && !requestData&& GameController.manager.onlineMatchMan.routeRankListInfo.Count>0) {
                    requestData = true;
                    
                    StartCoroutine(
                    SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/line/rank/" + SelfExerciseUI.selectedExerItem.info.lid + "?period=" + ops[dropdown.value]
                        + "&score=" + GameController.manager.onlineMatchMan.routeRankListInfo[GameController.manager.onlineMatchMan.routeRankListInfo.Count-1].time.ToString(),
                    GameController.manager.serverToken,
                    (data) =>
                    {
                        Debug.Log(data.ToJson());
                        GameController.manager.onlineMatchMan.ParseRouteList(data,true);
                        reducer.Refresh();
                        requestData = false;
                    },
                    (code) =>
                    {
                        requestData = false;
                        Debug.Log("code:" + code + "请求错误");
                    },
                    null));
                }
            }
            );

    }

    /// <summary>
    /// Fills the detail panel and the confirmation alert from selectedItem, and does nothing while
    /// nothing is selected. A row with info shows that rider's data. A row without info, which is
    /// the self row with no record, shows the current user's profile with placeholder time and
    /// device texts.
    /// </summary>
    void SetSelectedContent() {
        if (selectedItem!=null) {
            var info = selectedItem.info;
            if (info != null)
            {
                flagRankText.text = I18N.manager.GetText("placeFore") + info.rank + I18N.manager.GetText("CombatMiddleMsg2"); ;
                flagNicknameText.text = info.userInfo.nickname;
                flagTimeText.text = ((float)info.time).SecondToStirngWithFormat("h:m:s:c");
                flagTimeText.fontSize = 48;
                flagHeightText.text = info.height.ToString() + Util.GetUnit(I18N.manager.GetText("BLS_36"));
                flagWeightText.text = (info.weight).ToString() + Util.GetUnit(I18N.manager.GetText("BLS_27"));
                flagDeviceText.text = info.device;
                // One decimal place, so a wkg of 3.456 is shown as "3.5" followed by the W/kg
                // unit.
                flagWKGText.text = info.wkg.ToString("0.0")+ Util.GetUnit("W/kg");
                try
                {
                    var banner = GameController.manager.equipMan.GetResourceByIdDirect(info.userInfo.avatar);
                    EquipMan.MakeSureResourceExist(banner);
                    flagAvatar.sprite = banner.theIcon;
                }
                catch
                {
                    flagAvatar.sprite = null;
                }
                
                flagAlertHeightText.text= flagHeightText.text;
                flagAlertWeightText.text = flagWeightText.text;
                flagAlertWKGText.text = flagWKGText.text;
                flagAlertTimeText.text = flagTimeText.text;
                flagAlertConText.text = string.Format(I18N.manager.GetText("BLS_845"), flagNicknameText.text, routeName.text);
                // The start button label depends on whether the selected record belongs to someone
                // else (BLS_310) or to the current user (BLS_311).
                if (info.userInfo.uid!= GameController.manager.userInfo.id)
                {
                    flagStartBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("BLS_310");
                }
                else {
                    flagStartBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("BLS_311");
                }

            }
            else {
                flagRankText.text = "";
                flagNicknameText.text = GameController.manager.userInfo.nickname;
                flagTimeText.text = I18N.manager.GetText("BLS_312");
                // Smaller font, because here the time field holds a text message instead of a
                // time.
                flagTimeText.fontSize = 30;
                flagHeightText.text = GameController.manager.userInfo.height.ToString() + Util.GetUnit(I18N.manager.GetText("BLS_36"));
                flagWeightText.text = (GameController.manager.userInfo.weight ).ToString() + Util.GetUnit(I18N.manager.GetText("BLS_27"));
                flagDeviceText.text = I18N.manager.GetText("BLS_101");
                flagWKGText.text = I18N.manager.GetText("BLS_101");
                flagAvatar.sprite = null;
                try
                {
                    var banner = GameController.manager.equipMan.GetResourceByIdDirect(GameController.manager.userInfo.avatar);
                    EquipMan.MakeSureResourceExist(banner);
                    flagAvatar.sprite = banner.theIcon;
                }
                catch
                {
                    flagAvatar.sprite = null;
                }
                flagStartBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("StartRiding");
                flagAlertHeightText.text = flagHeightText.text;
                flagAlertWeightText.text = flagWeightText.text;
                flagAlertWKGText.text = "";
                flagAlertTimeText.text = "";
                flagAlertConText.text = string.Format(I18N.manager.GetText("BLS_845"), flagNicknameText.text, routeName.text);
            }
        }
    }

    void Update () {
        // Runs every frame before the isDirty check, so a new selection shows at once. Only the
        // row rebuild waits for a status change.
        SetSelectedContent();


        if (!isDirty)
        {
            return;
        }



        // Rows are reused by index, and more are instantiated when the list is longer. For
        // example, 12 existing rows and 10 entries reuse the first 10, and DeleteChildren is then
        // given the count 10.
        RouteListItem[] children = routeItemParent.GetComponentsInChildren<RouteListItem>();
        for (int i = 0; i < GameController.manager.onlineMatchMan.routeRankListInfo.Count; i++)
        {
            RouteListItem child;
            if (i < children.Length)
            {
                child = children[i];
            }
            else
            {
                child = GameObject.Instantiate(routeListItemPrefab);
                child.transform.SetParent(routeItemParent, false);
            }
            child.SetContent(GameController.manager.onlineMatchMan.routeRankListInfo[i]);
        }
        Util.DeleteChildren(routeItemParent, GameController.manager.onlineMatchMan.routeRankListInfo.Count);

        // noSelfInfo becomes true only when selfRouteRankInfo is set. The block at the end runs
        // when it stays false.
        bool noSelfInfo = false;
        if (GameController.manager.onlineMatchMan.selfRouteRankInfo != null)
        {
            selfTimeText.fontSize = 40;
            selfItem.SetContent(GameController.manager.onlineMatchMan.selfRouteRankInfo);
            noSelfInfo = true;
            // With no row clicked, the self row becomes the default selection so the panel shows
            // the user's own record.
            if (selectedItem == null) {
                selectedItem = selfItem;
            }
        }        else {
			EmptyFlagContent();
		}

        // An empty list with no request pending clears the self row and forces it selected, even
        // when a self record exists, so the panel shows the profile view.
        if (GameController.manager.onlineMatchMan.routeRankListInfo.Count == 0 && !requestData) {
            selfItem.SetContent(null);
            selectedItem = selfItem;
        }


        if (!noSelfInfo)
        {
            // Without a self record the self row gets null info, which SetSelectedContent renders
            // as the profile view.
            selfItem.SetContent(null);
            if (selectedItem == null)
            {
                selectedItem = selfItem;
            }
        }
    }
    void EmptyFlagContent() {
        // Puts the self summary row into its no-record state: dashes for the rank, the user's own
        // nickname and avatar, and the BLS_314 text in a smaller font.
        selfRankText.text = "--";
        selfNameText.text = GameController.manager.userInfo.nickname;

        try
        {
            var avatar = GameController.manager.equipMan.GetResourceByIdDirect(GameController.manager.userInfo.avatar);
            EquipMan.MakeSureResourceExist(avatar);
            selfAvatar.sprite = avatar.theIcon;
        }
        catch
        {
            selfAvatar.sprite = null;
        }
        selfTimeText.text = I18N.manager.GetText("BLS_314");
        selfTimeText.fontSize = 26;
    }
    void OnDisable()
    {
        // Clearing the static selection keeps the next enable from starting with a row from the
        // previous visit.
        selectedItem = null;
    }

    /// <summary>
    /// 重置UI
    /// </summary>
    void ResetUI() {
        // Blanks only the detail panel and alert texts; the list and the self row keep their
        // contents until the next rebuild.
        flagRankText.text = "";
        flagNicknameText.text = "";
        flagTimeText.text = "";
        flagHeightText.text = "";
        flagWeightText.text = "";
        flagDeviceText.text ="";
        flagWKGText.text = "";
        flagAvatar.sprite = null;
        flagAlertHeightText.text = "";
        flagAlertWeightText.text = "";
        flagAlertWKGText.text = "";
        flagAlertTimeText.text = "";
        flagAlertConText.text = "";
    }

} //RouteListUI
