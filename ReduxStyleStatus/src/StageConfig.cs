/*
 * Watches the primary bike every frame for one stage segment and drives its RoadStage through
 * pre-race, racing, end and cancel. The start, end, cancel and pre-start changes that CheckStage
 * and CheckLooping detect also send a start, end or cancel StageEvent through NetworkController.
 * Update does nothing until Init supplies the bike, the stage object and the loop note. A non-loop
 * stage (CheckStage) compares the bike's CurrentDistance on the last two frames to find crossings
 * of start and end in the stage's direction. A loop stage (CheckLooping) measures
 * AccumulateDistance from the point where it started against totalDistance. isStarting marks a
 * stage in progress and gates end and cancel.
 */
using UnityEngine;

public class StageConfig : MonoBehaviour
{
    //this property should be set in the scene
    public float start, end, avgSlope, totalDistance;
    /// <summary>
    /// Bike's CurrentDistance on the latest frame; lastLoc holds the previous frame's value. -1
    /// means no sample has been taken yet.
    /// </summary>
    public float lastStageLoc = -1;
    private float lastLoc = -1;
    public float slopeMulti = 1;
    public bool isLoop;
    /// <summary>
    /// true means the stage is ridden toward increasing distance: ShouldStart for true needs
    /// lastLoc &lt; start &lt;= lastStageLoc.
    /// </summary>
    public bool direction;
    public string type;
    public bool isStarting;
    public RoadStage stageObj;
    public LoopingNote loopNote;
    public MBike primaryBike;
    public int routeId;
    public int predefinedRouteId;
    public CatmullRomSpline route;
    public Sprite placeImage;
    public Sprite resultPlaceImage;
    public string RankTitle;

    private bool isInit;
    public float distanceSoFar;
    private float distanceDiff;
    private bool lastDir;

    void Start()
    {

    }

    public void Init(MBike primaryBike, RoadStage stage, LoopingNote lNote)
    {
        this.isInit = true;
        this.primaryBike = primaryBike;
        this.stageObj = stage;
        this.loopNote = lNote;
    }

    void Update()
    {
        if (isInit)
        {
            if (!isLoop)
            {
                this.CheckStage();
            }
            else
            {
                CheckLooping();
            }
        }
    }

    private void CheckLooping()
    {
        // A loop stage starts once the bike is moving faster than 0.1 in the stage's direction on
        // the predefined route.
        if (!isStarting && direction == this.primaryBike.Direction && primaryBike.Tracker.route.id == this.predefinedRouteId && primaryBike.Speed > 0.1f)
        {

            isStarting = true;
            sync_messages.StageEvent evt = new sync_messages.StageEvent();
            evt.type = this.type;
            evt.id = this.primaryBike.bikeID;
            evt.direction = this.direction;
            evt.distance = this.primaryBike.CurrentDistance;
            evt.action = "start";
            NetworkController.manager.SendStageEvent(evt);

            // The accumulated distance at start is the baseline, so distanceSoFar is measured from
            // here.
            this.start = primaryBike.AccumulateDistance;

            this.distanceSoFar = 0;
            this.loopNote.sConfig = this;
        }
        else if (isStarting && direction == this.primaryBike.Direction && primaryBike.Tracker.route.id == this.predefinedRouteId)
        {
            distanceSoFar = this.primaryBike.AccumulateDistance - this.start;
            // The last 500 units before totalDistance trigger the pre-race countdown. For example,
            // totalDistance 3000 and distanceSoFar 2700 give distanceDiff 300. Exactly
            // totalDistance matches neither branch.
            if (distanceSoFar < this.totalDistance && distanceSoFar > this.totalDistance - 500)
            {
                this.distanceDiff = this.totalDistance - distanceSoFar;
                stageObj.StartPreRacing(this, distanceDiff);
            }
            else if (distanceSoFar > this.totalDistance)
            {

                sync_messages.StageEvent evt = new sync_messages.StageEvent();
                evt.type = this.type;
                evt.id = this.primaryBike.bikeID;
                evt.direction = this.direction;
                evt.distance = this.primaryBike.CurrentDistance;
                evt.action = "end";
                evt.limit = BikeManager.manager.limitChecker.LockTimes;
                evt.device = primaryBike.userInfo.device;

                NetworkController.manager.SendStageEvent(evt);

                this.isStarting = false;

                stageObj.BeginEndPreStart(type);
            }
        }
        else if (isStarting)
        {
            // Leaving the route or turning around cancels a loop stage already under way.
            if (direction != this.primaryBike.Direction || primaryBike.Tracker.route.id != this.predefinedRouteId)
            {
                sync_messages.StageEvent evt = new sync_messages.StageEvent();
                evt.type = this.type;
                evt.id = this.primaryBike.bikeID;
                evt.direction = this.direction;
                evt.distance = this.primaryBike.CurrentDistance;
                evt.action = "cancel";
                NetworkController.manager.SendStageEvent(evt);

                this.isStarting = false;
            }
        }
    }


