/*
 * Moves one bike along the road network from server riding-state packets. Each physics step,
 * FixedUpdate takes the latest checkpoint packet, extrapolates the rider's distance to the current
 * server time, advances the spline tracker by the difference, and stores a target position,
 * heading and lean; Update then applies those targets every rendered frame. When the bike flags a
 * turn, a cubic Bezier path of about one second replaces packet following, and at its end the
 * post-turn status is pushed or received. ResetPosition must run first, because it creates the
 * tracker that the properties and both update loops read.
 */
using Lanvevia.proto;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

// 在服务器的数据到来后，第一时间传给fixroutecontrol
// 然后再平滑更新
public class FixRouteControl : MonoBehaviour
{
    // 角度平滑
    public float angleSmooth = 1f;
    // 角度恢复
    public float angleRevSmooth = 5f;
    // 角度变化率(角度/m)
    public float angleMultiRatio = 5f;


    // 车轮到导航线的距离
    public float distanceBetweenWheels = 1f;
    // 车轮半径
    public float wheelRidus = 0.2f;

    /// <summary>
    /// Set by ResetPosition; until then FixedUpdate and Update do nothing, and afterwards
    /// ResetPosition repeats only when forced.
    /// </summary>
    private bool isSet;

    /// <summary>
    /// Distance along the initial route at which ResetPosition places the bike.
    /// </summary>
    public float startDistance;
    public RouteNet routeNet;

    /// <summary>
    /// These properties read tracker, which ResetPosition creates; the arrays are indexed by the
    /// truncated distance, so they need one entry per whole unit of route length.
    /// </summary>
    public float CurrentDistance { get { return tracker.currentDistance; } }
    /// <summary>
    /// The slope is negated when riding against the route's direction, so it is reported relative
    /// to the way the bike travels.
    /// </summary>
    public float CurrentSlope
    {
        get
        {
            if (direction)
                return tracker.route.slopes[(int)tracker.currentDistance];
            else
                return tracker.route.slopes[(int)tracker.currentDistance] * -1;
        }
    }

    public float CurrentElevation { get { return tracker.route.elevations[(int)tracker.currentDistance]; } }
    public float acceleration;
    public float speed;
    public float ridingTime;
    /// <summary>
    /// Whole seconds of powerAddTime, which grows only on steps where the bike reports power above
    /// zero.
    /// </summary>
    public int powerRidingTime;
    public bool isShake;
    public float pedalSpeed;
    public float powerAddTime;
    [SerializeField]
    float lastAngle;
    public float baseAngle;
    public Transform localBike;

    public CatumRomTracker tracker;
    public AudioSource audioSource;
    public AudioSource audioSourceLaster;
    public AudioSource bikeOnOffSound;
    public AudioClip[] onOffMusic;
    public MBike selfBike;
    public MsgRidingState latestCheckoutPoint;
    /// <summary>
    /// Running total of distance ridden, added to each packet-driven step; positive when moving in
    /// the travel direction.
    /// </summary>
    public float accumulateDistance;
    public Animator anim;
    public float mergeoffset = 0.5f;

    // 由于角度问题此处调整为true
    public bool direction = true;
    /// <summary>
    /// -1 means no speed has been seen yet, so the first packet-driven step only records the speed
    /// and plays no start or stop sound.
    /// </summary>
    float lastSpeed = -1f;

    public string nickname = "";
    /// <summary>
    /// Forwards a choice to the bike's route guider: after route lid in direction dir, continue
    /// onto lid_next in direction dir_next.
    /// </summary>
    public void ManualSetNextRoute(int lid, bool dir, int lid_next, bool dir_next)
    {
        selfBike.routeGuider.ManualSetNextRoute(lid, dir, lid_next, dir_next);
    }

    public void EmptyTime()
    {
        ridingTime = 0;
        powerRidingTime = 0;
    }

