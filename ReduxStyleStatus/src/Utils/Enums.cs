// The game's own enums that its scripts use but no file of the first commit declares.
// Values are the ones the scripts use; where a script casts a value to a number, saves it or
// indexes with it, the number is given.

/// <summary>Kind of ride. 0 is left unnamed: results treat an unset type (0) like a road challenge.</summary>
public enum MatchType
{
    RoadChallenge = 1,
    Competition,
    Workout,
    FreeRiding,
    Match,
    TeamWorkout,
    MusicWorkout,
}

/// <summary>Device slot: the index into BLEBridge.bleDevs (six slots).</summary>
public enum DeviceType
{
    Fec = 0,
    Power = 1,
    Speed = 2,
    Cadence = 3,
    Heart = 4,
    SpinningBike = 5,
    // not a slot of bleDevs
    Trainer = 6,
}

public enum TutorialID
{
    Enquire,
    Start,
    Cancel,
    ClickANT,
    ANTWork,
    ANTNotWork,
    ClickDeviceType,
    ClickSpeedDeviceType,
    ClickDeviceItem,
    DeviceSuccess,
    BuyDevice,
    ClickDeviceBack,
    ClickFTP,
    ClickFTPClose,
    ClickFreeRiding,
    FreeRidingIntro,
    Over,
    ANTIntroPage1,
    ANTIntroPage2,
    ANTIntroPage3,
    ANTIntroPage4,
    CircleIntroPage1,
    CircleIntroPage2,
    CircleIntroPage3,
    CircleIntroPage4,
    CircleIntroPage5,
    FreeRidingIntroPage1,
    FreeRidingIntroPage2,
    FreeRidingIntroPage3,
    FreeRidingIntroPage4,
    FreeRidingIntroPage5,
    FreeRidingIntroPage6,
    RoadIntroPage1,
    RoadIntroPage2,
    RoadIntroPage3,
    RoadIntroPage4,
    WorkoutIntroPage1,
    WorkoutIntroPage2,
    WorkoutIntroPage3,
    WorkoutIntroPage4,
    WorkoutIntroPage5,
    WorkoutIntroPage6,
    WorkoutIntroPage7,
}

/// <summary>Index into DeviceWrapper.provides (five entries from 0).</summary>
public enum ProvideStatus
{
    ProvidePower = 0,
    ProvideCadence = 1,
    ProvideHeart = 2,
    ProvideSpeed = 3,
    ProvideFEC = 4,
}

public enum CircleMatchType
{
    Team,
    Elimanate,
    Chase,
}

/// <summary>Saved as its number with the paired devices.</summary>
public enum DeviceMode
{
    ANT = 0,
    BLE = 1,
}

public enum PageType
{
    Index,
    Competition,
    Device,
    Equip,
    MatchAndTeamWorkout,
    OnLineMatch,
    Reward,
    Workout,
    ChangeName,
}

/// <summary>Saved as its number in ride records.</summary>
public enum RouteType
{
    Basic = 0,
    Competition = 1,
    FreeRide = 2,
    RT_Complex = 3,
    Story = 4,
}

public enum EventInfoType
{
    Empty,
    Normal,
    Workout,
    Match,
}

public enum DotType
{
    Subscribe,
    Activity,
    Reward,
    Equip,
    Shop,
}

/// <summary>Ordered: the code compares statuses with &lt; and &gt;.</summary>
public enum ConnectionStatus
{
    OffLine = 0,
    TimeSynced = 1,
    PositionInit = 2,
}

/// <summary>An ANT+ search result's device type id is cast to this, so values are the ANT+ device type ids.</summary>
public enum SearchType
{
    Power = 11,
    FECEquipment = 17,
    HeartRate = 120,
    SpeedCadence = 121,
    Cadence = 122,
    Speed = 123,
}

public enum ResultDeviceType
{
    All,
    Power,
    Speed,
}

public enum AIBikeType
{
    Forward,
    Backward,
}

/// <summary>Index into EquipmentController's slot tables ("shoes", ..., "jerseys", ...).</summary>
public enum EquipmentType
{
    Shoe = 0,
    Cloth = 5,
}

public enum CashBuyType
{
    Stamp,
    Subscribe,
    Equipment,
    Workout,
}

public enum CircleRoomType
{
    Custom,
    Match,
    Rank,
    CircleTwo,
}

