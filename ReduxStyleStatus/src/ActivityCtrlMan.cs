/*
 * Runs the timed phases of a scheduled group ride, for match and team-workout sessions, as
 * coroutines that poll at fixed real-time intervals. Init picks a controller by the current match
 * type. Each controller compares server time with the event start time, locks the player's bike
 * before the start and unlocks it at the start, and resets stats unless this is a reconnect. The
 * match path also fetches a rank list and then checks for the close time and the finish distance,
 * while the team path searches for the virtual coach and moves the player to it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

using Ant;
using Utils;
using Unity.IoT;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;
using UniRx;
using UnityEngine.SceneManagement;

public class ActivityCtrlMan
{
    /// <summary>
    /// Set false by Init for team workouts, and set true by FindVirtualCoach once the coach bike is
    /// found, before the player is moved to it.
    /// </summary>
    public bool findCoach;
    /// <summary>
    /// Set false by Init for matches, and set true when MatchCtrl passes the start time.
    /// </summary>
    public bool matchStart;

    /// <summary>
    /// Match types other than Match and TeamWorkout start nothing. The coroutines are hosted on the
    /// BikeManager and GameController MonoBehaviours, so they stop if those objects are disabled or
    /// destroyed.
    /// </summary>
    public void Init()
    {
        if(GameController.manager.CurMatchType == MatchType.Match)
        {
            matchStart = false;
            BikeManager.manager.StartCoroutine(MatchCtrl());
            // Requests matchFinishUrl followed by the event id. On success the "ranks" field goes
            // to the rank manager; on failure only the code is logged.
            GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(
                NetworkController.manager.HttpReqUrl + Utils.RequestUrl.matchFinishUrl
                + GameController.manager.eventManager.selectedInfo.eid,
                GameController.manager.serverToken,
                (JsonData data) =>
                {
                    JsonData rankList = data["ranks"];
                    GameController.manager.matchRankMan.SetRankContent(rankList);
                },
                (code) =>
                {
                    Debug.Log("code : " + code);
                }));
        }
        else if(GameController.manager.CurMatchType == MatchType.TeamWorkout)
        {
            findCoach = false;
            BikeManager.manager.StartCoroutine(TeamTrainingCtrl());
        }
    }

    /// <summary>
    /// A two-state loop that locks speed once while the start is still ahead, then unlocks it and
    /// clears stats when the start arrives, and exits.
    /// </summary>
    IEnumerator SpinningWorkoutCtrl()
    {
        int status = 0;
        // startTime is scaled by 1000 so it can be compared with the value from GetServerTime.
        long starttimestamp = GameController.manager.eventManager.selectedInfo.startTime * 1000;
        MBike primaryBike = BikeManager.manager.GetPlayer();

        while (true)
        {
            // This is negative before the start; for example, 90 seconds before the start gives
            // -90000.
            long timeleft = NetworkController.manager.GetServerTime(Time.fixedTime) - starttimestamp;
            if (timeleft < 0 && status == 0)
            {
                primaryBike.LockSpeed();
                status = 1;
            }
            else if (timeleft >= 0 && status == 1)
            {
                primaryBike.UnlockSpeed();
                BikeManager.manager.EmptyStatData();
                break;
            }

            yield return new WaitForSecondsRealtime(1.0f);
        }
    }

    IEnumerator TeamTrainingCtrl()
    {
        int status = 0;
        long starttimestamp = GameController.manager.eventManager.selectedInfo.startTime * 1000;
        MBike primaryBike = BikeManager.manager.GetPlayer();

        while (true)
        {
            long timeleft = NetworkController.manager.GetServerTime(Time.fixedTime) - starttimestamp;
            // Enters once the start is under 30 minutes (1,800,000) away. For example, at 10
            // minutes before the start, -timeleft is 600000, which passes. After the start,
            // -timeleft is negative and also passes, so a late joiner gets state 1 on one tick and
            // state 2 on the next.
            if (status == 0 && -timeleft < 30 * 60 * 1000)
            {
                status = 1;
                // On a reconnect, the position reset and the stat clearing are skipped so that
                // existing progress is kept.
                if (!GameController.manager.eventManager.selectedInfo.reConnect)
                {
                    if (!GameController.manager.eventManager.IsVirtualCoach)
                        primaryBike.GetComponent<FixRouteControl>().ResetPosition(true, GameController.manager.predefined_lines[0]);
                    BikeManager.manager.EmptyStatData();
                }
                primaryBike.LockSpeed();
            }
            else if (status != 2 && timeleft >= 0)
            {
                status = 2;
                primaryBike.UnlockSpeed();
                if (!GameController.manager.eventManager.selectedInfo.reConnect)
                {
                    // Distance, elevation, stats and time are zeroed before the fit record starts,
                    // so the recording begins from zero.
                    primaryBike.GetComponent<FixRouteControl>().accumulateDistance = 0;
                    BikeManager.manager.statsData.ClearElevation();
                    BikeManager.manager.EmptyStatData();
                    BikeManager.manager.GetPlayer().GetComponent<FixRouteControl>().EmptyTime();
                    BikeManager.manager.StartFitRecord();
                }
                if(!GameController.manager.eventManager.IsVirtualCoach)
                {
                    GameController.manager.StartCoroutine(FindVirtualCoach());
                }
            }
            
            yield return new WaitForSecondsRealtime(1.0f);
        }
    }

    /// <summary>
    /// Polls once per frame until a bike with the coach id appears. While it waits, PowerRidingTime
    /// follows the last entry in coachTimelst, or 0 if that list is empty.
    /// </summary>
    IEnumerator FindVirtualCoach()
    {
        MBike virtualCoach;

        while (true)
        {
            yield return new WaitForEndOfFrame();
            virtualCoach = BikeManager.manager.GetPlayerById(GameController.manager.eventManager.selectedInfo.regimentInfo.virtualCoachID);
            Debug.Log("FIND VIR COACH...... " + virtualCoach);
            Debug.Log(GameController.manager.eventManager.selectedInfo.regimentInfo.virtualCoachID);
            if (virtualCoach != null) break;
            
            if(BikeManager.manager.statsData.coachTimelst.Count == 0)
            {
                BikeManager.manager.GetPlayer().PowerRidingTime = 0;
            }
            else
            {
                BikeManager.manager.GetPlayer().PowerRidingTime = BikeManager.manager.statsData.coachTimelst[BikeManager.manager.statsData.coachTimelst.Count - 1];
            }
        }
        
        if (!GameController.manager.eventManager.IsVirtualCoach)
        {
            // After a one-second wait, the player's riding time is copied from the coach.
            yield return new WaitForSecondsRealtime(1);
            BikeManager.manager.GetPlayer().PowerRidingTime = (int)virtualCoach.recentRidingInfo.ridingtime;
            BikeManager.manager.lastRidingTime = (int)virtualCoach.recentRidingInfo.ridingtime;
        }

        findCoach = true;

        // Waits until ChangePosToVirtualCoach finishes.
        yield return GameController.manager.StartCoroutine(BikeManager.manager.ChangePosToVirtualCoach(virtualCoach));
    }

    IEnumerator MatchCtrl()
    {
        int status = 0;
        long starttimestamp = GameController.manager.eventManager.selectedInfo.startTime * 1000;
        MBike primaryBike = BikeManager.manager.GetPlayer();

        while (true)
        {
            long timeleft = NetworkController.manager.GetServerTime(Time.fixedTime) - starttimestamp;
            // Uses the same 30-minute and start thresholds as TeamTrainingCtrl, but polls every
            // 0.5 seconds.
            if (status == 0 && -timeleft < 30 * 60 * 1000)
            {
                status = 1;
                if (!GameController.manager.eventManager.selectedInfo.reConnect)
                {
                    primaryBike.GetComponent<FixRouteControl>().ResetPosition(true, GameController.manager.predefined_lines[0]);
                    BikeManager.manager.EmptyStatData();
                }
                primaryBike.LockSpeed();  
            }
            else if (status != 2 && timeleft >= 0)
            {
                status = 2;
                matchStart = true;
                primaryBike.UnlockSpeed();  
                Debug.Log("START SENDED");
                if (!GameController.manager.eventManager.selectedInfo.reConnect)
                {
                    BikeManager.manager.EmptyStatData();
                    BikeManager.manager.StartFitRecord();
                }
            }

            // After the start, the close check runs before the completion check. Closing opens the
            // results through the button's click, while completing sends the result; either one
            // ends the loop.
            if (status == 2)
            {
                if (CheckMatchClose() == true)
                {
                    GameUIControl.instance.allButtonUI.openResultBtn.onClick.Invoke();
                    yield break;
                }

                if (CheckMatchComplete() == true)
                {
                    NetworkController.manager.SendMatchResult();
                    break;
                }
            }

            yield return new WaitForSecondsRealtime(0.5f);
        }        
    }

    public bool CheckMatchComplete()
    {
        MBike primaryBike = BikeManager.manager.GetPlayer();

        // For example, with a distance of 10000, an overDistance of 500 and 10600 accumulated, the
        // result is -100, so this returns true.
        return GameController.manager.eventManager.selectedInfo.matchInfo.distance + GameController.manager.eventManager.selectedInfo.matchInfo.overDistance - primaryBike.AccumulateDistance <= 0;
    }

    public bool CheckMatchClose()
    {
        long starttimestamp = GameController.manager.eventManager.selectedInfo.startTime * 1000;

        long timeleft = NetworkController.manager.GetServerTime(Time.fixedTime) - starttimestamp;
        float leastTime = GameController.manager.eventManager.selectedInfo.matchInfo.leastTime;

        // leastTime is scaled by 1000 like startTime. For example, with a leastTime of 3600, this
        // becomes true once more than 3,600,000 has elapsed since the start.
        return timeleft > leastTime * 1000;
    }
}