    /// <summary>
    /// Lists the roads reachable through one pass-by road at the end of the current road. It
    /// returns null while the bike is itself on a connecting road.
    /// </summary>
    public List<NextRouteCandidate> GetCandicateNextRoute()
    {

        int currentrouteID = tracker.route.id;
        bool currentrouteDir = direction;

        CatmullRomSpline curRoute = routeNet.GetRouteById(currentrouteID);
        if (curRoute.isConnectedRoad)
        {
            return null;
        }
        // Exits are taken from the end the bike is heading toward: forward connections when
        // direction is true, backward ones otherwise.
        RouteConnection[] passBySourceRouteConnections = curRoute.forwardConnections;
        if (!currentrouteDir)
            passBySourceRouteConnections = curRoute.backwardConnections;

        //解出经过的路
        List<NextRouteCandidate> ans = new List<NextRouteCandidate>();
        foreach (var passBySourceRouteConnection in passBySourceRouteConnections)
        {
            //解出2个道路连接的转向口。source和target方向，根据转过去的方向不同而不同
            RouteConnection[] passByTargetRouteConnections = passBySourceRouteConnection.toRoute.forwardConnections;
            // The pass-by road's exits are likewise chosen by the direction in which it is
            // entered.
            if (!passBySourceRouteConnection.toRouteDirection)
                passByTargetRouteConnections = passBySourceRouteConnection.toRoute.backwardConnections;

            //No road on next forwardConnect
            if (passByTargetRouteConnections.Length == 0)
                continue;

            //traffic closed.
            if (routeNet.isRouteForbidden(passByTargetRouteConnections[0].toRoute.id, passByTargetRouteConnections[0].toRouteDirection))
                continue;

            // Only the first exit of the pass-by road is used, so each connection out of the
            // current road yields at most one candidate. Pass-by roads with no exits, or whose
            // first exit is forbidden, were skipped above.
            NextRouteCandidate can = new NextRouteCandidate()
            {
                sourceID = currentrouteID,
                sourceDirection = currentrouteDir,
                passbyId = passBySourceRouteConnection.toRoute.id,
                passByDirection = passBySourceRouteConnection.toRouteDirection,
                id = passByTargetRouteConnections[0].toRoute.id,
                direction = passByTargetRouteConnections[0].toRouteDirection,
                dirTag = passBySourceRouteConnection.directionTag
            };

            ans.Add(can);
        }
        return ans;
    }

    /// <summary>
    /// A candidate spans two hops, so two selections are set: current to pass-by, then pass-by to
    /// final road.
    /// </summary>
    public void ApplyNextRouteSelection(NextRouteCandidate can)
    {
        ManualSetNextRoute(can.sourceID, can.sourceDirection, can.passbyId, can.passByDirection);
        ManualSetNextRoute(can.passbyId, can.passByDirection, can.id, can.direction);
    }

    /// <summary>
    /// True within 25 units of the road's end in the travel direction. For example, on a 300-unit
    /// road riding forward, this holds once currentDistance passes 275.
    /// </summary>
    public bool AboutToTurn()
    {
        if (direction && tracker.currentDistance + 25 > tracker.route.totalDistance)
            return true;
        if (!direction &&tracker.currentDistance < 25)
            return true;
        return false;
    }

    private BikeCollisionStatus bsControl;
    /// <summary>
    /// Both components must sit on the same object; ResetPosition and FixedUpdate use bsControl
    /// without null checks.
    /// </summary>
    private void Awake()
    {
        bsControl = GetComponent<BikeCollisionStatus>();
        selfBike = GetComponent<MBike>();
    }

    public Animator mirrorAnim;
    /// <summary>
    /// Hides the current model and makes mirrorAnim the animator that all later speed and pedal
    /// parameters are written to.
    /// </summary>
    public void SetBikeToMirror()
    {
        anim.gameObject.SetActive(false);
        anim = mirrorAnim;
        anim.gameObject.SetActive(true);
    }

    public float startOffset;
    bool useStartOffset = false;

    /// <summary>
    /// Takes effect at the next ResetPosition, which from then on copies startOffset into
    /// bsControl.offset each time it runs.
    /// </summary>
    public void SetStartOffset(float v)
    {
        this.startOffset = v;
        useStartOffset = true;
    }

