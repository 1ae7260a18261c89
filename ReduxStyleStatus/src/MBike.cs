/*
 * Simulates one rider's bike in a Unity scene and drives its FixRouteControl. Sensor power,
 * cadence or wheel speed is turned into a driving force, and slope, rolling and air-drag forces
 * are subtracted to give an acceleration. Speed-sensor power passes through nine rolling averages
 * that can cap it. Network riding-state messages are kept in an unconfirmed buffer and a confirmed
 * buffer, and a remote bike is removed when its messages stop arriving. A draft ratio is worked
 * out from neighbours on the ranking linked list. Awake must cache the controller and collision
 * components, and userInfo must be assigned before Start, because almost every member reads them
 * without null checks.
 */
using Lanvevia.proto;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using static CatmullRom;
using Utils;

/// <summary>
/// Most properties read or write fields on the FixRouteControl and BikeCollisionStatus found in
/// Awake, so their values are live rather than cached here.
/// </summary>
public class MBike : MonoBehaviour {
    public Transform tail_obj; // 尾巴的prefab
    public Transform tail_pivot_obj; // 尾巴对应的那个框架或者说挂件
    public bool tail_obj_hide; // 尾巴显示与否，初始设计成false，表示显示
    [NonSerialized]
    public long stampfilter;

    public FixRouteControl bikeController;
    public BikeCollisionStatus bikeStatus;

    public MBikeStyle style;
    [NonSerialized]
    public sync_messages.UserInfo userInfo;
    [NonSerialized]
    public MBikeRouteGuider routeGuider;

    /// <summary>
    /// Set only by CalculateCadence and read through CalCadence by the pedal animation.
    /// </summary>
    private float calculatedCadence;
    /// <summary>
    /// Returned by CadencePower only while the event manager reports coach mode; otherwise
    /// CadencePower falls back to power.
    /// </summary>
    private float cadencePower;
    public float Vwind = 0;//环境风速

    /// <summary>
    /// Mass and resistance inputs to UpdateAccAndSpeed; UpdateDrivingParameter overwrites Mbicyle,
    /// Cfrontal, CAir and AdditionResist from equipment, so the inspector values only last until
    /// Start.
    /// </summary>
    public float Mbicyle = 20;//单车重量+设备
    public float Muser = 60;//计算总重
    public float Cfrontal = 1;//散热因子
    public float CAir = 1;//空气阻力因子
    public float AdditionResist = 1;//额外阻力
    public float Dair = 1.275f; //空气密度
    /// <summary>
    /// Multiplies the air-drag force; for the local player ApplyWindRatio overwrites it with
    /// CalWindAffect's result on every UpdateAccAndSpeed call.
    /// </summary>
    public float fdrafting = 1;//风阻系数


    [SerializeField]
    private float power;
    [SerializeField]
    private float cadence;
    [SerializeField]
    private float heartRate;

    /// <summary>
    /// Compared with NetManager.GetTime() minus lastRecvStatusStamp in FixedUpdate; a remote bike
    /// silent for longer than this is removed.
    /// </summary>
    readonly int destroyTimeLimit = 4000;

    /// <summary>
    /// Filled by SetWinner, one dictionary per riding direction; entries are only ever set to true.
    /// </summary>
    private Dictionary<string, Boolean> stageWinnerStatus = new Dictionary<string, Boolean>(); //手机隐藏赛段外的
    private Dictionary<string, Boolean> stageWinnerStatus_rev = new Dictionary<string, Boolean>();//手机隐藏赛段外－逆向的

    /// <summary>
    /// Both buffers hold 10 entries. Unconfirmed entries are appended at the back by PushBikeStatus
    /// and consumed from the front by ConfirmStatus. Confirmed entries are pushed at the front by
    /// OnReceiveStatus and ConfirmStatus, so the front holds the latest one pushed.
    /// </summary>
    CircularBuffer<MsgRidingState> unConfirmedStatus = new CircularBuffer<MsgRidingState>(10);
    CircularBuffer<MsgRidingState> confirmedStatus = new CircularBuffer<MsgRidingState>(10);

    public bool stopTurning = true;

    /// <summary>
    /// Written only by OnReceiveStatus; it is the basis of the removal timeout in FixedUpdate.
    /// </summary>
    private long lastRecvStatusStamp;

    
    /// <summary>
    /// Sums weight, posture, aerodynamic and addition over every equipment entry, except in
    /// TeamWorkout, which uses fixed values. With an empty dictionary outside TeamWorkout, Mbicyle,
    /// Cfrontal and CAir all become 0, and so do Sfrontal and Cdrag.
    /// </summary>
    public void UpdateDrivingParameter()
    {
        float _Mbicyle = 0;
        float _Cfrontal = 0;
        float _CAir = 0;
        AdditionResist = 0;

        // userInfo is dereferenced before the match-type branch, so it must be set even in
        // TeamWorkout.
        var dict = userInfo.equipmentDict; // each bike's equipment dict
        if (GameController.manager.CurMatchType == MatchType.TeamWorkout)
        {
            Mbicyle = 9; //需求杯设置车重9kg
            Cfrontal = 1;
            CAir = 1;
            AdditionResist = 0;
        }
        else
        {
            foreach (var eqEntry in dict)
            {
                _Mbicyle += eqEntry.Value.weight;
                _Cfrontal += eqEntry.Value.posture;
                _CAir += eqEntry.Value.aerodynamic;
                AdditionResist += eqEntry.Value.addition;
            }

            Mbicyle = _Mbicyle;
            Cfrontal = _Cfrontal;
            CAir = _CAir;
        }

        // Turns the summed addition into a multiplier on total resistance. For example, a sum of 2
        // gives 1 - 0.1 = 0.9, so UpdateAccAndSpeed applies 90% of the resistive force; in
        // TeamWorkout the sum is 0 and the multiplier is 1.
        AdditionResist = 1 - AdditionResist * 0.05f;

        // Copies useMultipleOffset from the dressed bike model's EquipResource into bikeStatus,
        // where UseMultipleTargetOffset reads it.
        if (style != null && style.dressBikeModel != null)
        {
            //change use multiple offset
            bikeStatus.useMultipleOffset = style.dressBikeModel.GetComponent<EquipResource>().useMultipleOffset;
        }
    }

    /// <summary>
    /// Frontal area from height in cm and mass in kg, scaled by the equipment posture sum. With the
    /// defaults 175 and 70, 0.0276 × 1.75^0.725 × 70^0.425 + 0.1647 ≈ 0.0276 × 1.50 × 6.08 + 0.1647
    /// ≈ 0.417 m² before multiplying by Cfrontal.
    /// </summary>
    public float Sfrontal
    {
        get
        {
            float H = 175f;
            float M = 70f;
            // Any exception while reading userInfo or the match type is swallowed, and whatever H
            // and M already hold is used.
            try
            {
                H = userInfo.height;
                M = userInfo.weight;
                if (GameController.manager.CurMatchType == MatchType.TeamWorkout)
                {
                    H = 175f;
                    M = 60f;
                }
            }
            catch (Exception e)
            {
            }
            float Sfrontal = (0.0276f * Mathf.Pow(H / 100, 0.725f) * Mathf.Pow(M, 0.425f)) + 0.1647f;//骑手截面积
            return Sfrontal * Cfrontal;
        }
    }

