/*
 * Drives a detail panel for one competition or one basic route and the legs it contains.
 * ShowConpetitionDetail or ShowBasicDetail fills the header, records which mode is active in type,
 * builds one LegItem per leg and selects the first. Setting ChoisedLegItem marks the panel dirty,
 * and the next Update shows that leg's details and highlights it. The rank tab loads a leaderboard
 * through CompetitionBasicUI, then pages it up or down over HTTP when a drag begins at either end
 * of the scroll view; requestData stops overlapping requests. The start button fetches riding info
 * and leg data, enters a room, and loads scene index 2.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Newtonsoft.Json;
using LitJson;
using Utils.Enums;
using System;
using SmartHTTP;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class ComBasicDetail : MonoBehaviour
{
    #region 页面组件
    #region 按钮
    public Button backBtn;
    public Button compDescibeBtn;
    public Button compRankBtn;
    public Button medalBtn;
    public Button detailBtn;
    public Button noticeBtn;
    public Button RankBtn;
    public Button startBtn;
    public Button confirmBtn;
    #endregion
    #region Obj
    public GameObject recordObj;
    public GameObject describeObj;
    public GameObject rankObj;
    public GameObject compRankItems;
    public GameObject rankEmptyObj;
    #endregion

    #region Image
    public Button leftMedalBtn;
    public Image leftMedalImg;
    #endregion

    #region Text
    public Image titleImage;
    public Image titleLeftFlagImg;
    public Text titleBasicNameText;
    public GameObject titleCompObj;
    public Text titleFinishText;
    public Text titleCompNameText;
    public Text titleTimeText;
    public Text titleCompRankText;
    public Text titleComptimeText;

    public Text legNameText;
    public GameObject[] difficultyStars;
    public Text legDescibeText;
    public Text legDistanceText;
    public Text legAngleText;
    public Text legClimbText;
    public Text legTimeLimitText;

    public Text bestRecordText;
    public Text titleEndText;

    public GameObject medalRuleObj;
    public Text goldRuleText;
    public Text silverRuleText;

    public GameObject finishFlagObj;
    public GameObject noFinishFlagObj;
    public Text rankText;
    public Image medalImage;
    public Text timeText;
    #endregion

    #region 滚动视图

    public GameObject rightObj;
    public Transform itemParent;
    public LegItem legItem;
    public ScrollRect rankScroll;

    #endregion

    /// <summary>
    /// Shared guard for all rank loading (focus button and both paging directions): while true, new
    /// requests are ignored; it is cleared by resetDataFlag after a success or directly on an HTTP
    /// error.
    /// </summary>
    public bool requestData = false;
    public Button rankBtn;
    public Transform rankItemParent;
    public LegRankItem legRankItem;
    public LegRankItem SelfLegRankItem;
    public Sprite[] medalSprites;
    public CompRwardPanel compRwardPanel;

    public LayoutElement element;

    public Text describeText;
    public Text legRankText;
    public Text titleText;

    public GameObject normalLegStartGo;
    public GameObject disableLegStartGo;

    public Text startTimeText;
    public Text endLegText;

    #endregion
    /// <summary>
    /// Only one of compInfo and basicInfo is meaningful at a time; type says which, and every cid
    /// lookup branches on it.
    /// </summary>
    private CompetionInfo compInfo;
    private BasicInfo basicInfo;
    private LegItem choisedLegItem;
    /// <summary>
    /// The setter only stores the item and raises isDirty, so the highlight and detail refresh
    /// happen in the next Update rather than inside the caller.
    /// </summary>
    public LegItem ChoisedLegItem
    {
        get { return choisedLegItem; }
        set
        {
            isDirty = true;
            choisedLegItem = value;
        }
    }

    /// <summary>
    /// Set by the two Show methods; it picks which info supplies the cid and is passed to rank
    /// fetches and LegItem.ShowItem.
    /// </summary>
    private RouteType type;
    public List<LegItem> items = new List<LegItem>();
    public bool isDirty=false;
    private void Start()
    {
        // Reloads the leaderboard around the player's own rank (the "?focus=" query uses
        // SelfLegRankItem's rank) and then scrolls so the player's row is roughly in view.
        rankBtn.onClick.AddListener(() =>
        {
            if (requestData)
            {
                return;
            }
            requestData = true;
            GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"), 0);
            // Stays empty if type is neither Basic nor Competition.
            string cid = "";
            if (type == RouteType.Basic)
            {
                cid = basicInfo.cid;
            }
            else if (type == RouteType.Competition)
            {
                cid = compInfo.cid;
            }

            CompetitionBasicUI.Instance.FetchCompLegRankInfo(cid, choisedLegItem.info.lid, () =>
            {
                StartCoroutine(resetDataFlag());
                Util.DeleteChildren(rankItemParent, 0);
                for (int i = 0; i < choisedLegItem.info.rankInfos.Count; i++)
                {
                    LegRankItem item = GameObject.Instantiate<LegRankItem>(legRankItem);
                    item.transform.SetParent(rankItemParent, false);
                    item.SetContent(choisedLegItem.info.rankInfos[i]);
                }

                // Estimates where the player's row sits in the list, with 1 at the top of the
                // scroll view. Example: rows ranked 11 to 30 (count 20) and own rank 21 give 1 -
                // (21 - 11 + 0.5) / 20 = 0.475, which is kept; own rank 15 gives 0.775, snapped to
                // 1; own rank 28 gives 0.125, snapped to 0.
                float insistentRank = 1 - (choisedLegItem.info.rankInfo.rank - choisedLegItem.info.rankInfos[0].rank + 0.5f) / choisedLegItem.info.rankInfos.Count;
                // Values above 0.6 snap to the top and values below 0.4 to the bottom, so only a
                // middle band tweens to an exact position.
                insistentRank = insistentRank > 0.6f ? 1 : insistentRank;
                insistentRank = insistentRank < 0.4f ? 0 : insistentRank;
                insistentRank = Mathf.Clamp(insistentRank, 0, 1);
                Debug.Log(insistentRank);
                // Tweens the scroll position over 0.5 seconds instead of jumping there.
                DOTween.To(() => { return rankScroll.verticalNormalizedPosition; }, x => { rankScroll.verticalNormalizedPosition = x; }, insistentRank, 0.5f);
            }, type, "?focus=" + SelfLegRankItem.lrankInfo.rank);
        });
        // Paging happens only when a drag begins while the view already rests at one end: the
        // bottom loads lower ranks and the top loads higher ranks.
        rankScroll.GetComponent<ForeverRoll>().AddBeginDragListener(() =>
        {
            if (requestData)
            {
                return;
            }
            if (rankScroll.verticalNormalizedPosition < 0 || Mathf.Approximately(rankScroll.verticalNormalizedPosition, 0))
            {

                // Paging down needs an existing last row, because its time is the score that
                // anchors the request.
                if (choisedLegItem.info.rankInfos.Count <= 0)
                {
                    return;
                }
                requestData = true;
                // The last cached row is the anchor; its rank is the lower bound for what gets
                // appended.
                int index = choisedLegItem.info.rankInfos.Count - 1;
                RankInfo ri = choisedLegItem.info.rankInfos[index];
                GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"), 0);
                StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/leg/rank/" + choisedLegItem.info.lid + "?score=" + ri.time + "&direction=down",
                    GameController.manager.serverToken,
                    (JsonData d) =>
                    {
                        StartCoroutine(resetDataFlag());
                        List<RankInfo> data = GameController.manager.compMan.ParseLegsInfo(choisedLegItem.info, d);
                        // Rows arrive in rank order; appending stops at the first row whose rank
                        // is not below the anchor's, so rows already shown are not duplicated.
                        // Example: anchor rank 40 and a reply ranked 38 to 45 append nothing,
                        // because 38 is not past 40; a reply starting at 41 appends 41 onward.
                        for (int i = 0; i < data.Count; i++)
                        {
                            if (data[i].rank <= ri.rank)
                            {
                                break;
                            }
                            LegRankItem item = GameObject.Instantiate<LegRankItem>(legRankItem);
                            item.transform.SetParent(rankItemParent, false);
                            item.SetContent(data[i]);
                            // The cache in rankInfos grows together with the visible rows, so the
                            // next page uses the new last row as its anchor.
                            choisedLegItem.info.rankInfos.Add(data[i]);
                        }
                    }, (long code) =>
                    {
                        // On failure requestData is cleared, so a later paging drag can retry.
                        requestData = false;
                        Debug.LogError(code);
                        GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_90"), 3);
                        GameController.manager.loadingUI.Hide();
                    })
                );
            }
            else if (rankScroll.verticalNormalizedPosition > 1 || Mathf.Approximately(rankScroll.verticalNormalizedPosition, 1))
            {
                // Nothing is above rank 1, so paging up stops once the first cached row is rank 1
                // or the cache is empty.
                if (choisedLegItem.info.rankInfos.Count <= 0 || choisedLegItem.info.rankInfos[0].rank <= 1)
                {
                    return;
                }
                requestData = true;
                RankInfo ri = choisedLegItem.info.rankInfos[0];
                GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"), 0);
                StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/leg/rank/" + choisedLegItem.info.lid + "?score=" + ri.time + "&direction=up",
                    GameController.manager.serverToken,
                    (JsonData d) =>
                    {
                        Debug.Log(d.ToJson());
                        StartCoroutine(resetDataFlag());
                        List<RankInfo> data = GameController.manager.compMan.ParseLegsInfo(choisedLegItem.info, d);
                        // Walks the reply from its end so each inserted row, placed first both in
                        // the hierarchy and in rankInfos, ends above the previous one. Stops at
                        // the first row whose rank is not above the anchor. Example: anchor rank
                        // 21 and reply ranks 11 to 25 skip 25 down to 21, so nothing is inserted;
                        // with reply ranks 11 to 20, rows 20, 19 and so on down to 11 are inserted
                        // in turn.
                        for (int i = data.Count - 1; i >= 0; i--)
                        {
                            if (data[i].rank >= ri.rank)
                            {
                                break;
                            }
                            LegRankItem item = GameObject.Instantiate<LegRankItem>(legRankItem);
                            item.transform.SetParent(rankItemParent, false);
                            item.SetContent(data[i]);
                            item.transform.SetAsFirstSibling();
                            choisedLegItem.info.rankInfos.Insert(0, data[i]);
                        }

                    }, (long code) =>
                    {
                        requestData = false;
                        Debug.LogError(code);
                        GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_90"), 3);
                        GameController.manager.loadingUI.Hide();
                    })

                );
            }
        });
        // Closing a competition detail re-invokes the competition button so that list is shown
        // again; items loses its references here, and the next Show call clears itemParent before
        // it rebuilds.
        backBtn.onClick.AddListener(() =>
        {
            this.gameObject.SetActive(false);
            if (this.type == RouteType.Competition)
            {
                CompetitionBasicUI.Instance.competitionBtn.onClick.Invoke();
            }
            items.Clear();
        });
        leftMedalBtn.onClick.AddListener(() =>
        {
            // Only reachable in competition mode; ShowBasicDetail hides leftMedalBtn.
            compRwardPanel.SetContent(this.compInfo);
        });
        medalBtn.onClick.AddListener(() =>
        {
            medalRuleObj.SetActive(true);
            // Thresholds are read as seconds and shown as whole minutes: index 0 for gold, index 1
            // for silver. Example: 1500 becomes "25".
            goldRuleText.text = string.Format(I18N.manager.GetText("BLS_823"), (choisedLegItem.info.threshold[0] / 60f).ToString("0"));
            silverRuleText.text = string.Format(I18N.manager.GetText("BLS_824"), (choisedLegItem.info.threshold[1] / 60f).ToString("0"));
        });


        confirmBtn.onClick.AddListener(() =>
        {
            medalRuleObj.SetActive(false);
        });
        startBtn.onClick.AddListener(() =>
        {
            // Disabled first so repeated taps cannot start several entries; every early exit and
            // the data-download failure path turn it back on.
            startBtn.interactable = false;
            CompetitionBasicUI.Instance.FetchCompRidingInfo(choisedLegItem.info, () =>
            {
                BasicLegInfo leg = choisedLegItem.info;
                // A non-empty type or message on the leg after FetchCompRidingInfo means the
                // server refused or warned, so the message is shown and entry stops.
                if (leg.type != "" || leg.message != "")
                {
                    Debug.Log("alert : " + leg.type + " " + leg.message);
                    startBtn.interactable = true;
                    GameController.manager.infoConfirmAlert.ShowWithText(leg.message, null, null);
                    return;
                }
                Util.GetCompLegData(leg,
                    (byte[] bytes) =>
                    {
                        EnterGameFunction(bytes, leg);
                    },
            () =>
                     {
                         startBtn.interactable = true;
                     });

            });
        });
        // Selecting the description tab: the active tab gets the yellow background with dark text
        // and the other tab the dark background with light text.
        compDescibeBtn.onClick.AddListener(() =>
        {
            describeObj.SetActive(true);
            rankObj.SetActive(false);
            compDescibeBtn.GetComponent<Image>().color = Util.ColorFromString("#FFD836FF");
            compDescibeBtn.GetComponentInChildren<Text>().color = Util.ColorFromString("#222222FF");

            compRankBtn.GetComponent<Image>().color = Util.ColorFromString("#374056FF");
            compRankBtn.GetComponentInChildren<Text>().color = Util.ColorFromString("#E4E6F5FF");
        });
        compRankBtn.onClick.AddListener(() =>
        {
            // Any type other than Competition falls back to basicInfo.
            string cid = this.type == RouteType.Competition ? this.compInfo.cid : this.basicInfo.cid;
            GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"), 0);
            // Passes an empty query, unlike the focus button, and the result list is shown from
            // the top (verticalNormalizedPosition 1).
            CompetitionBasicUI.Instance.FetchCompLegRankInfo(cid, choisedLegItem.info.lid, () =>
            {
                describeObj.gameObject.SetActive(false);
                GameController.manager.loadingUI.Hide();
                rankObj.gameObject.SetActive(true);
                compDescibeBtn.GetComponent<Image>().color = Util.ColorFromString("#374056FF");
                compDescibeBtn.GetComponentInChildren<Text>().color = Util.ColorFromString("#E4E6F5FF");

                compRankBtn.GetComponent<Image>().color = Util.ColorFromString("#FFD836FF");
                compRankBtn.GetComponentInChildren<Text>().color = Util.ColorFromString("#222222FF");

                // The player's own row is filled from the leg info, separate from the scrolling
                // list.
                SelfLegRankItem.SetSelfContent(choisedLegItem.info);

                Util.DeleteChildren(rankItemParent, 0);
                for (int i = 0; i < choisedLegItem.info.rankInfos.Count; i++)
                {
                    LegRankItem item = GameObject.Instantiate<LegRankItem>(legRankItem);
                    item.transform.SetParent(rankItemParent, false);
                    item.SetContent(choisedLegItem.info.rankInfos[i]);
                }
                // The empty placeholder shows exactly when the fetched ranking has no rows.
                rankEmptyObj.SetActiveFast(choisedLegItem.info.rankInfos.Count <= 0);
                rankScroll.verticalNormalizedPosition = 1f;
            }, type, "");


        });
        detailBtn.onClick.AddListener(() =>
        {
            CompetitionBasicUI.Instance.introducePanel.ShowContent(compInfo);

        });
        noticeBtn.onClick.AddListener(() =>
        {
            CompetitionBasicUI.Instance.noticePanelObj.SetActive(true);
        });
        RankBtn.onClick.AddListener(() =>
        {
            CompetitionBasicUI.Instance.rankPanel.ShowContent(compInfo);
        });
    }

    /// <summary>
    /// Waits 0.5 seconds of unscaled time before clearing requestData and hiding the loading UI, so
    /// a success is followed by a short cool-down before the next paging request.
    /// </summary>
    IEnumerator resetDataFlag()
    {
        yield return new WaitForSecondsRealtime(0.5f);
        requestData = false;
        GameController.manager.loadingUI.Hide();
    }


    /// <summary>
    /// Runs after the leg's byte data has downloaded. The leg must have at least one id, because
    /// the room is entered with ids[0] and directions[0].
    /// </summary>
    private void EnterGameFunction(byte[] bytes, BasicLegInfo leg)
    {
        if (choisedLegItem == null || choisedLegItem.info == null || leg.ids.Count == 0)
        {
            startBtn.interactable = true;
            return;
        }
        // The route data is parsed before the room request is sent.
        GameController.manager.compMan.routeDataMan.ParseData(bytes, true);

        // Only the success callback is given; on success the route ids, the leg and the active cid
        // are written to GameController before scene index 2 loads.
        NetworkController.manager.SendEnterRoom(MatchType.Competition, leg.mapId, leg.ids[0], leg.directions[0], leg.rid, () =>
        {
            GameController.manager.predefined_lines = leg.ids.ToArray();
            GameController.manager.fileDownloading = true;
            GameController.manager.compLegInfo = leg;
            GameController.manager.compeCid = type == RouteType.Competition ? compInfo.cid : basicInfo.cid;
            SceneManager.LoadScene(2);
        }, null);


    }
    /// <summary>
    /// Every time the panel is shown it starts on the description tab.
    /// </summary>
    private void OnEnable()
    {
        compDescibeBtn.onClick.Invoke();
    }


    /// <summary>
    /// Applies a selection change once per frame: the chosen item gets its outline and full opacity
    /// and its details are shown, and every other item loses its outline and is drawn at 0.3 alpha.
    /// </summary>
    private void Update()
    {
        if (isDirty) {
            foreach (LegItem item in items) {
                if (item == ChoisedLegItem) {
                    ShowLegDetail(item.info);
                    item.outLineImg.gameObject.SetActiveFast(true);
                    item.surfaceImg.color = Util.ColorFromString("#FFFFFF");
                    
                }
                else {
                    item.outLineImg.gameObject.SetActiveFast(false);
                    item.surfaceImg.color = Util.ColorFromString("#FFFFFF",0.3f);
                }
            }
            isDirty = false;
        }
    }
    /// <summary>
    /// Sets up the panel for a competition. It has to run before any button that reads compInfo or
    /// type.
    /// </summary>
    public void ShowConpetitionDetail(CompetionInfo info)
    {
        this.compInfo = info;
        // State 3 shows the end label; start is allowed only in states 2 and 3.
        titleEndText.gameObject.SetActiveFast(info.state == 3);
        detailBtn.gameObject.SetActiveFast(true);
        noticeBtn.gameObject.SetActiveFast(true);
        RankBtn.gameObject.SetActiveFast(info.hasRank);
        leftMedalBtn.gameObject.SetActiveFast(true);
        this.element.preferredWidth = 1004;
        this.bestRecordText.text = I18N.manager.GetText("BLS_108");
        this.describeText.text = I18N.manager.GetText("BLS_109");
        this.legRankText.text = I18N.manager.GetText("BLS_110");
        this.titleText.text = I18N.manager.GetText("BLS_111");
        type = RouteType.Competition;
        this.gameObject.SetActive(true);
        titleCompNameText.text = info.name;
        titleTimeText.text = Util.TimeStampToTimeStr(info.startTime, "yyyy-MM-dd") + " ~ " + Util.TimeStampToTimeStr(info.endTime, "yyyy-MM-dd");
        titleCompObj.SetActiveFast(true);
        startBtn.interactable = compInfo.state == 2 || compInfo.state == 3;
        // A failed resource lookup is swallowed, leaving the previous sprites and color in place.
        try
        {
            titleImage.sprite = GameController.manager.compMan.GetResource(info.symbol).titleSp;
            leftMedalImg.sprite = GameController.manager.compMan.GetResource(info.symbol).rewardSurfaceSp;
            titleLeftFlagImg.color = GameController.manager.compMan.GetResource(info.symbol).titleColor;
        }
        catch
        {
        }
        titleBasicNameText.gameObject.SetActiveFast(false);
        // A rank of -1 hides the record block and shows the finish counter instead.
        recordObj.SetActiveFast(info.rank != -1);
        titleFinishText.gameObject.SetActiveFast(info.rank == -1);
        titleCompRankText.text = I18N.manager.GetText("placeFore") + info.rank + I18N.manager.GetText("CombatMiddleMsg2");
        titleComptimeText.text = Util.SecondToStirngWithFormat(info.time, "m:s:c");
        Util.DeleteChildren(itemParent, 0);
        int count = 0;
        List<BasicLegInfo> infos = info.legInfos.Values.ToList();
        for (int i = 0; i < infos.Count; i++)
        {
            LegItem item = GameObject.Instantiate<LegItem>(legItem);
            item.transform.SetParent(itemParent, false);
            item.ShowItem(infos[i], info.cid, i, RouteType.Competition);
            items.Add(item);
            // A leg counts as finished when its rank info has a non-empty medal string; the total
            // is shown as count/legs with the count in green, e.g. 2 medals out of 5 legs reads
            // "2/5".
            if (infos[i].rankInfo.medal != "")
            {
                count++;
            }
        }
        titleFinishText.text = I18N.manager.GetText("BLS_825") + "<color=#32F769>" + count + "</color>/" + infos.Count;
        // The side column only shows when there is more than one leg.
        if (info.legInfos.Count <= 1)
        {
            rightObj.SetActiveFast(false);
        }
        else
        {
            rightObj.SetActiveFast(true);
        }
        // Needs at least one leg; it triggers the first LegItem's ClickBtn.
        items[0].ClickBtn();
    }

    /// <summary>
    /// Sets up the panel for a basic route: competition-only buttons, the header block, the record
    /// block and the medal button are hidden, and start is always enabled.
    /// </summary>
    public void ShowBasicDetail(BasicInfo info)
    {
        this.basicInfo = info;
        detailBtn.gameObject.SetActiveFast(false);
        noticeBtn.gameObject.SetActiveFast(false);
        RankBtn.gameObject.SetActiveFast(false);
        this.gameObject.SetActive(true);
        titleBasicNameText.text = info.name;
        titleCompObj.SetActiveFast(false);
        titleFinishText.gameObject.SetActiveFast(false);
        try
        {
            titleImage.sprite = GameController.manager.compMan.GetResource(info.symbol).titleSp;
            titleLeftFlagImg.color = GameController.manager.compMan.GetResource(info.symbol).titleColor;
        }
        catch
        {
        }
        titleBasicNameText.gameObject.SetActive(true);
        recordObj.SetActiveFast(false);
        type = RouteType.Basic;
        leftMedalBtn.gameObject.SetActiveFast(false);
        // The layout width differs by mode: 1365.75 here and 1004 for competitions.
        element.preferredWidth = 1365.75f;
        bestRecordText.text = I18N.manager.GetText("BLS_112");
        describeText.text = I18N.manager.GetText("BLS_113");
        legRankText.text = I18N.manager.GetText("BLS_114");
        titleText.text = I18N.manager.GetText("BLS_115");
        startBtn.interactable = true;

        Util.DeleteChildren(itemParent, 0);
        for (int i = 0; i < info.basicLegDic.Values.Count; i++)
        {
            LegItem item = GameObject.Instantiate<LegItem>(legItem);
            item.transform.SetParent(itemParent, false);
            item.ShowItem(info.basicLegDic.Values.ToList()[i], info.cid, i, RouteType.Basic);
            items.Add(item);
        }
        if (info.basicLegDic.Values.Count <= 1)
        {
            rightObj.SetActiveFast(false);
        }
        else
        {
            rightObj.SetActiveFast(true);
        }
        items[0].ClickBtn();
    }

    /// <summary>
    /// Shows one leg: whether it can be started yet, its stats, the difficulty stars and the
    /// player's result.
    /// </summary>
    public void ShowLegDetail(BasicLegInfo info)
    {
        // The leg's times are multiplied by 1000 before being compared with GetServerTime.
        long startTime = info.startTime * 1000;
        long endTime = info.endTime * 1000;
        endLegText.gameObject.SetActive(false);
        // A leg that has not opened yet shows the disabled start object with its opening time. A
        // leg past its end keeps the normal start object but also shows the end label.
        if (startTime > NetworkController.manager.GetServerTime(Time.fixedTime))
        {
            disableLegStartGo.SetActive(true);
            normalLegStartGo.SetActive(false);
            startTimeText.text = Util.TimeStampToTimeStr(info.startTime, "yyyy/MM/dd  HH:mm:ss");
        }
        else if (endTime < NetworkController.manager.GetServerTime(Time.fixedTime))
        {
            normalLegStartGo.SetActive(true);
            disableLegStartGo.SetActive(false);
            endLegText.gameObject.SetActive(true);
        }
        else
        {
            normalLegStartGo.SetActive(true);
            disableLegStartGo.SetActive(false);
        }
        legNameText.text = info.name;
        legDescibeText.text = info.intro;
        // Distances over 1000 are shown in km with one decimal, otherwise in whole metres.
        // Example: 2500 gives "2.5" km and 800 gives "800" m.
        legDistanceText.text = info.distance > 1000 ? (info.distance / 1000f).ToString("0.0") + Util.GetUnit("km") : info.distance.ToString("0") + Util.GetUnit("m");
        legAngleText.text = info.avgSlope.ToString("0.0") + "%";
        legClimbText.text = info.elevation.ToString("0.0") + Util.GetUnit("m");
        legTimeLimitText.text = (info.leastTime / 60f).ToString("0") + Util.GetUnit("min");
        Debug.Log(info.difficulty + "diffculty");
        // The first `difficulty` stars are yellow and the rest grey. Example: difficulty 3 with 5
        // stars gives 3 yellow and 2 grey.
        for (int i = 0; i < difficultyStars.Length; i++)
        {
            if (i + 1 <= info.difficulty)
            {
                difficultyStars[i].GetComponent<Image>().color = Util.ColorFromString("#FFD836FF");
            }
            else
            {
                difficultyStars[i].GetComponent<Image>().color = Util.ColorFromString("#374056FF");

            }
        }

        // Without fetchRank the no-finish flag is shown instead of rank, time and medal.
        if (info.fetchRank)
        {
            rankText.text = I18N.manager.GetText("placeFore") + info.rankInfo.rank + I18N.manager.GetText("CombatMiddleMsg2");
            timeText.text = Util.SecondToStirngWithFormat(info.rankInfo.time, "m:s:c");
            // A medal string other than these three leaves medalImage with its previous sprite.
            switch (info.rankInfo.medal)
            {
                case "gold":
                    medalImage.sprite = medalSprites[0];
                    break;
                case "silver":
                    medalImage.sprite = medalSprites[1];
                    break;
                case "bronze":
                    medalImage.sprite = medalSprites[2];
                    break;
            }
            noFinishFlagObj.SetActiveFast(false);
            finishFlagObj.SetActiveFast(true);
            return;
        }
        noFinishFlagObj.SetActiveFast(true);
        finishFlagObj.SetActiveFast(false);
    }
}
