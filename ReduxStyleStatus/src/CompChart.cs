/*
 * Draws the current competition leg's elevation profile in a horizontal scroll view, keeps it
 * scrolled to the player and marks checkpoints along it. Start sizes the chart from the route
 * sprite's elevation range and the leg distance. A coroutine then waits for the end of the frame,
 * when the scroll rect's width is settled, to place checkpoint icons and restore checkpoints
 * already passed. Each Update moves the scroll, pushes riding progress to the chart, and reacts
 * when routeDataMan's current checkpoint index changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class CompChart : MonoBehaviour
{
    public ScrollRect chartSc;
    public CompChartItem chartItem;
    public CheckPointItem checkPoint;
    public Image checkPointIconPrefab;
    public Transform content;
    public float wRatio = 1f;
    /// <summary>
    /// Filled in the order of compLegInfo.points, so an index here matches curCheckPointIdx.
    /// </summary>
    private List<Image> checkPointIcons = new List<Image>();
    /// <summary>
    /// Leg distance covered by one viewport width; Start lowers it to the leg distance for shorter
    /// legs, so an 8000 leg gives 8000 and a 30000 leg keeps 20000.
    /// </summary>
    private float width = 20000f;
    public bool isShowCheckpointItem = false;


    private float maxScrollValue;
    private float screenWidthDis;
    private float totalDistance;
    private float trueWidth;

    void Start()
    {
        // Outside competition matches the object deactivates, so Update never runs either.
        if (GameController.manager.CurMatchType != MatchType.Competition)
        {
            gameObject.SetActive(false);
            return;
        }
        float hRatio = 1f;

        float maxEle = -10000f;
        float minEle = 10000f;
        var sp = GameController.manager.compMan.routeDataMan.GetRouteSprite(out maxEle, out minEle);
        Debug.Log("maxExe : " + maxEle);
        // Fits the elevation span plus 20% headroom into 1000 units, e.g. maxEle 150 and minEle 50
        // give 1000 / 120 ≈ 8.33.
        hRatio = 1000f / ((maxEle - minEle) * 1.2f);

        if (GameController.manager.compLegInfo.distance < width)
        {
            width = GameController.manager.compLegInfo.distance;
        }
        // Raises wRatio so distance * wRatio reaches width: width 20000, distance 30000 and wRatio
        // 0.5 give 15000 < 20000, so wRatio becomes 0.667.
        if(GameController.manager.compLegInfo.distance*wRatio< width)
        {
            wRatio = width / GameController.manager.compLegInfo.distance;
        }
        trueWidth = (chartSc.GetComponent<RectTransform>().rect.width);
        // The viewport's pixel width times how many viewports the leg spans, e.g. 1000 px * 30000
        // / 20000 = 1500, before wRatio is applied.
        chartItem.SetContent(trueWidth*GameController.manager.compLegInfo.distance/width, hRatio, wRatio, sp, maxEle, minEle);
        totalDistance = GameController.manager.compLegInfo.distance;
        // totalDistance was just set to the same distance, so this is 1 for any nonzero distance.
        maxScrollValue = GameController.manager.compLegInfo.distance / totalDistance;
        screenWidthDis = width;

        StartCoroutine(FreshChartWidth());
    }


    IEnumerator FreshChartWidth()
    {
        yield return new WaitForEndOfFrame();
        // Re-read after layout, because the width read in Start may not be final yet.
        trueWidth = (chartSc.GetComponent<RectTransform>().rect.width);
        AddCheckPointIcon(trueWidth);
        AddPassedCheckPointData();
        chartItem.FreshWidth(
            trueWidth*GameController.manager.compLegInfo.distance/width,
            wRatio);

    }

    void Update()
    {
        // Scrolls only when the leg is longer than one viewport and keeps the player centred:
        // distance 30000, width 20000 and 15000 ridden give (15000 - 10000) / 10000 = 0.5.
        if (GameController.manager.compLegInfo.distance > screenWidthDis)
        {
            float normalDistance = GameController.manager.compLegInfo.distance - screenWidthDis;

            float progress = (BikeManager.manager.GetPlayer().AccumulateDistance - screenWidthDis *0.5f) / normalDistance;
            if (progress < 0)
            {
                progress = 0;
            }
            else if (progress > maxScrollValue)
            {
                progress = maxScrollValue;
            }

            chartSc.normalizedPosition = new Vector2(progress, chartSc.normalizedPosition.y);
        }

        
        GameController.manager.compMan.routeDataMan.CheckOperation();

        chartItem.SetProgress(BikeManager.manager.GetPlayer().AccumulateDistance/GameController.manager.compLegInfo.distance);

        GameController.manager.compMan.routeDataMan.CheckOperation();

        if (GameController.manager.compMan.routeDataMan.lastCheckPointIdx != GameController.manager.compMan.routeDataMan.curCheckPointIdx)
        {
            // The server time difference is divided by 1000, so it is taken as milliseconds;
            // lastRacingTime is then added.
            float timeSec = (NetworkController.manager.GetServerTime(Time.fixedTime) - BikeManager.manager.startRidingTime) / 1000f + BikeManager.manager.stMan.lastRacingTime;
            checkPoint.SetContent(timeSec);
            checkPoint.gameObject.SetActiveFast(true);
            // Restarting by name makes each new checkpoint reset the 30 second hide delay.
            StopCoroutine("HideCheckPoint");
            StartCoroutine("HideCheckPoint");
            // Syncing the indices makes this branch run once per checkpoint change.
            GameController.manager.compMan.routeDataMan.lastCheckPointIdx = GameController.manager.compMan.routeDataMan.curCheckPointIdx;


            //chekpoint record
            GameController.manager.compMan.routeDataMan.AddCheckPointData(GameController.manager.compLegInfo.points[GameController.manager.compMan.routeDataMan.curCheckPointIdx].idx, timeSec);
            BikeManager.manager.stMan.WriteRoadChallengeResultToMain();
        }

        // Skips a negative index and any frames before the icons are created by FreshChartWidth.
        if (GameController.manager.compMan.routeDataMan.curCheckPointIdx >=0 && checkPointIcons.Count > GameController.manager.compMan.routeDataMan.curCheckPointIdx)
        {
            checkPointIcons[GameController.manager.compMan.routeDataMan.curCheckPointIdx].color = Util.ColorFromString("#32F769FF");

        }

    }

    private void AddCheckPointIcon(float w)
    {
        for (int i = 0; i < GameController.manager.compLegInfo.points.Count; i++)
        {
            Image obj = Instantiate(checkPointIconPrefab);
            obj.transform.SetParent(content, false);
            // Offset in pixels, e.g. offset 5000 with width 20000 and 1000 px gives 250.
            obj.rectTransform.localPosition = new Vector3(GameController.manager.compLegInfo.points[i].offSet / screenWidthDis * w, 0);
            checkPointIcons.Add(obj);
        }
    }

    private void AddPassedCheckPointData()
    {
        // Relies on AddCheckPointIcon having created icons for the first nu recorded checkpoints.
        int nu = GameController.manager.compMan.routeDataMan.checkPointDatas.Count;
        if (nu == 0)
        {
            return;
        }
        checkPoint.SetContent(GameController.manager.compMan.routeDataMan.checkPointDatas[nu - 1].time);
        for (int i = 0; i < nu; i++)
        {
            checkPointIcons[i].color = Util.ColorFromString("#32F769FF");
        }
    }

    IEnumerator HideCheckPoint()
    {
        isShowCheckpointItem = true;
        // A realtime wait, so the time scale does not change the 30 seconds.
        yield return new WaitForSecondsRealtime(30);
        checkPoint.gameObject.SetActive(false);
        isShowCheckpointItem = false;
    }
}
