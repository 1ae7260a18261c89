/*
 * Controls one circle-match race for the local client. Start registers this as the combat
 * manager's theCtrl and begins a ten-second check that moves failed peers to the MiniMap layer and
 * removes their icons. InitWaitingStatus places and locks the local bike at its start offset. Then
 * each Update starts the race once server time passes rstart, unlocking the bike and setting
 * startDT. For a client that is not commentating, Update also reports finished laps to the server
 * and plays a final-lap sound. ridingTime is measured from startDT.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Net.Sockets;

public class CombatControl : MonoBehaviour {
    public DateTime startDT;
    /// <summary>
    /// Returns 0 before the start and the wall-clock seconds since startDT during the race. After
    /// raceFinished, the first read stores the value in selfRidingTime and later reads return it. A
    /// stored value of 0.1 s or less is worked out again.
    /// </summary>
    public float ridingTime
    {
        get {
            if (!raceStarted) return 0f;
            if (raceFinished) {
                if (selfRidingTime > 0.1f) return selfRidingTime;
                else
                {
                    selfRidingTime = (float)((DateTime.Now - startDT).TotalSeconds);
                    return selfRidingTime;
                }
            }
            else return (float)((DateTime.Now - startDT).TotalSeconds);
        }
    }

    public float selfRidingTime = 0f;
    private bool raceStarted = false;
    public bool raceFinished = false;
    private uint __sound__player__lap = 0;
    private HashSet<uint> fail_ids = new HashSet<uint>();
    void Start () {
        GameController.manager.combatMan.theCtrl = this;
        StartCoroutine("CheckIfBikeFailed");
    }
    
    /// <summary>
    /// Needs a FixRouteControl on the local player. Setting raceStarted to false lets LetGameStart
    /// start the race again later.
    /// </summary>
    public void InitWaitingStatus() {
        MBike thePlayer = BikeManager.manager.GetPlayer();
        FixRouteControl control = thePlayer.GetComponent<FixRouteControl>();
        control.startDistance = GameController.manager.combatMan.startDistance;
        control.SetStartOffset(GameController.manager.combatMan.offset);
        control.ResetPosition(true);
        thePlayer.LockSpeed();
        raceStarted = false;
    }

    void LetGameStart() {
        long t_r_start = GameController.manager.combatMan.rstart;
        // t_s is server time minus the scheduled start. The start runs on the first frame where it
        // is positive, and only once because raceStarted is then set.
        long t_s = NetworkController.manager.GetServerTime(Time.fixedTime) - t_r_start;
        if (!raceStarted && t_s > 0) {
            raceStarted = true;
            MBike thePlayer = BikeManager.manager.GetPlayer();
            FixRouteControl control = thePlayer.GetComponent<FixRouteControl>();
            BikeManager.manager.EmptyStatData(); //clear the segment stat information after the race officially start
            thePlayer.UnlockSpeed();
            // startDT uses the local clock at the frame the start is seen, not the server start
            // time.
            startDT = System.DateTime.Now;
            // temp fix add the finish lap msg to check the match progress
            if (!GameController.manager.combatMan.isCommentate)
            {
                NetworkController.manager.SendCircleMatchFinishLoopMsg();
            }
        }
    }

    void Update () {
        LetGameStart();

        if (!GameController.manager.combatMan.isCommentate)
        {
            // if complete lanvevia, send one finish loop msg to server
            if (GameController.manager.combatMan.CompelteLanveVia())
            {
                NetworkController.manager.SendCircleMatchFinishLoopMsg();
                // Shows the number of the lap now being ridden, one past the finished count.
                UIGroup.instance.uiCrtl.circleCanvas.showStartLap(GameController.manager.combatMan.finished_lap + 1);
            }
        }

        if (!GameController.manager.combatMan.isCommentate) {
            if (GameController.manager.combatMan.matchType == CircleMatchType.Elimanate || GameController.manager.combatMan.matchType == CircleMatchType.Team) {
                MBike player = BikeManager.manager.GetPlayer();
                //if player is in final lap
                if (GameController.manager.combatMan.finished_lap > 2 && player.Tracker.route.totalDistance * (GameController.manager.combatMan.finished_lap + 1) - player.AccumulateDistance < 50 && __sound__player__lap != GameController.manager.combatMan.finished_lap) {
                    BikeManager.manager.uiCtrl.circleCanvas.PlayerSoundEffectInstant(2);
                    __sound__player__lap = GameController.manager.combatMan.finished_lap;
                }
            }
        }

        
    }

    /// <summary>
    /// Ids go into a set, so duplicates do nothing. Nothing here removes an id.
    /// </summary>
    public void AddOneFailUser(uint id) {
        fail_ids.Add(id);
    }

    IEnumerator CheckIfBikeFailed() {
        while (true)
        {
            // The wait comes first, so the first check runs ten seconds after Start.
            yield return new WaitForSeconds(10f);
            int m_l_id = LayerMask.NameToLayer("MiniMap");
            foreach (var kv in BikeManager.manager.peers)
            {
                uint id = kv.Key;
                if (fail_ids.Contains(id))
                {
                    MBike failedBike = kv.Value;
                    // The layer is changed only when it is not already MiniMap. The icon is
                    // deleted on every pass for each failed peer.
                    if (failedBike.gameObject.layer != m_l_id)
                    {
                        BikeManager.ChangeLayerRecursively(failedBike.transform, "MiniMap");
                    }
                    failedBike.DeleteCombatPlayerIcon();
                }
            }
        }
    }
}