    private bool ShouldStart()
    {
        // Start fires on the frame where the bike crosses start in the stage's direction, on this
        // route, while no race is running. For example, start 1200, lastLoc 1195 and lastStageLoc
        // 1203 give true.
        if (direction == true)
        {
            if (primaryBike.Tracker.route == this.route && primaryBike.Direction == direction && !this.stageObj.IsRacing() && this.lastLoc < this.start && this.lastStageLoc >= this.start)
            {
                return true;
            }
        }
        else
        {
            if (primaryBike.Tracker.route == this.route && !this.stageObj.IsRacing() && this.lastLoc > this.start && this.lastStageLoc <= this.start && primaryBike.Direction == direction)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The pre-race window is the 500 units before start in the travel direction. As a side effect
    /// it sets distanceDiff, which CheckStage passes to StartPreRacing.
    /// </summary>
    private bool shouldPreStart()
    {
        if (direction == true)
        {
            float __lastStageLoc = lastStageLoc, __start = start, __preLen = this.start - 500;

            // When start is under 500 the window wraps past zero, so window and start are shifted
            // by the route length. A position in the first half of the route is treated as already
            // past the wrap. For example, route 10000 and start 200 give a window of [9700,
            // 10200): position 9800 gives diff 400, and position 100 becomes 10100, giving diff
            // 100.
            if (this.start - 500 < 0)
            {
                __preLen += this.route.totalDistance;
                __start += this.route.totalDistance;

                if (__lastStageLoc < this.route.totalDistance * 0.5f)
                {
                    __lastStageLoc += this.route.totalDistance;
                }
            }

            if (primaryBike.Tracker.route == this.route && primaryBike.Direction == this.direction && !this.stageObj.IsRacing() && __lastStageLoc >= __preLen && __lastStageLoc < __start)
            {

                this.distanceDiff = __start - __lastStageLoc;
                return true;
            }
        }
        else
        {
            float __lastStageLoc = lastStageLoc, __start = start, __preLen = this.start + 500;

            if (__preLen > this.route.totalDistance && __lastStageLoc < this.route.totalDistance * 0.5f)
            {
                __lastStageLoc += this.route.totalDistance;
            }
            // For the reverse direction the window is (start, start + 500], and the remaining
            // distance is lastStageLoc - start.
            if (primaryBike.Tracker.route == this.route && !this.stageObj.IsRacing() && this.lastStageLoc <= this.start + 500 && this.lastStageLoc > this.start && primaryBike.Direction == direction)
            {
                this.distanceDiff = this.lastStageLoc - this.start;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// End fires on the frame where the bike crosses end in the stage's direction during a race
    /// this config started.
    /// </summary>
    private bool ShouldEnd()
    {
        if (direction == true)
        {
            if (isStarting && this.stageObj.IsRacing() && this.lastLoc < this.end && this.lastStageLoc >= this.end && primaryBike.Direction == direction)
            {
                return true;
            }
        }
        else
        {
            if (isStarting && this.stageObj.IsRacing() && this.lastLoc > this.end && this.lastStageLoc <= this.end && primaryBike.Direction == direction)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Cancel fires when the bike crosses back over start against the stage's direction during a
    /// race, and its direction or route no longer matches the stage.
    /// </summary>
    private bool ShouldCancel()
    {


        if (direction == true)
        {
            if (this.isStarting && this.stageObj.IsRacing() && this.lastLoc > this.start && this.lastStageLoc <= this.start)
            {
                if (primaryBike.Direction != this.direction || primaryBike.Tracker.route != this.route)
                {
                    return true;
                }
            }
        }
        else
        {
            if (this.isStarting && this.stageObj.IsRacing() && this.lastLoc < this.start && this.lastStageLoc >= this.start)
            {
                if (primaryBike.Direction != this.direction || primaryBike.Tracker.route != this.route)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private void CheckStage()
    {
        // Shifts the two-frame sample window; every check below compares these two values.
        this.lastLoc = this.lastStageLoc;
        this.lastStageLoc = this.primaryBike.CurrentDistance;

        // The first frame has no previous sample, so crossings cannot be judged yet.
        if (this.lastLoc < 0)
        {
            return;
        }
        // Pre-start takes priority and returns, so start, end and cancel are not checked on a
        // pre-start frame.
        if (shouldPreStart())
        {
            this.stageObj.StartPreRacing(this, distanceDiff);
            lastDir = direction;
            return;
        }
        if (direction != lastDir)
        {
            this.stageObj.BeginEndPreStart(type);
        }
        // At most one of start, end and cancel is handled per frame, in this order.
        if (ShouldStart())
        {
            this.isStarting = true;
            this.stageObj.BeginEndPreStart(type);

            this.stageObj.StartRacing(this);

            sync_messages.StageEvent evt = new sync_messages.StageEvent();
            evt.type = this.type;
            evt.id = this.primaryBike.bikeID;
            evt.direction = this.direction;
            evt.distance = this.primaryBike.CurrentDistance;
            evt.action = "start";
            NetworkController.manager.SendStageEvent(evt);

            // Auto-switching is locked for the race and unlocked again on end or cancel.
            this.stageObj.LockAutoSwitch();
            this.stageObj.SwitchBoard(this.type, this.direction);
            this.stageObj.BeginEndPreStart(type);
            return;
        }
        else if (ShouldEnd())
        {
            this.isStarting = false;

            sync_messages.StageEvent evt = new sync_messages.StageEvent();
            evt.type = this.type;
            evt.id = this.primaryBike.bikeID;
            evt.direction = this.direction;
            evt.distance = this.primaryBike.CurrentDistance;
            evt.action = "end";
            evt.device = primaryBike.userInfo.device;
            NetworkController.manager.SendStageEvent(evt);

            this.stageObj.BeginEndRacing();
            this.stageObj.UnlockAutoSwitch();
            return;
        }
        else if (ShouldCancel())
        {
            this.isStarting = false;

            sync_messages.StageEvent evt = new sync_messages.StageEvent();
            evt.type = this.type;
            evt.id = this.primaryBike.bikeID;
            evt.direction = this.direction;
            evt.distance = this.primaryBike.CurrentDistance;
            evt.action = "cancel";
            NetworkController.manager.SendStageEvent(evt);
            this.stageObj.CancelRacing();
            this.stageObj.UnlockAutoSwitch();
            return;
        }

    }
}