    /// <summary>
    /// Drag coefficient 0.88, scaled by the summed aerodynamic factor of the equipment.
    /// </summary>
    public float Cdrag
    {
        get
        {
            return 0.88f * CAir;
        }
    }

    /// <summary>
    /// Returns int.MaxValue as a float when Power is 0. Only for an FEC device reporting model 17
    /// with ergOn does it compute Power × 0.34 / WheelSpeed; in every other case it returns
    /// float.MaxValue.
    /// </summary>
    public float Torsion //动态扭力
    {
        get
        {
            if (Power == 0)
            {
                return int.MaxValue;
            }
            else if (BLEBridge.manager.GetDeviceInfoByType(DeviceType.Fec) != null &&
                BLEBridge.manager.GetDeviceInfoByType(DeviceType.Fec).Model == 17 && GameController.manager.ergOn)
            {
                return Power * 0.34f / BLEBridge.manager.GetDeviceInfoByType(DeviceType.Fec).WheelSpeed;
            }
            else return float.MaxValue;
        }
    }

    public void SetWinner(string type, bool direction)//手机隐藏赛段外的
    {
        if (direction == true)
            stageWinnerStatus[type] = true;
        else
            stageWinnerStatus_rev[type] = true;
    }

    /// <summary>
    /// Prefers the newest locally pushed, not yet confirmed status (the back of the buffer).
    /// Otherwise it returns the first confirmed status, in the buffer's iteration order, whose
    /// server time is earlier than currentTime. It returns null when neither exists, and
    /// FixedUpdate then skips the timeout check.
    /// </summary>
    public MsgRidingState GetLastCheckPointStatus(long currentTime)
    {
        if (unConfirmedStatus.IsEmpty == false)
        {
            return unConfirmedStatus.Back();
        }
        else
        {
            foreach (var c in confirmedStatus)
            {
                if (currentTime > c.GetServerTime())
                {
                    return c;
                }
            }

            return null;
        }
    }


    /// <summary>
    /// Caches the sibling components here, not in Start, so that other scripts' Start methods and
    /// this Start can use them.
    /// </summary>
    void Awake()
    {
        bikeController = GetComponent<FixRouteControl>();
        bikeStatus = GetComponent<BikeCollisionStatus>();
    }

    [Header("Name Canvas Tag")]
    public Color priNameColor;
    public Color leaderNameColor;
    public Color othNameColor;
    public Color speedSensorColor;
    public Color powerSensorColor;
    public NameTag theNameTag;

    /// <summary>
    /// Binds the name tag to this bike. The nickname comes from bikeController, so this needs Awake
    /// to have run first.
    /// </summary>
    void InitNameContent(bool show)
    {
        theNameTag.selfBike = this;
        theNameTag.SetNickName(NickName);
        theNameTag.SetShowStatus(show);
        theNameTag.SetAvatar();
    }

    /// <summary>
    /// Only hides the icon; OnDestroy is what destroys its GameObject.
    /// </summary>
    public void DeleteCombatPlayerIcon()
    {
        combatPlayerIcon.gameObject.SetActive(false);
    }

    /// <summary>
    /// Robots get a hidden name tag. The tail is hidden whatever tail_obj_hide holds, and the
    /// animator starts in the Parking state.
    /// </summary>
    private void Start()
    {
        //change to show name
        InitNameContent(!BikeManager.manager.IsRobot(bikeID));

        UpdateDrivingParameter();

        tail_obj.gameObject.SetActive(false);

        bikeController.anim.SetTrigger("Parking");
    }

    //此方法目的是通过加载的信息调整他的顺序，其他玩家必须按之前的顺序运动
    public void AdjustBikePosition()
    {
        if (Direction == true)
        {
            Tracker.route.forwardBoards.AdjustBoardsPosition(boardRank);
        }
        else
        {
            Tracker.route.backwarBoards.AdjustBoardsPosition(boardRank);
        }
    }

    /// <summary>
    /// Destroys the separately owned chart pointer and icon objects, then notifies BikeManager only
    /// while its singleton still exists.
    /// </summary>
    void OnDestroy()
    {
        if (slopeChartPointer != null)
        {
            Destroy(slopeChartPointer);
        }

        if (combatPlayerIcon != null)
        {
            Destroy(combatPlayerIcon.gameObject);
        }

        if (BikeManager.manager != null)
        {
            BikeManager.manager.CheckShouldWeBack(this);
        }
    }

    /// <summary>
    /// Disables the controller first because Unity's Destroy takes effect at the end of the frame,
    /// and the controller would otherwise keep running until then.
    /// </summary>
    public void DestroySelf()
    {
        bikeController.enabled = false;
        Destroy(gameObject);
    }

    public float Offset
    {
        get
        { 
            return bikeStatus.offset;
        }
    }

    public float TargetOffset
    {
        get
        {
            return bikeStatus.targetOffset;
        }
    }

    public bool UseMultipleTargetOffset
    {
        get
        {
            return bikeStatus.useMultipleOffset;
        }
    }

    public string NickName
    {
        get
        {
            return bikeController.nickname;
        }

        set
        {
            bikeController.nickname = value;
        }
    }

    public CatumRomTracker Tracker
    {
        get{
            return bikeController.tracker;
        }

        set {
            bikeController.tracker = value;
        }
    }

    /// <summary>
    /// Route keys pack an id and a direction as id×2−2 for forward (true) and id×2−1 for reverse.
    /// Id 3 forward gives index 4 and reverse gives 5. A stored value res decodes as res/2+1 with
    /// direction = even, so 4 becomes (3, true) and 5 becomes (3, false). Per-bike overrides are
    /// checked before Tracker.net.RouteMatrix.
    /// </summary>
    public KeyValuePair<int, bool> GetNextRoute(int id, bool direction)
    {
        int index = id * 2 - (direction ? 2 : 1);
        int res;

        if(OverWriteRouteMatrix.TryGetValue(index, out res))
        {
            int nextid = res / 2 + 1;
            bool nextdir = (res % 2 == 0);
            return new KeyValuePair<int, bool>(nextid, nextdir);
        }
        else
        {
            int nextid = Tracker.net.RouteMatrix[index] / 2 + 1;
            bool nextdir = (Tracker.net.RouteMatrix[index] % 2 == 0);
            return new KeyValuePair<int, bool>(nextid, nextdir);
        }
    }

    /// <summary>
    /// Packs both the key and the value with the same encoding, so GetNextRoute(lid, dir) later
    /// decodes exactly (lid_next, dir_next). Overrides persist for the life of this bike.
    /// </summary>
    public void SetNextRouteMatrix(int lid, bool dir, int lid_next, bool dir_next)
    {
        int index = lid * 2 - (dir ? 2 : 1);
        OverWriteRouteMatrix[index] = lid_next * 2 - (dir_next ? 2 : 1);
    }