public enum InertiaPos
{
    None,
    F,
    B,
    S,
}

/// <summary>Cast from the user's mhr_mode; mode 1 is the lactate threshold.</summary>
public enum HeartRateType
{
    MaxHeartRate = 0,
    LactateThresholdHeartRate = 1,
}

public enum WindBreakState
{
    None,
    Empty,
    Ahead,
    Follow,
}

public enum WorkerStatus
{
    Start,
    Working,
    Terminated,
}

/// <summary>Cast from the server's reward state number.</summary>
public enum RewardState
{
    NoGet = 0,
    Get = 1,
    Used = 2,
    SellOut = 3,
}

/// <summary>Saved as its number in ride records.</summary>
public enum CompetitionType
{
    Basic,
    Challenge,
    Official,
    Team,
}

public enum SubscribeState
{
    Common,
    Subscribe,
    Expire,
    Show,
}

public enum SlideStatus
{
    None,
    Left,
    Right,
}

public enum RewardType
{
    Code,
    Equipment,
}

public enum IndexDressShowType
{
    Mine,
    Recommend,
}

/// <summary>Compared with the ANT+ device type id of a search result.</summary>
public enum ANTSearchTypes
{
    PowerCandidate = 11,
    FECCandidate = 17,
    HeartRateCandidate = 120,
    SpeedPowerCandidate = 121,
    CadenceCandidate = 122,
    SpeedCandidate = 123,
}

public enum AlertFocusType
{
    Top,
    Bottom,
}

/// <summary>Compared as a number with the ride's ending reason.</summary>
public enum EndingReason
{
    NoData = 0,
    UseOver = 1,
    DistanceOver = 2,
}

/// <summary>Play type sent with a ride; spinning adds 100, so values stay below 100.</summary>
public enum SingleGamePlayType
{
    FreeRide = 1,
    RoadChallenge = 2,
    Competition = 3,
    Competition_Team = 4,
    Workout = 5,
    TeamWorkout = 6,
    ActualSimulation = 7,
}

public enum NearByType
{
    All,
    Certain,
    coach,
}

public enum MoneyType
{
    Gold,
    Honor,
    Season,
    Ticket,
}

public enum RouteConnectionDirTag
{
    Straight,
    Left,
    Right,
}

/// <summary>Ids of the FTP test workouts (compared with a workout id).</summary>
public enum Exercises : long
{
    ExerForPower = 1,
    ExerForPower20 = 2,
    ExerForPower4 = 3,
    ExerFanwaiTest = 4,
}

public enum BikeMapIconStyle
{
    Primary,
    OtherBike,
}

/// <summary>Starts at 1: MessageMan takes value - 1 as a colour index.</summary>
public enum MessageAlertType
{
    MinusLap = 1,
}

public enum OperationType
{
    Join,
    Observe,
}

public enum SportsAbilityPageType
{
    sportsInputTip,
}

public enum MusicStepDeviceType
{
    bicycle,
    spinningBikeDeadFly,
    spinningBikeLiveFly,
}

public enum GetAssessType
{
    Challenge,
    Legs,
}

/// <summary>Scene build indices.</summary>
public enum SceneADM
{
    SceneIndex = 1,
    SceneExitGame = 3,
}

/// <summary>Scene build indices (old version).</summary>
public enum GameScene
{
    Match = 2,
}

/// <summary>DeviceStatus.connectStatus numbers (1 connected, 2 failed).</summary>
public enum ConnectStatus
{
    Connected = 1,
    FailConn = 2,
}

/// <summary>DeviceStatus.MPASStatus numbers (2: activation still pending).</summary>
public enum BikeConnectStatus
{
    Connecting = 2,
}

public enum MsgType
{
    chat,
    horn,
}

/// <summary>Compared as a number with RouteType: a multi-route leg is RouteType.RT_Complex.</summary>
public enum RoadType
{
    Mult = 3,
}

/// <summary>Used as MessageMan's colour index.</summary>
public enum MessageType
{
    InRide_General = 0,
}

namespace Utils
{
    /// <summary>Result of Util.JudgeString (a name's length check).</summary>
    public enum LengthState
    {
        normal,
        correct,
        tooShort,
        tooLong,
    }

    /// <summary>Scene build indices.</summary>
    public enum Scenes
    {
        ROAD = 2,
    }
}

namespace Utils.Enums
{
}
