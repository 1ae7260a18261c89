/*
 * Drives the in-ride HUD for road challenges, free rides and matches. Start sets panel visibility
 * from the match type and, for a road challenge, requests the monthly line ranking and builds the
 * rank rows. Update refreshes the slope, distance, elevation and time texts every third frame. In
 * mirror mode it also compares the player with the mirror rider. ShowResult shows an end-of-ride
 * tip or panel, which a coroutine hides five real-time seconds later. All state is read each time
 * from the shared GameController, BikeManager and GameUIControl instances.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class RoadChallengeUI : MonoBehaviour {
    public GameObject topChart;

    public Image avatarImage;
    public Text nickNameText;
    public Text routePowerText;
    public Text routeSpeedText;
    public Text routeDisText;
    public Text routeTipText;
    public Transform routeListParent;
    public RoadRankItem roadRankItem;

    public Text selfRankText;
    public Text selfNickname;

    public Text selfTimeText;

    public RoadRankItem selfRankItem;
    public GameObject roadChallengeBottonGo;
    public GameObject roadChallengePanell;

    public Text distanceRemainText;
    public Text distanceSoFarText;
    public Text slopeText;
    public Text timeText;
    public Button observeBtn;
    public Text finishTimeText;
    public Text finishStatusText;
    public GameObject unFinishGo;
    public GameObject finishGo;

    public Font selfRecordFont;
    public Font selfNoRecordFont;
    public Image finishStatusImage;
    public GameObject challengeTipObj;
    public Image tipTopPanel;
    public Text tipTopText;
    public Text tipRideTime;
    public Text fowardTime;
    public Text fowardTimer;

    /// <summary>
    /// Reads through to GameUIControl.instance on every access, so it needs that instance to exist
    /// and always returns its current value.
    /// </summary>
    public float totalRidingTime
    {
        get => GameUIControl.instance.totalRidingTime;
    }
    public RouteChanger routeChanger;

    public Text climbText;

    public Text FinishTimeText;
    
    /// <summary>
    /// Visibility is set only once here: the mirror bar appears only in a road challenge against a
    /// mirror, and the top chart in road challenges and matches. The route changer's CanvasGroup
    /// state follows whether this is a road challenge.
    /// </summary>
    void Start() {

        roadChallengeBottonGo.SetActiveFast(GameController.manager.CurMatchType == MatchType.RoadChallenge && GameController.manager.onlineMatchMan.isChallengeMirror);

        topChart.SetActiveFast(GameController.manager.CurMatchType == MatchType.RoadChallenge || GameController.manager.CurMatchType == MatchType.Match);

        Util.SetCanvasGroupState(GameController.manager.CurMatchType == MatchType.RoadChallenge, routeChanger.GetComponent<CanvasGroup>());

        unFinishGo.gameObject.SetActive(true);
        finishGo.gameObject.SetActive(false);

        // Resets the shared finish flag so UpdateMirror starts on the unfinished view.
        GameController.manager.onlineMatchMan.mirrorRouteFinish = false;

        if (GameController.manager.CurMatchType == MatchType.RoadChallenge) {

            // On success the response is parsed into onlineMatchMan before the rows are built from
            // it. On failure only the status code is logged, and the list stays empty.
            StartCoroutine(SmartHTTP.SmartHTTP.GET(
                            $"{NetworkController.manager.HttpReqUrl}/api/v2/match/line/rank/{GameController.manager.exerInfo.lid}?period=month",
                            GameController.manager.serverToken,
                            (data) => {
                                Debug.Log(data);
                                GameController.manager.onlineMatchMan.ParseRouteList(data, false);
                                InitRoadRankList();
                            },
                            (code) => { Debug.Log($"code:{code}请求错误"); },
                            null
                            ));
        }
    }

    void InitRoadRankList() {

        // One row is instantiated per parsed entry and given its index. It is parented without
        // keeping its world position, so routeListParent's layout places it. Each call appends
        // rows; nothing here removes earlier ones.
        for (int i = 0; i < GameController.manager.onlineMatchMan.routeRankListInfo.Count; i++) {
            var t = Instantiate(roadRankItem);
            t.SetContent(GameController.manager.onlineMatchMan.routeRankListInfo[i], i);
            t.transform.SetParent(routeListParent, false);
        }

        if (GameController.manager.onlineMatchMan.selfRouteRankInfo != null) {
            selfRankItem.SetContent(GameController.manager.onlineMatchMan.selfRouteRankInfo, 0);
            selfTimeText.font = selfRecordFont;
        }
        else {
            selfRankText.text = "--";
            selfNickname.text = GameController.manager.userInfo.nickname;
            selfTimeText.text = I18N.manager.GetText("BLS_101");
            selfTimeText.font = selfRecordFont;
        }
    }

    /// <summary>
    /// In mirror mode, compares the mirror's stored time with the player's total riding time. With
    /// a mirror time of 600 s and a player time of 580 s, the first branch shows a 20 s gap. Equal
    /// times fall to the second branch, which shows a gap of zero.
    /// </summary>
    public void ShowResult() {

        if (GameController.manager.onlineMatchMan.isChallengeMirror) {

            challengeTipObj.SetActiveFast(true);

            if (GameController.manager.mirrorInfo.time > totalRidingTime) {

                tipTopPanel.color = Util.ColorFromString("#4EA867FF");
                tipTopText.text = I18N.manager.GetText("BLS_102");
                fowardTime.text = Util.SecondToStirngWithFormat(GameController.manager.mirrorInfo.time - totalRidingTime, "m:s:c");
                fowardTimer.text = I18N.manager.GetText("BLS_103");
            }
            else {
                tipTopPanel.color = Util.ColorFromString("#4A7596FF");
                tipTopText.text = I18N.manager.GetText("BLS_104");
                fowardTime.text = Util.SecondToStirngWithFormat(totalRidingTime - GameController.manager.mirrorInfo.time, "m:s:c");
                fowardTimer.text = I18N.manager.GetText("BLS_105");
            }

            tipRideTime.text = Util.SecondToStirngWithFormat(totalRidingTime, "m:s:c");

            StartCoroutine("HideChallengeTip");
        }
        else {
            // Outside mirror mode, the panel shows the total riding time after a localized label.
            roadChallengePanell.SetActiveFast(true);

            FinishTimeText.text = I18N.manager.GetText("BLS_819") + Util.SecondToStirngWithFormat(GameUIControl.instance.totalRidingTime, "m:s:c");

            StartCoroutine("HideChallengeTip");
        }
    }

    void Update() {

        // Skips two of every three frames, so the texts refresh at a third of the frame rate.
        if(Time.frameCount % 3 != 0) {
            return;
        }

        UpdateUI();

        UpdateMirror();
    }

    void UpdateUI() {

        if (GameController.manager.CurMatchType == MatchType.Match) {
            // In a match, the top chart shows only while the camera's focus player is the local
            // player.
            topChart.gameObject.SetActiveFast(BikeManager.manager.GetFocusPlayer() == BikeManager.manager.GetPlayer());
        }

        slopeText.text = I18N.manager.GetText("BLS_820") + BikeManager.manager.GetPlayer().CurrentSlope.ToString("0.0") + "%";

        if (GameController.manager.CurMatchType == MatchType.RoadChallenge) {
            
            // Below or at 1000 the remainder is shown in whole metres, clamped to 0 once passed.
            // Above 1000 it is shown in km with one decimal: 2360 shows as 2.4 km.
            float diff = GameController.manager.exerInfo.distance - BikeManager.manager.GetPlayer().AccumulateDistance;

            if(diff <= 1000) {
                distanceRemainText.text = (diff > 0 ? diff.ToString("0") : "0") + "<size=20>" + Util.GetUnit("m") + "</size>";
            } else {
                distanceRemainText.text = (diff / 1000f).ToString("0.0") + "<size=20>" + Util.GetUnit("km") + "</size>";
            }

        } else if (GameController.manager.CurMatchType == MatchType.FreeRiding) {
            distanceRemainText.text = "--<size=20>" + Util.GetUnit("km") + "</size>";
        } else if (GameController.manager.CurMatchType == MatchType.Match) {

            // The match target is the distance plus overDistance, and it is formatted the same way
            // as in the road challenge branch.
            float diff = GameController.manager.eventManager.selectedInfo.matchInfo.distance + GameController.manager.eventManager.selectedInfo.matchInfo.overDistance - BikeManager.manager.GetPlayer().AccumulateDistance;

            if (diff <= 1000) {
                distanceRemainText.text = (diff > 0 ? diff.ToString("0") : "0") + "<size=20>" + Util.GetUnit("m") + "</size>";
            }
            else {
                distanceRemainText.text = (diff / 1000f).ToString("0.0") + "<size=20>" + Util.GetUnit("km") + "</size>";
            }
        }

        distanceSoFarText.text = ((float)BikeManager.manager.GetPlayer().AccumulateDistance / 1000f).ToString("0.0") + "<size=20>" + Util.GetUnit("km") + "</size>";
        climbText.text = BikeManager.manager.statsData.totalElevation.ToString("0.0") + "<size=20>" + Util.GetUnit("m") + "</size>";

        // While startRidingTime is set, the current server time minus the start is divided by 1000
        // and lastRacingTime is added. Server 130000, start 100000 and last 15 give 45 for the
        // formatter.
        if (BikeManager.manager.startRidingTime != 0) {
            timeText.text = Util.SecondToStirngWithFormat(
                (NetworkController.manager.GetServerTime(Time.fixedTime) - BikeManager.manager.startRidingTime) / 1000f +
                    BikeManager.manager.stMan.lastRacingTime, 
                "h:m:s:c");
        }
        else {
            timeText.text = Util.SecondToStirngWithFormat(BikeManager.manager.stMan.lastRacingTime, "h:m:s:c");
        }
    }

    void UpdateMirror() {

        if (GameController.manager.onlineMatchMan.isChallengeMirror) {
            unFinishGo.gameObject.SetActiveFast(!GameController.manager.onlineMatchMan.mirrorRouteFinish);
            finishGo.gameObject.SetActiveFast(GameController.manager.onlineMatchMan.mirrorRouteFinish);
            
            // The mirror rider's bike is looked up by the fixed id 8888, and it may be absent.
            MBike bike = BikeManager.manager.GetPlayerById(8888);

            if (GameController.manager.mirrorInfo != null) {
                
                // Any exception while finding or loading the mirror's avatar resource clears the
                // sprite instead of stopping the update.
                try {
                    EquipResource er = GameController.manager.equipMan.GetResourceByIdDirect(GameController.manager.mirrorInfo.userInfo.avatar);

                    EquipMan.MakeSureResourceExist(er);

                    avatarImage.sprite = er.theIcon;
                } catch {
                    avatarImage.sprite = null;
                }

                nickNameText.text = GameController.manager.mirrorInfo.userInfo.nickname;
            }
            else {
                avatarImage.sprite = null;
                nickNameText.text = "--";
            }

            // While the mirror bike exists, its live power and speed are shown. Speed is
            // multiplied by 3.6 before formatting.
            if (bike != null && GameController.manager.mirrorInfo != null) {

                routePowerText.text = bike.Power.ToString() + "<size=20>" + Util.GetUnit("w") + "</size>";
                routeSpeedText.text = (bike.Speed * 3.6f).ToString("0.0") + "<size=20>" + Util.GetUnit("km") + "</size>";

                var myAccu = bike.bikeController.accumulateDistance;

                var playerAccu = BikeManager.manager.GetPlayer().bikeController.accumulateDistance;

                // dis is the mirror's distance minus the player's. Mirror 3000 against player 3200
                // gives -200: the first branch's text and colour, and 200 m shown.
                float dis = myAccu - playerAccu;

                if (dis < 0) {
                    routeTipText.text = I18N.manager.GetText("BLS_106");
                    finishStatusImage.color = Util.ColorFromString("#4EA867FF");
                } else {
                    routeTipText.text = I18N.manager.GetText("BLS_107");
                    finishStatusImage.color = Util.ColorFromString("#CC4545FF");
                }

                float distance = Mathf.Abs(dis);

                // Gaps under 5000 are shown in whole metres, and larger ones in km with one
                // decimal: 7260 shows as 7.3.
                if (distance < 5000) {
                    routeDisText.text = distance.ToString("0") + "<size=24>" + Util.GetUnit("m") + "</size>";
                }
                else {
                    routeDisText.text = (distance / 1000.0f).ToString("0.0") + "<size=24>" + Util.GetUnit("km") + "</size>";
                }
            }
            else if (GameController.manager.mirrorInfo != null && GameController.manager.onlineMatchMan.mirrorRouteFinish) {

                // Once the mirror bike is gone and the mirror has finished, the player's time is
                // compared with the mirror's recorded time. The live server-clock time is used
                // while the ride is still going, and the stored total is used otherwise.
                var myTime = 0f;

                if(GameUIControl.instance != null && !GameController.manager.recordUploadMan.activityFinish) {
                    myTime = (NetworkController.manager.GetServerTime(Time.fixedTime) - BikeManager.manager.startRidingTime) / 1000f;
                }
                else {
                    myTime = totalRidingTime;
                }

                var diff = GameController.manager.mirrorInfo.time - myTime;

                // A diff of zero or more means the player's time has not passed the mirror's:
                // mirror 600 and myTime 590 show 10 s with BLS_106.
                if (diff >= 0) {

                    finishTimeText.text = Util.SecondToStirngWithFormat(diff, "m:s:c");
                    finishStatusText.text = I18N.manager.GetText("BLS_106");
                }
                else {
                    finishTimeText.text = Util.SecondToStirngWithFormat(-diff, "m:s:c");
                    finishStatusText.text = I18N.manager.GetText("BLS_107");
                }
            }
            else {
                // With no mirror bike and no finished mirror, the live fields fall back to
                // placeholders.
                routePowerText.text = "--";
                routeSpeedText.text = "--";
                routeDisText.text = "--";
            }
        }
    }

    IEnumerator HideChallengeTip() {
        // Waits in real time, so a changed Time.timeScale does not stretch or shorten the five
        // seconds.
        yield return new WaitForSecondsRealtime(5);
        challengeTipObj.SetActiveFast(false);
        roadChallengePanell.SetActiveFast(false);
    }
}
