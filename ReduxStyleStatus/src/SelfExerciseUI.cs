/*
 * Route selection screen. OnEnable fetches the route list and refreshes the reducer, so the dirty
 * Update pass builds one SelfExerItem per route and selects the first. Each frame Update checks
 * whether the selected card's info differs from prevInfo. If it does, it fetches that route's
 * details, records the user's own rank as selfRouteRankInfo, fills in lines and directions, and
 * draws the map and the elevation chart. The start button enters a RoadChallenge room on the first
 * line once lines exist.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ReduxStyleStatus;
using UnityEngine.SceneManagement;
using Utils;
using LitJson;

public class SelfExerciseUI : UIComponent
{
    public Button exerciseBackBtn;
    public Transform exerItemListContent;
    public SelfExerItem selfExerItem;
    /// <summary>
    /// Static, so SelfExerItem cards set it on click and RouteListUI reads the route from it.
    /// </summary>
    public static SelfExerItem selectedExerItem;

    public Text desText;
    public Text nameText;
    public Text disText;
    public Text climbText;
    public Text rankText;
    public Text timeText;
    public RouteMinMap mapController;
    public Button startBtn;
    public Transform elevationTransform;
    public Image imagePrefab;

    /// <summary>
    /// The map painting coroutine; it is stopped before a new one starts and before scene 2 loads.
    /// </summary>
    Coroutine paintCoroutine;
    /// <summary>
    /// The info whose details were last requested, compared by reference to spot a new selection.
    /// </summary>
    SelfExerInfo prevInfo;
    public Sprite[] sprite;
    public GameObject contentGo;
    void OnEnable()
    {
        // The content stays hidden until the list arrives. Resetting the selection and prevInfo
        // makes the first card trigger a fresh detail request.
        contentGo.SetActiveFast(false);
        prevInfo = null;
        selectedExerItem = null;
        StartCoroutine(
           SmartHTTP.SmartHTTP.GET(
               NetworkController.manager.HttpReqUrl + "/api/v2/match/line",
               GameController.manager.serverToken,
               (data) =>
               {
                   contentGo.SetActiveFast(true);
                   GameController.manager.onlineMatchMan.ParseSelfExerItemList(data);
                   GameStatusManager.Inst().GetReducer<RoadChallengeReducer>().Refresh();
               },
               (code) =>
               {
                   Debug.Log("code:" + code);
                   GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_90"), 3f);
               },
               null));
    }
	
	void Start () {
        RoadChallengeReducer reducer = GameStatusManager.Inst().GetReducer<RoadChallengeReducer>();
        WatchForStatus(reducer.GetCurrentStatus());
        
        exerciseBackBtn.onClick.AddListener(
            () =>
            {
                GameController.manager.backAnchorInfo = null;
                GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Index);
            }
            );

        startBtn.onClick.AddListener(
            () => {
                // lines is filled in by the detail response, so with no selection or no lines the
                // click does nothing.
                if (selectedExerItem == null || selectedExerItem.info.lines == null || selectedExerItem.info.lines.Count == 0)
                {
                    return;
                }

                NetworkController.manager.SendEnterRoom(MatchType.RoadChallenge, 6, selectedExerItem.info.lines[0], selectedExerItem.info.directions[0], 0, delegate
                {
                    GameController.manager.onlineMatchMan.isChallengeMirror = false;
                    GameController.manager.predefined_lines = selectedExerItem.info.lines.ToArray();
                    if (paintCoroutine != null)
                    {
                        StopCoroutine(paintCoroutine);
                    }
                    SceneManager.LoadScene(2);
                }, delegate
                {
                    startBtn.interactable = true;
                });
                // Disabled while entering the room; the failure callback enables it again.
                startBtn.interactable = false;
            }
            );
    }


	void Update () {
        // The object casts force a reference comparison, so only a different info instance
        // triggers a new detail request.
        if (selectedExerItem != null && (object)selectedExerItem.info != prevInfo)
        {
            if (paintCoroutine != null)
            {
                StopCoroutine(paintCoroutine);
            }

            GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"));
            // Captured so the callback can tell whether its reply is still for the current
            // selection.
            SelfExerItem requestedItem = selectedExerItem;
            SelfExerInfo requestedInfo = selectedExerItem.info;

            StartCoroutine(
            SmartHTTP.SmartHTTP.GET(
                NetworkController.manager.HttpReqUrl + "/api/v2/match/line/" + selectedExerItem.info.lid,
                GameController.manager.serverToken,
                (data) =>
                {
                    Debug.Log(data.ToJson());
                    // Drops a reply that is no longer current, such as when another card was
                    // selected after the request went out.
                    if (selectedExerItem != requestedItem || (object)requestedInfo != prevInfo)
                    {
                        return;
                    }
                    GameController.manager.loadingUI.Hide();

                    string intro = (string)data["intro"];
                    int rank = (int)data["rankInfo"]["rank"];
                    float time = (float)data["rankInfo"]["time"];
                    // Rank 0 means the user has no record on this route. selfRouteRankInfo is then
                    // null, and RouteListUI shows its placeholder self row.
                    if (rank == 0)
                    {
                        GameController.manager.onlineMatchMan.selfRouteRankInfo = null;
                    }
                    else
                    {
                        JsonData jsonData = data["rankInfo"];
                        RouteListInfo routeListInfo = new RouteListInfo();
                        routeListInfo.rank = (int)jsonData["rank"];
                        routeListInfo.time = (double)jsonData["time"];
                        routeListInfo.height = (float)jsonData["height"];
                        routeListInfo.weight = (float)jsonData["weight"];
                        routeListInfo.wkg = (double)jsonData["wkg"];
                        routeListInfo.device = (string)jsonData["device"];
                        routeListInfo.fitUrl = (string)jsonData["fitUrl"];
                        routeListInfo.userInfo = new OnlineMatchUserInfo();
                        // The self record uses the current user's own profile, since the reply
                        // carries only ride data.
                        routeListInfo.userInfo.uid = GameController.manager.userInfo.id;
                        routeListInfo.userInfo.nickname = GameController.manager.userInfo.nickname;
                        routeListInfo.userInfo.avatar = GameController.manager.userInfo.avatar;
                        routeListInfo.userInfo.experience = GameController.manager.userInfo.experience;
                        GameController.manager.onlineMatchMan.selfRouteRankInfo = routeListInfo;
                    }

                    desText.text = intro;
                    nameText.text = selectedExerItem.exerName;
                    disText.text = selectedExerItem.exerDis;
                    climbText.text = selectedExerItem.exerEleva;
                    if (rank > 0)
                    {
                        rankText.text = I18N.manager.GetText("placeFore") + rank + I18N.manager.GetText("CombatMiddleMsg2");
                        rankText.fontSize = 32;
                    }
                    else
                    {
                        rankText.text = I18N.manager.GetText("BLS_314");
                        rankText.fontSize = 20;
                    }
                    // A time of 0 is shown as "--". The formatting leaves out the hundredths that
                    // the leaderboard shows.
                    if (!Mathf.Approximately(time, 0))
                    {
                        timeText.text = time.SecondToStirngWithFormat("h:m:s");
                    }
                    else
                    {
                        timeText.text = "--";
                    }

                    //设置路线信息
                    selectedExerItem.info.lines = new List<int>(((JsonData)data["lines"]).Count);
                    selectedExerItem.info.directions = new List<bool>(((JsonData)data["lines"]).Count);
                    selectedExerItem.info.selfRank = rank;
                    selectedExerItem.info.selfTime = time;
                    // lines and directions stay aligned by index, because entry i of each comes
                    // from the same element of data["lines"]. Both start paths use index 0 of
                    // each.
                    for (int i = 0; i < ((JsonData)data["lines"]).Count; ++i)
                    {
                        selectedExerItem.info.lines.Add((int)data["lines"][i]["id"]);
                        selectedExerItem.info.directions.Add((bool)data["lines"][i]["dir"]);
                    }
                    //绘制地图
                    if (paintCoroutine != null)
                    {
                        StopCoroutine(paintCoroutine);
                    }
                    // The map is drawn by a coroutine, but the elevation chart is drawn right away
                    // in the next call.
                    paintCoroutine = StartCoroutine(
                        Util.PaintMap(mapController, selectedExerItem.info.lines, selectedExerItem.info.directions)
                        );
                    Util.DrawAndSetChartValue(elevationTransform, imagePrefab, mapController, selectedExerItem.info.lines, selectedExerItem.info.directions);
                },
                 (code) =>
                 {
                     GameController.manager.loadingUI.Hide();
                     GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_315"), 3f);
                     Debug.Log("code : " + code);
                 }, null));
            // Set right after the request starts, so later frames don't request again while the
            // reply is pending.
            prevInfo = selectedExerItem.info;

            GameController.manager.exerInfo = selectedExerItem.info;
        }

        if (!isDirty)
        {
            return;
        }




        // Reuses existing cards by index and instantiates more as needed. If nothing is selected,
        // the first card becomes the selection.
        SelfExerItem[] children = exerItemListContent.GetComponentsInChildren<SelfExerItem>();
        for (int i = 0; i < GameController.manager.onlineMatchMan.selfExerItemList.Count; i++)
        {
            if (i < children.Length)
            {
                children[i].SetContent(GameController.manager.onlineMatchMan.selfExerItemList[i]);
                if (selectedExerItem == null && i == 0)
                {
                    selectedExerItem = children[0];
                }
                continue;
            }
            SelfExerItem child = GameObject.Instantiate<SelfExerItem>(selfExerItem);
            child.SetContent(GameController.manager.onlineMatchMan.selfExerItemList[i]);
            child.transform.SetParent(exerItemListContent, false);
            if (selectedExerItem == null)
            {
                selectedExerItem = child;
            }
        }
        // Queried again so new instances are included. Backgrounds cycle through sprite, so with 3
        // sprites the fourth card uses sprite[0].
        children = exerItemListContent.GetComponentsInChildren<SelfExerItem>();
        for (int i = 0; i < children.Length; ++i) {
            children[i].exerItemBg.sprite = sprite[i% sprite.Length];
        }
        Util.DeleteChildren(exerItemListContent, GameController.manager.onlineMatchMan.selfExerItemList.Count);
    }
    void OnDisable()
    {
        if (mapController != null)
        {
            // Clears the map so the next enable starts without the last route drawn.
            mapController.Reset();
        }
    }
} //SelfExerciseUI
