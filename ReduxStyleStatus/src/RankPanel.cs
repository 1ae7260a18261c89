/*
 * Shows a competition leaderboard. ShowContent fills the user's own row, asks CompetitionBasicUI
 * to fetch the ranking, and on success opens the panel and rebuilds one MatchRankItem per entry.
 * Start wires the buttons and scrolling: back and confirm hide the panel, and selfRankBtn reloads
 * the list around the user's rank and tweens the scroll to it. Dragging to the bottom or top edge
 * fetches the next page below or above, keyed by the time of the last or first entry. The
 * fetchData flag, shared by all three request paths, allows only one request at a time, and
 * compInfo must be set by ShowContent's callback before those handlers run.
 */
using DG.Tweening;  
using Fit;  
using SmartHTTP;  
using System;  
using System.Collections;  
using System.Collections.Generic;  
using UnityEngine;  
using UnityEngine.UI;  
using Utils;

public class RankPanel : MonoBehaviour
{
    public Text compNameText;
    public Image titleBgImg;
    public Image titleLeftImg;

    public Text startEndTimeText;
    public Text rankText;
    public Text timeText;
    public ScrollRect scorllView;

    public Button backButton;
    public Button confirmButton;
    public Button selfRankBtn;

    public Transform parentTrans;
    public GameObject recordObj;
    public GameObject rankEmptyObj;

    public MatchRankItem item;
    public MatchRankItem selfItem;


    /// <summary>
    /// Guards against overlapping requests; reset one second after a successful reply, or at once
    /// on failure.
    /// </summary>
    private bool fetchData = false;
    /// <summary>
    /// Set in ShowContent's fetch callback. Its rankInfos list is kept in the same order as the
    /// rows under parentTrans, with index 0 being the first sibling.
    /// </summary>
    private CompetionInfo compInfo;


    public void ShowContent(CompetionInfo info)
    {
        selfItem.SetSelfContent(info.rank, info.time);
        // A rank of -1 means the user has no ranking, so the jump-to-self button is disabled.
        selfRankBtn.interactable = info.rank != -1;

        try
        {
            titleBgImg.sprite = GameController.manager.compMan.GetResource(info.symbol).titleSp;
            titleLeftImg.color = GameController.manager.compMan.GetResource(info.symbol).titleColor;
        }
        catch(Exception e)
        {
        }
        // This placeholder stays when the fetched list is empty.
        timeText.text = "--:--.--";
        // Everything below runs only in the success callback, so the panel stays hidden until the
        // ranking arrives.
        CompetitionBasicUI.Instance.FetchCompRankInfo(info.cid, ()=>
        {
            compInfo = info;
            gameObject.SetActive(true);

            compNameText.text = info.name;
            startEndTimeText.text = info.startTime.TimeStampToTimeStr("yyyy-MM-dd") + " ~ " + info.endTime.TimeStampToTimeStr("yyyy-MM-dd");

            // Old rows are removed before one row is built for each entry in info.rankInfos.
            Util.DeleteChildren(parentTrans, 0);
          

            for ( int i = 0; i < info.rankInfos.Count; i++ )
            {
                 var obj = GameObject.Instantiate(this.item);
                 obj.transform.SetParent(parentTrans, false);
                 obj.SetContent(info.rankInfos[i]);
            }

            

            // The headline time is the first entry's time, and the placeholder is kept when there
            // are no entries.
            timeText.text = info.rankInfos.Count >= 1 ? info.rankInfos[0].time.SecondToStirngWithFormat("m:s:c") : timeText.text;
            // The confirm button and the empty-list marker are shown only when the list has no
            // entries.
            confirmButton.gameObject.SetActiveFast(info.rankInfos.Count >= 1 ? false: true);
            rankEmptyObj.gameObject.SetActiveFast(info.rankInfos.Count >= 1 ? false : true);


        } );

    }