    public bool Direction
    {
        get
        {
            return bikeController.direction;
        }

    }

    /// <summary>
    /// For the local player the getter reads the manager's stats, but the setter always writes the
    /// controller field, which the getter returns only for other bikes.
    /// </summary>
    public float RidingTime
    {
        get
        {
            if (this == BikeManager.manager.GetPlayer())
                return BikeManager.manager.statsData.ridingTime;
            else
                return bikeController.ridingTime;
        }
        set { bikeController.ridingTime = value; }
    }

    public uint Posture
    {
        get
        {
            return bikeController.GetPosture();
        }
    }

    /// <summary>
    /// In TeamWorkout it returns the last coach time entry, or else the seconds since the event
    /// start, computed as server milliseconds minus startTime×1000, divided by 1000. For example,
    /// (1,005,500 − 1,000×1000)/1000 gives 5 after the int cast. The setter always writes the
    /// controller.
    /// </summary>
    public int PowerRidingTime
    {
        get
        {
            if (GameController.manager.CurMatchType == MatchType.TeamWorkout)
            {
                if (BikeManager.manager.statsData.coachTimelst.Count > 0)
                {
                    return BikeManager.manager.statsData.coachTimelst[BikeManager.manager.statsData.coachTimelst.Count - 1];
                }
                else
                {
                    return (int)((NetworkController.manager.GetServerTime(Time.fixedTime) - GameController.manager.eventManager.selectedInfo.startTime * 1000) / 1000);
                }
            }
            else
            {
                return bikeController.powerRidingTime;
            }
        }
        set
        {
            bikeController.powerRidingTime = value;
        }
    }

    /// <summary>
    /// Negative stored values read as 0; the stored field itself is not changed.
    /// </summary>
    public float HeartRate
    {
        get
        {
            if (heartRate < 0)
                return 0;
            else
                return heartRate;
        }

        set
        {
            heartRate = value;
        }
    }

    /// <summary>
    /// Controller speed clamped to 0–30; other code multiplies Speed by 3.6 for km/h.
    /// </summary>
    public float Speed
    {
        get
        {
            return Mathf.Clamp(bikeController.speed, 0, 30);
        }
    }

    /// <summary>
    /// Keeps a sliding history of the last 1200 validity flags, with power_lock_invalid_count equal
    /// to the number of true flags in it.
    /// </summary>
    private void CalPowerLockStatus(bool is_invalid)
    {
        invalid_power_queue.Enqueue(is_invalid);
        if(is_invalid)
        {
            power_lock_invalid_count++;
        }

        // Because of short-circuiting, Dequeue runs only once the queue passes 1200 entries. The
        // count drops only when the evicted flag was true, which keeps it in step with the window.
        if(invalid_power_queue.Count > 1200 && invalid_power_queue.Dequeue())
        {
            power_lock_invalid_count--;
        }
    }

    private bool lock_power_speed_cal = false;
    private int power_lock_invalid_count = 0;
    //特殊操作时持续锁定骑行状态
    public bool should_lock_power()
    {
        if(! lock_power_speed_cal)
        {
            if (power_lock_invalid_count >= 960)
            {
                lock_power_speed_cal = true;
            }
        }
        else
        {
            if (power_lock_invalid_count <= 600)
            {
                lock_power_speed_cal = false;
            }
        }

        return lock_power_speed_cal;
    }

    public int cool_down_times = 0;
    public bool in_limit_zone = false;
    //是否已经进入不计功率区域
    public bool IN_POWER_LIMIT_ZONE
    {
        get
        {
            return in_limit_zone && (cool_down_times == 0);
        }
    }

    //动态计算功率算法
    private int[] limit_count = new int[] { 20, 40, 80, 120, 240, 480, 1200, 2400, 7200};
    private float[] limit_sum = new float[9];

    //计算并动态调整功率
    private void NewPower_SpeedCal_In(float power)
    {
        //功率请求和计算
        for (int i = 0; i < limit_count.Length; i++)
        {
            power_queues[i].Enqueue(power);
            limit_sum[i] += power;
            if (power_queues[i].Count > limit_count[i])
            {
                float del = power_queues[i].Dequeue();
                limit_sum[i] -= del;
            }
        }
    }

    private float max_allow_weight_speed_sensor = 80.0f;

    private Queue<bool> invalid_power_queue = new Queue<bool>();
    private Queue<float>[] power_queues = new Queue<float>[]
    {
        new Queue<float>(),new Queue<float>(),new Queue<float>(),new Queue<float>(),new Queue<float>(),
        new Queue<float>(),new Queue<float>(),new Queue<float>(),new Queue<float>()
    };