    /// <summary>
    /// Places and orients the bike at startDistance on route bornRouteId. It runs once unless force
    /// is true.
    /// </summary>
    public void ResetPosition(bool force = false,int bornRouteId = 1)
    {
        if (force == true || isSet == false)
        {
            //实例化默认位置
            if (useStartOffset)
            {
                bsControl.offset = startOffset;
            }
            // The lateral offset is applied before it is queried, so the tracker is built on the
            // chosen lane.
            bsControl.SetOffset(bsControl.offset);


            float offset = bsControl.QueryOffset(direction);



            // The tracker gets a back-reference to this controller right after creation.
            tracker = routeNet.GetInitTracker(offset, bornRouteId);
            tracker.ctrlBike = this;
            //轨迹追踪器初始化

            Vector3 spawn_pos = routeNet.GetPointToDistance(tracker, startDistance, offset, false);
            transform.localPosition = spawn_pos;
            // target_pos matches the spawn point, so the next Update does not pull the bike back
            // to an old target.
            target_pos = transform.localPosition;

            Vector3 lookRotPos;
            // The heading looks one wheel spacing ahead in the travel direction: plus distance
            // when forward, minus when backward.
            if (direction)
                lookRotPos = tracker.route.GetPointAtDistance(tracker.currentDistance + distanceBetweenWheels, offset, tracker);
            else
                lookRotPos = tracker.route.GetPointAtDistance(tracker.currentDistance - distanceBetweenWheels, offset, tracker);

            Vector3 spawn_lookAt = lookRotPos - transform.localPosition;
            // A zero-length look vector has no direction, so the current rotation is kept instead.
            if (!Mathf.Approximately(spawn_lookAt.magnitude, 0))
            {
                Quaternion spawn_rotation = Quaternion.LookRotation(spawn_lookAt);
                target_rotation = spawn_rotation;
            }
            else
            {
                target_rotation = transform.rotation;
            }
            // The current lean is kept as the lean target, so Update does not tilt the bike on
            // spawn.
            target_localTransform = localBike.localRotation;

            transform.rotation = target_rotation;


            isSet = true;

            // Distance and riding time are cleared, except when rejoining a team workout, so a
            // reconnect keeps its totals.
            if(GameController.manager.CurMatchType != MatchType.TeamWorkout|| !GameController.manager.eventManager.selectedInfo.reConnect)
            {
                accumulateDistance = 0;
                ridingTime = 0;
            }

        }
    }


    //转弯处理
    Vector3 turn0;
    /// <summary>
    /// Turn curve points: turn1 is the start at the tracker, turn2 is the end on the new lane
    /// offset, and turn0 and turn3 are the inner controls. The curve is evaluated in the order
    /// (turn1, turn0, turn3, turn2).
    /// </summary>
    Vector3 turn1;
    Vector3 turn2;
    Vector3 turn3;
    //0-1进度
    float t;