    private void Start()
    {
        backButton.onClick.AddListener(()=>
        {
            gameObject.SetActive(false);
        });

        confirmButton.onClick.AddListener(()=>
        {
            gameObject.SetActive(false);
        });
        selfRankBtn.onClick.AddListener(() =>
        {
            if(fetchData)
            {
                return;
            }
            // The flag is raised before the request, so further clicks and edge scrolls are
            // ignored until it is cleared.
            fetchData = true;
            GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"));
            // The focus parameter asks for the page around the user's own rank.
            StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/challenge/rank/" + compInfo.cid + "?focus=" + compInfo.rank,GameController.manager.serverToken,(d)=> {
               
                Util.DeleteChildren(parentTrans, 0);


                // The list is cleared so the rows built below come only from compInfo.rankInfos as
                // it stands after the parse.
                compInfo.rankInfos.Clear();
                StartCoroutine(resetDataFlag());
                GameController.manager.compMan.ParseCompeRankInfo(compInfo.cid, d);

                for (int i = 0; i < compInfo.rankInfos.Count; i++)
                {
                    var obj = GameObject.Instantiate(this.item);
                    obj.transform.SetParent(parentTrans, false);
                    obj.SetContent(compInfo.rankInfos[i]);
                }

                // For example, with the user at rank 25, a first entry at rank 11 and 20 entries,
                // (25 - 11 + 0.5) / 20 = 0.725, giving a ratio of 0.275. A normalized position of
                // 1 is the top, so higher ranks scroll nearer the top.
                float ratio =1 - ((float)(compInfo.rank - compInfo.rankInfos[0].rank + 0.5f) / (float)compInfo.rankInfos.Count);
                // Ratios above 0.9 snap to the very top and ratios below 0.1 snap to the very
                // bottom.
                ratio = ratio > 0.9f? 1 : ratio;
                ratio = ratio < 0.1f? 0 : ratio;
                ratio = Mathf.Clamp(ratio, 0, 1);
                // The scroll position is tweened to the ratio over half a second.
                DOTween.To(() =>
                {
                    return scorllView.verticalNormalizedPosition;
                }, x =>
                {
                    scorllView.verticalNormalizedPosition = x;
                }, ratio, 0.5f);
       
            },(code)=>
            {
                // On failure the flag is cleared at once, while on success resetDataFlag clears it
                // a second later.
                fetchData = false;
                Debug.LogError(code);
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_90"));
                GameController.manager.loadingUI.Hide();
            }));
        });

        scorllView.onValueChanged.AddListener((Vector2 value) =>
        {

            // A position of 0 is the bottom edge. The view is moved just off the edge before the
            // next page is requested.
            if (scorllView.verticalNormalizedPosition <= 0f && !fetchData)
            {
                scorllView.verticalNormalizedPosition = 0.01f;
                if (compInfo.rankInfos.Count < 1)
                {
                    return;
                }
                // The last entry is the lowest-ranked one shown, and its time is the score from
                // which the request pages down.
                int index = compInfo.rankInfos.Count - 1;
                fetchData = true;
                var rank = compInfo.rankInfos[index];
                GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"));
                StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/challenge/rank/" + compInfo.cid + "?score=" + rank.time + "&direction=down", GameController.manager.serverToken, (d) =>
                {
                    StartCoroutine(resetDataFlag());
                    var infos = GameController.manager.compMan.ParseCompeRankInfo(d);
                    for (int i = 0; i < infos.Count; i++)
                    {
                        // Entries are appended in reply order until the first one whose rank is
                        // not below the last shown rank. For example, with rank 40 last shown, a
                        // reply of 41, 42, 43 adds all three, while a reply starting at 40 adds
                        // nothing.
                        if(infos[i].rank <= rank.rank)
                        {
                            break;
                        }
                        var obj = GameObject.Instantiate(this.item);
                        obj.transform.SetParent(parentTrans, false);
                        obj.SetContent(infos[i]);
                        compInfo.rankInfos.Add(infos[i]);
                    }

                   
                }, (code) =>
                {
                    Debug.LogError(code);
                    GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_90"));
                    GameController.manager.loadingUI.Hide();
                    fetchData = false;
                }));

                return;
            }
            // A position of 1 is the top edge. The next page above the first shown entry is
            // requested.
            if (scorllView.verticalNormalizedPosition >= 1f && !fetchData)
            {
                if (compInfo.rankInfos.Count < 1)
                {
                    return;
                }
                fetchData = true;
                // The view is moved just off the top edge.
                scorllView.verticalNormalizedPosition = 0.99f;
                var rank = compInfo.rankInfos[0];
                GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"));
                StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/challenge/rank/" + compInfo.cid + "?score=" + rank.time +"&direction=up", GameController.manager.serverToken, (d) =>
                {
                    StartCoroutine(resetDataFlag());
                    var infos = GameController.manager.compMan.ParseCompeRankInfo(d);
                    // The reply is walked from its end and each entry is inserted at the front, so
                    // the order is kept. For example, with rank 21 first, a reply of 18, 19, 20
                    // inserts 20, then 19, then 18. The walk stops at the first entry, counted
                    // from the end, whose rank is 21 or higher.
                    for (int i = (infos.Count-1); i >= 0 ; i--)
                    {
                        if (infos[i].rank >= rank.rank)
                        {
                            break;
                        }
                        var obj = GameObject.Instantiate(this.item);
                        obj.transform.SetParent(parentTrans, false);
                        // Moving the new row to the front keeps the row order matching
                        // compInfo.rankInfos.
                        obj.transform.SetAsFirstSibling();
                        obj.SetContent(infos[i]);
                        compInfo.rankInfos.Insert(0,infos[i]);
                    }

                }, (code) =>
                {
                    Debug.LogError(code);
                    GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_90"));
                    GameController.manager.loadingUI.Hide();
                    fetchData = false;
                }));

                return;
            }
        });
        
    }


    /// <summary>
    /// Waits one real-time second, unaffected by Time.timeScale, before releasing the request flag
    /// and hiding the loading overlay. Edge scrolls during that second are ignored.
    /// </summary>
    IEnumerator resetDataFlag()
    {
        yield return new WaitForSecondsRealtime(1f);
        fetchData = false;
        GameController.manager.loadingUI.Hide();
    }
}
