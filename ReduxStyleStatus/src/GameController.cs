using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using sync_messages;
using System;
using System.Text;
using Utils;
using SmartHTTP;
using LitJson;
using AOT;
using UnityEngine.UI;
using Decal;
using System.Threading;
using BikeTrain;
using UnityEngine.SceneManagement;
using EasyRoads3Dv3;
using Paroxe.PdfRenderer;
using MessagePack;
using Utils.TencentV2;

/// <summary>
/// Singleton controller that survives scene loads. Only the first instance becomes manager; later
/// copies destroy themselves in Awake.
/// </summary>
public class GameController : MonoBehaviour
{
    public Util.GamePosType gamePosType;
    public bool disableInput = false;
    public UserInfo userInfo;
    Dictionary<uint, UserInfo> userInfos = new Dictionary<uint, UserInfo>();
    public static GameController manager = null;
    public List<FitData> fitDataList = new List<FitData>();
    public List<string> resolvings = new List<string>();
    public bool firstShowInfoDress = false;
    public bool revertRiding = false;
    public string RoadChallengeResult = "";
    public string CompetitionResult = "";
    public int[] predefined_lines = new int[0];
    public bool firstComeIn = true;
    public bool changeNameFlag = false;
    public bool noneActivity = false;
    public string serverToken;
    public string refreshToken;
    public List<char> nameLimitList;
    public MemberShip memberShipInfo = new MemberShip();
    public SystemSettingInfo settingInfo;
    public BackAnchorInfo backAnchorInfo;
    public Dictionary<string, bool> activeDotDic = new Dictionary<string, bool>();
    public SubscribeUI subscribeUI;
    public StampsUI stampsUI;
    public PositionAlert posAlert;
    public int enterEid = -1;

    public MatchType _CurMatchType;
    public MatchType CurMatchType
    {
        get => _CurMatchType;
        set
        {
            // Leaving a road challenge for any other match type writes a challenge-end record
            // first, but only while a BikeManager exists. Setting the same type again writes
            // nothing.
            if (_CurMatchType == MatchType.RoadChallenge &&
                value != MatchType.RoadChallenge &&
                BikeManager.manager != null)
            {
                // exerInfo may be null here, so the end record then carries an empty lid.
                string lid = GameController.manager.exerInfo != null ? GameController.manager.exerInfo.lid : "";
                BikeManager.manager.stMan.encoder.WriteRoadChallengeEnd(
                    NetManager.GetTime(), lid, false
                );
            }
            _CurMatchType = value;
        }
    }
    /// <summary>
    /// Skips the road-challenge end record the property setter would write; use it only when that
    /// record must not be written.
    /// </summary>
    public void SetCurMatchTypeDirectly(MatchType ty)
    {
        _CurMatchType = ty;
    }
    public float startDistance;
    public float startOffset;

    public InfoConfirmAlert infoConfirmAlert;
    public NoticeAlert noticeAlert;
    public RiderLevelAlert riderLevelAlert;
    public LoadingUI loadingUI;
    public GameObject tssDescriptionGo;

    public EnterRoomInfo enterRoomInfo = new EnterRoomInfo();
    // While a walking match is ridden on the contest server: the server the rider came from.
    public string originalIp = string.Empty;
    public bool isInOtherServer = false;
    public string compeCid = "";
    public string ReloadCid = "";

    public int weightChangeLimitTimes;

    // Old-version screens' data: the words a nickname may not contain, the circle races' daily
    // window ("19:00", "23:00") and the league's top three (both from the boot config), the road
    // last picked, the class of the workout being ridden, the FTP test's workout, and the podium's
    // handler of equipment changes.
    public List<string> shieldWordsList = new List<string>();
    public string[] circleTimeLimit = new string[2];
    public uint[] leagueWinners = new uint[3];
    public string selectRoadKey = string.Empty;
    public int trainingClsId;
    public long FTPWid;
    public Action<UserEquipmentChange> onReceiveEquipmentChange;

