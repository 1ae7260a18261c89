/*
 * Runs one riding scene: it builds the local rider, fills the table of which road follows which,
 * and keeps the other bikes in step with network messages. It also spawns AI riders and replays a
 * recorded ride as a mirror bike. Awake sets the static singleton and the collections, and Start
 * must then build the route table before the primary bike is placed. Each frame, Update runs a
 * one-second loop that appends stats to the ride recording. A second one-second loop reads device
 * data, caps power, publishes the rider's status and repositions every bike. Incoming status and
 * turn-around messages are applied per bike through a shared timestamp filter, and minimap icons
 * are pooled by bike id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Lanvevia.proto;

using Lite.Gameplay;
using GatherConfigInLite;
using Utils;

/// <summary>
/// Expected once per scene; a second instance removes only its own component in Awake and leaves
/// the first as the static manager.
/// </summary>
public class BikeManager : MonoBehaviour
{
    public float slopeMulti = 1;
    /// <summary>
    /// Kilometres: CheckSubscribeAvailable converts the trial plus ride distance to km before
    /// comparing it with this value.
    /// </summary>
    public const float newUserDistanceLimit = 100f;
    
    /// <summary>
    /// Parent transform for every spawned bike and for newly instantiated map icons.
    /// </summary>
    public Transform bikeColl;
    /// <summary>
    /// Set by the first BikeManager to wake; most methods read shared state through it.
    /// </summary>
    public static BikeManager manager;
    /// <summary>
    /// Index 0 is used when the profile's sex is 1 and index 1 otherwise, so at least two prefabs
    /// are required.
    /// </summary>
    public FixRouteControl[] bikePrefabs;

    /// <summary>
    /// Id of the bike the camera follows. It starts as the user's own id, and SendRidingMsgToServer
    /// adds it as watchingId only when it differs from the primary bike.
    /// </summary>
    public uint targetBikeID = 0;

    public RouteNet routeNet;
    /// <summary>
    /// Distance along the route graph at which AI bikes are placed, ahead for Forward and negated
    /// for Backward.
    /// </summary>
    public float createAIDis = 300f;

    /// <summary>
    /// Guards SetRacingModeStart so the mirror bike is created at most once per manager.
    /// </summary>
    private bool mirrorStartRiding = false;

    private MBike primaryBike;
    private MBike mirrorBike;

    public CameraGroupInit cameraGroup;

    public int deltaExp = 0;

    public int expReturnCode = 0;

    /// <summary>
    /// Owns the ride recording; its duringRecording flag gates every write to stMan.encoder in this
    /// class.
    /// </summary>
    [NonSerialized]
    public LanveviaSTManager stMan;

    //////////////array for elevation map/////////////
    public Dictionary<uint, BikeMapIcon> mapIconPeers;
    /// <summary>
    /// Stack of deactivated icons; TouchBikeIcon reuses the last one before instantiating a new
    /// one.
    /// </summary>
    List<BikeMapIcon> unUsedIconPeers;
    /// <summary>
    /// Loaded from Resources in Awake and cloned only when the pool is empty.
    /// </summary>
    BikeMapIcon mapIconPrefab;

    ////////////array for online mode ////
    public Dictionary<uint, MBike> peers;
    /// <summary>
    /// Latest nearby-positions message; GetFoucsPosInNearBy scans it for the focused bike.
    /// </summary>
    public MsgUserPositionsMessage nearByDatas;
    public long nearByReceiveTime;

    public RidingStatsData statsData = new RidingStatsData();
    /// <summary>
    /// Period in seconds of the record loop in Update.
    /// </summary>
    private readonly float stateTimer = 1.0f;

    public GameUIControl gameUIPrefab;

    public LimitChecker limitChecker;

    /// <summary>
    /// Accumulates frame time for the record loop. Update subtracts the period rather than zeroing
    /// it, so any overshoot carries into the next second.
    /// </summary>
    float stateCountDown = 0.0f;
    /// <summary>
    /// Reads NP from the ride stats, or 0 when statsData has been set to null.
    /// </summary>
    public float NP
    {
        get
        {
            if (statsData != null)
            {
            return statsData.NP;
            }
            else
            {
                return 0;
            }
        }
    }
    //////////for real bike //////////////////
    public float disCoachDiff =0;
    public CameraSwitch __cameraSwitcher;

	/// <summary>
	/// When false, power and cadence come from keyboard keys in ConfigureBikeData instead of the
	/// device bridge.
	/// </summary>
	public bool from_device = true;
	/// <summary>
	/// Highest riding time recorded in Workout, and in TeamWorkout once a coach is found;
	/// GatherRecord only ever raises it.
	/// </summary>
	public int lastRidingTime;
    AudioSource __audio_source;

    /// <summary>
    /// Time since the last status publish. It is set to -1 after a turn ends, so the next publish
    /// waits two seconds instead of one.
    /// </summary>
    float publishStatusCount;
    /// <summary>
    /// Set while turning or while jumping to a coach; periodic publishing is skipped until it
    /// clears.
    /// </summary>
    bool disablePublish;
    /// <summary>
    /// Server time of the first movement; 0 means the ride has not started, which Update and
    /// raceStarted both test.
    /// </summary>
    public long startRidingTime;
    public AIManager aiManager;
    /// <summary>
    /// Milliseconds passed to SetRacingModeStart; it shifts the mirror replay schedule in
    /// SimulateMirror and enables catch-up jumps in GetMessage.
    /// </summary>
    long mirrorExtraTime;

    /// <summary>
    /// Linear search of the latest nearby data for the focused bike's id; it returns null when no
    /// data has arrived or the bike is not listed.
    /// </summary>
    public MsgUserPositionMessage GetFoucsPosInNearBy()
    {
        if (nearByDatas != null)
        {
            for (int i = 0; i < nearByDatas.positions.Count; i++)
            {
                if (nearByDatas.positions[i].id == GetFocusPlayer().bikeID)
                {
                    return nearByDatas.positions[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Checks the primary bike first and then the peer dictionary, returning null for unknown ids;
    /// primaryBike must already exist because its id is read unguarded.
    /// </summary>
    public MBike GetPlayerById(uint id)
    {
        if (id == primaryBike.bikeID)
        {
            return primaryBike;
        }
        MBike peer;
        if (manager.peers.TryGetValue(id, out peer))
        {
            return peer;
        }
        return null;
    }

    /// <summary>
    /// The collections and recorder are created before the singleton check, so a duplicate still
    /// has them when Destroy(this) removes it at the end of the frame.
    /// </summary>
    void Awake()
    {
        primaryBike = null;
        mapIconPeers = new Dictionary<uint, BikeMapIcon>();
        unUsedIconPeers = new List<BikeMapIcon>();
        peers = new Dictionary<uint, MBike>();
        stMan = new LanveviaSTManager();
        mapIconPrefab = Resources.Load<BikeMapIcon>("MapBikeIcon");
        // Only the first instance keeps the audio source and becomes the static manager.
        if (manager == null)
        {
            manager = this;
            __audio_source = GetComponent<AudioSource>();
            return;
        }

        if (manager != this)
        {
            Destroy(this);
        }
    }

    /// <summary>
    /// The order matters: the limit checker is needed by CheckPowerLimit, and the route table must
    /// be filled before MakePrimaryPlayer places the bike and reads its next route.
    /// </summary>
    void Start()
    {
        limitChecker = new LimitChecker(GameController.manager.userInfo.ability, GameController.manager.isLimitRecreate);
        Instantiate(gameUIPrefab).transform.SetParent(null, false);
        InitRouteMatrix();
        MakePrimaryPlayer();
        GameController.manager.activityCtrlMan.Init();
    }

    public MBike GetMirrorBike()
    {
        return mirrorBike;
    }

    /// <summary>
    /// 骑行界面掉头
    /// </summary>
    public void TurnAround()
    {
        //当前车手掉头
        if(primaryBike.stopTurning && primaryBike.Speed > 0)
        {
            // Only allowed once a previous turn has finished and the bike is moving.
            primaryBike.TurnAround(-1f);
            
            //发送通知到服务器告知掉头
            long server_time = NetworkController.manager.GetServerTime(Time.fixedTime);
            float curDistance = primaryBike.CurrentDistance;
            NetworkController.manager.PublishTurnAround(primaryBike.bikeID, server_time, curDistance);
            // Status publishing pauses until the bike reports isTurning false; Update then resumes
            // it after a two-second gap.
            disablePublish = true;
            // A turn leaves any fixed-route mode except Workout and Competition and drops to
            // FreeRiding; the mirror replay is stopped as well.
            if (GameController.manager.CurMatchType != MatchType.Workout
                && GameController.manager.CurMatchType != MatchType.Competition)
            {
                GameController.manager.CurMatchType = MatchType.FreeRiding;
            }
            StopSimulate();
        }
    }

    /// <summary>
    /// Stops the replay coroutine by the name it was started with, then force-removes the mirror
    /// bike because RemovePlayer skips id-based rules only when forced.
    /// </summary>
    public void StopSimulate()
    {
        StopCoroutine("SimulateMirror");
        // The mirror bike is registered in peers under id 8888 and is removed with force.
        RemovePlayer(8888,true);
    }

    /// <summary>
    /// Called from Update on first movement with no argument. It stamps the ride start and, in a
    /// mirror road challenge, creates the mirror once, using timepassed as the replay offset in
    /// milliseconds.
    /// </summary>
    public void SetRacingModeStart(long timepassed = 0)
    {
        startRidingTime = NetworkController.manager.GetServerTime(Time.fixedTime);
        if (GameController.manager.CurMatchType == MatchType.RoadChallenge && GameController.manager.onlineMatchMan.isChallengeMirror && !mirrorStartRiding)
        {
            mirrorStartRiding = true;
            mirrorExtraTime = timepassed;
            MakePrimaryPlayerMirror();
        }

        // A new AIManager replaces any previous one on each call in these two modes; MakeAIPlayer
        // and RemovePlayer both depend on it existing.
        if (GameController.manager.CurMatchType == MatchType.RoadChallenge
            || GameController.manager.CurMatchType == MatchType.FreeRiding)
        {
            aiManager = new AIManager(120f, 1f, 10);
        }
    }

    /// <summary>
    /// Runs once per frame and assumes the primary bike was created in Start.
    /// </summary>
    void Update()
    {
        // Lets the route guider switch the bike onto the next configured road when it reaches the
        // end of the current one.
        if (primaryBike.routeGuider.NeedSetToNextRoute())
        {
            Debug.LogWarning("READY TO CONFIG NEXT ROUTE: " + primaryBike.Tracker.route.id);
            primaryBike.routeGuider.ConfigNextRoute();
        }

        // The first frame with speed above 0.01 starts the ride; after that startRidingTime is
        // non-zero and this branch does not run again.
        if (primaryBike.Speed > 0.01f && startRidingTime == 0)
        {
            SetRacingModeStart();
        }
        stateCountDown += Time.deltaTime;
        // Record loop: with frames of 0.3 s, the counter reaches 1.2, records once and keeps 0.2
        // for the next second.
        if (stateCountDown >= stateTimer)
        {
            GatherRecord();
            // Music workouts also score each second from power, target and actual cadence, and
            // heart rate.
            if (GameController.manager.CurMatchType == MatchType.MusicWorkout)
            {
                GameController.manager.scoreMan.CalScore(
                    primaryBike.Power,
                    (int)GameController.manager.trainingMan.CurStep.targetCadence,
                    (int)primaryBike.Cadence,
                    primaryBike.HeartRate);
            }
            stateCountDown -= stateTimer;
        }
        publishStatusCount += Time.deltaTime;
        // While publishing is disabled, the counter still grows but is reset to -1 as soon as the
        // turn ends, so the backlog is not flushed at once.
        if (disablePublish)
        {
            if (!primaryBike.isTurning)
            {
                disablePublish = false;
                publishStatusCount = -1.0f;
            }
        }
        else if (publishStatusCount >= 1.0f)
        {
            publishStatusCount = publishStatusCount - 1.0f;
            ConfigureMainPlayer();
        }
        if (aiManager != null)
        {
            aiManager.UpdateState();
        }

        // Exceptions from the subscription check are logged here and go no further, so the rest of
        // the frame's work is not cut short by them.
        try
        {
            CheckSubscribeAvailable();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            Debug.LogError(e.StackTrace);
        }
    }

    /// <summary>
    /// Runs every frame. It blocks riding when the subscription period is over, or when a new
    /// user's trial distance plus this ride reaches the limit, and re-enables riding otherwise.
    /// </summary>
    void CheckSubscribeAvailable()
    {
        if (DeviceUICtrl.instance != null && DeviceUICtrl.instance.gameObject.activeInHierarchy)
            return;
        // newUserDistance is scaled by 1000 and added to the ride's accumulated distance, then the
        // sum is divided by 1000. For example, 95 plus a 6000 m ride gives (6000 + 95000) / 1000 =
        // 101, which is at or above 100, so riding is blocked.
        double newUserDistance = GameController.manager.subscribeMan.newUserDistance * 1000f;
        float totalDistance = (GetPlayer().AccumulateDistance + (float)newUserDistance) / 1000f;
        if (!GameController.manager.subscribeMan.IsDuringSubscribeTime() ||
            (GameController.manager.subscribeMan.isNewUser && totalDistance >= newUserDistanceLimit))
        {
            GameController.manager.subscribeMan.canRiding = false;
            // The alert is shown only while neither the device panel nor the subscribe tip is
            // visible. Both buttons activate the tip, which stops the alert from reappearing on
            // the following frames.
            if ((DeviceUICtrl.instance != null && DeviceUICtrl.instance.gameObject.activeInHierarchy) ||
                GameUIControl.instance.subscribeTipUI.gameObject.activeInHierarchy) return;
            //过期或超过试用距离
            GameController.manager.infoConfirmAlert.ShowWithText(
                I18N.manager.GetText("SubscribeTimeWarning"),
                () =>
                {
                    GameUIControl.instance.subscribeTipUI.gameObject.SetActiveFast(true);
                    GameController.manager.subscribeUI.gameObject.SetActiveFast(true);
                },
                //确定按钮
                () => { GameUIControl.instance.subscribeTipUI.gameObject.SetActiveFast(true); },
                I18N.manager.GetText("GKC_875"),
                I18N.manager.GetText("Close"),
                -1, false, "", true);
        }
        else
        {
            // When allowed again, the flag is restored and the tip is hidden every frame.
            GameController.manager.subscribeMan.canRiding = true;
            GameUIControl.instance.subscribeTipUI.gameObject.SetActiveFast(false);
        }
    }

    /// <summary>
    /// In scheduled event modes, the speed lock is lifted only once server time reaches the event
    /// start. The start time is multiplied by 1000 to compare it in milliseconds; all other modes
    /// unlock at once.
    /// </summary>
    public void UnLockSpeed()
    {
        MBike player = GetPlayer();
        MatchType type = GameController.manager.CurMatchType;
        if (type == MatchType.Workout || type == MatchType.Match || type == MatchType.TeamWorkout)
        {
            long start_time = GameController.manager.eventManager.selectedInfo.startTime * 1000;
            if (NetworkController.manager.GetServerTime(Time.fixedTime) - start_time >= 0)
            {
                player.UnlockSpeed();
            }
        }
        else
        {
            player.UnlockSpeed();
        }
    }


    /// <summary>
    /// Recursive calls rely on the default includeChild of true, so passing true here changes the
    /// whole subtree, while false changes only the root.
    /// </summary>
    public static void ChangeLayerRecursively(Transform t, string name, bool includeChild = true)
    {
        int layer = LayerMask.NameToLayer(name);
        t.gameObject.layer = layer;
        if (includeChild)
        {
            foreach (Transform child in t)
            {
                ChangeLayerRecursively(child, name);
            }
        }
    }

    /// <summary>
    /// TeamWorkout time is server seconds since the event start, clamped at 0 before the start.
    /// Other modes use the bike's power riding time.
    /// </summary>
    int GetRidingTime()
    {
        int ridingTime = 0;
		if(GameController.manager.CurMatchType == MatchType.TeamWorkout)
        {
            ridingTime = Mathf.Max(0, (int)(NetworkController.manager.GetServerTime(Time.fixedTime) / 1000 - GameController.manager.eventManager.selectedInfo.startTime));
        }
        else
        {
            ridingTime = GetPlayer().PowerRidingTime;
        }
        return ridingTime;
    }

    /// <summary>
    /// Called once per second from Update. It writes lap boundaries, a stats sample, an instant
    /// position message and a record row, all stamped with the same curTime, and only while the
    /// recorder is open.
    /// </summary>
    void GatherRecord()
    {
        if (stMan.duringRecording)
        {
            long curTime = NetManager.GetTime();
            int ridingTime = GetRidingTime();
			if ((GameController.manager.CurMatchType == MatchType.TeamWorkout
                && GameController.manager.activityCtrlMan.findCoach)
                || GameController.manager.CurMatchType == MatchType.Workout)
            {
                //网络波动导致时间误差
                if (ridingTime - lastRidingTime >= 1)
                {
                    ridingTime = lastRidingTime + Mathf.FloorToInt(ridingTime - lastRidingTime);
                }
                // lastRidingTime only moves forward. If network jitter yields 41 after 42, the
                // stored value stays 42 while 41 is still recorded this second.
                if (ridingTime >= lastRidingTime)
                {
                    lastRidingTime = ridingTime;
                }
            }

            if (GameController.manager.CurMatchType == MatchType.TeamWorkout
                || GameController.manager.CurMatchType == MatchType.Workout)
            {
                // The lap end is handled before the lap start, so when a training step ends and
                // the next begins in the same second, the old lap closes first.
                if (GameController.manager.trainingMan.stepEnd)
                {
                    GameController.manager.trainingMan.stepEnd = false;
                    statsData.EndLap(curTime);
					stMan.encoder.WriteLapEnd(statsData.totalElevation, statsData.LapDrop(), statsData.LapTotalTime(),
                        statsData.LapAccumulateDistance(),
                        statsData.LapRidingTime(), statsData.LapCalerie(),
                        statsData.LapMaxPower(), statsData.LapMaxSpeed(),
                        statsData.LapMaxCadence(), statsData.LapMaxHeartRate(),
                        statsData.AvgPower(true), statsData.AvgSpeed(true),
                        statsData.AvgCadence(true), statsData.AvgHeartRate(true), curTime);
                }
            }

            if (GameController.manager.CurMatchType == MatchType.TeamWorkout
                || GameController.manager.CurMatchType == MatchType.Workout)
            {
                // A finished training opens no new lap, so FinishFitWritting has none left to
                // close.
                if (GameController.manager.trainingMan.stepStart && !GameController.manager.trainingMan.isFinish)
                {
                    GameController.manager.trainingMan.stepStart = false;
                    statsData.StartLap(curTime);
                    stMan.encoder.WriteLapStart(curTime);
                }
            }

            // The stats sample must be added before the encoder writes, because the lap and
            // average figures used later come from statsData.
            statsData.AddOne(primaryBike.Power, primaryBike.Speed, primaryBike.Cadence, primaryBike.HeartRate,
              primaryBike.AccumulateDistance, primaryBike.CurrentElevation, curTime, false, ridingTime);
            var pb = primaryBike;
            stMan.encoder.WriteLanveviaInstantMsg(curTime, (uint)pb.Tracker.route.id, pb.Direction, pb.CurrentDistance, ridingTime);
            stMan.encoder.WriteRecord(pb.Power, pb.Speed, pb.Cadence, pb.HeartRate,
                pb.AccumulateDistance, pb.CurrentElevation, pb.CurrentSlope, curTime,
                pb.bikeController.target_pos.x, pb.bikeController.target_pos.z,
                BLEBridge.manager.GetDeviceInfoByType(DeviceType.Power));
        }
    }

    /// <summary>
    /// Coroutine that moves the primary bike onto a coach's road, distance, direction and lane.
    /// Publishing is held off while the position is rebuilt, then resumes after the frame ends.
    /// </summary>
    public IEnumerator ChangePosToVirtualCoach(MBike coach)
    {
        Debug.Log("CHANGE TO COACH................................");
        GameController.manager.voiceMan.workoutAudio?.SetToPlay(primaryBike.PowerRidingTime);
        Debug.LogWarning("COACH RIDINGTIME: " + coach.recentRidingInfo.ridingtime);
        disablePublish = true;
        // Start distance, direction and offset must be set before ResetPosition, which rebuilds
        // the bike on the coach's route from them.
        primaryBike.bikeController.startDistance = coach.Tracker.currentDistance;
        primaryBike.bikeController.direction = coach.Direction;
        primaryBike.bikeController.SetStartOffset(coach.bikeController.startOffset);
        disCoachDiff = coach.recentRidingInfo.totalDistance - primaryBike.bikeController.accumulateDistance;
        primaryBike.bikeController.ResetPosition(true, coach.Tracker.route.id);
        // The coach's road index comes from the low 16 bits of its symbol minus one. A low part of
        // 3 selects index 2, and a low part of 0 would give -1, which is clamped to 0.
        int roadTrackId = ((int)coach.recentRidingInfo.symbol & 0xFFFF) - 1;
        if (roadTrackId < 0)
        {
            roadTrackId = 0;
        }
        Debug.Log(roadTrackId);
        Debug.Log(coach.Tracker.route.id);
        primaryBike.routeGuider.ConfigRouteToIndex(roadTrackId);
        // An immediate publish sends the new position before the flag clears.
        ConfigureMainPlayer();
        yield return new WaitForEndOfFrame();
        disablePublish = false;

    }

    /// <summary>
    /// Fills the route table with one slot per route and direction. It chooses a fixed loop by
    /// scene build index, first setting defaults for connecting roads and then overriding them pair
    /// by pair.
    /// </summary>
    void InitRouteMatrix()
    {
        routeNet.RouteForbidSet = new HashSet<int>();
        routeNet.RouteMatrix = new int[routeNet.allRoutes.Length * 2];
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 7)
        {
            // Default next-road entries are written first so that the SetRouteHelper calls below
            // can overwrite the connector roads they pass through.
            SetAllConnectedRoad();

            SetRouteHelper(2, true, 3, true);
            SetRouteHelper(3, true, 4, false);
            SetRouteHelper(4, false, 5, true);
            SetRouteHelper(5, true, 6, true);
            SetRouteHelper(6, true, 7, true);
            SetRouteHelper(7, true, 8, false);
            SetRouteHelper(8, false, 9, true);
            SetRouteHelper(9, true, 10, true);
            SetRouteHelper(10, true, 1, true);
            SetRouteHelper(1, true, 2, true);
        }
        else if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 8)
        {
            SetAllConnectedRoad();

            SetRouteHelper(1, true, 2, true);
            SetRouteHelper(2, true, 3, true);
            SetRouteHelper(3, true, 4, true);
            SetRouteHelper(4, true, 5, true);
            SetRouteHelper(5, true, 6, true);
            SetRouteHelper(6, true, 7, true);
            SetRouteHelper(7, true, 8, true);
            SetRouteHelper(8, true, 9, true);
            SetRouteHelper(9, true, 10, true);
            SetRouteHelper(10, true, 11, true);
            SetRouteHelper(11, true, 12, true);
            SetRouteHelper(12, true, 13, true);
            SetRouteHelper(13, true, 14, true);
            SetRouteHelper(14, true, 15, false);
            SetRouteHelper(15, false, 1, true);
        }
        else
        {
            // In other scenes, some road directions are put in the forbidden set before the table
            // is filled.
            ForbidRouteHelper(14, false);
            ForbidRouteHelper(13, false);
            ForbidRouteHelper(8, false);

            SetAllConnectedRoad();

            SetRouteHelper(1, true, 15, false);
            SetRouteHelper(15,true,1,false);
            SetRouteHelper(15, false, 4, false);
            SetRouteHelper(4,true,15,true);
            SetRouteHelper(4, false, 2, true);
            SetRouteHelper(2,false,4,true);
            SetRouteHelper(2, true, 6, true);
            SetRouteHelper(6, false, 2, false);
            SetRouteHelper(6, true, 11, false);
            SetRouteHelper(11, true, 6, false);
            SetRouteHelper(11, false, 16, true);
            SetRouteHelper(16, false, 11,true);
            SetRouteHelper(16, true, 10, false);
            SetRouteHelper(10,true,16,false);
            SetRouteHelper(10,false,1,true);
            SetRouteHelper(1,false,10,true);

            SetRouteHelper(14,false,1,false);
            SetRouteHelper(14, true, 6, true);

            SetRouteHelper(3, true, 12, true);
            SetRouteHelper(12, false, 3, false);
            SetRouteHelper(12, true, 5, true);
            SetRouteHelper(5, false, 12, false);
            SetRouteHelper(5, true, 7, false);
            SetRouteHelper(7,true,5,false);

            SetRouteHelper(3, false, 16, false);

            SetRouteHelper(7,false,15,false);

            SetRouteHelper(8,false,5,false);

            SetRouteHelper(8,true,12,true);

            SetRouteHelper(9,true,13,true);

            SetRouteHelper(9, false, 3, true);

            SetRouteHelper(13, true, 9, false);
        }
    }

    /// <summary>
    /// Finds a connecting road leaving lid in direction dir whose first onward connection reaches
    /// lid_next in dir_next. It then writes two entries, lid to the connector and the connector to
    /// lid_next, and throws if no connection leads there.
    /// </summary>
    void SetRouteHelper(int lid, bool dir, int lid_next, bool dir_next)
    {
        CatmullRomSpline curRoute = routeNet.GetRouteById(lid);
        RouteConnection[] connections = curRoute.forwardConnections;
        if (!dir)
        {
            connections = curRoute.backwardConnections;
        }
        foreach (RouteConnection rc in connections)
        {
            RouteConnection[] nextForwardConnetions = rc.toRoute.forwardConnections;
            // Which end the connector is entered from decides whether its forward or backward
            // connections are checked.
            if(!rc.toRouteDirection)
            {
                nextForwardConnetions = rc.toRoute.backwardConnections;
            }
            // Only the connector's first connection is compared, so a pair is found only when
            // lid_next is listed first on that side.
            if(nextForwardConnetions[0].toRoute.id == lid_next && nextForwardConnetions[0].toRouteDirection == dir_next)
            {
                routeNet.SetNextRouteMatrix(lid, dir, rc.toRoute.id, rc.toRouteDirection);
                routeNet.SetNextRouteMatrix(rc.toRoute.id, rc.toRouteDirection, lid_next, dir_next);
                return;
            }
        }
        throw new Exception("Error Route Config" + lid +"," +dir+","+lid_next+","+dir_next);
    }

    /// <summary>
    /// Connecting roads get a default for both directions, pointing at the first connection on each
    /// side.
    /// </summary>
    void SetAllConnectedRoad()
    {
        foreach (CatmullRomSpline route in routeNet.allRoutes)
        {
            if (route.isConnectedRoad)
            {
                var cons = route.forwardConnections;
                routeNet.SetNextRouteMatrix(route.id, true, cons[0].toRoute.id, cons[0].toRouteDirection);
                cons = route.backwardConnections;
                routeNet.SetNextRouteMatrix(route.id, false, cons[0].toRoute.id, cons[0].toRouteDirection);
            }
        }
    }


    /// <summary>
    /// Adds the road and direction to the forbidden set as id*2-2 for forward and id*2-1 for
    /// backward. Then every road that can be entered from it is added with its direction reversed.
    /// For example, road 14 backward gives 27, and a connection into road 9 forward adds 17.
    /// </summary>
    void ForbidRouteHelper(int lid, bool dir)
    {
        CatmullRomSpline curRoute = routeNet.GetRouteById(lid);
        routeNet.RouteForbidSet.Add(lid * 2 - (dir ? 2 : 1));
        RouteConnection[] connections = curRoute.backwardConnections;
        if (!dir)
        {
            connections = curRoute.forwardConnections;
        }
        foreach (RouteConnection rc in connections)
        {
            routeNet.RouteForbidSet.Add(rc.toRoute.id * 2 - (!rc.toRouteDirection ? 2 : 1));
        }
    }

    /// <summary>
    /// Creates the local rider from the user profile: prefab by sex, route and start slot, camera,
    /// ranking board and outfit. It then starts recording when the mode allows and links a primary
    /// map icon.
    /// </summary>
    public void MakePrimaryPlayer()
    {
        FixRouteControl player_prefab = null;
        var userinfo = GameController.manager.userInfo;
        if (userinfo.sex == 1)
            player_prefab = bikePrefabs[0];
        else
        {
            player_prefab = bikePrefabs[1];
        }
        var player = Instantiate(player_prefab
            , Vector3.zero
            , Quaternion.identity);
        player.routeNet = routeNet;
        player.speed = 0f;
        // primaryBike must be set before ConfigureRoute, because GetStartDistance reads its lane
        // data.
        primaryBike = player.GetComponent<MBike>();
        targetBikeID = userinfo.id;
        ConfigureRoute(player);
        // ConfigureRoute has just written the start distance and offset into GameController, so
        // these lines copy back the values it computed.
        player.startDistance = GameController.manager.startDistance;
        player.SetStartOffset(GameController.manager.startOffset);
        primaryBike.NickName = userinfo.nickname;
        primaryBike.Muser = userinfo.weight;
        primaryBike.bikeID = userinfo.id;
        cameraGroup.AssignCameraTarget(primaryBike);
        // The rider joins the ranking board for its direction; RemovePlayer uses the same
        // direction choice to leave it.
        if (player.direction)
        {
            primaryBike.boardRank = player.tracker.route.forwardBoards.AddNew(new BoardItemContent(primaryBike));
        }
        else
        {
            primaryBike.boardRank = player.tracker.route.backwarBoards.AddNew(new BoardItemContent(primaryBike));
        }
        player.transform.SetParent(bikeColl);

        MBikeStyle style = player.GetComponent<MBikeStyle>();
        primaryBike.style = style;
        primaryBike.userInfo = userinfo;

        style.ChangeBikes(userinfo);
        style.ChangeDress(userinfo);

        // Event modes start the recording here only on a reconnect; every other mode starts it
        // when the bike is created.
        if (GameController.manager.CurMatchType == MatchType.TeamWorkout
            || GameController.manager.CurMatchType == MatchType.Match)
        {
            if (GameController.manager.eventManager.selectedInfo.reConnect)
            {
                StartFitRecord();
            }
        }
        else
        {
            StartFitRecord();
        }

        GameController.manager.slopeTransMan.SetGradeAndTargetPowerThreadOn();

        var icon = TouchBikeIcon(primaryBike.bikeID);
        icon.CreateBikeLink(primaryBike);
        icon.SetStyle(BikeMapIconStyle.Primary);
    }

    /// <summary>
    /// Turns a grid slot into a start distance and lane offset. The slot number gives the row (pos
    /// / row) and the lane (pos % row + 1), and lanes alternate around the centre track outside
    /// Match.
    /// </summary>
    float GetStartDistance(bool direction, float totalDistance, int row,float space, int pos,out float offset)
    {
        float distance = 0;
        offset = 0;
        int r = pos / row;
        int index = pos % row + 1;
        if (GameController.manager.CurMatchType != MatchType.Match)
        {
            // Lane 1 stays on the centre track, lane 2 goes one to one side, lane 3 two to the
            // other side and lane 4 three to the first side.
            index = primaryBike.bikeStatus.centerTrackIdx + (index - 1) * (index % 2 > 0 ? -1 : 1);
        }
        // A reverse direction negates the track index before it is turned into an offset.
        if (!direction)
        {
            index = -index;
        }
        offset = primaryBike.bikeStatus.GetOffsetFromTrackId(index);
        if (GameController.manager.CurMatchType == MatchType.Match)
        {
            // Match starts are measured back from the event's start distance, and the same gap is
            // stored as overDistance. With space 10 and row 1, the gap is 15, so a forward start
            // of 1000 becomes 985.
            GameController.manager.eventManager.selectedInfo.matchInfo.overDistance = space * r + space * 0.5f;
            if (direction)
            {
                distance = GameController.manager.eventManager.selectedInfo.matchInfo.startDistance - (space * r + space * 0.5f);
            }
            else
            {
                distance = GameController.manager.eventManager.selectedInfo.matchInfo.startDistance + space * 0.5f + space * r;
            }
        }
        else
        {
            // Free starts count from the road's start forward or from its end backward. With row
            // 4, space 10 and pos 5, r is 1, giving 15 m forward or totalDistance - 15 backward.
            if (direction)
            {
                distance = space * r + space * 0.5f;
            }
            else
            {
                distance = totalDistance - space * 0.5f - space * r;
            }
        }

        return distance;
    }

    /// <summary>
    /// Returns a copy of the direction list for the current mode, or an empty list for modes
    /// without one.
    /// </summary>
    List<bool> GetRouteDirs()
    {
        switch (GameController.manager.CurMatchType)
        {
            case MatchType.RoadChallenge:
                return new List<bool>(GameController.manager.exerInfo.directions);
            case MatchType.Competition:
                return new List<bool>(GameController.manager.compLegInfo.directions);
            case MatchType.TeamWorkout:
                return new List<bool>(GameController.manager.eventManager.selectedInfo.directions);
            case MatchType.Match:
                return new List<bool>(GameController.manager.eventManager.selectedInfo.directions);
            default:
                return new List<bool>(0);
        }
    }

    /// <summary>
    /// Sets up the bike's route guider and start position. Predefined lines or a coach role use the
    /// configured roads and directions; otherwise the bike starts on road 1 going forward.
    /// </summary>
    void ConfigureRoute(FixRouteControl fc)
    {
        MBike player = fc.GetComponent<MBike>();
        if ((GameController.manager.predefined_lines != null && GameController.manager.predefined_lines.Length > 0)
            || GameController.manager.eventManager.IsCoach)
        {
            List<bool> dirs = GetRouteDirs();
            // The first listed direction is used, or forward when the list is empty. The direction
            // must be set before GetStartDistance, which takes it as input.
            fc.direction = dirs.Count > 0 ? dirs[0] : true;
            player.routeGuider = new MBikeRouteGuider();
            player.routeGuider.Init(player, GameController.manager.predefined_lines, dirs);
            int roadId = GameController.manager.predefined_lines[0];
            float offset = 0;
            float distance = GetStartDistance(fc.direction,
                routeNet.GetRouteById(roadId).totalDistance, GameController.manager.enterRoomInfo.row
                , GameController.manager.enterRoomInfo.space, GameController.manager.enterRoomInfo.position, out offset);
            // The computed start is also written to GameController, where MakePrimaryPlayer reads
            // it back.
            GameController.manager.startDistance = distance;
            GameController.manager.startOffset = offset;
            fc.startDistance = distance;
            fc.SetStartOffset(offset);
            fc.ResetPosition(false, GameController.manager.predefined_lines[0]);
        }
        else
        {
            player.routeGuider = new MBikeRouteGuider();
            player.routeGuider.Init(player, null, null);
            float offset = 0;
            fc.direction = true;
            float distance = GetStartDistance(fc.direction, routeNet.GetRouteById(1).totalDistance, GameController.manager.enterRoomInfo.row
                , GameController.manager.enterRoomInfo.space, GameController.manager.enterRoomInfo.position,out offset);
            GameController.manager.startDistance = distance;
            GameController.manager.startOffset = offset;
            fc.startDistance = distance;
            fc.SetStartOffset(offset);
            fc.ResetPosition(false, 1);
        }
    }

    /// <summary>
    /// Spawns an AI rider the set distance ahead of or behind the primary bike along the route
    /// graph. It builds a status message and passes it through the same creation and update path as
    /// network peers. aiManager must already exist, because equipment is drawn from it.
    /// </summary>
    public AIBike MakeAIPlayer(AIBikeType type, uint id, string name, float offset, float adjustTime)
    {
        sync_messages.UserInfo ui = new sync_messages.UserInfo();
        ui.nickname = name;
        ui.avatar = GameController.manager.userInfo.avatar;
        int random_sex = UnityEngine.Random.Range(0, 10);
        if (type == AIBikeType.Forward && random_sex <= 10)
        {
            ui.sex = 0;
            ui.weight = 45;
            ui.height = 165;
        }
        else
        {
            ui.sex = 1;
            ui.weight = GameController.manager.userInfo.weight;
            ui.height = GameController.manager.userInfo.height;
        }
        ui.id = id;
        ui.BWD = GameController.manager.userInfo.BWD;


        ui.equipmentDict = aiManager.RandomEquipInfo(ui.sex == 0);
        ui.dressInfo = null;


        MsgRidingState msg = new MsgRidingState();
        msg.id = ui.id;
        msg.acceleration = 0;
        float distance = 0;
        int roadId = 0;
        bool dir = false;

        if (type == AIBikeType.Forward)
        {
            // The spawn point is converted from the bike's travel direction into road coordinates,
            // and the road after it is read from the primary bike's table.
            GetRouteByIdAndDir(primaryBike.Tracker.route.id, primaryBike.CurrentDistance,
                primaryBike.Direction, createAIDis, out roadId, out distance, out dir);
            msg.SetDistance(distance);
            KeyValuePair<int, bool> next_route = primaryBike.GetNextRoute(roadId, dir);
            msg.SetRoadInfo((uint)roadId, dir, (uint)next_route.Key, next_route.Value);
        }
        else if (type == AIBikeType.Backward)
        {
            GetRouteByIdAndDir(primaryBike.Tracker.route.id, primaryBike.CurrentDistance,
                primaryBike.Direction, -createAIDis, out roadId, out distance, out dir);
            msg.SetDistance(distance);
            KeyValuePair<int, bool> next_route = primaryBike.GetNextRoute(roadId, dir);
            msg.SetRoadInfo((uint)roadId, dir, (uint)next_route.Key, next_route.Value);
        }

        msg.SetOffset(offset);
        msg.SetSpeed(0);
        msg.SetServerTime(NetworkController.manager.GetServerTime(Time.fixedTime));
        msg.SetEquipInfo(ui);

        MBike player = MakeNewPlayer(msg, ui);
        // The AI bike is given the primary bike's route overrides so that it follows the same
        // turns.
        player.OverWriteRouteMatrix = primaryBike.OverWriteRouteMatrix;
        player.UpdateDrivingParameter();
        var fc = player.GetComponent<FixRouteControl>();
        MBikeStyle style = fc.GetComponent<MBikeStyle>();
        player.style = style;
        player.userInfo = ui;
        if (ui.sex == 1)
        {
            var controller = ResourceLoader.equip.LoadAsset<RuntimeAnimatorController>("Assets/_AB/Accessory/BikeFieldMan.controller");
            fc.mirrorAnim.runtimeAnimatorController = controller;
        }
        else
        {
            var controller = ResourceLoader.equip.LoadAsset<RuntimeAnimatorController>("Assets/_AB/Accessory/BikeFieldWoman.controller");
            fc.mirrorAnim.runtimeAnimatorController = controller;
        }

        // The AIBike component is added after MakeNewPlayer has registered the bike in peers, so
        // RemovePlayer can later find it and unregister it from aiManager.
        AIBike aiplayer = player.gameObject.AddComponent<AIBike>();
        aiplayer.Init(id, player, type, adjustTime);

        // The bike is already in peers, so this only applies the initial status and sets the
        // timestamp filter.
        AdjustPeerPlayer(msg);

        return aiplayer;
    }

    /// <summary>
    /// Ids 5000 to 5999 inclusive count as robots; RemovePlayer keeps them unless forced.
    /// </summary>
    public bool IsRobot(uint id)
    {
        return (id >= 5000 && id < 6000);
    }
    /// <summary>
    /// Moves a distance along a road, in road coordinates. When the result passes either end, it
    /// follows the next connection and recurses with the leftover distance. For example, on a 500 m
    /// road at 450 moving 100, it enters the next road with 50 m left, starting from 0 upward or
    /// from its end downward.
    /// </summary>
    void GetRoutePosHelper(int curRouteID, float curDistance, bool roadDirection, float moveDistance,
        out int desRouteID, out float desDistance, out bool desDirection)
    {
        RouteNet routeNet = primaryBike.Tracker.net;
        float curTotalDistance = routeNet.GetRouteById(curRouteID).totalDistance;
        RouteConnection rc = null;
        float remainDistance = 0;
        if (curDistance + moveDistance > curTotalDistance)
        {
            // The next road is chosen through the primary bike's route rules, for any bike.
            rc = routeNet.GetNextRoute(primaryBike, curRouteID, true);
            remainDistance = (curDistance + moveDistance) - curTotalDistance;
        }
        else if (curDistance + moveDistance < 0)
        {
            rc = routeNet.GetNextRoute(primaryBike, curRouteID, false);
            remainDistance = -(curDistance + moveDistance);
        }
        else
        {
            desRouteID = curRouteID;
            desDistance = curDistance + moveDistance;
            desDirection = roadDirection;
            return;
        }
        if (rc.toRouteDirection)
        {
            GetRoutePosHelper(rc.toRoute.id, 0, true, remainDistance,
            out desRouteID, out desDistance, out desDirection);
        }
        else
        {
            GetRoutePosHelper(rc.toRoute.id, rc.toRoute.totalDistance, false, -remainDistance,
            out desRouteID, out desDistance, out desDirection);
        }
    }

    /// <summary>
    /// Converts a move relative to the bike's direction into a move along the road. A backward
    /// bike's +300 becomes -300 on the road.
    /// </summary>
    void GetRouteByIdAndDir(int curRouteID, float curDistance, bool bikeDirection, float moveDistance,
        out int desRouteID, out float desDistance, out bool desDirection)
    {
        var isPositiveDister = (moveDistance > 0) ? true : false;
        if (bikeDirection == false)
            moveDistance = -moveDistance;
        if (isPositiveDister)
        {
            GetRoutePosHelper(curRouteID, curDistance, bikeDirection, moveDistance, out desRouteID, out desDistance, out desDirection);
        }
        else
        {
            GetRoutePosHelper(curRouteID, curDistance, !bikeDirection, moveDistance, out desRouteID, out desDistance, out desDirection);
            desDirection = !desDirection;
        }
    }

    /// <summary>
    /// Creates the replay opponent under id 8888 at the primary bike's exact road position and
    /// distance, with the user's body and equipment. It then starts SimulateMirror by name so that
    /// StopCoroutine can end it.
    /// </summary>
    public void MakePrimaryPlayerMirror()
    {

        sync_messages.UserInfo ui = new sync_messages.UserInfo();
        ui.nickname = GameController.manager.mirrorInfo.userInfo.nickname + I18N.manager.GetText("BLS_799");
        ui.sex = GameController.manager.userInfo.sex;
        ui.avatar = GameController.manager.mirrorInfo.userInfo.avatar;
        ui.weight = GameController.manager.userInfo.weight;
        ui.height = GameController.manager.userInfo.height;
        ui.id = 8888;
        ui.BWD = GameController.manager.userInfo.BWD;
        ui.equipmentDict = GameController.manager.userInfo.equipmentDict;
        ui.dressInfo = null;


        MsgRidingState msg = new MsgRidingState();
        msg.id = ui.id;
        msg.SetDistance(primaryBike.CurrentDistance);
        Debug.Log("Tracker : " + primaryBike.Tracker.currentDistance);
        Debug.Log("primaryBike.CurrentDistance : " + primaryBike.CurrentDistance);
        msg.SetOffset(0);
        msg.elevation = (uint)statsData.totalElevation;
        msg.ridingtime = (uint)primaryBike.RidingTime;
        msg.totalDistance = (uint)primaryBike.AccumulateDistance;
        Debug.Log("msgSend.totalDistance : " + msg.totalDistance);
        msg.posture = primaryBike.Posture;
        msg.SetServerTime(NetworkController.manager.GetServerTime(Time.fixedTime));
        KeyValuePair<int, bool> next_route = primaryBike.GetNextRoute(primaryBike.Tracker.route.id, primaryBike.Direction);
        msg.SetRoadInfo((uint)primaryBike.Tracker.route.id, primaryBike.Direction, (uint)next_route.Key, next_route.Value);
        msg.SetEquipInfo(ui);
        msg.watchingId = GetFocusPlayer().bikeID;
        mirrorBike = MakeNewPlayer(msg, ui);
        if (GameController.manager.predefined_lines != null && GameController.manager.predefined_lines.Length > 0)
        {
            // Unlike AI bikes, the mirror gets its own copy of the route overrides.
            mirrorBike.OverWriteRouteMatrix = new Dictionary<int, int>(primaryBike.OverWriteRouteMatrix);
        }
        FixRouteControl fc = mirrorBike.GetComponent<FixRouteControl>();
        MBikeStyle style = fc.GetComponent<MBikeStyle>();
        mirrorBike.style = style;
        mirrorBike.userInfo = ui;
        if (ui.sex == 1)
        {
            var controller = ResourceLoader.equip.LoadAsset<RuntimeAnimatorController>("Assets/_AB/Accessory/BikeFieldMan.controller");
            fc.mirrorAnim.runtimeAnimatorController = controller;
        }
        else
        {
            var controller = ResourceLoader.equip.LoadAsset<RuntimeAnimatorController>("Assets/_AB/Accessory/BikeFieldWoman.controller");
            fc.mirrorAnim.runtimeAnimatorController = controller;
        }
        fc.accumulateDistance = primaryBike.AccumulateDistance;
        Debug.Log(fc.accumulateDistance);
        fc.SetBikeToMirror();
        // The elevation-map flag is created once the map instance exists, which may be after this
        // call returns.
        Util.DelayExecute(() =>
        {
            ElevationMap.instance.CreateFlag(mirrorBike);
        }, () => ElevationMap.instance != null);
        AdjustPeerPlayer(msg);
        StartCoroutine("SimulateMirror");

    }

    /// <summary>
    /// Builds a status message for the mirror from one recorded sample. The speed is the remaining
    /// distance to the sample over the time left until it is due. For example, 20 m to cover in
    /// 2000 ms gives 10.
    /// </summary>
    Lanvevia.proto.MsgRidingState GetMessage(FitData data, long startStamp)
    {

        long now = NetworkController.manager.GetServerTime(Time.fixedTime);
        long stamp = startStamp + data.timestamp;
        // The sample is due at the replay start plus its timestamp; mirrorExtraTime shortens the
        // time left, so the mirror catches up to the offset.
        float acc = (data.totalDistance - mirrorBike.AccumulateDistance) / ((stamp - now - mirrorExtraTime) / 1000f);
        float ac = data.acceleration;
        // With an offset and a required speed above 35, the mirror jumps straight to the sample's
        // distance along the route, and speed and acceleration are sent as zero.
        if (mirrorExtraTime > 0 && acc > 35f)
        {
            float dis = data.totalDistance - mirrorBike.AccumulateDistance;
            
            int id;
            bool dir;
            float startKM;
            GetRouteByIdAndDir(mirrorBike.Tracker.route.id, mirrorBike.Tracker.currentDistance, mirrorBike.Direction, dis, out id, out startKM, out dir);
            mirrorBike.bikeController.direction = dir;
            mirrorBike.bikeController.startDistance = startKM;
            mirrorBike.bikeController.ResetPosition(true, id);
            acc = 0;
            ac = 0;
            mirrorBike.bikeController.accumulateDistance = data.totalDistance;
            Debug.Log("data.totalDistance : " + data.totalDistance);
            Debug.Log("mirrorBike.bikeController.accumulateDistance : " + mirrorBike.bikeController.accumulateDistance);
        }
        Lanvevia.proto.MsgRidingState msg = new Lanvevia.proto.MsgRidingState();
        msg.id = 8888;
        msg.power = (uint)data.power;
        msg.SetSpeed(acc);
        msg.SetAccelaration(ac);
        msg.SetDistance(mirrorBike.CurrentDistance);
        msg.totalDistance = (uint)mirrorBike.AccumulateDistance;
        msg.SetServerTime(now);
        msg.symbol = 0;
        msg.rid = (uint)GameController.manager.roomMan.roomId;
        KeyValuePair<int, bool> next_route = primaryBike.GetNextRoute(mirrorBike.Tracker.route.id, mirrorBike.Direction);
        msg.SetRoadInfo((uint)mirrorBike.Tracker.route.id, mirrorBike.Direction, (uint)next_route.Key, next_route.Value);
        msg.SetEquipInfo(mirrorBike.userInfo);
        return msg;

    }

    /// <summary>
    /// Replays the recorded samples in order. Samples due earlier than now + 1000 ms +
    /// mirrorExtraTime are skipped; otherwise the current sample is sent once per second until it
    /// falls behind that window. After the last one, the mirror is removed and the route is marked
    /// finished.
    /// </summary>
    IEnumerator SimulateMirror()
    {
        long mirrorStartTimeStamp = 0;
        int i = 0;
        Debug.Log("GameController.manager.fitDataList.Count : " + GameController.manager.fitDataList.Count);
        while (i < GameController.manager.fitDataList.Count)
        {
            if (i == 0)
            {
                // While still on the first sample, the replay start is re-anchored to the current
                // server time on every pass.
                mirrorStartTimeStamp = NetworkController.manager.GetServerTime(Time.fixedTime);
                if (GameController.manager.fitDataList[i].timestamp + mirrorStartTimeStamp < NetworkController.manager.GetServerTime(Time.fixedTime) + 1000 + mirrorExtraTime)
                {
                    i++;
                }
                else
                {
                    Debug.Log("SimulateMirror : " + i);
                    var msg = GetMessage(GameController.manager.fitDataList[i], mirrorStartTimeStamp);
                    AdjustPeerPlayer(msg);
                    yield return new WaitForSeconds(1);
                }
            }
            else
            {
                if (GameController.manager.fitDataList[i].timestamp + mirrorStartTimeStamp < NetworkController.manager.GetServerTime(Time.fixedTime) + 1000 + mirrorExtraTime)
                {
                    i++;
                }
                else
                {
                    Debug.Log("SimulateMirror : " + i);
                    var msg = GetMessage(GameController.manager.fitDataList[i], mirrorStartTimeStamp);
                    AdjustPeerPlayer(msg);
                    yield return new WaitForSeconds(1);

                }
            }
        }

        RemovePlayer(8888, true);
        GameController.manager.messageMan.AddItem(GameController.manager.mirrorInfo.userInfo.nickname + I18N.manager.GetText("BLS_850"), 2, 2);
        GameController.manager.onlineMatchMan.mirrorRouteFinish = true;
    }

    /// <summary>
    /// Instantiates a bike from a status message and a profile and registers it in peers. Callers
    /// must check for the id first, because Dictionary.Add throws on a duplicate.
    /// </summary>
    private MBike MakeNewPlayer(Lanvevia.proto.MsgRidingState status, sync_messages.UserInfo userinfo)
    {
        FixRouteControl player_prefab = null;
        sync_messages.UserInfo userInfo = userinfo;
        if (userInfo.sex == 1)
            player_prefab = bikePrefabs[0];
        else
        {
            player_prefab = bikePrefabs[1];
        }
        var player = Instantiate(player_prefab
            , Vector3.zero
            , Quaternion.identity);
        player.routeNet = routeNet;
        player.speed = status.speed;
        player.startDistance = status.GetDistance();
        player.direction = status.GetCurRoadInfo().Value;
        player.GetComponent<BikeCollisionStatus>().SetOffset(status.GetOffset());
        MBike player_sc = player.GetComponent<MBike>();
        player_sc.NickName = userinfo.nickname;
        player_sc.bikeID = status.id;
        player_sc.Muser = userinfo.weight;
        // The bike is registered before its route guider and position are set up.
        peers.Add(status.id, player_sc);
        player_sc.routeGuider = new MBikeRouteGuider();
        player_sc.routeGuider.Init(player_sc, null, null);
        player.SetStartOffset(status.GetOffset());
        player.ResetPosition(false, (int)status.GetCurRoadInfo().Key);
        if (status.GetCurRoadInfo().Value)
        {
            player_sc.boardRank = player.tracker.route.forwardBoards.AddNew(new BoardItemContent(player_sc));
        }
        else
        {
            player_sc.boardRank = player.tracker.route.backwarBoards.AddNew(new BoardItemContent(player_sc));
        }
        player.transform.SetParent(bikeColl);
        MBikeStyle style = player.GetComponent<MBikeStyle>();
        player_sc.style = style;
        player_sc.userInfo = userInfo;
        status.ParseAndSetEquipInfo(userInfo);
        style.ChangeBikes(player_sc.userInfo);
        style.ChangeDress(player_sc.userInfo);

        // Profiles with ids below 5000 are moved, with all their children, to the Hidden layer;
        // robot ids and the mirror's 8888 keep their prefab layer.
        if (userinfo.id < 5000)
        {
            ChangeLayerRecursively(player_sc.transform, "Hidden");
        }
        return player_sc;
    }

    public void EmptyStatData()
    {
        statsData.EmptyData();
    }

    /// <summary>
    /// Clears the previous result strings, then restores or opens the recording and starts an
    /// upload record with local time, server time and the recording's file name.
    /// </summary>
    public void StartFitRecord()
    {
        GameController.manager.RoadChallengeResult = "";
        GameController.manager.CompetitionResult = "";
        stMan.TryToRestoreRecordInGame(NetManager.GetTime());
        GameController.manager.recordUploadMan.InitRidingRecord(DateTime.Now, NetworkController.manager.GetServerTime(Time.fixedTime), stMan.fullName);
    }

    /// <summary>
    /// Closes the recording. In workout modes any open lap is closed first, then the activity
    /// summary is written and the encoder is ended. This order is needed for lap totals to come
    /// before the activity end.
    /// </summary>
    public void FinishFitWritting()
    {
        if (stMan.duringRecording)
        {
            float avgPower = statsData.AvgPower();
            float calorie = statsData.Calorie();
            float avgSpeed = statsData.AvgSpeed();
            float avgCadence = statsData.AvgCadence();
            float avgHeart = statsData.AvgHeartRate();
            BLEBridge.manager.DumpDevices(stMan.encoder);
            long time = NetManager.GetTime();
            if (GameController.manager.CurMatchType == MatchType.Workout 
                || GameController.manager.CurMatchType == MatchType.TeamWorkout)
            {
                if (!GameController.manager.trainingMan.isFinish)
                {
                    GameController.manager.trainingMan.stepEnd = false;
                    statsData.EndLap(NetManager.GetTime());
					stMan.encoder.WriteLapEnd(statsData.totalElevation, statsData.LapDrop(), statsData.LapTotalTime(),
                        statsData.LapAccumulateDistance(),
                        statsData.LapRidingTime(), statsData.LapCalerie(),
                        statsData.LapMaxPower(), statsData.LapMaxSpeed(),
                        statsData.LapMaxCadence(), statsData.LapMaxHeartRate(),
                        statsData.AvgPower(true), statsData.AvgSpeed(true),
                        statsData.AvgCadence(true), statsData.AvgHeartRate(true), time);
                }
            }
            // The activity totals use the bike's own distance and riding time, while the peaks and
            // averages come from statsData.
            stMan.encoder.WriteActEnd(statsData.totalElevation, primaryBike.AccumulateDistance, primaryBike.RidingTime, calorie,
                        statsData.maxPower, statsData.maxSpeed, statsData.maxCadence, statsData.maxHeart,
                        avgPower, avgSpeed, avgCadence, avgHeart, time);
            stMan.EndEncoding(stMan.encoder);
        }

    }

    // the old ride HUD's side (UISceneGameCtrl, TrainingGoingMan, TrainingSummary, the circle-race results)
    public bool raceStarted { get { return startRidingTime != 0; } }
    public bool trainingStart;
    // the old HUD, map view and training panel; none is in the ride scene of this version
    [NonSerialized] public UISceneGameCtrl uiCtrl;
    [NonSerialized] public RealMapMan realMapMan;
    [NonSerialized] public TrainingGoingMan trainingUIMan;

    public void SwitchToRealMap()
    {
        realMapMan.OpenMap();
    }

    public void SwitchFromRealMap()
    {
        realMapMan.CloseMap();
    }

    public void SaveRidingInfoToServer(Util.NoneParamFunction succ, Util.NoneParamFunction fail)
    {
        // no record was started (InitRidingRecord): SaveRidingRecord reports success without one
        if (GameController.manager.recordUploadMan.ridingRecord != null)
            GameController.manager.recordUploadMan.GenerateRidingRecordString();
        GameController.manager.recordUploadMan.SaveRidingRecord(succ, fail);
    }

    public void ToggleTrainingStartStop()
    {
        trainingStart = !trainingStart;
    }

    public void TrainModeToNormalMode()
    {
        GameController.manager.inTrainingMode = false;
        GameController.manager.inFTPTestMode = false;
    }

    public void __SendDeviceInfo()
    {
        // the devices in use go into the ride record, which the upload sends
        if (stMan.duringRecording)
            BLEBridge.manager.DumpDevices(stMan.encoder);
    }

    /// <summary>
    /// Removes a remote bike: its AI registration, its ranking-board entry for its direction, the
    /// peer entry and the object itself. The user's own id is never removed, and robot ids and id 0
    /// are removed only when forced.
    /// </summary>
    public void RemovePlayer(UInt32 id,bool force = false)
    {
        if(id == GameController.manager.userInfo.id)
        {
            return;
        }
        if (IsRobot(id) && !force) return;
        if (id == 0 && !force) return;
        MBike player = null;
        if (peers.TryGetValue(id, out player))
        {
            var aiplayer = player.GetComponent<AIBike>();
            if (aiplayer != null)
            {
                aiManager.RemoveBike(aiplayer);
            }
            if (player.Direction)
            {
                player.Tracker.route.forwardBoards.RemoveFromBoards(player.boardRank);
            }
            else
            {
                player.Tracker.route.backwarBoards.RemoveFromBoards(player.boardRank);
            }
            peers.Remove(id);
            player.DestroySelf();

            // The icon link is broken, but the icon stays keyed in mapIconPeers until
            // RecyleUnusedIcon returns it to the pool.
            if (mapIconPeers.ContainsKey(id))
            {
                mapIconPeers[id].BreakBikeLink();
            }
        }
    }

    public void UpdateUserAttr(sync_messages.UserAttrChange c)
    {
        primaryBike.Muser = c.weight;
    }

    // the difficulty chosen in the settings menu (EnvironmentConfigData.currentLevel) for this ride
    public int diffcultyLevel;

    public void UpdateDiffculty(int level)
    {
        diffcultyLevel = level;
    }

    /// <summary>
    /// Applies a remote status. An unknown id with no cached profile triggers a profile request and
    /// this message is dropped; a later message then creates the bike. Messages not newer than the
    /// bike's last timestamp are ignored, so a stamp of 100 after 120 is discarded.
    /// </summary>
    public void AdjustPeerPlayer(Lanvevia.proto.MsgRidingState status)
    {
        MBike player = null;
        if (!peers.TryGetValue(status.id, out player))
        {
            sync_messages.UserInfo userinfo = null;
            if (!GameController.manager.TryGetUser(status.id, out userinfo))
            {
                List<uint> ids = new List<uint>();
                ids.Add(status.id);
                NetworkController.manager.RequestUserProfile(ids);
                return;
            }
            player = MakeNewPlayer(status, userinfo);
            var icon = TouchBikeIcon(status.id);
            icon.CreateBikeLink(player);
        }

        if((long)status.serverTimeUsec <= player.stampfilter)
        {
            return;
        }

        player.Power = status.power;
        player.HeartRate = status.heartrate;
        player.Cadence = status.cadence;
        player.UpdateAnimation();
        player.OnReceiveStatus(status);
        player.UpdateRidingInfo(status);
        // The filter advances only after the status has been applied.
        player.stampfilter = (long)status.serverTimeUsec;
    }

    /// <summary>
    /// Tested with Unity's object truth check, so a destroyed focus bike falls back to the primary
    /// bike.
    /// </summary>
    MBike focusPlayer;
    public MBike GetFocusPlayer()
    {

        if (focusPlayer)
        {
            return focusPlayer;
        }
        return GetPlayer();
    }

    public MBike GetPlayer()
    {
        return primaryBike;
    }

    /// <summary>
    /// Passing null returns the view to the primary bike. targetBikeID follows the choice, so the
    /// next published status carries the watched id.
    /// </summary>
    public void SwitchPlayerView(MBike bike)
    {
        if (focusPlayer == bike)
        {
            return;
        }
        if (bike == null)
        {
            bike = GetPlayer();
        }
        focusPlayer = bike;
        targetBikeID = bike.bikeID;
        if (bike == GetPlayer())
        {
            GameUIControl.instance.nearByUI.focusSymbol = GameUIControl.instance.nearByUI.selfSymbol;
        }
        var target = GetFocusPlayer();
        cameraGroup.AssignCameraTarget(target);
    }
    /// <summary>
    /// Checks the focus bike first, then the primary bike and the peers.
    /// </summary>
    public bool FindPlayerBikeWithID(uint id)
    {
        //遍历场景中的bike
        //bike.id == id 拿到controller
        if (focusPlayer != null && focusPlayer.bikeID == id)
        {
            return true;
        }
        if (GetPlayerById(id) == null)
        {
            return false;
        }
        else
        {
            return true;
        }

    }

    /// <summary>
    /// Call this before a bike goes away, so the camera does not stay on it.
    /// </summary>
    public void CheckShouldWeBack(MBike bike)
    {
        if (bike == focusPlayer)
        {
            SwitchPlayerView(null);
        }
    }

    /// <summary>
    /// Waits for a bike to appear. It checks up to six times, 0.6 s apart, for about 3 s in total,
    /// and shows the loading UI while waiting. The view switches and the callback runs only if the
    /// bike was found.
    /// </summary>
    public IEnumerator SwitchPlayer(UInt32 targetId, Util.NoneParamFunction sucCallBack = null)
    {
        int count = 5;
        bool findPlayer = true;
        while (!manager.FindPlayerBikeWithID(targetId))
        {
            GameController.manager.loadingUI.ShowWithText("", 0);
            if (count == 0)
            {
                findPlayer = false;
                break;
            }
            count--;
            yield return new WaitForSeconds(0.6f);
        }
        GameController.manager.loadingUI.Hide();
        if (findPlayer)
        {
            MBike bike = manager.GetPlayerById(targetId);
            manager.SwitchPlayerView(bike);
            sucCallBack?.Invoke();
        }
        
    }

    /// <summary>
    /// A spinning bike always reports power directly. Otherwise, setting 3 derives power from
    /// cadence, 0 and 1 read power directly, 2 derives it from speed, and any other setting gives
    /// 0.
    /// </summary>
    private float GetPowerFromDevice()
    {
        float power;
        if (BLEBridge.manager.ConnectMode == ConnectMode.SpinningBike)
        {
            power = BLEBridge.manager.GetPower();
        }
        else if (BLEBridge.manager.defaultPowerDevice == 3)
        {
            power = primaryBike.CalculatePowerByCadence(BLEBridge.manager.GetCadence());
        }
        else if (BLEBridge.manager.defaultPowerDevice == 0 || BLEBridge.manager.defaultPowerDevice == 1)
        {
            power = BLEBridge.manager.GetPower();
        }
        else if (BLEBridge.manager.defaultPowerDevice == 2)
        {
            power = primaryBike.CalculatePowerBySpeed(BLEBridge.manager.GetSpeed());
        }
        else
        {
            power = 0;
        }
        return power;
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the cap applies outside Workout, Match and TeamWorkout,
    /// or in a Match after it has started. Power above weight times LimitWKG is clamped, so 70 kg
    /// at a limit of 5 caps 400 to 350.
    /// </summary>
    float CheckPowerLimit(float power)
    {
        float res_power = power;
        if (GameController.manager.CurMatchType != MatchType.Workout &&
            GameController.manager.CurMatchType != MatchType.Match &&
            GameController.manager.CurMatchType != MatchType.TeamWorkout ||
            (GameController.manager.CurMatchType == MatchType.Match && GameController.manager.activityCtrlMan.matchStart))
        {
            // When the checker asks for it, it is replaced by a fresh one before the check.
            if (manager.limitChecker.ShouldRecreate)
            {
                manager.limitChecker = new LimitChecker(GameController.manager.userInfo.ability, true);
            }

            limitChecker.CheckState(res_power);

            if (limitChecker.LimitWKG > 0 && res_power > GameController.manager.userInfo.weight * limitChecker.LimitWKG)
            {
                res_power = GameController.manager.userInfo.weight * limitChecker.LimitWKG;
            }
        }
        return res_power;
    }

    /// <summary>
    /// Builds and publishes the rider's status. Cadence, heart rate and posture are set only when
    /// positive, watchingId only when another bike is watched, and the device only when it is
    /// non-zero. The same message is also pushed into the bike's own status history.
    /// </summary>
    void SendRidingMsgToServer(long server_time)
    {
        MsgRidingState state = new MsgRidingState();
        state.id = GameController.manager.userInfo.id;
        state.power = (uint)primaryBike.Power;
        state.SetSpeed(primaryBike.Speed);
        if (primaryBike.Cadence > 0)
            state.cadence = (uint)primaryBike.Cadence;
        if (primaryBike.HeartRate > 0)
            state.heartrate = (uint)primaryBike.HeartRate;
        state.SetAccelaration(primaryBike.Acceleration);
        state.SetDistance(primaryBike.CurrentDistance);
        state.SetOffset(primaryBike.Offset);
        state.elevation = (uint)statsData.totalElevation;
        state.ridingtime = (uint)primaryBike.RidingTime;
        state.totalDistance = (uint)primaryBike.AccumulateDistance;
        if (primaryBike.Posture > 0)
            state.posture = primaryBike.Posture;
        state.SetServerTime(server_time);
        state.SetLimitStatus(primaryBike.should_lock_power() || primaryBike.IN_POWER_LIMIT_ZONE || limitChecker.LimitSelf || limitChecker.LockSelf);
        state.SetLockingSpeed(primaryBike.lockSpeed);
        state.symbol = GetSymbol();
        state.rid = (uint)GameController.manager.roomMan.roomId;
        KeyValuePair<int, bool> next_route = primaryBike.GetNextRoute(primaryBike.Tracker.route.id, primaryBike.Direction);
        state.SetRoadInfo((uint)primaryBike.Tracker.route.id, primaryBike.Direction, (uint)next_route.Key, next_route.Value);
        state.SetEquipInfo(GameController.manager.userInfo);
        state.ParseAndSetEquipInfo(GameController.manager.userInfo);
        if (targetBikeID != primaryBike.bikeID)
        {
            state.watchingId = targetBikeID;
        }
        uint device_type = GetDeviceType();
        if (device_type > 0) state.device = device_type;

        // In that map type the coordinates are sent 5000 lower, and UpdateMapIcons adds 5000 back
        // to received minimap positions.
        if(Utils.Util.GetCurrentSceneMapType() == Utils.Util.TargetSceneMapType.DaBaiShu)
        {
            state.x = (uint)primaryBike.bikeController.target_pos.x - 5000u;
            state.z = (uint)primaryBike.bikeController.target_pos.z - 5000u;
        }
        else
        {
            state.x = (uint)primaryBike.bikeController.target_pos.x;
            state.z = (uint)primaryBike.bikeController.target_pos.z;
        }

        primaryBike.PushBikeStatus(state);
        NetworkController.manager.PublishStatus(state);
    }

    /// <summary>
    /// Returns 0 when no default power device UUID is set or its status is not found; otherwise the
    /// device setting plus one. For example, setting 2 is reported as 3.
    /// </summary>
    public uint GetDeviceType()
    {
        uint device_type = (uint)BLEBridge.manager.defaultPowerDevice;
        if (BLEBridge.manager.defaulPowerDeviceUUID == "" ||
            BLEBridge.manager.GetDeviceStatusByUUID(BLEBridge.manager.defaulPowerDeviceUUID) == null)
        {
            device_type = 0;
        }else
        {
            device_type += 1;
        }
        return device_type;
    }

    /// <summary>
    /// The mode tag in the high bits is ORed with the exercise or event id in the low bits;
    /// ChangePosToVirtualCoach reads the low 16 bits back. Music workouts use a random low part
    /// from 10 to 99, and other modes send 0.
    /// </summary>
    public uint GetSymbol()
    {
        if (GameController.manager.CurMatchType == MatchType.RoadChallenge)
        {
            return (uint)(0x00020000 | GameController.manager.exerInfo.sid);
        }
        else if (GameController.manager.CurMatchType == MatchType.Match)
        {
            return (uint)(0x00040000 | GameController.manager.eventManager.selectedInfo.eid);
        }
        else if (GameController.manager.CurMatchType == MatchType.TeamWorkout)
        {
            return (uint)(0x00050000 | GameController.manager.eventManager.selectedInfo.eid);
        }
        else if (GameController.manager.CurMatchType == MatchType.MusicWorkout)
        {
            return (uint)(0x00070000 | UnityEngine.Random.Range(10, 100));
        }
        return 0;
    }
    /// <summary>
    /// real-time power acc data
    /// </summary>
    private void ConfigureBikeData()
    {
        MBike player = primaryBike;
        float power = player.Power;
        if (from_device)
        {
            power = GetPowerFromDevice();
        }
        else if (Input.GetKey("q"))
        {
            power += 10;
        }
        else if (Input.GetKey("w"))
        {
            power -= 10;
        }
        if (GameController.manager.CurMatchType == MatchType.TeamWorkout
            && GameController.manager.aiRiding
            && GameController.manager.eventManager.selectedInfo != null)
        {
            if (GameController.manager.eventManager.IsCoach || GameController.manager.eventManager.IsNarrater)
            {
                power = GameController.manager.trainingMan.TargetPower;
                if (power <= 0) power = 180;
            }
        }
        float heartRate = BLEBridge.manager.GetHeartRate();
        if (heartRate < 255)
        {
            player.HeartRate = heartRate;
        }
        //AC7008 【数据上限】修改并细化限制条件 针对智选挡有限制
        float actual_power = power;
        // The cap is applied after any coach override, so the override is limited too.
        actual_power = CheckPowerLimit(power);
        player.Power = actual_power;

        float cadence = player.Cadence;
        if (from_device)
        {
            cadence = BLEBridge.manager.GetCadence();
        }
        else
        {
            if (Input.GetKey("t"))
            {
                cadence += 5;
            }
            else if (Input.GetKey("y"))
            {
                cadence -= 5;
            }
            else if (Input.GetKey("u"))
            {
                cadence = UnityEngine.Random.Range(60, 80);
            }
        }
        if (cadence < 255f)
        {
            player.Cadence = cadence;
        }
    }

    /// <summary>
    /// RespondAction ignores all messages until the first publish has synced the clock.
    /// </summary>
    bool startedPublish = false;
 /// <summary>
 /// One publish cycle: sync time, read devices, update speed, send status, then move every peer and
 /// finally the primary bike. Sending before moving means the message carries the position from
 /// before this cycle's adjustment.
 /// </summary>
 private void ConfigureMainPlayer()
        {
            if (!startedPublish)
            {
                NetworkController.manager.AdjustLocalTime();
                startedPublish = true;
            }
            long server_time = NetworkController.manager.GetServerTime(Time.fixedTime);
            // Time is resynchronised whenever GetServerTimeDiff reports a drift above 100.
            if (NetworkController.manager.GetServerTimeDiff(server_time) > 100)
            {
                NetworkController.manager.AdjustLocalTime();
                server_time = NetworkController.manager.GetServerTime(Time.fixedTime);
            }

            ConfigureBikeData();
            MBike playerer = primaryBike;

            playerer.UpdateAccAndSpeed();
            SendRidingMsgToServer(server_time);

            // Peers are copied to a list before the loop.
            List<MBike> players = peers.Values.ToList();
            for (int i = 0; i < peers.Count; i++)
            {
                players[i].AdjustBikePosition();
            }
            playerer.AdjustBikePosition();
            playerer.ApplyWindRatio(1f);
            playerer.ApplyWindRatioIcon(1f);
        }

    /// <summary>
    /// Closes the recording file, stops any mirror replay and disconnects from the network when the
    /// scene object goes away.
    /// </summary>
    private void OnDestroy()
    {
        stMan.EnSureFileClosed();
        if (GameController.manager.CurMatchType == MatchType.RoadChallenge)
        {
            StopCoroutine("SimulateMirror");
            GameController.manager.onlineMatchMan.isChallengeMirror = false;
        }
        NetworkController.manager.DisConnect(true);
    }

    /// <summary>
    /// Echoes of the user's own status confirm the local prediction; all other ids go to
    /// AdjustPeerPlayer.
    /// </summary>
    public void RespondAction(MsgRidingState msg)
    {
        if(!startedPublish)
        {
            return;
        }
        if (msg.id == GameController.manager.userInfo.id)
        {
            primaryBike.ConfirmStatus(msg);
        }
        else
        {
            AdjustPeerPlayer(msg);
        }
    }

    /// <summary>
    /// Turn-arounds for the user's own bike or for unknown peers are ignored. The stampfilter field
    /// shared with status messages makes an older turn or status unable to override a newer one.
    /// </summary>
    public void RespondTurnAround(sync_messages.TurnAroundMsg msg)
    {
        var id = msg.id;
        if (id != primaryBike.bikeID)
        {
            MBike peer = null;
            if (!peers.TryGetValue(id, out peer))
            {
                return;
            }
            if (peer.stampfilter >= msg.timestamp)
                return;
            peer.TurnAround(msg.targetDistance);
            peer.stampfilter = msg.timestamp;
        }
    }

    /// <summary>
    /// Removes the icon's id mapping, hides it and pushes it onto the pool for TouchBikeIcon.
    /// </summary>
    public void RecyleUnusedIcon(BikeMapIcon icon)
    {
        mapIconPeers.Remove(icon.id);

        unUsedIconPeers.Add(icon);
        icon.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the icon for an id. It reuses a mapped one, then a pooled one, and instantiates
    /// under bikeColl only when the pool is empty. isNew tells UpdatePos whether the icon was just
    /// assigned.
    /// </summary>
    private BikeMapIcon TouchBikeIcon(uint id, Lanvevia.proto.MiniPositionMessage posToSet = null)
    {
        BikeMapIcon final_icon = null;
        bool isNew = false;
        if (mapIconPeers.ContainsKey(id))
        {
            final_icon = mapIconPeers[id];
        }
        else if (unUsedIconPeers.Count > 0)
        {
            BikeMapIcon icon = unUsedIconPeers[unUsedIconPeers.Count - 1];
            unUsedIconPeers.RemoveAt(unUsedIconPeers.Count - 1);
            icon.id = id;
            final_icon = icon;
            mapIconPeers.Add(id, icon);
            final_icon.gameObject.SetActive(true);
            isNew = true;
        }
        else
        {
            BikeMapIcon icon = Instantiate(mapIconPrefab, bikeColl);
            mapIconPeers.Add(id, icon);
            icon.id = id;
            final_icon = icon;
            isNew = true;
        }

        if (posToSet != null)
        {
            final_icon.UpdatePos(posToSet.x, posToSet.z, isNew);
        }

        return final_icon;

    }

    /// <summary>
    /// Only riders that are neither the user nor a spawned peer get icons from minimap positions;
    /// spawned bikes are linked to their icons directly.
    /// </summary>
    public void UpdateMapIcons(Lanvevia.proto.MsgUserMiniMapMessage msg)
    {
        foreach (var p in msg.positions)
        {
            if (p.id != primaryBike.bikeID && !peers.ContainsKey(p.id))
            {
                if(Utils.Util.GetCurrentSceneMapType() == Utils.Util.TargetSceneMapType.DaBaiShu)
                {
                    // The message positions are changed in place, adding back the 5000 that
                    // SendRidingMsgToServer subtracts for this map type.
                    p.x = p.x + 5000;
                    p.z = p.z + 5000;
                }
                TouchBikeIcon(p.id, p);
            }
        }
    }
}