    /// <summary>
    /// Cubic Bezier in Bernstein form: t=0 gives p0, t=1 gives p3, and t=0.5 gives (p0 + 3p1 + 3p2
    /// + p3) / 8.
    /// </summary>
    public Vector3 GetBezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float u = 1 - t;
        return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
    }

    /// <summary>
    /// Derivative of the same curve with respect to t; the turn uses it as the heading direction.
    /// </summary>
    public Vector3 GetBezierPointVel(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float u = 1 - t;
        return (3 * u * u * (p1 - p0) + 6 * u * t * (p2 - p1) + 3 * t * t * (p3 - p2));
    }


    /// <summary>
    /// Targets written in FixedUpdate and applied in Update, which separates physics-rate
    /// computation from per-frame placement.
    /// </summary>
    public Vector3 target_pos;
    Quaternion target_rotation;
    Quaternion target_localTransform;

    /// <summary>
    /// Three paths run here: setting up a turn, stepping an active turn, or following the latest
    /// server packet. Each path ends by setting targets for Update.
    /// </summary>
    void FixedUpdate()
    {
        if (!isSet)
        {
            return;
        }
        //转弯处理
        if (selfBike.shouldTurn)
        {
            
            // The flag is cleared at once, so the turn setup runs only once per request.
            selfBike.shouldTurn = false;
            //起始点
            turn1 = tracker.position;

            float distance_turnpoint = distanceBetweenWheels;
            if (direction)
                distance_turnpoint = -distance_turnpoint;
            var tmp = tracker.route.GetPointAtDistance(tracker.currentDistance - distance_turnpoint, bsControl.offset, tracker);
            // turn0 lies four sample lengths beyond turn1, on the side away from the point sampled
            // one wheel spacing along the route.
            turn0 = turn1 + (turn1 - tmp) * 4;

            //计算切入点
            float limitOffset = bsControl.GetLimitOffset();
            if (GameController.manager.CurMatchType == MatchType.Competition
                && GameController.manager.compLegInfo.rid == 1006)
            {
                limitOffset = 10f;
            }
            // Clamping puts the new lane on one side of the centre line. Forward, offset 1 with
            // limit 3 gives 4, clamped to 3; backward, it gives 1 - 3 = -2, inside [-3, -0.1].
            float turnOffset = 0;
            if (direction == false)
                turnOffset = Mathf.Clamp(bsControl.offset - limitOffset, -limitOffset, -0.1f);
            else
                turnOffset = Mathf.Clamp(bsControl.offset + limitOffset, 0.1f, limitOffset);
            
            float turnSpeed = selfBike.ridingStatusAfterTurn.GetDistance();
            turn3 = tracker.route.GetPointAtDistance(tracker.currentDistance - distance_turnpoint, turnOffset, tracker);
            turn2 = tracker.route.GetPointAtDistance(tracker.currentDistance , turnOffset, tracker);
            // As with turn0, the end control point is pushed four sample lengths past turn2.
            turn3 = turn2 + (turn2 - turn3) * 4;
            // The lane offset switches now, so packet following after the turn uses the new lane.
            bsControl.SetOffset(turnOffset);

            
            selfBike.isTurning = true;
            t = 0;
        }
        if (selfBike.isTurning)
        {            
            // In FixedUpdate, deltaTime is the fixed step, so the turn takes about one second;
            // with a 0.02 s step that is 50 steps.
            t += Time.deltaTime;
            // Approximately catches float drift, such as t reaching 0.9999 after many additions.
            if (Mathf.Approximately(t, 1) || t > 1)
            {
                t = 1;
                selfBike.isTurning = false;
                // The post-turn status is stamped with server time and the current and next road,
                // then pushed for the local user or applied as received for other riders.
                selfBike.ridingStatusAfterTurn.SetServerTime(NetworkController.manager.GetServerTime(Time.fixedTime));
                var next = selfBike.GetNextRoute(selfBike.Tracker.route.id, selfBike.Direction);
                selfBike.ridingStatusAfterTurn.SetRoadInfo((uint)selfBike.Tracker.route.id, selfBike.Direction, (uint)next.Key, next.Value);

                if (selfBike.bikeID == GameController.manager.userInfo.id)
                {
                    selfBike.PushBikeStatus(selfBike.ridingStatusAfterTurn);

                }
                else
                {
                    selfBike.OnReceiveStatus(selfBike.ridingStatusAfterTurn);
                }

                // The final step snaps to turn2 and looks one wheel spacing ahead; the return
                // skips packet following for this step.
                target_pos = turn2;
                float lookDistance = distanceBetweenWheels;
                if (!direction)
                    lookDistance = -lookDistance;
                Vector3 endLookAt = tracker.route.GetPointAtDistance(tracker.currentDistance + lookDistance, bsControl.offset, tracker) - turn2;
                if (!Mathf.Approximately(endLookAt.magnitude, 0))
                {
                    target_rotation = Quaternion.LookRotation(endLookAt);
                }
                return;
            }
            target_pos = GetBezierPoint(turn1, turn0, turn3, turn2, t);

            Vector3 vel = GetBezierPointVel(turn1, turn0, turn3 , turn2, t);
            if (!Mathf.Approximately(vel.magnitude, 0f ))
            {
                Quaternion spawn_rotation = Quaternion.LookRotation(vel);
                target_rotation = spawn_rotation;
            }

            // During a turn, the lean eases toward a fixed 25 degrees.
            float targetAngle = 25 ;
            if (Mathf.Abs(lastAngle) < Mathf.Abs(targetAngle))
            {
                targetAngle = Mathf.Lerp(lastAngle, targetAngle, angleSmooth * Time.deltaTime);
            }
            else
            {
                targetAngle = Mathf.Lerp(lastAngle, targetAngle, angleRevSmooth * Time.deltaTime);

            }
            lastAngle = targetAngle;
            target_localTransform = Quaternion.Euler(0, 0, targetAngle);

            return;
        }


        selfBike.stopTurning = true;
        long serverTime = NetworkController.manager.GetServerTime(Time.fixedTime);
        // With no packet, nothing moves this step and the previous targets stay in place.
        var pkg = selfBike.GetLastCheckPointStatus(serverTime);
        if (pkg == null)
            return;

        selfBike.CadencePower = pkg.power;
        CatmullRomSpline pkgInRoad = tracker.route;
        CatmullRomSpline pkgCurRoad = routeNet.GetRouteById((int)pkg.GetCurRoadInfo().Key);
        // The rider is removed when the packet's road is unknown.
        if(pkgCurRoad==null)
        {
            BikeManager.manager.RemovePlayer(selfBike.bikeID, false);
            return;
        }

        // A road mismatch is tolerated only within 20 units of either end of the current road,
        // where a road change is expected; on the same road, the direction must match.
        if (pkgCurRoad != pkgInRoad)
        {
            if ((tracker.currentDistance > 20) && (tracker.currentDistance < (pkgInRoad.totalDistance - 20)))
            {
                BikeManager.manager.RemovePlayer(selfBike.bikeID, false);
                return;
            }
        }
        else
        {
            if (pkg.GetCurRoadInfo().Value != selfBike.Direction)
            {
                BikeManager.manager.RemovePlayer(selfBike.bikeID, false);
                return;
            }

        }

        //计算路程
        long svrtime = pkg.GetServerTime();
        float acce = pkg.GetAccelaration();
        float distance = pkg.GetDistance();
        float curSpeed = pkg.GetSpeed();


        // Packet age in seconds, limited to 0–5. For example, a packet 600 ms old gives 0.6.
        float dTime = (serverTime - svrtime) / 1000f;
        dTime = Mathf.Clamp(dTime, 0, 5);
        // Speed is extrapolated with the packet's acceleration, then held to 0–30.
        speed = curSpeed + dTime * acce;
        speed = Mathf.Clamp(speed, 0, 30);

        //速度过底，则控制一下时间并重新计算路程
        if (speed < 0)
        {
            if (!Mathf.Approximately(acce, 0))
            {

                dTime = -curSpeed / acce;
            }
            speed = 0;
        }

        // A locked bike stops its animations and lean and keeps its current heading.
        if (selfBike.lockSpeed)
        {
            anim.SetFloat("speed", 0);
            isShake = false;
            anim.SetBool("isShake", isShake);
            anim.SetFloat("wheelSpeed", 0);
            anim.SetFloat("pedalSpeed", 0);
            speed = 0;
            lastAngle = 0;

            target_localTransform = Quaternion.Euler(0, 0, lastAngle);
            target_rotation = transform.rotation;
            return;
        }


        // Distance covered since the packet, using the average of the packet speed and the
        // extrapolated speed. For example, 8 and 8.5 over 0.5 s give 4.125.
        float totalDistance = (curSpeed + speed) * 0.5f * dTime;
        float thisFrameDistanceRaw;
        float thisFrameDistance;

        if (direction)
        {
            thisFrameDistanceRaw = distance + totalDistance;
            float lastFrameDistance = tracker.currentDistance;
            if (pkgCurRoad != pkgInRoad)
            {
                // On a road change, the step is totalDistance minus how near each position is to
                // an end of its road. For example, 4 - 2 - 2 = 0.
                float resetMargin = Mathf.Min(distance, pkgCurRoad.totalDistance - distance);
                float lastMargin = Mathf.Min(lastFrameDistance, pkgInRoad.totalDistance - lastFrameDistance);
                thisFrameDistance = totalDistance - resetMargin - lastMargin;
            }
            else
            {
                thisFrameDistance = thisFrameDistanceRaw - lastFrameDistance;
                // Jumps larger than half the road length are wrapped by the road length. On a
                // 1000-unit road, predicted 5 against current 995 gives -990, which becomes +10.
                if (Mathf.Abs(thisFrameDistance) > (pkgCurRoad.totalDistance / 2))
                {
                    if (thisFrameDistance < 0)
                    {
                        thisFrameDistance += pkgCurRoad.totalDistance;
                    }
                    else
                    {
                        thisFrameDistance -= pkgCurRoad.totalDistance;
                    }
                }
            }
            accumulateDistance += thisFrameDistance;
        }
        else
        {
            // Riding backward, distance decreases, so the step is measured as current minus
            // predicted, keeping it positive for accumulateDistance.
            thisFrameDistanceRaw = distance - totalDistance;
            float lastFrameDistance = tracker.currentDistance;
            if (pkgCurRoad != pkgInRoad)
            {
                float resetMargin = Mathf.Min(distance, pkgCurRoad.totalDistance - distance);
                float lastMargin = Mathf.Min(lastFrameDistance, pkgInRoad.totalDistance - lastFrameDistance);
                thisFrameDistance = totalDistance - resetMargin - lastMargin;
            }
            else
            {
                thisFrameDistance = lastFrameDistance - thisFrameDistanceRaw;
                if (Mathf.Abs(thisFrameDistance) > (pkgInRoad.totalDistance / 2))
                {
                    if (thisFrameDistance < 0)
                    {
                        thisFrameDistance += pkgInRoad.totalDistance;
                    }
                    else
                    {
                        thisFrameDistance -= pkgInRoad.totalDistance;
                    }
                }
            }
            accumulateDistance += thisFrameDistance;
            // The sign is flipped back so the tracker moves toward lower distance.
            thisFrameDistance = -thisFrameDistance;
        }
        // Riding time counts only steps with speed above zero.
        if (speed > 0)
        {
            ridingTime += Time.deltaTime;
        }
        if (selfBike.Power > 0)
        {
            powerAddTime += Time.deltaTime;
            powerRidingTime = (int)powerAddTime;
        }
        //前进转弯声音
        audioSource.pitch = Mathf.Clamp(speed / 5.56f, 0f, 1f);
        audioSource.volume = Mathf.Clamp(speed / 8.22f, 0.0f, 1f);
        // Engine sound pitch and volume rise with speed and are clamped to [0, 1].
        if (!audioSource.isPlaying)
            audioSource.Play();
        //激光停止声音
        if (speed > 0f && !audioSourceLaster.isPlaying)
            audioSourceLaster.Play();
        if (speed < 0.01f && audioSourceLaster.isPlaying)
            audioSourceLaster.Stop();
        //启动关闭声音
        if (lastSpeed < 0)
            lastSpeed = speed;
        else if (lastSpeed < 0.01f && speed >= 0.01f)
        {
            // onOffMusic needs two clips: index 0 plays when speed rises past 0.01, and index 1
            // plays when it falls below.
            bikeOnOffSound.PlayOneShot(onOffMusic[0]);
            lastSpeed = speed;
        }
        else if (lastSpeed >= 0.01f && speed < 0.01f)
        {
            lastSpeed = 0;
            bikeOnOffSound.PlayOneShot(onOffMusic[1]);
        }

        // The offset is queried for the move; bsControl.offset is then reread for the look point.
        float offset = bsControl.QueryOffset(direction);
        Vector3 forward = transform.forward;
        Vector3 lastOffsetPos = tracker.position;
        // Advances the tracker by the signed step and returns the new position; the heading and
        // lean below read the tracker after this move.
        Vector3 currentLocalPos = routeNet.GetPointToDistance(tracker, thisFrameDistance, offset, false);
        offset = bsControl.offset;
        Vector3 lookRotPos = new Vector3();
        if (direction)
            lookRotPos = tracker.route.GetPointAtDistance(tracker.currentDistance + distanceBetweenWheels, offset, tracker);
        else
            lookRotPos = tracker.route.GetPointAtDistance(tracker.currentDistance - distanceBetweenWheels, offset, tracker);
        Vector3 lookAt = lookRotPos - currentLocalPos;
        if (!Mathf.Approximately(lookAt.magnitude, 0))
        {
            Quaternion rot = Quaternion.LookRotation(lookAt);
            // Heading eases toward the look direction at a rate of 10 per second, not in a single
            // snap.
            target_rotation = Quaternion.Lerp(target_rotation, rot, Time.deltaTime * 10f);
        }

        if (!Mathf.Approximately(speed, 0))
        {
            float clipedDistance = 0;
            Vector3 targetPosition;

            targetPosition = new Vector3();
            if (direction)
                targetPosition = tracker.route.GetPointAtDistance(tracker.currentDistance + clipedDistance + speed * 0.5f, offset, tracker);
            else
                targetPosition = tracker.route.GetPointAtDistance(tracker.currentDistance + clipedDistance - speed * 0.5f, offset, tracker);

            // Lean is the angle to a point half a second ahead at current speed, scaled by
            // angleMultiRatio and limited to 15. For example, 2 degrees × 5 gives 10.
            float targetAngle = Vector3.Angle(forward, targetPosition - lastOffsetPos) * angleMultiRatio;
            targetAngle = Mathf.Clamp(targetAngle, 0, 15.0f);
            // The cross product against up decides the sign, so the bike leans into the bend.
            if (Vector3.Dot(Vector3.Cross(forward, targetPosition - lastOffsetPos), transform.up) > 0)
                targetAngle = -targetAngle;
            // angleSmooth is used while leaning further and angleRevSmooth while straightening up.
            if (Mathf.Abs(lastAngle) < Mathf.Abs(targetAngle))
            {
                targetAngle = Mathf.Lerp(lastAngle, targetAngle, angleSmooth * Time.deltaTime);
            }
            else
            {
                targetAngle = Mathf.Lerp(lastAngle, targetAngle, angleRevSmooth * Time.deltaTime);

            }
            lastAngle = targetAngle;
            target_localTransform = Quaternion.Euler(0, 0, targetAngle);
        }
        else
        {
            // When stopped, the lean target is upright.
            lastAngle = 0;
            target_localTransform = Quaternion.Euler(0, 0, lastAngle);
        }
        anim.SetFloat("speed", speed);
        anim.SetBool("isShake", isShake);
        // Wheel revolutions per second: speed 5 with radius 0.2 gives 25 rad/s ÷ 2π ≈ 3.98.
        anim.SetFloat("wheelSpeed", speed / wheelRidus / (Mathf.PI * 2));
        anim.SetFloat("pedalSpeed", pedalSpeed);
        target_pos = currentLocalPos;
    }

    /// <summary>
    /// Posture codes: above 7 speed, 1 for steady and 2 when shaking; otherwise 0 for steady and 3
    /// when shaking.
    /// </summary>
    public uint GetPosture()
    {
        int result;
        if (speed > 7f)
        {
            result = ((!this.isShake) ? 1 : 2);
        }
        else
        {
            result = ((!this.isShake) ? 0 : 3);
        }
        return (uint)result;
    }


    /// <summary>
    /// Applies the targets from FixedUpdate every frame; the lean eases at a rate of 10 per second.
    /// </summary>
    private void Update()
    {
        if (isSet)
        {
            transform.localPosition = target_pos;

            // A global scene shift is added on top of the route position when present.
            if (SceneShift.instance != null)
                transform.localPosition += SceneShift.instance.currentOffset;


            transform.rotation = target_rotation;
            localBike.localRotation = Quaternion.Lerp(localBike.localRotation, target_localTransform, Time.deltaTime * 10);
        }
    }
}