    //计算所有队列功率满足之后的动态骑行功率
    private float Get_Power_Limit()
    {
        for (int i = limit_sum.Length - 1; i > 0; i--)
        {
            if (power_queues[i].Count == limit_count[i])
            {
                float avgpower = limit_sum[i] / limit_count[i];
                float standard_limit = Utils.Util.power_limit_stand[i + 1] * Mathf.Min(80.0f, Muser);
                if (avgpower >= standard_limit)
                {
                    return standard_limit;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Full reset, including the invalid-flag history and the lock count; ClearLimitCal below
    /// resets only the averaging windows and keeps the lock history.
    /// </summary>
    private void ClearAllLimitCal()
    {
        for (int i = 0; i < limit_sum.Length; i++)
        {
            power_queues[i].Clear();
            limit_sum[i] = 0;
        }

        invalid_power_queue.Clear();
        power_lock_invalid_count = 0;
    }

    private void ClearLimitCal()
    {
        for(int i = 0; i < limit_sum.Length; i++)
        {
            power_queues[i].Clear();
            limit_sum[i] = 0;
        }
    }

    /// <summary>
    /// Leaves the limit zone and drops the cool-down. All windows and the lock history are cleared
    /// only if any invalid-flag history exists.
    /// </summary>
    public void Force_Speed_Power_Check_Disable()
    {
        cool_down_times = 0;
        in_limit_zone = false;
        if (invalid_power_queue.Count > 0)
        {
            ClearAllLimitCal();
        }
    }

    /// <summary>
    /// Cache for GetTeamworkoutMinDis; the −1 start values force a computation on the first call.
    /// </summary>
    float lastPlayerCount = -1;
    float lastDistance = -1;

    //获取同车队最小相对赛段
    private float GetTeamworkoutMinDis()
    {
        if(GameUIControl.instance.nearByUI.curPlayerCount == lastPlayerCount)
        {
            return lastDistance;
        }
        lastPlayerCount = GameUIControl.instance.nearByUI.curPlayerCount;
        if (GameController.manager.trainingMan.teamWorkoutParamDict.Count == 0)
        {
            lastDistance = 20;
            return lastDistance;
        }
        int min = int.MaxValue;
        int max = int.MinValue;
        foreach(var key in GameController.manager.trainingMan.teamWorkoutParamDict.Keys)
        {
            if(key > max)
            {
                max = key;
            }
            if(GameUIControl.instance.nearByUI.curPlayerCount < key && key < min)
            {
                min = key;
            }
        }
        if(min == int.MaxValue)
        {
            lastDistance = GameController.manager.trainingMan.teamWorkoutParamDict[max];
        }
        else
        {
            lastDistance = GameController.manager.trainingMan.teamWorkoutParamDict[min];
        }
        return lastDistance;
    }

    /// <summary>
    /// The gap is the coach's total distance minus this bike's accumulated distance minus
    /// disCoachDiff, truncated to int. With minDis 20, a gap of 45 gives 2.4 and a gap of −25 gives
    /// 0.45. Any gap strictly between −20 and 20 gives 1.0, as does missing riding info on either
    /// bike.
    /// </summary>
    private float CalTeamWorkoutRate(MBike coach)
    {
        if (coach.recentRidingInfo == null || recentRidingInfo == null)
        {
            return 1.0f;
        }
        var diff_rate = ((int)((float)coach.recentRidingInfo.totalDistance - AccumulateDistance - BikeManager.manager.disCoachDiff));
        float power_rate = 1.0f;
        //根据设备人数决定相对板砖比例
        var minDis = GetTeamworkoutMinDis();
        if (diff_rate >= minDis * 3.0f)
        {
            power_rate = 2.6f;
        }
        else if (diff_rate >= minDis * 2.0f)
        {
            power_rate = 2.4f;
        }
        else if (diff_rate >= minDis)
        {
            power_rate = 2.2f;
        }
        else if (diff_rate <= -minDis * 3.0f)
        {
            power_rate = 0.35f;
        }
        else if (diff_rate <= -minDis * 2.0f)
        {
            power_rate = 0.4f;
        }
        else if (diff_rate <= -minDis * 1.0f)
        {
            power_rate = 0.45f;
        }
        return power_rate;
    }

    /// <summary>
    /// Cubic fit on cadence clamped to 40–120, so anything above 120 maps like 120 and anything
    /// below 40 returns 0. At 90: −145.8 + 304.56 + 69.44 − 7.49 ≈ 220.7.
    /// </summary>
    public float CalculatePowerByCadence(float cadence)
    {
        if (cadence < 40)
            return 0;

        float c = Mathf.Clamp(cadence, 40, 120);
        float power = -0.0002f * Mathf.Pow(c, 3) + 0.0376f * Mathf.Pow(c, 2) + 0.7715f * c - 7.4892f;

        return power;
    }

    /// <summary>
    /// The input is multiplied by BWD/1000 and 3.6 before the cubic is applied. At v = 30: 2.43 +
    /// 94.07 + 84.34 + 0.53 ≈ 181.4. Results under 5 are zeroed. Every call also feeds the rolling
    /// windows and the invalid-flag history, so it must be called once per sample.
    /// </summary>
    public float CalculatePowerBySpeed(float value)
    {
        float wheelRound = (float)GameController.manager.userInfo.BWD / 1000;
        value = value * wheelRound * 3.6f; //m/s to km/h

        float power = 0;
        float x1 = value * value;
        power = value * value * value * 0.00009f + x1 * 0.10452f + value * 2.81125f + 0.52773f;

        if(power < 5.0f)
        {
            power = 0;
        }

        NewPower_SpeedCal_In(power);
        float limit = Get_Power_Limit();
        // Normal path: no window reached its limit (−1) or the measured power is below it. The
        // output is capped at 2.5 × min(80, Muser) while locked, so 175 for Muser 70, or at
        // power_limit_stand[0] × min(80, Muser) otherwise.
        if (limit < -0.1f || power < limit)
        {

            // Counts consecutive under-limit samples after entering the zone; the over-limit
            // branch resets the count to 0. On the 121st sample the zone is left and the averaging
            // windows restart empty.
            if (in_limit_zone)
            {
                cool_down_times++;
                if (cool_down_times > 120)
                {
                    in_limit_zone = false;
                    cool_down_times = 0;
                    ClearLimitCal();
                }
            }

            CalPowerLockStatus(false);
            if (should_lock_power())
            {
                return Mathf.Clamp(power, 0, 2.5f * Mathf.Min(max_allow_weight_speed_sensor, Muser));
            }
            else
            {
                return Mathf.Clamp(power, 0, Utils.Util.power_limit_stand[0] * Mathf.Min(max_allow_weight_speed_sensor, Muser));
            }
        }
        else
        {
            // Over-limit path: returns the window's limit instead of the measured power and
            // records an invalid flag toward the lock.
            in_limit_zone = true;
            cool_down_times = 0;

            CalPowerLockStatus(true);
            if (should_lock_power())
            {
                return Mathf.Clamp(limit, 0, 2.5f * Mathf.Min(max_allow_weight_speed_sensor, Muser));
            }
            else
            {
                return Mathf.Clamp(limit, 0, Utils.Util.power_limit_stand[0] * Mathf.Min(max_allow_weight_speed_sensor, Muser));
            }
        }
    }

    /// <summary>
    /// Distance for current minute
    /// </summary>
    public float CurrentDistance
    {
        get { return bikeController.CurrentDistance; }
    }

    /// <summary>
    /// Distance for all the period
    /// </summary>
    public float AccumulateDistance
    {
        get {
            if (bikeController.accumulateDistance < 0)
                return 0;
            else
                return bikeController.accumulateDistance;
        }
    }

    /// <summary>
    /// In Competition mode the slope comes from the competition route data, not from the
    /// controller.
    /// </summary>
    public float CurrentSlope
    {
        get {
            if (GameController.manager.CurMatchType == MatchType.Competition)
            {
                return GameController.manager.compMan.routeDataMan.Slope;
            }
            else
            {
                return bikeController.CurrentSlope;
            }
        }
    }

    /// <summary>
    /// Slope for the animation. It is 0 in TeamWorkout, downhill is scaled by 0.35 and floored at
    /// −5, and uphill is scaled by 0.7 and capped at 10. For example, 8 gives 5.6 and −20 gives −5.
    /// The sign test reads the controller slope, while the scaled value comes from CurrentSlope.
    /// </summary>
    public float CurrentSlopeForCal
    {
        get
        {
            if(GameController.manager.CurMatchType == MatchType.TeamWorkout)
            {
                return 0.0f;
            }
            else
            {
                if (bikeController.CurrentSlope < 0)
                {
                    return Mathf.Clamp(CurrentSlope * 0.35f, -5, 0);
                }
                else
                {
                    return Mathf.Clamp(CurrentSlope * 0.7f, 0, 10);
                }
            }
        }
    }

    /// <summary>
    /// Unscaled slope for the force model, limited to −5 to 10, so a 12% climb simulates as 10%; it
    /// is 0 in TeamWorkout.
    /// </summary>
    public float CurrentSlopeForSimulation
    {
        get
        {
            if (GameController.manager.CurMatchType == MatchType.TeamWorkout)
            {
                return 0;
            }
            else
            {
                if (bikeController.CurrentSlope < 0)
                {
                    return Mathf.Clamp(CurrentSlope, -5, 0);
                }
                else
                {
                    return Mathf.Clamp(CurrentSlope, 0, 10);
                }
            }
        }
    }


    public float CurrentElevation
    {
        get {
            if (GameController.manager.CurMatchType == MatchType.Competition)
            {
                return GameController.manager.compMan.routeDataMan.Elevation;
            }
            else
            {
                return bikeController.CurrentElevation;
            }
        }
    }

    /// <summary>
    /// Rolling-resistance coefficient multiplied by mass and g in UpdateAccAndSpeed.
    /// </summary>
    public float RollingResistance
    {
        get {
            return 0.004f;
        }
    }

    public float Power
    {
        get { return power; }
        // Negative power is stored as 0. CalculateCadence then reads the cadence field, so a
        // measured cadence must be written before Power to take effect.
        set {
            power = value;

            if (power < 0)
                power = 0;

            CalculateCadence();
        }
    }

    /// <summary>
    /// Power used by the physics and the cadence estimate; coach bikes use the separately set
    /// cadencePower.
    /// </summary>
    public float CadencePower
    {
        get {
            if (GameController.manager.eventManager.IsCoach)
            {
                return cadencePower;
            }

            return power;
        }

        set {
            cadencePower = value;
        }
    }


    /// <summary>
    /// Calls ManualSetNextRoute only on the first message or when the next road's id or direction
    /// changes; every message still replaces recentRidingInfo.
    /// </summary>
    public void UpdateRidingInfo(MsgRidingState msg)
    {
        if (recentRidingInfo == null || (recentRidingInfo.GetNextRoadInfo().Key != msg.GetNextRoadInfo().Key ||
            recentRidingInfo.GetNextRoadInfo().Value != msg.GetNextRoadInfo().Value))
        {
            bikeController.ManualSetNextRoute((int)msg.GetCurRoadInfo().Key, msg.GetCurRoadInfo().Value, (int)msg.GetNextRoadInfo().Key, msg.GetNextRoadInfo().Value);
        }
        recentRidingInfo = msg;
    }

    

    /// <summary>
    /// Converts power into acceleration, then updates the animation.
    /// </summary>
    public void UpdateAccAndSpeed()
    {
        // Floor of 0.25 m/s so that power / speed stays finite at a standstill.
        float speed = Mathf.Max(0.25f, bikeController.speed);
        
        
        float power = CadencePower;
        
        float muser = Muser;
        // TeamWorkout rescales power as a share of FTP times 180, so FTP 250 and 200 W give 144.
        // On spinning bikes FTP is first clamped to 30–200.
        if (GameController.manager.CurMatchType == MatchType.TeamWorkout)
        {
            //教练模式用FTP的百分比计算骑行功率
            float fTPData = GameController.manager.userInfo.FTP;
            if (BLEBridge.manager.ConnectMode == ConnectMode.SpinningBike)
            {
                fTPData = Mathf.Clamp(fTPData, 30, 200);
            }
            power = (power / fTPData) * 180;
            var targetpower = 0.0f;
            if(GameController.manager.eventManager.IsCoach)
            {
                targetpower = CadencePower;
            }
            else
            {
                targetpower = GameController.manager.trainingMan.TargetPower;
            }
            var coach = BikeManager.manager.GetPlayerById(GameController.manager.eventManager.selectedInfo.regimentInfo.virtualCoachID);

            // Snaps to the target when the raw power is within 10% of FTP. With FTP 200, target
            // 150 and power 165, |15/200| = 0.075, so 150 is used and becomes 135 after scaling.
            if (targetpower > 0 && Mathf.Abs((CadencePower - targetpower) / fTPData) <= 0.1f)
            {
                power = (targetpower / fTPData) * 180;
            }

            if (coach != null)
            {
                // The coach gap multiplier is applied after the snap to target.
                power *= CalTeamWorkoutRate(coach);
            }
            muser = 60;
        }
        float cadence = 0;
        // Despite its name, this local holds the driving force, power divided by speed. For
        // example, 200 W at 8 m/s gives 25.
        cadence = power / speed;

        float Mbicyle = this.Mbicyle;
        float Mridder = muser;
        float Mwheight = Mridder + Mbicyle;
        float slope = CurrentSlopeForSimulation;
        float CoG = 9.81f;

        // Only the local player recomputes its draft ratio; other bikes keep their last fdrafting.
        if (this == BikeManager.manager.GetPlayer())
        {
            float affectRatio = CalWindAffect();
            ApplyWindRatio(affectRatio);
        }

        // Grade force uses slope percent × m × g / 100; rolling force is m × 0.004 × g; air drag
        // is ½ × area × Cd × ρ × (v−Vwind)² × draft. For 80 kg at 8 m/s on the flat with the
        // default area: drag ≈ 14.96, rolling ≈ 3.14, drive 25, so acc ≈ (25 − 18.1) / 80 ≈ 0.086.
        float p = slope * Mwheight * CoG / 100.0f;
        float rr = Mwheight * RollingResistance * CoG;
        float r = 0.5f * Sfrontal * Cdrag * Dair * (speed - Vwind) * (speed - Vwind) * fdrafting;
        float F = p + rr + r;
        float acc = (cadence - F * AdditionResist) / Mwheight;

        // With no power the pedals stop. At 10 km/h or more the bike coasts on the computed
        // acceleration; below that, acceleration is at most −1 so it comes to rest. The early
        // return skips the speed lock and the animation.
        if (Mathf.Approximately(power, 0))
        {
            bikeController.isShake = false;
            bikeController.pedalSpeed = 0;

            //停止后  进入加速进入缓冲
            if (Speed * 3.6f >= 10)
            {
                bikeController.acceleration = acc;
            }
            else
            {
                bikeController.acceleration = Mathf.Min(-1f, acc);
            }
            return;
        }
        else
        {
            // At low speed the 0.25 floor inflates the driving force: 300 W gives 1200, or 15 for
            // 80 kg, so acceleration is capped at 10.
            if (speed <= 1)
            {
                acc = Mathf.Min(acc, 10);
            }

            bikeController.acceleration = acc;
        }

        // A speed lock, or riding not being allowed, overrides the computed acceleration and
        // zeroes speed every call.
        if (lockSpeed || !GameController.manager.subscribeMan.canRiding)
        {
            bikeController.acceleration = 0;
            bikeController.speed = 0;
        }


        UpdateAnimation();
    }

    /// <summary>
    /// Forces the controller speed from the coach's position. If the coach is more than 5 units
    /// away, speed is 11 when the coach lies along this bike's forward direction, 9 when behind,
    /// and 10 when exactly sideways. It is 10 within 5 units or with no coach. The distance is
    /// truncated, so 5.9 counts as 5.
    /// </summary>
    void ConfigSpeed()
    {
        var coach = BikeManager.manager.GetPlayerById(GameController.manager.eventManager.selectedInfo.regimentInfo.virtualCoachID);
        if (coach!=null)
        {
            int diffCoach = (int)Vector3.Distance(coach.transform.position, transform.position);
            // is coach in front
            float dot = Vector3.Dot((coach.transform.position - transform.position).normalized, transform.forward);
            if (diffCoach > 5)
            {
                if (dot > 0)
                {
                    bikeController.speed = 11;//追赶教练
                }
                else if(dot < 0)
                {
                    bikeController.speed = 9;
                }
                else
                {
                    bikeController.speed = 10;
                }
            }
            else
            {
                bikeController.speed = 10;
            }
        }
        else
        {
            bikeController.speed = 10;
        }
    }

    /// <summary>
    /// An FTP of 50 or less is treated as 200. The baseline is v = 12 − (FTP − 200) / 50, so FTP
    /// 300 gives 10, plus half of CurrentSlopeForCal.
    /// </summary>
    public void UpdateAnimation()
    {
        
        float fTP = userInfo.FTP;
        //约束一下基线
        if (fTP <= 50)
        {
            fTP = 200;
        }
        float v = 12 - (fTP - 200) / 50;
        float lanveViaDis = v + CurrentSlopeForCal / 2;

        
        // Shake uses hysteresis around Muser: it turns on above 1.1 × Muser, off below 0.9 ×
        // Muser, and keeps its last state in between. For example, 250 W × 12 / (90 × π × 0.1725)
        // ≈ 61.5 for Muser 60, which leaves it unchanged.
        if (CalCadence <= 10)
        {
            bikeController.isShake = false;
        }
        else if (Power * lanveViaDis / (CalCadence * Mathf.PI * 0.1725f) > Muser * 1.1f)
        {
            bikeController.isShake = true;
        }
        else if (Power * lanveViaDis / (CalCadence * Mathf.PI * 0.1725f) < Muser * 0.9f)
        {
            bikeController.isShake = false;
        }

        // Cadence in rpm converted to revolutions per second, so 90 rpm gives 1.5.
        float pedalSpeed = CalCadence / 60f;

        bikeController.pedalSpeed = pedalSpeed;
    }

    public float Cadence
    {
        get {
            if (cadence < 0)
                return 0;
            else
                return cadence;
        }

        set { cadence = value; }
    }

    public float CalCadence
    {
        get { return calculatedCadence; }
    }

    public float Acceleration
    {
        get { return bikeController.acceleration; }
    }

    /// <summary>
    /// With no measured cadence (0.1 or less), it estimates one from power bands: 0 W gives 0, 40 W
    /// gives 40, 250 W gives 90, and over 2000 W gives 150. The cadence field is then reset to 0,
    /// so a sensor value must be written again before every Power update.
    /// </summary>
    private void CalculateCadence()
    {
        float p = CadencePower;
        if (cadence <= 0.1f)
        {
            if (p <= 0)
            {
                calculatedCadence = 0;
            }
            else if (p <= 50)
            {
                calculatedCadence = 40;
            }
            else if (p <= 100)
            {
                calculatedCadence = 70;
            }
            else if (p <= 200)
            {
                calculatedCadence = 80;
            }
            else if (p <= 300)
            {
                calculatedCadence = 90;
            }
            else if (p <= 500)
            {
                calculatedCadence = 100;
            }
            else if (p <= 800)
            {
                calculatedCadence = 110;
            }
            else if (p <= 1200)
            {
                calculatedCadence = 120;
            }
            else if (p <= 1500)
            {
                calculatedCadence = 130;
            }
            else if (p <= 2000)
            {
                calculatedCadence = 140;
            }
            else
            {
                calculatedCadence = 150;
            }

            cadence = 0;
        }
        else
        {
            calculatedCadence = cadence;
        }
    }

    void Update()
    {
    }

    public bool shouldTurn = false; //当需要逆向坐标对称时设置为true
    public bool isTurning = false; //当为true时，改对象会从现实里慢慢消失并估计新对象
    public MsgRidingState ridingStatusAfterTurn = null;
    /// <summary>
    /// Set by UpdateRidingInfo and ConfirmStatus, and read by isInSameRacing and
    /// CalTeamWorkoutRate.
    /// </summary>
    public MsgRidingState recentRidingInfo = null;
    // rides in the room the local rider is in (the room id its last status carried)
    public bool isInSameRacing { get { return recentRidingInfo != null && recentRidingInfo.rid == (uint)GameController.manager.roomMan.roomId; } }

    /// <summary>
    /// Key passed to RemovePlayer and IsRobot; CalWindAffect ignores neighbours whose id is under
    /// 5000.
    /// </summary>
    public uint bikeID;
    public GameObject slopeChartPointer;
    /// <summary>
    /// This bike's node in the board ranking list. CalWindAffect walks its neighbours, and
    /// AdjustBikePosition moves it.
    /// </summary>
    public LinkedListNode<BoardItemContent> boardRank;

    /// <summary>
    /// Runs only for remote bikes. The timeout applies only once some status is available from
    /// either buffer.
    /// </summary>
    private void FixedUpdate()
    {
        if (BikeManager.manager.GetPlayer() == this)
        {
            return;
        }

        Int64 currentTime = NetworkController.manager.GetServerTime(Time.fixedTime);
        MsgRidingState lastCheck = GetLastCheckPointStatus(currentTime);

        if (lastCheck == null)
        {
            return;
        }

        else
        {
            if (NetManager.GetTime() - lastRecvStatusStamp > destroyTimeLimit)
            {
                BikeManager.manager.RemovePlayer(bikeID, false);
                return;
            }
        }
    }

    /// <summary>
    /// Newest message goes to the front; its arrival time drives the removal timeout.
    /// </summary>
    public void OnReceiveStatus(MsgRidingState status)
    {
        confirmedStatus.PushFront(status);

        lastRecvStatusStamp = NetManager.GetTime(); 
    }

    /// <summary>
    /// Queued at the back so that ConfirmStatus can match entries in arrival order.
    /// </summary>
    public void PushBikeStatus(MsgRidingState status)
    {
        unConfirmedStatus.PushBack(status);
    }

    /// <summary>
    /// Builds the status the bike will carry after turning, from its current speed, acceleration,
    /// power, offset and either its current distance or targetDistance when that is 0 or more.
    /// GetNextRoute and SetRoadInfo use !Direction before RevertDirection flips the controller, so
    /// both already describe the new heading.
    /// </summary>
    public void TurnAround(float targetDistance = -1)
    {
        shouldTurn = true;
        isTurning = true;
        stopTurning = false;

        ridingStatusAfterTurn = new MsgRidingState();
        ridingStatusAfterTurn.id = userInfo.id;

        ridingStatusAfterTurn.SetSpeed(Speed);
        ridingStatusAfterTurn.SetAccelaration(Acceleration);
        ridingStatusAfterTurn.power = (uint)Power;

        if(targetDistance < 0)
            ridingStatusAfterTurn.SetDistance(CurrentDistance); // should be same
        else
            ridingStatusAfterTurn.SetDistance(targetDistance);

        ridingStatusAfterTurn.SetOffset(Offset);

        var nextRoute = GetNextRoute(Tracker.route.id, !Direction);

        ridingStatusAfterTurn.SetRoadInfo((uint)Tracker.route.id, !Direction, (uint)nextRoute.Key, nextRoute.Value);
        RevertDirection();
    }

    public void RevertDirection()
    {
        bikeController.direction = !bikeController.direction;
    }


    /// <summary>
    /// Discards unconfirmed entries whose server time is not later than the confirmed one. On an
    /// exact time match the confirmed status is pushed and the loop stops. With unconfirmed times
    /// 100, 200, 300: confirming 200 pops 100 and 200, pushes the status and keeps 300; confirming
    /// 250 pops 100 and 200 and pushes nothing.
    /// </summary>
    public void ConfirmStatus(MsgRidingState status)
    {
        recentRidingInfo = status;
        while (unConfirmedStatus.IsEmpty == false)
        {
            MsgRidingState front = unConfirmedStatus.Front();
            if(status.GetServerTime() < front.GetServerTime())
            {
                return;
            }
            else
            {
                unConfirmedStatus.PopFront();
            }

            if(front.GetServerTime() == status.GetServerTime())
            {
                confirmedStatus.PushFront(status);
                return;
            }
        }
    }

    /// <summary>
    /// Set by LockSpeed and UnlockSpeed; UpdateAccAndSpeed zeroes speed while it is true.
    /// </summary>
    public bool lockSpeed;


    /*
      0          1           2          3
    
      4          5           6          7

      8          9           10        11

     windLevel:
      12         13          14
    */

    private float[] winds_para = new float[]
    {
        0.0011f, -0.0236f, 0.1717f, 0.5657f, //L1
        0.0026f, -0.0447f, 0.267f, 0.4327f, //L2
        0.0038f, -0.0634f, 0.357f, 0.2954f, //L3

        1f, 1.85f, 8f
    };

    /// <summary>
    /// Row summary from GetSameRowBikes. rowCount includes the centre bike and rankInRow is its
    /// position from the nearer edge; the two distances are winds_para[12] minus the budget
    /// remaining at the farthest counted bike on each side.
    /// </summary>
    private class WindRowResult
    {
        public int rowCount;
        public int rankInRow;

        public LinkedListNode<BoardItemContent> nextMaxNode;
        public float nextMaxDistance;
        public LinkedListNode<BoardItemContent> prevMaxNode;
        public float prevMaxDistance;

        public float minDistanceToPrevRow;
        public LinkedListNode<BoardItemContent> centerNode;
    };

    /// <summary>
    /// Written by CalWindAffect and exposed read-only through the two properties below.
    /// </summary>
    private float windBreakDistanceDiff;
    private WindBreakState curWindBreakState;

    public float WindBreakDistanceDiff { get { return windBreakDistanceDiff; } }
    public WindBreakState CurWindBreakState { get { return curWindBreakState; } }

    /// <summary>
    /// Per-bike route overrides, using the packed id×2 encoding for both keys and values and
    /// consulted before Tracker.net.RouteMatrix.
    /// </summary>
    public Dictionary<int, int> OverWriteRouteMatrix = new Dictionary<int, int>();

    /// <summary>
    /// 获取同行所有人数据；
    /// </summary>
    /// <param name="node"></param>
    /// <param name="searchNext"></param>
    /// <returns></returns>
    private WindRowResult GetNextRowBikes(LinkedListNode<BoardItemContent> node, bool searchNext)
    {
        if (node == null)
        {
            return null;
        }

        // Each search passes a distance budget by ref to Tracker.net's node stepping. When
        // searchNext is true the second loop always returns, so the previous-side search runs only
        // when searchNext is false.
        LinkedListNode<BoardItemContent> nextnode = node;
        LinkedListNode<BoardItemContent> prevnode = node;
        float distance = winds_para[14];
        float size = winds_para[13];
        // Steps with the winds_para[13] budget until stepping yields null, keeping the last
        // non-null node as the start for the next loop.
        while (searchNext)
        {
            var O = nextnode;
            nextnode = Tracker.net.GetNextNode(nextnode, ref size);

            if (nextnode == null)
            {
                nextnode = O;
                break;
            }
        }

        while (searchNext)
        {
            nextnode = Tracker.net.GetNextNode(nextnode, ref distance);
            if (nextnode == null)
            {
                return null;
            }

            // Neighbours moving slower than 0.1 are skipped. The first moving one becomes the
            // centre of the row, scanned only on the side being searched.
            if (nextnode.Value.bike.Speed < 0.1f)
            {
                continue;
            }

            var res = GetSameRowBikes(nextnode, searchNext, !searchNext);
            res.minDistanceToPrevRow =
                winds_para[14] - distance;
            return res;
        }

        distance = winds_para[14];
        size = winds_para[13];
        while (!searchNext)
        {
            var O = prevnode;
            prevnode = Tracker.net.GetPrevNode(prevnode, ref size);

            if (prevnode == null)
            {
                prevnode = O;
                break;
            }
        }
        while (!searchNext)
        {
            prevnode = Tracker.net.GetPrevNode(prevnode, ref distance);
            if (prevnode == null)
            {
                return null;
            }

            if (prevnode.Value.bike.Speed < 0.1f)
            {
                continue;
            }

            var res = GetSameRowBikes(prevnode, searchNext, !searchNext);
            res.minDistanceToPrevRow =
                winds_para[14] - distance;
            return res;
        }

        return null;
    }

    /// <summary>
    /// 获取同一行人的风阻影响计数数据
    /// </summary>
    /// <param name="node"></param>
    /// <param name="searchNext"></param>
    /// <param name="searchPrev"></param>
    private WindRowResult GetSameRowBikes(LinkedListNode<BoardItemContent> node, bool searchNext, bool searchPrev)
    {
        // Counts moving bikes reachable within the winds_para[12] budget on the requested side or
        // sides. total_rows starts at 1 for the node itself, and front_rows counts bikes with a
        // larger Offset.
        var nextnode = node;
        var prevnode = node;
        float distance = winds_para[12];
        int total_rows = 1, front_rows = 0;
        float max_diff_next = 0, max_diff_prev = 0;

        var result = new WindRowResult();
        result.nextMaxNode = null;
        result.prevMaxNode = null;

        while (searchNext)
        {
            nextnode = Tracker.net.GetNextNode(nextnode, ref distance);
            //存在下一个节点
            if (nextnode == null)
            {
                break;
            }

            if (nextnode.Value.bike.Speed < 0.1f)
            {
                continue;
            }

            float diff = winds_para[12] - distance;
            total_rows++;

            if (nextnode.Value.bike.Offset > node.Value.bike.Offset)
            {
                front_rows++;
            }

            if (diff > max_diff_next)
            {
                max_diff_next = diff;
            }
        }

        distance = winds_para[12];

        while (searchPrev)
        {
            prevnode = Tracker.net.GetPrevNode(prevnode, ref distance);
            //存在上一个节点
            if (prevnode == null)
            {
                break;
            }

            if (prevnode.Value.bike.Speed < 0.1f)
            {
                continue;
            }

            float diff = winds_para[12] - distance;
            total_rows++;
            if (prevnode.Value.bike.Offset > node.Value.bike.Offset)
            {
                front_rows++;
            }
            if (diff > max_diff_prev)
            {
                max_diff_prev = diff;
            }
        }

        result.rowCount = total_rows;
        // Position from the nearer edge. With 4 bikes and 1 of them at a larger offset, it is
        // min(4 − 1, 1 + 1) = 2.
        result.rankInRow = Mathf.Min(total_rows - front_rows,
            front_rows + 1);
        result.nextMaxDistance = max_diff_next;
        result.prevMaxDistance = max_diff_prev;
        result.centerNode = node;

        return result;
    }

    /// <summary>
    /// Returns prevMaxNode for direction true and nextMaxNode otherwise, falling back to centerNode
    /// when the chosen node is null.
    /// </summary>
    private LinkedListNode<BoardItemContent> selectNode(bool direction,
        WindRowResult re)
    {
        if (direction)
        {
            return re.prevMaxNode == null ?
                re.centerNode : re.prevMaxNode;
        }
        else
        {
            return re.nextMaxNode == null ?
                re.centerNode : re.nextMaxNode;
        }
    }

    /// <summary>
    /// Wind resistance affect factor
    /// </summary>
    /// <returns></returns>
    public float CalWindAffect()
    {
        // A stopped bike gets no draft and a neutral ratio.
        if (Mathf.Approximately(Speed, 0f))
        {
            curWindBreakState = WindBreakState.None;
            return 1f;
        }

        // The scan starts at the neighbour on the side treated as ahead: Previous when Direction
        // is true, Next otherwise.
        LinkedListNode<BoardItemContent> front = boardRank.Previous;
        if (!Direction)
            front = boardRank.Next;
        bool aheadBike = false;
        bool followBike = false;
        float min_diff_same = 10f;
        float min_diff_opp = 10f;

        // Walks outward until a bike more than 8 away in distance. Bikes within 0.25 in offset
        // count as same-lane and update min_diff_same. Others set aheadBike for a larger offset or
        // followBike for a smaller one and update min_diff_opp. The scan stops early once both
        // kinds are found and a same-lane bike is within winds_para[14].
        while (front != null && front != boardRank)
        {
            if (front.Value.bike.bikeID < 5000)
            {
                if (!Direction)
                    front = front.Next;
                else
                    front = front.Previous;
                continue;
            }

            var diff = Mathf.Abs(
                front.Value.bike.CurrentDistance - this.CurrentDistance);

            if(diff > 8)
            {
                break;
            }

            if (Mathf.Abs(
                front.Value.bike.Offset - this.Offset) <= 0.25f)
            {
                min_diff_same = Mathf.Min(diff, min_diff_same);
            }
            else
            {
                if (front.Value.bike.Offset - this.Offset > 0f)
                {
                    aheadBike = true;
                    min_diff_opp = Mathf.Min(Mathf.Abs(
                        front.Value.bike.CurrentDistance - this.CurrentDistance), min_diff_opp);
                }
                else
                {
                    followBike = true;
                    min_diff_opp = Mathf.Min(Mathf.Abs(
                        front.Value.bike.CurrentDistance - this.CurrentDistance), min_diff_opp);
                }
            }

            if (aheadBike && followBike
                && min_diff_same < winds_para[14])
            {
                break;
            }

            if (!Direction)
                front = front.Next;
            else
                front = front.Previous;
        }

        curWindBreakState = WindBreakState.None;

        // With no close neighbour ahead, the bike on the other side sets the Ahead state. With
        // winds_para[13] = 1.85, a gap of 2.0 gives diff 0.15 and ratio 0.975, and a gap of 3
        // gives 0.999. Beyond 8 the state returns to None and the ratio is 1.
        if (!aheadBike && !followBike
            && min_diff_same >= winds_para[14])
        {
            var nextnode = boardRank.Next;
            if (!Direction)
                nextnode = boardRank.Previous;

            if(nextnode != null && nextnode != boardRank)
            {
                float factor = Mathf.Abs(nextnode.Value.bike.CurrentDistance -
                    this.CurrentDistance);

                curWindBreakState = WindBreakState.Ahead;
                windBreakDistanceDiff = factor;

                float diff = factor - winds_para[13];
                if(diff <= 0.05f)
                {
                    return 0.97f;
                }
                else if(diff <= 0.15f)
                {
                    return 0.975f;
                }
                else if(diff <= 0.5f)
                {
                    return 0.984f;
                }
                else if(diff <= 1)
                {
                    return 0.99f;
                }
                else if(diff <= 6.15f)
                {
                    return 0.999f;
                }

                curWindBreakState = WindBreakState.None;
                return 1f;
            }

            return 1f;
        }

        // Follow state: a same-lane gap under winds_para[14] sets f = 0.5 − 0.01095·f1 +
        // 0.015·f1², where f1 = gap − 1.85 clamped to 0–8. A gap of 1.85 gives 0.5, 5.85 gives
        // about 0.696, and 7.85 gives about 0.974.
        curWindBreakState = WindBreakState.Follow;
        float f = 1f;

        if (min_diff_same < winds_para[14])
        {
            var f1 = Mathf.Clamp(min_diff_same - winds_para[13], 0, winds_para[14]);
            f = 0.5f - 0.01095f * f1 + 0.015f * f1 * f1;

            windBreakDistanceDiff = min_diff_same;
        }
        else if (aheadBike || followBike)
        {
            windBreakDistanceDiff = min_diff_opp;
        }

        // Side-by-side bikes add further reduction: ×0.8 with both kinds present and ×0.9 with
        // one, and this applies even when no same-lane bike left f at 1.
        if (aheadBike && followBike)
        {
            f *= 0.8f;
        }
        else if (aheadBike || followBike)
        {
            f *= 0.9f;
        }

        return f;
    }

    /// <summary>
    /// Sets the multiplier on the air-drag term in UpdateAccAndSpeed.
    /// </summary>
    public void ApplyWindRatio(float ratio)
    {
        fdrafting = ratio;
    }

    /// <summary>
    /// Only updates the name tag display; the physics uses ApplyWindRatio.
    /// </summary>
    public void ApplyWindRatioIcon(float ratio)
    {
        if (theNameTag != null)
        {
            theNameTag.SetWindBreakRatio(ratio);
        }
    }

    /// <summary>
    /// Zeroes speed at once. While locked, UpdateAccAndSpeed keeps speed and acceleration at 0
    /// whenever power is non-zero.
    /// </summary>
    public void LockSpeed()
    {
        lockSpeed = true;
        bikeController.speed = 0;
    }

    public void UnlockSpeed()
    {
        lockSpeed = false;
    }

    public Color windLevel1;
    public Color windLevel2;
    public Color windLevel3;
    public CombatPlayerIcon combatPlayerIconPrefab;
    private CombatPlayerIcon combatPlayerIcon;
}
