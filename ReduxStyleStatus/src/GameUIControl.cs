/*
 * Acts as the in-game UI hub: a scene singleton holding references to every riding panel. Start
 * shows the panels that fit the current MatchType and wires the device dialog callbacks. Update
 * then runs each frame in a fixed order: limits, nearby list, messages, record validation, panel
 * switching, finish checks, event reminders and device prompts. The finish paths lock the player,
 * upload the record and open the result screen. Other panels reach this object through instance.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Utils;
using UnityEngine.EventSystems;

public class GameUIControl : MonoBehaviour
{
    public static GameUIControl instance;

    public DeviceUICtrl deviceUI;
    public NearByUI nearByUI;
    public RidingDataUI ridingDataUI;
    public RidingSettingUI ridingSettingUI;
    public MessageAlertUI messageAlertUI;
    public GameAlertUI gameAlert;
    public RidingMapUI ridingMapUI;
    public RoadChallengeUI roadChallengeUI;
    public TrainingUI trainingUI;
    public PlayerResultUI playerResultUI;
    public MatchRemindUI matchRemindUI;
    public CompetitionUI competitionUI;
    public GameObject eventMatchUI;
    public AllButtonUI allButtonUI;
    public LimitUI limitUI;
    public SystemSettingUI systemSettingUI;
    public SubscribeTipUI subscribeTipUI;

    /// <summary>
    /// Set from PowerRidingTime when a Workout finishes, and read by the competition result panel
    /// for its time text.
    /// </summary>
    public float totalRidingTime = 0;

    private bool clickUI = false;
    private Vector2 clickPos;

    /// <summary>
    /// Tracks the device-prompt dialog: -1 means no prompt is open, 0 means it was dismissed, and
    /// any other value is the id of the open dialog.
    /// </summary>
    private int deviceDialogId = -1;

    private float bottomTimer;

    private RemindEventInfo remindEventInfo = new RemindEventInfo();
    private bool matchNeedRemind;
    private bool exitGame;


    public bool showSubscribeUI = false;

    /// <summary>
    /// The setter ignores negative ids and repeats of the stored id. It copies the fields into its
    /// own object, so the next frame still compares against the old id. For example, assigning id 5
    /// every frame sets matchNeedRemind only once.
    /// </summary>
    private RemindEventInfo RemindInfo
    {
        get { return remindEventInfo; }
        set
        {
            if (value.RemindEventID < 0)
            {
                Debug.Log("Error Id : " + value.RemindEventID);
                return;
            }
            if (remindEventInfo.RemindEventID == value.RemindEventID) return;
            remindEventInfo.remindEventName = value.remindEventName;
            remindEventInfo.remindEventTime = value.remindEventTime;
            remindEventInfo.RemindEventID = value.RemindEventID;
            matchNeedRemind = true;
        }
    }
    private void Awake()
    {
        // A second GameUIControl destroys its own GameObject, leaving the first as instance.
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
        GameController.manager.ReloadCid = "";
        GameController.manager.recordUploadMan.Init();
    }

    void Start()
    {
        GameController.manager.gamePosType = Util.GamePosType.Game;

        // Closing or continuing from the device dialog restores the 1920×1080 reference
        // resolution.
        deviceUI.onClose = () =>
           {
               deviceUI.gameObject.SetActive(false);
               ResizeCanvasScaler(true);
           };

        deviceUI.onNext = () =>
           {
               deviceUI.gameObject.SetActive(false);
               ResizeCanvasScaler(true);

               // A non-coach team member whose power device is connected, with status 1, is
               // switched back to viewing their own player.
               if (GameController.manager.CurMatchType == MatchType.TeamWorkout && !GameController.manager.eventManager.IsCoach)
               {
                   var tempDeviceStatus = BLEBridge.manager.GetDeviceStatusByUUID(BLEBridge.manager.defaulPowerDeviceUUID);
                   if (BLEBridge.manager.defaulPowerDeviceUUID != "" && BLEBridge.manager.GetDeviceStatusByUUID(BLEBridge.manager.defaulPowerDeviceUUID) != null && tempDeviceStatus.connectStatus == 1)
                   {
                       BikeManager.manager.SwitchPlayerView(BikeManager.manager.GetPlayer());
                   }
               }
           };

        // Panel visibility by match type. SwitchGameUI repeats these same rules every frame while
        // the player views themselves.
        roadChallengeUI.gameObject.SetActiveFast(GameController.manager.CurMatchType == MatchType.RoadChallenge || GameController.manager.CurMatchType == MatchType.FreeRiding || GameController.manager.CurMatchType == MatchType.Competition
            || GameController.manager.CurMatchType == MatchType.Workout
            || GameController.manager.CurMatchType == MatchType.Match);
        trainingUI.gameObject.SetActiveFast(GameController.manager.CurMatchType == MatchType.Workout || GameController.manager.CurMatchType == MatchType.TeamWorkout);
        ridingDataUI.gameObject.SetActiveFast(GameController.manager.CurMatchType != MatchType.Workout && GameController.manager.CurMatchType != MatchType.TeamWorkout);

        eventMatchUI.SetActiveFast(GameController.manager.CurMatchType == MatchType.Match || GameController.manager.CurMatchType == MatchType.TeamWorkout);

        // Competition makes the nearby list 110 units shorter, to make room for the competition
        // HUD. Nothing later restores the height.
        if (GameController.manager.CurMatchType == MatchType.Competition)
        {
            var tempDelta = nearByUI.rectTransform.sizeDelta;
            nearByUI.rectTransform.sizeDelta = new Vector2(tempDelta.x, tempDelta.y - 110f);
        }

        competitionUI.gameObject.SetActiveFast(GameController.manager.CurMatchType == MatchType.Competition);

        // Starts the event manager's reminder check, which feeds eventManager.remindEventInfo that
        // CheckRemindInfo reads each frame.
        StartCoroutine(GameController.manager.eventManager.CheckRemindEvent());
    }

    private void OnDestroy()
    {
        instance = null;
    }

    void Update()
    {
        limitUI.CheckLimit();
        nearByUI.UpdateContent();
        messageAlertUI.CheckMessage();
        GameController.manager.recordUploadMan.CheckValidate();
        SwitchGameUI();
        CheckGameFinish();
        CheckRemindInfo();
        ValidateDevice();
    }

    private void ValidateDevice()
    {
        // No device prompt is shown while the subscribe UI or the result screen is up.
        if (showSubscribeUI)
        {
            return;
        }
        if (playerResultUI.ShowContent)
        {
            return;
        }
        // Team workouts prompt only in Bicycle connect mode; Match never prompts here.
        if (GameController.manager.CurMatchType == MatchType.FreeRiding
            || GameController.manager.CurMatchType == MatchType.RoadChallenge
            || GameController.manager.CurMatchType == MatchType.Competition
            || GameController.manager.CurMatchType == MatchType.Workout
            || (GameController.manager.CurMatchType == MatchType.TeamWorkout && BLEBridge.manager.ConnectMode == ConnectMode.Bicycle))
        {
            // The prompt is managed only while the device dialog itself is closed.
            if (!deviceUI.gameObject.activeInHierarchy)
                ManageChallengeAndFreeRidingDevicePrompt();
        }
    }

    private void ManageChallengeAndFreeRidingDevicePrompt()
    {
        DeviceStatus tempDeviceStatus = BLEBridge.manager.GetDeviceStatusByUUID(BLEBridge.manager.defaulPowerDeviceUUID);
        // Short-circuit order means tempDeviceStatus.connectStatus is read only after the UUID is
        // non-empty and its status is non-null.
        if (BLEBridge.manager.defaulPowerDeviceUUID == "" || BLEBridge.manager.GetDeviceStatusByUUID(BLEBridge.manager.defaulPowerDeviceUUID) == null || tempDeviceStatus.connectStatus != 1)
        {
            // An id of -1 means no prompt is open and 0 means it was dismissed, so it is not shown
            // again each frame.
            if (deviceDialogId == -1)
                deviceDialogId = GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_194"),
                     () =>
                   {
                       // Setting the id to 0 stops the prompt from reopening while the device is
                       // still disconnected.
                       deviceDialogId = 0;
                       ridingSettingUI.deviceBtn.onClick.Invoke();
                   }, () =>
                   {
                       deviceDialogId = 0;
                       if (GameController.manager.CurMatchType == MatchType.TeamWorkout && !GameController.manager.eventManager.IsCoach)
                       {
                           // A non-coach team member who declines is switched to view the coach,
                           // if that player exists.
                           var tempMemberData = BikeManager.manager.GetPlayerById(GameController.manager.eventManager.selectedInfo.regimentInfo.coachId);
                           if (tempMemberData != null)
                           {
                               BikeManager.manager.SwitchPlayerView(tempMemberData);
                           }
                       }
                   }, I18N.manager.GetText("BLS_195"), I18N.manager.GetText("ObserveTeam"));
            return;
        }
        if (GameController.manager.CurMatchType == MatchType.RoadChallenge || GameController.manager.CurMatchType == MatchType.Competition)
        {
            // In RoadChallenge and Competition, device types 3 and 4 get a separate notice. It
            // opens when no dialog is open or after a dismissal, because of the <= 0 check.
            if (Util.GetDeviceType() == 3 || Util.GetDeviceType() == 4)
            {
                if (deviceDialogId <= 0)
                    deviceDialogId = GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_733"), null, null, "");
                return;
            }
        }
        // Once a connected device passes the checks, any open prompt is closed and the id is reset
        // to -1, so a later disconnect prompts again.
        GameController.manager.infoConfirmAlert.Close(deviceDialogId);
        deviceDialogId = -1;
    }

    private void CheckRemindInfo()
    {
        // Assigned every frame. The setter raises matchNeedRemind only when a new valid id
        // arrives.
        RemindInfo = GameController.manager.eventManager.remindEventInfo;
        if (matchNeedRemind)
        {
            Debug.Log("matchNeedRemind : " + matchNeedRemind);

            // The reminder is shown unless the player is already in a Match or TeamWorkout for
            // that same event.
            if ((GameController.manager.CurMatchType != MatchType.Match && GameController.manager.CurMatchType != MatchType.TeamWorkout) ||
                (GameController.manager.eventManager.selectedInfo == null || GameController.manager.eventManager.selectedInfo.eid != remindEventInfo.RemindEventID))
            {
                Debug.Log("-=-=-=-=-=");
                matchRemindUI.SetContent(RemindInfo);
            }

            matchNeedRemind = false;
        }
    }

    private void CheckGameFinish()
    {
        if (GameController.manager.CurMatchType == MatchType.RoadChallenge)
        {
            GameController.manager.recordUploadMan.CheckFinish(() =>
           {

               roadChallengeUI.ShowResult();

               // After the road-challenge result, the mode becomes FreeRiding, so later frames
               // stop checking this finish. Invoking the nearby button's click then switches the
               // UI.
               GameController.manager.CurMatchType = MatchType.FreeRiding;
               nearByUI.nearByBtn.onClick.Invoke();
           });
        }
        else if (GameController.manager.CurMatchType == MatchType.Competition)
        {
            GameController.manager.recordUploadMan.CheckFinish(() =>
           {
               // The competition id is stored in ReloadCid before uploading. The speed is locked
               // so the result stays fixed while the upload runs.
               GameController.manager.ReloadCid = GameController.manager.compeCid;
               BikeManager.manager.GetPlayer().LockSpeed();
               GameController.manager.recordUploadMan.UploadCompetition(() =>
               {
                   GameController.manager.loadingUI.Hide();
                   playerResultUI.ShowResult(true);
               });
           });
        }
        else if (GameController.manager.CurMatchType == MatchType.Workout)
        {
            GameController.manager.recordUploadMan.CheckFinish(() =>
           {
               // The workout time is captured before the upload so the result screen can show it.
               totalRidingTime = BikeManager.manager.GetPlayer().PowerRidingTime;
               BikeManager.manager.GetPlayer().LockSpeed();

               GameController.manager.recordUploadMan.UploadCommonRecord(() =>
               {
                   GameController.manager.loadingUI.Hide();
                   playerResultUI.ShowResult(true);
               });

           });
        }
    }

    private void SwitchGameUI()
    {
        // When the player views someone else, only the riding data panel stays visible.
        if (nearByUI.selfSymbol == nearByUI.focusSymbol)
        {
            roadChallengeUI.gameObject.SetActiveFast(GameController.manager.CurMatchType == MatchType.RoadChallenge || GameController.manager.CurMatchType == MatchType.FreeRiding || GameController.manager.CurMatchType == MatchType.Competition
            || GameController.manager.CurMatchType == MatchType.Workout
            || GameController.manager.CurMatchType == MatchType.Match);
            trainingUI.gameObject.SetActiveFast(GameController.manager.CurMatchType == MatchType.Workout || GameController.manager.CurMatchType == MatchType.TeamWorkout);
            ridingDataUI.gameObject.SetActiveFast(GameController.manager.CurMatchType != MatchType.Workout && GameController.manager.CurMatchType != MatchType.TeamWorkout);

            eventMatchUI.SetActiveFast(GameController.manager.CurMatchType == MatchType.Match || GameController.manager.CurMatchType == MatchType.TeamWorkout);

            competitionUI.gameObject.SetActiveFast(GameController.manager.CurMatchType == MatchType.Competition);
        }
        else
        {
            ridingDataUI.gameObject.SetActiveFast(true);
            roadChallengeUI.gameObject.SetActiveFast(false);
            trainingUI.gameObject.SetActiveFast(false);
            eventMatchUI.gameObject.SetActiveFast(false);
            competitionUI.gameObject.SetActiveFast(false);
        }
    }

    /// <summary>
    /// True restores 1920×1080, and false uses 1334×768. This needs a CanvasScaler on the same
    /// GameObject, or it logs an error and changes nothing.
    /// </summary>
    public void ResizeCanvasScaler(bool original)
    {
        var scaler = GetComponent<CanvasScaler>();
        if (scaler == null)
        {
            Debug.LogError("can not find component canvas scaler");
            return;
        }
        if (original)
            scaler.referenceResolution = new Vector2(1920, 1080);
        else
            scaler.referenceResolution = new Vector2(1334, 768);
    }

}

/// <summary>
/// Any pointer click on this element calls ChangeTssDescriptionStatus(true).
/// </summary>
public class hoverOperationUI : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData data)
    {
        GameController.manager.ChangeTssDescriptionStatus(true);
    }
}