    /// <summary>
    /// Hands the workout with its steps to done, fetching its detail first when the steps are not
    /// loaded yet.
    /// </summary>
    public void MakeSureWorkoutExist(long wid, Action<Workout> done)
    {
        Workout workout;
        if (trainingMan.workoutDict.TryGetValue(wid, out workout) && workout.stepList.Count > 0)
        {
            done(workout);
            return;
        }
        StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + RequestUrl.getRidingWorkoutStepUrl + wid, serverToken, (JsonData data) =>
        {
            trainingMan.ParseOneRidingWorkout(data);
            done(trainingMan.workoutDict[wid]);
        }, (long code) => Debug.Log(code)));
    }

    //music

    public bool ergOn = true;
    public bool isMusicOn = true;

    public bool fileDownloading = false;

    public RouteListInfo mirrorInfo;
    public SelfExerInfo exerInfo;
    public BasicLegInfo compLegInfo;

    public bool aiRiding;
    public bool isLimitRecreate = false;

    // the old ride HUD's modes, set by the old choosers before the ride scene loads
    public bool inTrainingMode, inFTPTestMode, inRealMapTrainingMode, inTrainingPower, inTrainingSlope;
    public bool inCombatMode, isInRacingMode, isInLeadingMode, isInObserveMode, isTeamRacing;
    public uint leaderUserId;
    public float TrainTargetPower, TrainTargetSlope;
    public int FTPValidSegEdx;
    public bool hasShownWearDeiveUI, disableRidingInput, charUIisFocus;

    #region Data Driven ECS
    public EquipMan equipMan = new EquipMan();
    public RoomMan roomMan = new RoomMan();
    public TeamManager teamMan = new TeamManager();
    public ActivityMan activityMan = new ActivityMan();
    public RealMapStore realMapStore = new RealMapStore();
    public TaskMan taskMan = new TaskMan();
    public OnlineMatchMan onlineMatchMan = new OnlineMatchMan();
    public FitReader fitReader = new FitReader();
    public GoodManager goodMan = new GoodManager();
    public CompetitionMan compMan = new CompetitionMan();
    public TrainingMan trainingMan = new TrainingMan();
    public JoinEventManager joinEventManager = new JoinEventManager();
    public EventManager eventManager = new EventManager();

    public SubscribeManager subscribeMan = new SubscribeManager();
    public StampManager stampManager = new StampManager();

    public ExperienceShopMode expShopMan = new ExperienceShopMode();

    public MatchRankMan matchRankMan = new MatchRankMan();
    public StageRankMan stageMan = new StageRankMan();
    public CombatMan combatMan = new CombatMan();
    public VoiceManager voiceMan = new VoiceManager();
    public RecordUploadMan recordUploadMan = new RecordUploadMan();
    public ActivityCtrlMan activityCtrlMan = new ActivityCtrlMan();
    public SlopeTransMan slopeTransMan = new SlopeTransMan();
    public MessageMan messageMan = new MessageMan();
    public InputMan inputMan = new InputMan();

    public ScoreManager scoreMan = new ScoreManager();
    public MusicManager musicMan = new MusicManager();

    public QuestionMan questionMan = new QuestionMan();
    public CSMessageMan csMsgMan = new CSMessageMan();
    public EnvironmentConfigData envData = new EnvironmentConfigData();
    public ResourceDownloadCtrl __res_download_ui;
    public bool inTutorialMode = false;
    public Color ItemBgNormalColor, ItemBgSelectedColor;

    #endregion


    private void Awake()
    {

        // The resolver is registered once, by the first instance only, so a duplicate controller
        // in a reloaded scene cannot reset the default.
        if (manager == null)
        {
            MessagePack.Resolvers.CompositeResolver.RegisterAndSetAsDefault(new MessagePack.IFormatterResolver[]{
            MessagePack.Unity.UnityResolver.Instance,
            MessagePack.Resolvers.GeneratedResolver.Instance,
            MessagePack.Resolvers.BuiltinResolver.Instance,
            // Custom
            MessagePack.Resolvers.AttributeFormatterResolver.Instance,
            MessagePack.Resolvers.PrimitiveObjectResolver.Instance,
        });

            // The helper is kept across scenes with the controller, so coroutines and main-thread
            // callbacks keep running after SceneManager.LoadScene.
            DontDestroyOnLoad(gameObject);
            DontDestroyOnLoad(UnityThreadHelper.Instance);
            manager = this;

            // The serialized userInfo is checked at startup, the same way later infos are in
            // UpdateUserInfo and UpdateUser.
            NormalizeWheelDiameter(userInfo);
        }
        else
        {
            // Awake on the kept instance itself must not destroy it; only foreign copies go.
            if (manager != this)
            {
                Destroy(gameObject);
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        // Keeps the screen on during long rides without touch input.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        InitEquipment();
        InitSettingInfo();
        I18N.manager.InitTranslation();
        // Input queued through InputMan is drained here, at most one key per frame.
        StartCoroutine("InputCtrl");

        #region Ble InitBle
        if (ANT.BLEPlus.Instance.enableBle)
        {
            ANT.BLEPlus.Instance.Init();
        }
        #endregion

        // Forces '.' as decimal and ',' as group separator on this thread so float parsing and
        // formatting match regardless of the device locale.
        var newCulture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.CurrentCulture.Clone();
        newCulture.NumberFormat.NumberDecimalSeparator = ".";
        newCulture.NumberFormat.NumberGroupSeparator = ",";
        System.Threading.Thread.CurrentThread.CurrentCulture = newCulture;
        System.Threading.Thread.CurrentThread.CurrentUICulture = newCulture;

        SmartHTTP.SmartHTTP.SetupHTTPCache(NetworkController.manager.HttpReqUrl + "/api/v2/match/home");
    }


    IEnumerator InputCtrl()
    {
        while (true)
        {
            // Waits for frame end so handlers run after that frame's Update calls.
            yield return new WaitForEndOfFrame();
            inputMan.FetchInput();
        }
    }
    #region InitProperty
    void InitSettingInfo()
    {

        // On the first launch with this key, the saved settings file is deleted once so defaults
        // are rebuilt below.
        if (!PlayerPrefs.HasKey("ChangeLanguage"))
        {
            SystemSettingInfo.DelFile();
            PlayerPrefs.SetInt("ChangeLanguage", 1);
        }
        ANT.BLEPlus.Instance.LoadSetting();

        foreach (Resolution res in Screen.resolutions)
        {
            string resStr = res.width + "x" + res.height;
            // Keeps each size only once, and only sizes of at least 800x600. For example, 1280x720
            // twice is listed once and 640x480 is dropped.
            if (!resolvings.Contains(resStr) && res.width >= 800 && res.height >= 600)
            {
                resolvings.Add(resStr);
            }
        }

        settingInfo = SystemSettingInfo.ParseSystemInfo();

        // With no saved settings, defaults are used: half volume, full screen at the last
        // resolution listed, and a language from the system language, with English as fallback.
        if (settingInfo == null)
        {
            settingInfo = new SystemSettingInfo();

            settingInfo.powerShow = false;
            settingInfo.volume = 0.5f;
            settingInfo.voiceVolume = 0.5f;
            settingInfo.screenFull = true;
            // Throws if Screen.resolutions is empty.
            settingInfo.screenWidth = Screen.resolutions.Last().width;
            settingInfo.screenHeight = Screen.resolutions.Last().height;
            switch (Application.systemLanguage)
            {
                case SystemLanguage.ChineseSimplified:
                case SystemLanguage.Chinese:
                    settingInfo.language = "zh-cn";
                    break;
                case SystemLanguage.ChineseTraditional:
                    settingInfo.language = "zh-tw";
                    break;
                default:
                    settingInfo.language = "en";
                    break;
            }
        }

        StaticSoundMan.manager.SetGameSound(settingInfo.volume);
        // The speaker level is an integer percent; for example, 0.5 becomes 50.
        voiceMan.SetSpeakerLevel((int)(settingInfo.voiceVolume * 100));
    }




    void InitEquipment()
    {
        var file = Resources.Load<TextAsset>("Res/resource");
        equipMan.ParseResource(JsonMapper.ToObject(file.text));
    }
    #endregion

    #region UserInfos
    /// <summary>
    /// The local user is checked first and is never stored in userInfos.
    /// </summary>
    public bool TryGetUser(uint uid, out UserInfo uinfo)
    {
        if (userInfo.id == uid)
        {
            uinfo = userInfo;
            return true;
        }
        return userInfos.TryGetValue(uid, out uinfo);
    }

    public bool IsUserExist(uint uid)
    {
        if (uid == manager.userInfo.id)
        {
            return true;
        }
        return userInfos.ContainsKey(uid);
    }

    /// <summary>
    /// Any diameter outside 900..2600 is reset to 2050. For example, 0 becomes 2050 and 2100 is
    /// kept. Bounds are inclusive.
    /// </summary>
    void NormalizeWheelDiameter(UserInfo info)
    {
        if (info.BWD < 900 || info.BWD > 2600)
        {
            info.BWD = 2050;
        }
    }

    // the voice engine delivers its callbacks (room joined, quit) only from Poll, called each frame
    void Update()
    {
        voiceMan.Poll();
    }

    public void UpdateUserInfo(UserInfo info, string token, string rToken)
    {
        NormalizeWheelDiameter(info);
        userInfo = info;
        serverToken = token;
        refreshToken = rToken;
    }


    /// <summary>
    /// 显示警告提示
    /// </summary>
    /// <param name="text">要显示的文字</param>
    /// <param name="time">显示的时间</param>
    /// <param name="_callback">回调</param>
    public void ShowWarningAlert(string text, float time = 3, Util.NoneParamFunction _callback = null)
    {
        warningAlert.ShowWarningAlert(text, time, _callback);
    }

    public void UpdateUser(UserInfo info)
    {
        NormalizeWheelDiameter(info);
        userInfos[info.id] = info;
    }

    public void RemoveUser(uint id)
    {
        userInfos.Remove(id);
    }

    /// <summary>
    /// Weight-change count is kept per user and per month in PlayerPrefs. With no record, or when
    /// the stored "year.month" differs from now (e.g. "2024.3" vs "2024.4"), the count is reset to
    /// 0.
    /// </summary>
    public void SetWeightChangeLimit(int limitTimes)
    {
        weightChangeLimitTimes = limitTimes;
        DateTime now = DateTime.Now;
        string dateTxt = now.Year + "." + now.Month;

        if (PlayerPrefs.GetInt("weightChangeTimes" + GameController.manager.userInfo.id.ToString(), -1) == -1 &&
            PlayerPrefs.GetString("weightChangeChangeDate" + GameController.manager.userInfo.id.ToString(), "not find") == "not find")
        {
            PlayerPrefs.SetInt("weightChangeTimes" + GameController.manager.userInfo.id.ToString(), 0);
            PlayerPrefs.SetString("weightChangeChangeDate" + GameController.manager.userInfo.id.ToString(), dateTxt);
        }
        else
        {
            // Only the count is reset here; the stored date is left unchanged.
            if (PlayerPrefs.GetString("weightChangeChangeDate" + GameController.manager.userInfo.id.ToString(), "not find") != dateTxt)
            {
                PlayerPrefs.SetInt("weightChangeTimes" + GameController.manager.userInfo.id.ToString(), 0);
            }
        }
    }

    public void UpdateAttr(UserAttrChange attr)
    {
        userInfo.weight = attr.weight;
        userInfo.height = attr.height;
        // The device is told the new FTP only when the value really changed.
        if (!Mathf.Approximately(userInfo.FTP, attr.FTP))
        {
            userInfo.FTP = attr.FTP;
            BLEBridge.manager.SetDeviceFTP();
        }
        // A birth string not in "y-m-d" form is ignored, leaving the old birthday; fields parsed
        // before the failure stay set.
        try
        {
            string[] birthday = attr.birth.Split('-');
            userInfo.birthday.year = int.Parse(birthday[0]);
            userInfo.birthday.month = int.Parse(birthday[1]);
            userInfo.birthday.day = int.Parse(birthday[2]);
        }
        catch
        {

        }
        userInfo.age = attr.age;
        userInfo.LTHR = attr.LTHR;
        userInfo.mhrMode = attr.mhrMode;
        // The heart-rate type is cast from mhrMode, so the two enums must keep matching numbers.
        userInfo.heartRateType = (HeartRateType)(int)(userInfo.mhrMode);
        userInfo.MHR = attr.MHR;
    }

    public void ChangeTssDescriptionStatus(bool status)
    {
        tssDescriptionGo.SetActiveFast(status);
    }
    #endregion

    #region The old settings menu, device tab and tutorial
    public BikeStationMan bikeStationMan = new BikeStationMan();
    // the form for a speed sensor that no station lists, on the alert canvas
    public SpeedDivecePop speedDevicePop;
    // JHRiver rides take devices of the allowed makes only; set from /api/v2/home's JHRiverLimit by the old home
    // (HomePageComponent), which no scene hosts
    public bool limitDevice;
    // the tutorials seen (free ride, workout, route choice, circle race), packed into tutorialValue
    public int[] tutorialList = new int[4];
    public int tutorialValue;
    // the tutorial step last published (10 ... 50, see TutorialControl); -1 before the first
    public int tutorialPos = -1;

    public void UpdateTutorialValue()
    {
        tutorialValue = 0;
        for (int i = 0; i < tutorialList.Length; i++)
        {
            if (tutorialList[i] != 0)
            {
                tutorialValue |= 1 << i;
            }
        }
    }

    /// <summary>
    /// The maker's name of an ANT device, or empty when the maker is not known.
    /// </summary>
    public string GetDeviceManuInfo(ushort deviceNum, byte deviceType, ushort manufacturerID, ushort modelNumber)
    {
        string name;
        return DeviceManager.deviceManuNameDict.TryGetValue(manufacturerID, out name) ? name : string.Empty;
    }

    // the bridge's common name, but SpeedSensor for speed sensors (BLS_738/BLS_739 there) and any other type
    public string GetTypeName(SearchType type)
    {
        switch (type)
        {
            case SearchType.FECEquipment:
            case SearchType.Power:
            case SearchType.HeartRate:
            case SearchType.Cadence:
                return BLEBridge.manager.GetCommonName((int)type, string.Empty);
            default:
                return I18N.manager.GetText("SpeedSensor");
        }
    }

    /// <summary>
    /// Hands the device picked in the old device tab to the ANT device manager, keyed as the ANT
    /// search keys it; ConnectAll then opens its channel. The device-op mutex is re-entrant, so the
    /// search thread that holds it may call this.
    /// </summary>
    public void ConnectDevice(ushort deviceNum, byte transmitType, SearchType type, ProvideStatus target)
    {
        BLEBridge.deviceMan.AcquireDeviceOpMutex();
        try
        {
            BLEBridge.deviceMan.ConnectOne(deviceNum, transmitType, deviceNum + "-" + transmitType + "-" + (byte)type, (byte)type);
        }
        finally
        {
            BLEBridge.deviceMan.ReleaseDeviceOpMutex();
        }
    }

    /// <summary>
    /// Lets go of the held device that provides s (the one DeviceManager.GetChannel returns).
    /// </summary>
    public void FreeDevice(ProvideStatus s)
    {
        BLEBridge.deviceMan.AcquireDeviceOpMutex();
        try
        {
            foreach (KeyValuePair<string, DeviceWrapper> kv in BLEBridge.deviceMan.devices)
            {
                if (kv.Value != null && kv.Value.GetProvideStatus(s))
                {
                    BLEBridge.deviceMan.FreeOne(kv.Key);
                    break;
                }
            }
        }
        finally
        {
            BLEBridge.deviceMan.ReleaseDeviceOpMutex();
        }
    }

    public void ShowSpeedDevicePop()
    {
        speedDevicePop.gameObject.SetActive(true);
    }

    public void HideSpeedDevicePop()
    {
        speedDevicePop.gameObject.SetActive(false);
    }

    // after the speed sensor's make and model are sent, as the feedback form confirms its submit
    public void ShowSuccessPop()
    {
        infoConfirmAlert.ShowWithText(I18N.manager.GetText("SubmitSuccDesc"), null, null, string.Empty, string.Empty, -1, false, string.Empty);
    }

    /// <summary>
    /// The rider confirmed quitting: the ride link is closed first, so a ride's quit guard, which
    /// holds the quit while connected, lets it go.
    /// </summary>
    public void ConfirmQuit()
    {
        NetworkController.manager.DisConnect();
    }

    // the old raw recorder (LanveviaRecorder) is left out of the build; the built recorder,
    // BikeManager.stMan, ends with the ride, so nothing is attached here to remove
    public void RemoveLanveviaRecorder()
    {
    }
    #endregion

    void OnDestroy()
    {
        // A destroyed duplicate must not shut down the shared socket or coroutines.
        if (manager != this)
        {
            return;
        }
        ANT.SocketManager.Instance.Destory(true);
        StopAllCoroutines();
        slopeTransMan.Empty();
    }

    public WarningAlert warningAlert;
}
