/*
 * Runs the in-game display for a ride. Start picks which panels show for the current mode (racing,
 * leading, training, real-map training, free ride, observe or combat) and wires the buttons. After
 * that, Update refreshes the rider stats, the power and heart-rate zone colours and the limit tips
 * every frame. Coroutines started from Start rebuild the rank board and the team list every half
 * second, and check the power device on special routes. Race and leader callers push countdowns,
 * ranks and messages through public methods, and named coroutines hide them again. Quitting goes
 * through confirmation dialogs that may upload the ride first, and OnApplicationQuit reuses that
 * flow by tracking canBeKilled and duringKilling.
 */
using Connection.Provide.Heart;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;

public class UISceneGameCtrl : MonoBehaviour
{
    #region device related
    /// <summary>
    /// GetFTPColor and GetHeartRateColor both index this one list, so a given index has the same
    /// colour in the power gauge and the heart gauge.
    /// </summary>
    public List<Color> colors;
    public Text ftpText;
    public Slider ftpSlider;
    public Text powerUnitText;
    public Image ftpFill;

    public Text heartRateText;
    public Slider heartRateSlider;
    public Text heartUnitText;
    public Image heartFill;
    /// <summary>
    /// Update shows this only while the heart-rate ratio is above 1, meaning the rate is above 220
    /// minus age.
    /// </summary>
    public GameObject heartHighFlag;

    public WearDeviceUI wearDeviceUI;
    /// <summary>
    /// Update sets warningTips and lockTips from BikeManager's limitChecker. Each branch that
    /// changes them leaves at most one of the two visible.
    /// </summary>
    public GameObject warningTips;
    public GameObject lockTips;
    public GameObject limitLeftTips;
    public Button leftDescribeBtn;
    public Button limitDescribeBtn;
    public Button lockDescribeBtn;
    /// <summary>
    /// Filled once in Start from the user's ability code.
    /// </summary>
    public Text levelText;
    /// <summary>
    /// Update writes the remaining lock time here while the rider is locked.
    /// </summary>
    public Text remainTimeText;

    #endregion

    #region normal related

    public GameObject UpCenter;
    public GameObject MiniMap;
    /// <summary>
    /// Holds the BoardItem children that UpdateBoardItems fills and that Update restyles. Start
    /// also makes it the right-hand panel toggled by rightHideButton.
    /// </summary>
    public GameObject UserRank;

    public GameObject TrainingManUI;
    public ChatUI     chatUI;
    public Button leftHideButton;
    public Button rightHideButton;
    /// <summary>
    /// Start chooses this per mode. It is null in leading and real-map training modes, and in those
    /// modes the left hide button's handler does nothing.
    /// </summary>
    GameObject leftPanel;
    /// <summary>
    /// Start sets this to UserRank in every mode.
    /// </summary>
    GameObject rightPanel;





    //********************training related
    public TrainingSummary TrainingSummaryUI;


    public GameObject trainingLeftPanel;
    public GameObject raceLeftPanel;
    public GameObject norLeftTop;
    public GameObject teamLeftTop;
    public GameObject teamLeftContent;
    public LeftTeamMemberItem leftTeamMemberItem;
    public GameObject teamScrollView;
    public Button nearByButton;
    public Button teamButton;
    public Text nearByButtonText;
    /// <summary>
    /// The two colours differ only in the second argument, 0.6 against 1.0. The selected tab's text
    /// gets buttonSelectColor and the other tab's text gets buttonNormalColor.
    /// </summary>
    Color buttonNormalColor = Util.ColorFromString("#ffffff", 0.6f);
    Color buttonSelectColor = Util.ColorFromString("#ffffff", 1.0f);
    public Text teamButtonText;
    //training related end*********************




    public GameObject RacingUI;
    public GameObject StageRank;
    public GameObject StageRankList;

    public RoadStage roadStage;
    public LoopingNote loopingNote;

    public PauseMenuContentSetter PauseMenu;
    public TabPageCtrl   pauseTabs;
    /// <summary>
    /// Update rewrites these stat texts every frame. Each one shows "--" when there is no focused
    /// rider or that rider has no recent riding info.
    /// </summary>
    public Text Power_text;
    public Text Cadence_text;
    public Text Heart_text;
    public Text Speed_text;
    public Text Distance_text;
    public Text Time_text;
    public Text Time_text_title;
    public Text Slope_text;
    public Text elevation_text;

    public Button returnButton;

    public GameObject leftDown;

    public backgroundClick backgroundClick;

    public Button gearButton;
    /// <summary>
    /// This object's own CanvasGroup, fetched in Start. ShowCanvasGroupForUI, HideCanvasGroupForUI
    /// and the gear button all change it, so none of them works before Start has run.
    /// </summary>
    CanvasGroup cg;

    public GameObject gearUI;

    public Button helpButton;
    public GameObject helpContent;
    public Button helpContextExitButton;

    public Button quitButton;
    public Button circleQuitButton;
    public Button cameraButton;

    public Button BackFromViewMode;

    public Transform leftZone;
    /// <summary>
    /// ViewModeUIChg fades these groups out and back in.
    /// </summary>
    public CanvasGroup[] objsNeedToHide;

    public Transform rankLayout;

    /// <summary>
    /// Set from BikeManager.manager in Start. Update and UpdateBoardItems both read the focused
    /// rider through it.
    /// </summary>
    BikeManager manager;
    /// <summary>
    /// Update and UpdateBoardItems share this field, and each reloads it from GetFocusPlayer before
    /// using it.
    /// </summary>
    MBike bike;

    /// <summary>
    /// Covers the wait while a ride is uploaded. BackToUserCenter and failedUploading hide it
    /// again.
    /// </summary>
    public GameObject upLoading;

    /// <summary>
    /// BeforeStart holds the start countdown and AfterStart holds the running race.
    /// RacingRemainingTime switches to the first, while RacingBegin and RacingEnd switch to the
    /// second.
    /// </summary>
    public GameObject BeforeStart;
    public GameObject AfterStart;

    public Text racingTimeRemainToStartT;
    public Text racingRank;
    public Text racingRemainDistance;
    public Text racingRemainDistanceUnit;
    public Text racingRemainTime;
    public GameObject racingMessageObj;
    public I18NText racingMessageT;
    /// <summary>
    /// Holds the localised rider level. It stays empty when Start meets an ability code it does not
    /// know.
    /// </summary>
    string levelString = string.Empty;

    public GameObject winningPanel;
    public Image medalImage;
    public GameObject place3go;
    public Text place3Text;
    public GameObject gameEndGo;
    public RacingResultUI racingResultPanel;
    public Button racingResultButton;
    /// <summary>
    /// Show_Winning indexes __winningLogos by rank minus 1, so ranks 1 to 3 need three entries.
    /// </summary>
    public Sprite[] __winningTexts;
    public Sprite[] __winningLogos;

    public Color32 firstPlaceBottomColor = Color.white;
    public Color32 firstPlaceTopColor = Color.white;
    public Color32 secondPlaceBottomColor = Color.white;
    public Color32 secondPlaceTopColor = Color.white;
    public Color32 thirdPlaceBottomColor = Color.white;
    public Color32 thirdPlaceTopColor = Color.white;

    public GameObject leadingPanel;
    public AudioSource leadingPanelSound;
    public GameObject leadingRemainPanel;
    public Text leadingActRemainToStartT;
    public Text leadingMsgT;
    public GameObject leadingMsgObj;
    public GameObject EndMessageObj;
    public Text EndMessageText;
    public Button EndMessageBtn;

    public Button quitObsMode;
    public Button openFit;

    public GameObject trainPowerPanel;
    public GameObject trainSlopePanel;

    public GameObject normalCanvas;
    public CircleMatchController circleCanvas;

    public JHIdentify jhIdentify;

    /// <summary>
    /// Start sets this from the environment's powerIdx. Update then reads it to choose between the
    /// latest sample and the three-sample average.
    /// </summary>
    public bool show3secPower;
    /// <summary>
    /// Only the success callback in ShowTeamDetail sets this, and nothing shown here clears it
    /// again.
    /// </summary>
    bool getDataSuc;

    /// <summary>
    /// These are the allowed power-meter manufacturer IDs checked by manufacturerIDavailable.
    /// </summary>
    List<ushort> manufacturerIDLists = new List<ushort>() { 107, 89, 32, 6, 1, 7, 60, 51, 69, 63, 48, 41, 9, 29, 2 };   //白名单设备制造商ID

    /// <summary>
    /// Once RacingRank turns this off, nothing shown here turns it back on, so the rank text stays
    /// as it was last set.
    /// </summary>
    bool allow_racing_rank_change = true;
    #endregion

    #region others
    /// <summary>
    /// Ranks 1 to 3 show a medal from __winningLogos[rank - 1]. Any other rank shows the game-end
    /// view instead. Either way, the panel hides after 5 s and the results show 10 s after that.
    /// </summary>
    public void Show_Winning(int rank)
    {
        // Ranks outside 1 to 3, including 0 and negative values, take the game-end view. Returning
        // here also keeps the logo lookup below inside its three entries.
        if (rank > 3 || rank < 1)
        {
            place3go.SetActive(false);
            gameEndGo.SetActive(true);
            winningPanel.SetActive(true);
            StopCoroutine("HideWinningPanel");
            StartCoroutine("HideWinningPanel");
            return;
        }
        // Here rank is 1 to 3, so the index is 0 to 2. For example, rank 2 shows the second logo.
        medalImage.sprite = __winningLogos[rank - 1];
        // The range check above means the default case is never reached.
        switch (rank)
        {
            case 1:
                place3Text.text = I18N.manager.GetText("FirstPlace");
                break;
            case 2:
                place3Text.text = I18N.manager.GetText("SecondPlace");
                break;
            case 3:
                place3Text.text = I18N.manager.GetText("ThirdPlace");
                break;
            default:
                break;
        }
        place3go.SetActive(true);
        gameEndGo.SetActive(false);
        winningPanel.SetActive(true);
        StopCoroutine("HideWinningPanel");
        StartCoroutine("HideWinningPanel");
    }

    /// <summary>
    /// The coroutine is restarted by name, so calling it again restarts both timers.
    /// </summary>
    IEnumerator HideWinningPanel()
    {
        // The panel hides 5 s after the call, and the results panel appears 15 s after the call.
        yield return new WaitForSeconds(5);
        winningPanel.SetActive(false);
        yield return new WaitForSeconds(10);
        racingResultPanel.gameObject.SetActive(true);
    }
    /// <summary>
    /// Restarts only the timers and leaves the winning panel's visibility as it is. Any panel
    /// already shown hides 5 s later, and the results panel opens 15 s after this call.
    /// </summary>
    public void Show_Unfinish()
    {
        StopCoroutine("HideWinningPanel");
        StartCoroutine("HideWinningPanel");

    }
    /// <summary>
    /// Setting the key and then calling Refresh redraws the localised text. A second call within 5
    /// s replaces the text and starts the 5 s again.
    /// </summary>
    public void ShowRacingMessage(string key)
    {
        racingMessageT.key = key;
        racingMessageT.Refresh();
        racingMessageObj.SetActive(true);
        StopCoroutine("VanishRacingMessage");
        StartCoroutine("VanishRacingMessage");
    }
    IEnumerator VanishRacingMessage()
    {
        yield return new WaitForSeconds(5.0f);
        racingMessageObj.SetActive(false);
    }
    /// <summary>
    /// Called during the pre-race countdown. The activeSelf checks skip SetActive calls that would
    /// change nothing.
    /// </summary>
    public void RacingRemainingTime(float secs)
    {
        if (!BeforeStart.activeSelf)
            BeforeStart.SetActive(true);

        if (AfterStart.activeSelf)
            AfterStart.SetActive(false);
        
        // The clamp makes a late or negative value show 00:00:00 and not negative fields.
        if (secs < 0)
            secs = 0;
        racingTimeRemainToStartT.text = SecondToTimeString(secs);
    }
    /// <summary>
    /// Passing lck_chg as true freezes the rank shown, so any later calls are ignored.
    /// </summary>
    public void RacingRank(int rank, bool lck_chg = false)
    {
        // After a call that locked the rank, every later call returns here, including calls that
        // pass lck_chg as false.
        if (!allow_racing_rank_change)
            return;
        // Ranks of 0 or below show "--". Ranks 1, 2 and 3 get st, nd and rd, and every other
        // positive rank gets th, so 12 shows as 12th.
        if (rank > 0)
        {
            racingRank.text = rank.ToString();
            if (rank == 1)
                racingRank.text += "<size=30>st</size>";
            else if (rank == 2)
                racingRank.text += "<size=30>nd</size>";
            else if (rank == 3)
                racingRank.text += "<size=30>rd</size>";
            else
                racingRank.text += "<size=30>th</size>";
        }
        else
        {
            racingRank.text = "--";
        }
        // This runs after the text update, so the call that locks the rank still shows its own
        // rank.
        allow_racing_rank_change = !lck_chg;
    }
    /// <summary>
    /// Switches to the running-race view and shows the remaining distance and time.
    /// </summary>
    public void RacingBegin(float distanceRemain, int durationRemain)
    {
        if (BeforeStart.activeSelf)
            BeforeStart.SetActive(false);

        if (!AfterStart.activeSelf)
            AfterStart.SetActive(true);

        // Above 1000 m, the distance is shown in km to two decimal places, so 2345 shows as "2.35
        // km". Otherwise it is shown in whole metres, clamped to the range 0 to 1000.
        if (distanceRemain > 1000)
        {
            racingRemainDistance.text = (distanceRemain / 1000.0f).ToString("0.00");
            racingRemainDistanceUnit.text = "km";
        }
        else
        {
            racingRemainDistance.text = Mathf.Clamp(distanceRemain, 0, 1000).ToString("0");
            racingRemainDistanceUnit.text = "m";
        }
        // When time is left, RacingAfter's startWithDuration takes the remaining seconds.
        // Otherwise the clock text is set to zero here.
        if (durationRemain > 0)
        {
            AfterStart.GetComponent<RacingAfter>().startWithDuration(durationRemain);

        }
        else
        {
            racingRemainTime.text = "00:00:00";
        }
    }
    /// <summary>
    /// Reuses the distance field for the finish time. For example, 3725 s shows the localised Time:
    /// label followed by 01:02:05, with the unit text cleared and the remaining-time text hidden.
    /// </summary>
    public void RacingEnd(float secs)
    {
        if (BeforeStart.activeSelf)
            BeforeStart.SetActive(false);

        if (!AfterStart.activeSelf)
            AfterStart.SetActive(true);

        racingRemainDistance.text = "" + I18N.manager.GetText("Time:") + SecondToTimeString(secs);
        racingRemainDistanceUnit.text = string.Empty;
        racingRemainTime.gameObject.SetActive(false);
    }
    /// <summary>
    /// Shows the leader's countdown and clamps negative seconds to zero, the same way as the race
    /// countdown.
    /// </summary>
    public void LeadingFuncRemainingTime(float secs)
    {
        if (!leadingRemainPanel.activeSelf)
            leadingRemainPanel.SetActive(true);
        if (secs < 0)
            secs = 0;
        leadingActRemainToStartT.text = SecondToTimeString(secs);

    }
    /// <summary>
    /// The leader's nickname is put in front only when GameController can find the leader's user.
    /// Otherwise the message shows without a prefix.
    /// </summary>
    public void ShowLeaderMsg(string msg)
    {
        uint userId = GameController.manager.leaderUserId;
        sync_messages.UserInfo tmpInfo;
        string pre = string.Empty;
        if (GameController.manager.TryGetUser(userId, out tmpInfo))
        {
            pre = tmpInfo.nickname + ": ";
        }

        // Messages longer than 25 characters are split across two lines at the halfway point.
        if (msg.Length > 25)
        {
            // A 30-character message splits after character 15. With an odd length the extra
            // character goes to the second line, so 31 characters give 15 and then 16.
            int index = msg.Length / 2;
            // Two-line messages are left-aligned and one-line messages are centred.
            leadingMsgT.alignment = TextAnchor.MiddleLeft;
            leadingMsgT.text = pre + msg.Substring(0, index) + "\n" + msg.Substring(index, msg.Length - index);
        }
        else
        {
            leadingMsgT.text = pre + msg;
            leadingMsgT.alignment = TextAnchor.MiddleCenter;
        }

        leadingMsgObj.SetActive(true);
        // The sound starts only when it is not already playing, so messages that arrive close
        // together do not cut it off.
        if (!leadingPanelSound.isPlaying)
            leadingPanelSound.Play();
        StopCoroutine("VanishLeadingMessage");
        StartCoroutine("VanishLeadingMessage");
    }
    /// <summary>
    /// Unlike the leader messages, this end message has no hide timer and stays up.
    /// </summary>
    public void ShowLeaderEnd(string msg)
    {
        EndMessageObj.SetActive(true);
        EndMessageText.text = msg;
        if (!leadingPanelSound.isPlaying)
            leadingPanelSound.Play();
    }
    IEnumerator VanishLeadingMessage()
    {
        yield return new WaitForSeconds(5.0f);
        leadingMsgObj.SetActive(false);
    }

    public void HideLeadingPanel()
    {
        leadingRemainPanel.SetActive(false);
    }

    /// <summary>
    /// Has three paths. Racing and leading modes ask for confirmation and upload only if the race
    /// has started. Rides under 500 m offer to keep riding or to leave without saving. Longer rides
    /// ask for confirmation and then always upload.
    /// </summary>
    void QuitGame()
    {
        if (GameController.manager.isInRacingMode || GameController.manager.isInLeadingMode)
        {
            GameController.manager.infoConfirmAlert.ShowWithText
                (I18N.manager.GetText("ConfirmExit"),
                () =>
                {
                    if (BikeManager.manager.raceStarted)
                    {
                        // FinishFitWritting runs before the upload. SaveRidingInfoToServer then
                        // calls BackToUserCenter on success and failedUploading on failure.
                        upLoading.SetActive(true);
                        BikeManager.manager.FinishFitWritting();
                        BikeManager.manager.SaveRidingInfoToServer(BackToUserCenter, failedUploading);
                    }
                    else
                    {
                        BackToUserCenter();
                    }
                },
               () =>
               {
                   // Cancelling ends a quit in progress, so the next application quit asks again.
                   if (duringKilling)
                   {
                       BackFromDead();
                   }
               },
               string.Empty, string.Empty, -1, false, string.Empty, true);
            return;
        }
        // Rides under 500 m are not uploaded. The user either keeps riding or leaves without
        // saving.
        if (BikeManager.manager.GetPlayer().AccumulateDistance < 500f)
        {
            // 行驶距离不足500米，提示是否退出
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("RidingTooShort"), () =>
            {
                upLoading.SetActive(false);
                // Hides the pause menu and gives riding input back.
                ContinueGameAndShowButton();
                // Cancelling the short-ride prompt while a quit is in progress resets the quit
                // routine. The next application quit will then be delayed again.
                if (duringKilling)
                {
                    BackFromDead();
                }
            }, () =>
            {
                BackToUserCenter();
            }, I18N.manager.GetText("Cancel"), I18N.manager.GetText("Quit"));
            return;
        }
        // Rides of 500 m or more outside racing and leading reach this point, where confirming
        // always saves and uploads.
        GameController.manager.infoConfirmAlert.ShowWithText
            (I18N.manager.GetText("ConfirmExit"),
            () =>
            {
                upLoading.SetActive(true);
                BikeManager.manager.FinishFitWritting();
                BikeManager.manager.SaveRidingInfoToServer(BackToUserCenter, failedUploading);
            },
                () =>
                {
                    if (duringKilling)
                    {
                        BackFromDead();
                    }
                },
                string.Empty, string.Empty, -1, false, string.Empty, true);
        return;
    }

    /// <summary>
    /// Every quit path ends here. It hides the upload overlay, then either finishes an application
    /// quit or leaves the room and loads GameIndex.
    /// </summary>
    void BackToUserCenter()
    {
        {

            upLoading.SetActive(false);
            // If this is reached from OnApplicationQuit, the app quits instead of loading a scene.
            // In that case TutorialControl is not destroyed.
            if (duringKilling)
            {
                //is during kill
                GameController.manager.roomMan.LeaveRoom();
                WillDead();
            }
            else
            {
                Destroy(TutorialControl.instance.gameObject);
                GameController.manager.roomMan.LeaveRoom();
                UnityEngine.SceneManagement.SceneManager.LoadScene("GameIndex");
            }
        }
    }

    /// <summary>
    /// After a failed upload, the user can retry or leave without the record.
    /// </summary>
    void failedUploading()
    {
        // The retry passes this method as its own failure handler, so each failed retry shows this
        // prompt again until an upload succeeds or the user leaves.
        upLoading.SetActive(false);
        GameController.manager.infoConfirmAlert.ShowWithText
            (I18N.manager.GetText("ShouldResetRecord"),
            () =>
            {
                upLoading.SetActive(true);
                BikeManager.manager.FinishFitWritting();
                BikeManager.manager.SaveRidingInfoToServer(BackToUserCenter, failedUploading);
            },
            () => { BackToUserCenter(); },
            string.Empty, string.Empty, -1, false, string.Empty, true);
    }

    /// <summary>
    /// Brings the whole screen back by its CanvasGroup, making it visible, clickable and able to
    /// block raycasts.
    /// </summary>
    public void ShowCanvasGroupForUI()
    {
        cg.alpha = 1.0f;
        cg.interactable = true;
        cg.blocksRaycasts = true;
    }

    /// <summary>
    /// With alpha at 0 and blocksRaycasts off, the screen is invisible and clicks pass through to
    /// whatever lies beneath it.
    /// </summary>
    public void HideCanvasGroupForUI()
    {
        cg.alpha = 0f;
        cg.interactable = false;
        cg.blocksRaycasts = false;
    }
    // Use this for initialization
    void Start()
    {
        // Maps the user's ability code to a localised level name. An unknown code logs an error
        // and leaves levelString empty, so levelText shows an empty highlighted level.
        switch (GameController.manager.userInfo.ability)
        {
            case "junior":
                levelString = I18N.manager.GetText("PrimaryRider");
                break;
            case "normal":
                levelString = I18N.manager.GetText("NormalRider");
                break;
            case "pro2":
                levelString = I18N.manager.GetText("SecondLevelRider");
                break;
            case "pro1":
                levelString = I18N.manager.GetText("FirstLevelRider");
                break;
            case "pro":
                levelString = I18N.manager.GetText("ProRider");
                break;
            default:
                Debug.LogError("Level Error");
                break;
        }
        levelText.text = I18N.manager.GetText("PowerOver") + "<color=#FFD843>" + levelString + "</color>" + I18N.manager.GetText("Level");

        // Combat mode shows the circle canvas in place of the normal one.
        if (GameController.manager.inCombatMode)
        {
            normalCanvas.gameObject.SetActive(false);
            circleCanvas.gameObject.SetActive(true);
        }
        else
        {
            normalCanvas.gameObject.SetActive(true);
            circleCanvas.gameObject.SetActive(false);
        }
        EnvironmentConfigData tmpEnv = GameController.manager.envData;
        // A powerIdx of 1 selects the 3-second average power display.
        show3secPower = tmpEnv.powerIdx == 1 ? true : false;

        // In tutorial mode the menu corner is hidden. HideMenuButton and ShowMenuButton also leave
        // it alone in that mode.
        if (GameController.manager.inTutorialMode)
        {
            leftDown.SetActive(false);
        }
        // cg has to be fetched here, before any handler that uses it can run. The gear button
        // below hides the whole screen through it before opening gearUI.
        cg = this.GetComponent<CanvasGroup>();
        returnButton.onClick.AddListener(PauseGame);
        // All three description buttons open the same rider-level view.
        leftDescribeBtn.onClick.AddListener(() =>
        {
            RiderLevelControl.instance.Show();
        });
        limitDescribeBtn.onClick.AddListener(() =>
        {
            RiderLevelControl.instance.Show();
        });
        lockDescribeBtn.onClick.AddListener(() =>
        {
            RiderLevelControl.instance.Show();
        });
        gearButton.onClick.AddListener(() =>
            {
                cg.alpha = 0f;
                cg.interactable = false;
                cg.blocksRaycasts = false;
                gearUI.SetActive(true);
            });
        // Help is opened and closed through its CanvasGroup, so helpContent stays active while it
        // is hidden.
        helpButton.onClick.AddListener(() =>
            {
                CanvasGroup helpCG = helpContent.GetComponent<CanvasGroup>();
                helpCG.alpha = 1f;
                helpCG.interactable = true;
                helpCG.blocksRaycasts = true;
            }
        );

        helpContextExitButton.onClick.AddListener(() =>
            {
                CanvasGroup helpCG = helpContent.GetComponent<CanvasGroup>();
                helpCG.alpha = 0f;
                helpCG.interactable = false;
                helpCG.blocksRaycasts = false;
            });

        teamButton.onClick.AddListener(teamButtonOnClick);

        nearByButton.onClick.AddListener(nearByButtonOnClick);
        // The nearby tab starts as the selected one, so its button is made non-interactive to
        // match the state that nearByButtonOnClick sets.
        nearByButton.interactable = false;

        quitButton.onClick.AddListener(QuitGame);
        // The combat-mode quit goes straight to QuitGameOperation, without QuitGame's distance
        // check. Its cancel callback does nothing, so it leaves the kill flags unchanged.
        circleQuitButton.onClick.AddListener(() =>
        {
            GameController.manager.infoConfirmAlert.ShowWithText
            (I18N.manager.GetText("ConfirmExit"),
               () =>
               {
                   QuitGameOperation();
               },
               () => { },
               string.Empty, string.Empty, -1, false, string.Empty, true);
        });

        rightPanel = UserRank;
        leftHideButton.gameObject.SetActive(true);

        // The mode flags are checked in this order and only the first true one applies. Racing
        // therefore wins over leading, training and real-map training.
        if (GameController.manager.isInRacingMode)
        {
            leftPanel = raceLeftPanel;
            RacingUI.SetActive(true);
            TrainingManUI.SetActive(false);
            MiniMap.SetActive(true);
            StageRank.gameObject.SetActive(false);
            // The listener is added once, at start, and each click opens the results panel again.
            racingResultButton.onClick.AddListener(
                () =>
                {
                    racingResultPanel.gameObject.SetActive(true);
                });
            racingResultButton.gameObject.SetActive(true);
        }
        else if (GameController.manager.isInLeadingMode)
        {
            leftPanel = null;
            RacingUI.SetActive(false);
            TrainingManUI.SetActive(false);
            MiniMap.SetActive(true);
            StageRank.gameObject.SetActive(false);
            leadingPanel.SetActive(true);
            // Only the leader gets the end button, which sends the end-of-leading message.
            if (GameController.manager.leaderUserId == GameController.manager.userInfo.id)
            {
                EndMessageBtn.gameObject.SetActive(true);
                EndMessageBtn.onClick.AddListener(
                    () =>
                    {
                        NetworkController.manager.SendLeaderEnd();
                    });
            }
            else
            {
                EndMessageBtn.gameObject.SetActive(false);
            }
        }
        else if (GameController.manager.inTrainingMode)
        {
            // This local cg hides the field of the same name, so only StageRank's CanvasGroup
            // changes here.
            CanvasGroup cg = StageRank.GetComponent<CanvasGroup>();

            cg.alpha = 0f;
            cg.interactable = false;
            cg.blocksRaycasts = false;
            MiniMap.SetActive(false);
            leftPanel = trainingLeftPanel;

            TrainingManUI.SetActive(true);
        }
        else if (GameController.manager.inRealMapTrainingMode)
        {
            CanvasGroup cg = StageRank.GetComponent<CanvasGroup>();

            cg.alpha = 0f;
            cg.interactable = false;
            cg.blocksRaycasts = false;
            MiniMap.SetActive(false);
            TrainingManUI.SetActive(false);
            leftHideButton.gameObject.SetActive(false);
            leftHideButton.gameObject.SetActive(false);
            rightHideButton.gameObject.SetActive(false);
            leftPanel = null;
            MiniMap.SetActive(false);
        }
        else
        {

            // Free ride shows the stage ranking and makes the stage list the left panel.
            CanvasGroup cg = StageRank.GetComponent<CanvasGroup>();

            cg.alpha = 1;
            cg.interactable = true;
            cg.blocksRaycasts = true ;
            TrainingManUI.SetActive(false);
            leftPanel = StageRankList;
            MiniMap.SetActive(true);
            // Slope training hides the minimap even in this branch.
            if (GameController.manager.inTrainingSlope || GameController.manager.inTrainingMode)
            {
                MiniMap.SetActive(false);
            }
            // The free-riding tutorial is shown once. The flag is then saved locally and
            // published.
            if (GameController.manager.tutorialList[0] == 0)
            {
                TutorialControl.instance.gameObject.SetActive(true);
                TutorialControl.instance.ShowTutorialStep(TutorialID.FreeRidingIntroPage1);
                GameController.manager.tutorialList[0] = 1;
                GameController.manager.UpdateTutorialValue();
                NetworkController.manager.PublishTutorialValue(GameController.manager.tutorialValue);
            }
        }

        //观战模式
        if (GameController.manager.isInObserveMode)
        {
            quitObsMode.gameObject.SetActive(true);
            leftZone.gameObject.SetActive(true);
            racingResultButton.gameObject.SetActive(true);
            returnButton.gameObject.SetActive(false);
            gearButton.gameObject.SetActive(false);
            cameraButton.gameObject.SetActive(false);
        }
        // The listener is added in every mode. Leaving observe mode leaves the room and loads
        // GameIndex with no upload.
        quitObsMode.onClick.AddListener(
            () =>
            {
                GameController.manager.roomMan.LeaveRoom();
                UnityEngine.SceneManagement.SceneManager.LoadScene("GameIndex");
            });
        //顶部返回正常视角按钮
        BackFromViewMode.onClick.AddListener(
            () =>
            {
                BikeManager.manager.SwitchPlayerView(null);
                ViewModeUIChg(false);
            });

        // manager has to be set before UpdateBoardItems reads it. That coroutine's first pass also
        // waits 0.5 s.
        manager = BikeManager.manager;
        StartCoroutine("UpdateBoardItems");

        // The team-list coroutine starts only if the user is in a team when Start runs.
        if (GameController.manager.teamMan.currentTeam != null)
        {
            StartCoroutine("UpdateTeamItems");
        }
        //显示底部能量曲线
        if (GameController.manager.inTrainingPower)
        {
            trainPowerPanel.SetActive(true);
            trainSlopePanel.SetActive(false);
        }
        else if (GameController.manager.inTrainingSlope)
        {
            trainPowerPanel.SetActive(false);
            trainSlopePanel.SetActive(true);
        }
        else
        {
            trainPowerPanel.SetActive(false);
            trainSlopePanel.SetActive(false);
        }



        // The left header starts in its normal form, and the team header stays hidden.
        norLeftTop.gameObject.SetActive(true);
        teamLeftTop.gameObject.SetActive(false);

        // The arrow's rotation follows the panel's state: 180 degrees when the left panel is
        // hidden and 0 when it is shown. The right button uses the opposite rotations.
        leftHideButton.onClick.AddListener(() =>
        {
            if (leftPanel != null)
            {
                if (leftPanel.activeSelf)
                {
                    leftPanel.SetActive(false);
                    leftHideButton.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
                }
                else
                {
                    leftPanel.SetActive(true);
                    leftHideButton.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                }
            }
        }
        );

        rightHideButton.onClick.AddListener(() =>
        {
            if (rightPanel.activeSelf)
            {
                rightPanel.SetActive(false);
                rightHideButton.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
            }
            else
            {
                rightPanel.SetActive(true);
                rightHideButton.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
            }
        }
        );

        if (GameController.manager.inRealMapTrainingMode)
        {
            // The device check runs only on special routes when device limiting is on.
            if (JHRiverManage.Instance.isSpecial(GameController.manager.realMapStore.selectedRoute.id) && GameController.manager.limitDevice)
            {


                // Stopping by name first means a second call cannot leave two check loops running.
                StopCoroutine("startCheckDevice");
                StartCoroutine("startCheckDevice");
            }
        }
    }

    /// <summary>
    /// Every 3 s while a special route is running, the bike's speed is locked or unlocked depending
    /// on the power meter's maker. If speed comes in without power, speed is locked and the
    /// identify prompt is shown.
    /// </summary>
    IEnumerator startCheckDevice()
    {
        while (true)
        {
            yield return new WaitForSeconds(3);
            // A finished route skips the checks but keeps the loop alive.
            if (BikeManager.manager.realMapMan.ctrl.isFinished)
                continue;
            // Power is checked first. The speed branch runs only when no power channel is
            // reporting more than zero.
            if (BLEBridge.deviceMan.GetChannel(ProvideStatus.ProvidePower) != null && BLEBridge.manager.GetPower() > 0)
            {

                // Besides answering, deviceAvailable also shows or hides the identify prompt.
                if (!deviceAvailable())
                {
                    BikeManager.manager.GetPlayer().LockSpeed();
                }
                else
                {
                    BikeManager.manager.GetPlayer().UnlockSpeed();
                }
            }
            else if (BLEBridge.deviceMan.GetChannel(ProvideStatus.ProvideSpeed) != null && BLEBridge.manager.GetSpeed() > 0)
            {
                // A speed-only rider gets the prompt and a locked speed. Nothing in this loop
                // unlocks the speed until power from an allowed maker appears.
                jhIdentify.gameObject.SetActive(true);
                BikeManager.manager.GetPlayer().LockSpeed();
            }
        }
    }

    /// <summary>
    /// Called only after the power channel has been seen as non-null. It reads the manufacturer ID
    /// from that channel and shows or hides the identify prompt as a side effect.
    /// </summary>
    bool deviceAvailable()
    {
        ushort manId = BLEBridge.deviceMan.GetChannel(ProvideStatus.ProvidePower).GetChannel().manufacturerID;
        // A manufacturer ID of 0 is treated as unknown and rejected, whatever the list holds.
        if (manId == 0 || !manufacturerIDavailable(manId))
        {
            jhIdentify.gameObject.SetActive(true);

            return false;
        }
        else
        {
            jhIdentify.gameObject.SetActive(false);
            return true;
        }
    }

    /// <summary>
    /// Searches the fixed list from start to end and logs each ID it checks. It runs every 3 s from
    /// the device check, and every frame from Update through UIGroup on special routes.
    /// </summary>
    public bool manufacturerIDavailable(ushort id)
    {
        Debug.Log("==============" + id);
        return manufacturerIDLists.Contains(id);
    }


    /// <summary>
    /// Selects the nearby tab. It shows the rank layout and narrows the left header to a width of
    /// 300, keeping its height.
    /// </summary>
    public void nearByButtonOnClick()
    {
        rankLayout.gameObject.SetActive(true);
        teamScrollView.gameObject.SetActive(false);
        nearByButtonText.color = buttonSelectColor;
        nearByButton.interactable = false;
        teamButtonText.color = buttonNormalColor;
        teamButton.interactable = true;
        teamLeftTop.GetComponent<RectTransform>().sizeDelta = new Vector2(300, teamLeftTop.GetComponent<RectTransform>().sizeDelta.y);
    }

    /// <summary>
    /// Selects the team tab. It shows the team list and widens the left header to 400.
    /// </summary>
    public void teamButtonOnClick()
    {
        rankLayout.gameObject.SetActive(false);
        teamScrollView.gameObject.SetActive(true);
        teamButtonText.color = buttonSelectColor;
        teamButton.interactable = false;
        nearByButtonText.color = buttonNormalColor;
        nearByButton.interactable = true;
        teamLeftTop.GetComponent<RectTransform>().sizeDelta = new Vector2(400, teamLeftTop.GetComponent<RectTransform>().sizeDelta.y);
    }
    /// <summary>
    /// Observe mode always hides the overlays and never shows the button to return from view mode.
    /// </summary>
    public void ViewModeUIChg(bool act)
    {
        if (GameController.manager.isInObserveMode)
            act = true;

        // Only alpha and interactable change here, and blocksRaycasts is left as it is.
        int count = objsNeedToHide.Length;
        if (act)
        {
            for (int i = 0; i < count; i++)
            {
                objsNeedToHide[i].alpha = 0;
                objsNeedToHide[i].interactable = false;
            }
            leftZone.gameObject.SetActive(false);
            BackFromViewMode.gameObject.SetActive(true);
        }
        else
        {
            for (int i = 0; i < count; i++)
            {
                objsNeedToHide[i].alpha = 1;
                objsNeedToHide[i].interactable = true;
            }
            leftZone.gameObject.SetActive(true);
            BackFromViewMode.gameObject.SetActive(false);
        }
        if (GameController.manager.isInObserveMode)
            BackFromViewMode.gameObject.SetActive(false);
    }

    /// <summary>
    /// A ride that has started is saved and uploaded before leaving. Commentators in combat mode
    /// leave without uploading.
    /// </summary>
    public void QuitGameOperation()
    {
        //如果要退出的时候已经进入比赛阶段了，要保存fit，并且上传记录，然后告知服务器刷新分数，并回去刷新界面

        if (BikeManager.manager.raceStarted &&
            !(GameController.manager.inCombatMode && GameController.manager.combatMan.isCommentate))
        {
            upLoading.SetActive(true);
            BikeManager.manager.FinishFitWritting();
            BikeManager.manager.SaveRidingInfoToServer(
                BackToUserCenter,
                failedUploading
            );
        }
        else
        {
            BackToUserCenter();
        }
    }

    public void SwitchPlayer(MBike bike)
    {
    }

    /// <summary>
    /// Each frame runs four stages in order: the stat texts, the rank-board styling, the power and
    /// heart-rate gauges, and the limit tips.
    /// </summary>
    void Update()
    {




        bike = manager.GetFocusPlayer();

        ///玩家显示数据
        if (bike == null || bike.recentRidingInfo == null)
        {
            Power_text.text = "--";
            Cadence_text.text = "--";
            Heart_text.text = "--";
            Speed_text.text = "--";
            Distance_text.text = "--";
            Time_text.text = "--";
            Slope_text.text = "--";

        }
        else
        {
            // Other riders show their reported Power directly. Only the local player uses the
            // stats list, which allows the three-sample average.
            if (bike != BikeManager.manager.GetPlayer())
            {
                Power_text.text = bike.Power.ToString("0");
            }
            else
            {
                List<float> d = BikeManager.manager.statsData.powerlst;
                // An empty power list shows "--" and avoids indexing an empty list.
                if (d.Count <= 0)
                {
                    Power_text.text = "--";
                }
                else
                {
                    if (show3secPower)
                    {
                        int count = 3;
                        float tmpP = 0;
                        while (count > 0)
                        {
                            count--;
                            // This averages the last three power samples. With fewer than three,
                            // the latest sample fills the gaps; for example, a list of [200, 260]
                            // gives (260+200+260)/3 = 240.
                            if (d.Count - count - 1 < 0)
                            {
                                tmpP += d[d.Count - 1];
                            }
                            else
                            {
                                tmpP += d[d.Count - count - 1];
                            }
                        }
                        Power_text.text = (tmpP / 3.0f).ToString("0");
                    }
                    else
                    {
                        // Without the average, the text shows the newest sample, the last one in
                        // the list.
                        Power_text.text = d[d.Count - 1].ToString("0");
                    }
                }
            }

            Cadence_text.text = bike.recentRidingInfo.cadence.ToString("0");
            Heart_text.text = bike.recentRidingInfo.heartrate.ToString("0");
            // Speed is in m/s. Multiplying by 3.6 gives km/h, so 10 m/s shows as "36.0".
            Speed_text.text = (bike.Speed * 3.6f).ToString("0.0");
            // Divided by 1000 and shown to one decimal place, so 12345 shows as 12.3.
            Distance_text.text = ((float)bike.recentRidingInfo.totalDistance / 1000).ToString("0.0");
            // On a real map the time comes from the route controller and is titled Record.
            // Otherwise the title is ET, and the local player uses RidingTime while other riders
            // use their reported riding time.
            if (BikeManager.manager.realMapMan != null)
            {
                Time_text.text = SecondToTimeString((uint)BikeManager.manager.realMapMan.ctrl.TimePassed);
                Time_text_title.text = "Record";
            }
            else
            {
                if (bike == BikeManager.manager.GetPlayer())
                {
                    Time_text.text =
                    SecondToTimeString(bike.RidingTime);
                }
                else
                {
                    Time_text.text =
                    SecondToTimeString(bike.recentRidingInfo.ridingtime);
                }
                Time_text_title.text = "ET";
            }
            elevation_text.text = bike.recentRidingInfo.elevation.ToString("0");
            Slope_text.text = bike.CurrentSlope.ToString("0.0");

            // Before team training starts, the raw device readings are shown, because the bike
            // stats are not yet accumulating.
            if (bike == BikeManager.manager.GetPlayer() && GameController.manager.inTrainingMode && !BikeManager.manager.trainingStart && GameController.manager.teamMan.currentTeam != null)
            {
                Power_text.text = BLEBridge.manager.GetPower().ToString("0");
                Cadence_text.text = BLEBridge.manager.GetCadence().ToString("0");
                Heart_text.text = BLEBridge.manager.GetHeartRate().ToString("0");
            }
        }
        if (GameController.manager.inRealMapTrainingMode)
        {
            if (GameController.manager.realMapStore.selectedRoute != null)
            {
                // On special routes with device limiting, power shows 0 unless a meter is present
                // from a manufacturer on the allowed list.
                if (JHRiverManage.Instance.isSpecial(GameController.manager.realMapStore.selectedRoute.id) && GameController.manager.limitDevice)
                {
                    if (BLEBridge.deviceMan.GetChannel(ProvideStatus.ProvidePower) == null)
                    {
                        Power_text.text = "0";
                    }
                    else
                    {
                        ushort manId = BLEBridge.deviceMan.GetChannel(ProvideStatus.ProvidePower).GetChannel().manufacturerID;

                        // The check goes through UIGroup's controller, not this instance. When
                        // UIGroup.instance is null, the power text is left as set above.
                        if (UIGroup.instance != null && !UIGroup.instance.uiCrtl.manufacturerIDavailable(manId))
                        {
                            Power_text.text = "0";
                        }
                    }
                }
            }
        }

        // Repeats the behind pass from UpdateBoardItems every frame, walking the items in
        // hierarchy order. Without the true argument, only active items are returned.
        BoardItem[] items = UserRank.GetComponentsInChildren<BoardItem>();

        bool behind_tar = false;
        foreach (var item in items)
        {
            item.SetItem(behind_tar, this.bike);
            if (item.bike == bike)
            {
                behind_tar = true;
            }
        }

        #region 新设备指示相关UI的更新
        // Power is taken as a fraction of FTP, where 1.0 means riding at FTP. An FTP of 0 would
        // give infinity or NaN here.
        // With no rider in focus the rate is 0.
        float powerRate = bike == null ? 0 : BikeManager.manager.GetFocusPlayer().Power / BikeManager.manager.GetFocusPlayer().userInfo.FTP;

        // This stays 0 when there is no focused rider or it has no recent riding info, which gives
        // the lowest heart colour and 0%.
        float heartRateRate = 0;
        if (bike != null && bike.recentRidingInfo != null)
        {
            // Heart rate is taken as a fraction of 220 minus age. At age 40, 162 bpm gives 162/180
            // = 0.9.
            heartRateRate = (float)bike.recentRidingInfo.heartrate * 1.0f / GetStandardHeartRate(BikeManager.manager.GetFocusPlayer().userInfo.age);
        }

        // Each gauge works out its colour from one ratio and uses it for the text, fill, slider
        // and unit, so the parts of a gauge always match.
        Power_text.color = GetFTPColor(powerRate);
        ftpText.color = GetFTPColor(powerRate);
        // A ratio of 0.85 shows as 85%.
        ftpText.text = (powerRate * 100).ToString("0") + "%";
        ftpFill.color = GetFTPColor(powerRate);
        ftpSlider.value = powerRate;
        powerUnitText.color = GetFTPColor(powerRate);

        Heart_text.color = GetHeartRateColor(heartRateRate);
        heartRateText.color = GetHeartRateColor(heartRateRate);
        heartRateText.text = (heartRateRate * 100).ToString("0") + "%";
        heartFill.color = GetHeartRateColor(heartRateRate);
        heartRateSlider.value = heartRateRate;
        heartUnitText.color = GetHeartRateColor(heartRateRate);

        heartHighFlag.gameObject.SetActiveFast(heartRateRate > 1);

        // The flag is stored on GameController. When no heart channel is present, the wear-device
        // prompt opens and the flag is set, so it is not shown again. While a heart channel is
        // present, the check repeats every frame.
        if (!GameController.manager.hasShownWearDeiveUI)
        {
            if (BLEBridge.deviceMan.GetChannel(ProvideStatus.ProvideHeart) == null)
            {
                wearDeviceUI.ShowWithTime(60);
                GameController.manager.hasShownWearDeiveUI = true;
            }
        }
        #endregion

        // A lock takes priority over a limit, so the warning tip hides while the lock tip shows.
        if (BikeManager.manager.limitChecker.LockSelf)
        {
            lockTips.SetActiveFast(true);
            int time = BikeManager.manager.limitChecker.RemainLockTime;
            // Up to 60 s, the value is shown in seconds. Longer times are shown in whole minutes
            // rounded up, so 130 s shows as 3min.
            remainTimeText.text = I18N.manager.GetText("UnlockRemain") + "：" + (time <= 60 ? (time.ToString() + "s") : ((int)(time / 60 + 1) + "min"));
            warningTips.SetActiveFast(false);
        }
        else if (BikeManager.manager.limitChecker.LimitSelf && !BikeManager.manager.limitChecker.shownLimitUI)
        {
            BikeManager.manager.limitChecker.shownLimitUI = true;
            StopCoroutine("HideWarningTips");
            StartCoroutine("HideWarningTips");
            warningTips.SetActiveFast(true);
            lockTips.SetActiveFast(false);
        }
        else if (!BikeManager.manager.limitChecker.LockSelf && !BikeManager.manager.limitChecker.LimitSelf)
        {
            warningTips.SetActiveFast(false);
            lockTips.SetActiveFast(false);
        }

        // While LimitWKG is positive this runs every frame and restarts the 1 s timer each time.
        // That keeps limitLeftTips visible until 1 s after the value drops to 0 or below.
        if (BikeManager.manager.limitChecker.LimitWKG > 0)
        {
            limitLeftTips.SetActiveFast(true);
            StopCoroutine("HideWarningPowerTips");
            StartCoroutine("HideWarningPowerTips");

            // When a power limit applies, best-fit text is turned on so the longer power text
            // fits. HideWarningTips restores the normal text settings.
            Power_text.horizontalOverflow = HorizontalWrapMode.Wrap;
            Power_text.verticalOverflow = VerticalWrapMode.Truncate;
            Power_text.resizeTextForBestFit = true;
            Power_text.resizeTextMinSize = 5;
            Power_text.resizeTextMaxSize = 70;
        }
    }

    IEnumerator HideWarningTips()
    {
        // This uses real time, so the tips still go away while time scale is changed.
        yield return new WaitForSecondsRealtime(10);
        // Puts the power text back to overflowing without best fit, undoing what the limit branch
        // in Update set.
        Power_text.horizontalOverflow = HorizontalWrapMode.Overflow;
        Power_text.verticalOverflow = VerticalWrapMode.Overflow;
        Power_text.resizeTextForBestFit = false;
        warningTips.SetActiveFast(false);
    }

    IEnumerator HideWarningPowerTips()
    {
        yield return new WaitForSecondsRealtime(1);
        limitLeftTips.SetActiveFast(false);
    }

    /// <summary>
    /// Stops the team coroutine first so it cannot add items back. Children are gathered before any
    /// Destroy call, and the view then returns to the nearby rank layout.
    /// </summary>
    public void LeaveTeamOpeation()
    {
        StopCoroutine("UpdateTeamItems");
        norLeftTop.gameObject.SetActive(true);
        teamLeftTop.gameObject.SetActive(false);
        List<GameObject> objs = new List<GameObject>();
        foreach (Transform tra in teamLeftContent.transform)
        {
            objs.Add(tra.gameObject);
        }
        objs.ForEach(item => Destroy(item));
        teamScrollView.gameObject.SetActive(false);
        rankLayout.gameObject.SetActive(true);
    }

    /// <summary>
    /// Every 0.5 s, the team list is matched to the team. Item 0 is always the local player, then
    /// come teammates that have a known peer bike. Extra items are destroyed.
    /// </summary>
    IEnumerator UpdateTeamItems()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            // Team details are fetched until the first success. A failed request is retried on the
            // next tick.
            if (!getDataSuc)
            {
                yield return StartCoroutine(ShowTeamDetail(GameController.manager.teamMan.currentTeam));
            }
            // Items are matched to slots by index. An existing item is reused, and a new one is
            // created when the list is too short.
            LeftTeamMemberItem[] itemList = teamLeftContent.GetComponentsInChildren<LeftTeamMemberItem>();
            int count = itemList.Length;
            if (count == 0)
            {
                // An empty list gets a new item for the local player. Because count stays 0, every
                // teammate below also gets a new item on this pass.
                LeftTeamMemberItem tmp = (LeftTeamMemberItem)Instantiate(leftTeamMemberItem);
                tmp.SetContent(BikeManager.manager.GetPlayer());
                tmp.transform.SetParent(teamLeftContent.transform, false);
            }
            else
            {
                itemList[0].SetContent(BikeManager.manager.GetPlayer());
            }
            // currentCount counts the filled slots and starts at 1, after the local player.
            int currentCount = 1;
            MBike bike = null;
            for (int i = 0; i < GameController.manager.teamMan.currentTeam.playerInfoList.Count; i++)
            {
                bike = null;
                // Skips the local user and any teammate that has no bike in peers. The ID is
                // converted to uint for the peers lookup.
                if (GameController.manager.teamMan.currentTeam.playerInfoList[i].id != GameController.manager.userInfo.id && BikeManager.manager.peers.TryGetValue(Convert.ToUInt32(GameController.manager.teamMan.currentTeam.playerInfoList[i].id), out bike))
                {
                    if (currentCount < count)
                    {
                        itemList[currentCount].SetContent(bike);
                    }
                    else
                    {
                        LeftTeamMemberItem tmp = (LeftTeamMemberItem)Instantiate(leftTeamMemberItem);
                        tmp.SetContent(bike);
                        tmp.transform.SetParent(teamLeftContent.transform, false);
                    }
                    currentCount += 1;
                }
            }
            // Items from currentCount onwards are destroyed. For example, 4 items with 2 matched
            // teammates give a currentCount of 3, so only item 3 goes.
            List<LeftTeamMemberItem> children = new List<LeftTeamMemberItem>();
            for (int i = 0; i < itemList.Length; i++)
            {
                if (i >= currentCount)
                    children.Add(itemList[i]);
            }
            children.ForEach(item => Destroy(item.gameObject));
        }
    }

    IEnumerator ShowTeamDetail(TeamInfo team)
    {
        // Asks for this team's details with the server token. On success, parseAllPlayers fills
        // the team and getDataSuc ends further requests, while the failure callback does nothing.
        string url = NetworkController.manager.HttpReqUrl + "/api/v1/team/" + team.teamID;
        yield return StartCoroutine(SmartHTTP.SmartHTTP.GET(url
        , GameController.manager.serverToken,
        (data) =>
        {
            GameController.manager.teamMan.parseAllPlayers(data, team);
            getDataSuc = true;
        },
        (code) =>
        {
        }, null));
    }

    /// <summary>
    /// Every 0.5 s, the rank board is rebuilt around the focused rider. The middle item is the
    /// focus rider's own node, riders found through GetNextNode fill the slots after it, and riders
    /// found through GetPrevNode fill the slots before it. Empty slots stay hidden.
    /// </summary>
    IEnumerator UpdateBoardItems()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            bike = manager.GetFocusPlayer();
            if (bike == null)
            {
                continue;
            }
            // In observe mode, the local player's entries are hidden throughout the board.
            bool skip_pri = false;
            if (GameController.manager.isInObserveMode)
            {
                skip_pri = true;
            }
            // The search distances are passed by ref, so each walk along the route uses up its
            // budget as it goes.
            float maxDisNext = bike.Tracker.route.forwardBoards.searchDistance;
            float maxDisPrev = bike.Tracker.route.backwarBoards.searchDistance;

            // The true argument includes inactive items, because every item is hidden below before
            // the board is filled again.
            BoardItem[] items = UserRank.GetComponentsInChildren<BoardItem>(true);
            LinkedListNode<BoardItemContent> node = bike.boardRank;

            // Winner IDs for the three stage types are kept in this fixed order, which matches the
            // order of SetStyle's three winner flags.
            uint[] winner_id = new uint[3];
            bool[] has_winner = new bool[3];
            string[] stages = new string[] { "sprinting", "looping", "climbing" };
            for (int i = 0; i < 3; i++)
            {
                // Stages with no winner throw here. In that case has_winner stays false for that
                // stage.
                try
                {
                    winner_id[i] = GameController.manager.stageMan.GetWinnerId(stages[i], bike.Direction);
                    has_winner[i] = true;
                }
                catch { }
            }

            // With 9 items centerIdx is 4, as the diagram shows. With 8 items it is also 4,
            // leaving four slots before and three after.
            int centerIdx = items.Length / 2;
            foreach (var item in items)
            {
                item.bike = null;
                item.gameObject.SetActive(false);
            }
            /* 
             * [ ][ ][ ][ ][X][ ][ ][ ][ ]
             *			   ↑
             *          Center Item */
            //最中间的面板是自己
            {
                BoardItem item = items[centerIdx];
                // The centre slot takes the focused rider's own board node. SetStyle's first
                // argument marks whether that slot's bike is the focused rider.
                item.bike = node.Value.bike;
                bool[] tmp_has_winner = new bool[3];
                for (int i = 0; i < 3; i++)
                {
                    if (has_winner[i] && winner_id[i] == item.bike.bikeID)
                    {
                        tmp_has_winner[i] = true;
                    }
                }
                if (item.bike == bike)
                {
                    item.SetStyle(true, tmp_has_winner[0], tmp_has_winner[1], tmp_has_winner[2]);
                }
                else
                {
                    item.SetStyle(false, tmp_has_winner[0], tmp_has_winner[1], tmp_has_winner[2]);
                }

                item.gameObject.SetActive(true);

                // In observe mode, the local player's own entry is hidden.
                if (skip_pri && node.Value.bike == manager.GetPlayer())
                    item.gameObject.SetActive(false);
            }
            for (int i = centerIdx + 1; i < items.Length; i++)
            {
                BoardItem item = items[i];
                // Each step moves one node along. A null node ends the fill and leaves the
                // remaining slots hidden.
                node = manager.routeNet.GetNextNode(node, ref maxDisPrev);
                if (node == null)
                    break;
                // Riders not in the same race are skipped without using up a slot. The step back
                // on i keeps the slot free for the next node.
                if (GameController.manager.isInRacingMode && !node.Value.bike.isInSameRacing)
                {
                    i--;
                    continue;
                }
                item.bike = node.Value.bike;
                bool[] tmp_has_winner = new bool[3];
                for (int n = 0; n < 3; n++)
                {
                    if (has_winner[n] && winner_id[n] == item.bike.bikeID)
                    {
                        tmp_has_winner[n] = true;
                    }
                }
                if (item.bike == bike)
                {
                    item.SetStyle(true, tmp_has_winner[0], tmp_has_winner[1], tmp_has_winner[2]);
                }
                else
                {
                    item.SetStyle(false, tmp_has_winner[0], tmp_has_winner[1], tmp_has_winner[2]);
                }

                item.gameObject.SetActive(true);

                if (skip_pri && node.Value.bike == manager.GetPlayer())
                    item.gameObject.SetActive(false);
            }
            node = bike.boardRank;
            // Mirrors the loop above for the slots before the centre. There, i++ keeps a slot free
            // when a rider from another race is skipped.
            for (int i = centerIdx - 1; i >= 0; i--)
            {
                BoardItem item = items[i];
                node = manager.routeNet.GetPrevNode(node, ref maxDisNext);
                if (node == null)
                    break;
                if (GameController.manager.isInRacingMode && !node.Value.bike.isInSameRacing)
                {
                    i++;
                    continue;
                }
                item.bike = node.Value.bike;
                bool[] tmp_has_winner = new bool[3];
                for (int n = 0; n < 3; n++)
                {
                    if (has_winner[n] && winner_id[n] == item.bike.bikeID)
                    {
                        tmp_has_winner[n] = true;
                    }
                }
                if (item.bike == bike)
                {
                    item.SetStyle(true, tmp_has_winner[0], tmp_has_winner[1], tmp_has_winner[2]);
                }
                else
                {
                    item.SetStyle(false, tmp_has_winner[0], tmp_has_winner[1], tmp_has_winner[2]);
                }

                item.gameObject.SetActive(true);

                if (skip_pri && node.Value.bike == manager.GetPlayer())
                    item.gameObject.SetActive(false);
            }

            // Items after the focus rider's entry are flagged as behind, which sets how SetItem
            // draws them.
            bool behind_tar = false;
            foreach (var item in items)
            {
                item.SetItem(behind_tar, this.bike);
                if (item.bike == bike)
                {
                    behind_tar = true;
                }
            }

        }
    }

    #endregion



    #region public function
    /// <summary>
    /// Minutes wrap every hour, so 3725 s gives "02:05".
    /// </summary>
    public static string SecondToMinuteSecondString(float second)   //秒数转换为分钟和秒
    {
        int sec = (int)second;
        // Whole hours are dropped first and then integer division gives the minutes, so the float
        // only ever holds a whole number.
        float min = ((sec % 3600) / 60);
        float sec_show = ((sec % 3600) % 60);
        return min.ToString("00") + ":" + sec_show.ToString("00");
    }

    /// <summary>
    /// 3725 s gives "01:02:05". Fractional seconds are truncated.
    /// </summary>
    public static string SecondToTimeString(float second)   //秒数转换为小时分钟秒
    {
        int sec = (int)second;
        // Hours have no cap. The 00 format only pads, so 100 hours prints as 100.
        float hour = (sec / 3600);
        float min = ((sec % 3600) / 60);
        float sec_show = ((sec % 3600) % 60);
        return hour.ToString("00") + ":" + min.ToString("00") + ":" + sec_show.ToString("00");
    }

    /// <summary>
    /// 3725 s gives "1h 02min". The seconds are worked out but not used.
    /// </summary>
    public static string SecondToTimeDetailString(float second)   //秒数转换为小时分钟
    {
        int sec = (int)second;
        float hour = (sec / 3600);
        float min = ((sec % 3600) / 60);
        float sec_show = ((sec % 3600) % 60);
        return hour.ToString("0") + "h " + min.ToString("00") + "min";
    }

    /// <summary>
    /// 65.37 s gives "01:05.37". The hundredths come from the fractional part.
    /// </summary>
    public static string SecondToMinTimeString(float second)   //秒数转换为分钟秒和毫秒（百分秒）
    {

        int sec = (int)second;
        float min = ((sec % 3600) / 60);
        float sec_show = ((sec % 3600) % 60);
        // The fraction is scaled to hundredths before formatting. For 65.37, the 0.37 left over
        // becomes 37.
        return min.ToString("00") + ":" + sec_show.ToString("00") + "." + ((second - sec) * 100).ToString("00");
    }

    /// <summary>
    /// The whole seconds are printed without wrapping, so 65.37 s gives "65.37".
    /// </summary>
    public static string SecondToMin00TimeString(float second)   //秒数转换为秒和毫秒（百分秒）
    {


        int sec = (int)second;
        float sec_show = ((sec % 3600) % 60);
        // The 00 format pads single digits, so 5.2 s gives "05.20".
        return sec.ToString("00") + "." + ((second - sec) * 100).ToString("00");
    }

    /// <summary>
    /// Loads the pause menu content from BikeManager and then opens the tabbed menu.
    /// </summary>
    public void PauseGame()
    {
        PauseMenu.SetAllContent(BikeManager.manager);
        pauseTabs.ShowMenu();
    }

    /// <summary>
    /// Tutorial mode never changes the menu corner, matching how Start hid it.
    /// </summary>
    public void HideMenuButton()
    {
        if (!GameController.manager.inTutorialMode && leftDown.activeSelf)
            leftDown.SetActive(false);
    }

    public void ShowMenuButton()
    {
        if (!GameController.manager.inTutorialMode && !leftDown.activeSelf)
            leftDown.SetActive(true);
    }

    /// <summary>
    /// Switches from the training layout to the free-ride layout by showing StageRank and the
    /// minimap. leftPanel is not changed here.
    /// </summary>
    public void FromTrainUIToNormalUI()
    {
        CanvasGroup cg = StageRank.GetComponent<CanvasGroup>();
        cg.alpha = 1;
        cg.interactable = true;
        cg.blocksRaycasts = true;

        TrainingManUI.SetActive(false);

        MiniMap.SetActive(true);
    }
    /// <summary>
    /// Hides the pause menu and gives riding input back, which resumes the ride.
    /// </summary>
    public void ContinueGameAndShowButton()
    {
        this.pauseTabs.HideMenu();
        GameController.manager.disableRidingInput = false;
    }
    #endregion

    /*killed related , this is part of core logic*/
    #region kill related
    //this is called for entering will-be-killed routine
    [HideInInspector]
    public bool canBeKilled = false;
    /// <summary>
    /// True from the first delayed quit until BackFromDead or WillDead runs. While it is set,
    /// BackToUserCenter ends by quitting, not by loading a scene.
    /// </summary>
    bool duringKilling = false;
    void EnterWillBeKilledRoutine()
    {
        canBeKilled = false;
    }

    /// <summary>
    /// Clears both flags, so the next OnApplicationQuit starts the exit flow from the beginning.
    /// </summary>
    void BackFromDead()
    {
        duringKilling = false;
        canBeKilled = false;
    }

    /// <summary>
    /// This is the end of the delayed-quit routine. canBeKilled is set before Application.Quit so
    /// that the OnApplicationQuit it triggers does not cancel the quit again.
    /// </summary>
    void WillDead()
    {
        canBeKilled = true;
        duringKilling = false;
        Application.Quit();
    }

    /// <summary>
    /// Returns true while the exit flow has not reached its end. Observe mode, a disconnected
    /// network, or canBeKilled being set each let the quit go ahead straight away.
    /// </summary>
    public bool ShouldDelayApplicationQuit()
    {
        if (GameController.manager.isInObserveMode)
            return false;
        if (NetworkController.manager.status == ConnectionStatus.OffLine)
        {
            return false;
        }
        if (canBeKilled)
        {
            return false;
        }
        else
        {
            //退出流程未到终点
            return true;
        }
    }

    /// <summary>
    /// After this, the next application quit goes through without the upload dialogs.
    /// </summary>
    public void KilledDueToNetWorkBad()
    {
        canBeKilled = true;
    }

    /// <summary>
    /// Quitting the application is held back until the exit flow has finished. The quit is
    /// cancelled, the device info is sent, and QuitGame is run once. duringKilling keeps a second
    /// quit request from starting the flow again.
    /// </summary>
    private void OnApplicationQuit()
    {
        if (ShouldDelayApplicationQuit())
        {
            Application.CancelQuit();
            EnterWillBeKilledRoutine();
            if (!duringKilling)
            {
                duringKilling = true;
                // The device info is sent before the quit dialogs appear.
                BikeManager.manager.__SendDeviceInfo();
                QuitGame();
            }
        }
    }
    #endregion
    /// <summary>
    /// Opens the pause menu and then switches on its device panel.
    /// </summary>
    public void ShowPauseMenuDevice()
    {
        this.PauseGame();
        this.pauseTabs.deviceControl.gameObject.SetActive(true);
    }

    #region 计算FTP代码
    /// <summary>
    /// The number of power zones is set by these ratio thresholds, and colors needs at least 7
    /// entries. For example, 0.95 of FTP falls in zone 3.
    /// </summary>
    Color GetFTPColor(float r)
    {
        // The thresholds are strict, so exactly 1.06 falls into colors[3]. A ratio of 1.3 picks
        // colors[5].
        if (r > 1.51f)
            return colors[6];
        if (r > 1.21f)
            return colors[5];
        if (r > 1.06f)
            return colors[4];
        if (r > 0.91f)
            return colors[3];
        if (r > 0.76f)
            return colors[2];
        if (r > 0.56f)
            return colors[1];
        return colors[0];
    }
    #endregion

    #region 计算心率代码
    /// <summary>
    /// There are heart-rate zones for ratios up to 0.91 and above, using colors[0] to colors[5].
    /// </summary>
    Color GetHeartRateColor(float r)
    {
        // The comparisons are strict, so exactly 0.81 falls into colors[3]. A ratio of 0.9, for
        // example 162 bpm at age 40, picks colors[4].
        if (r > 0.91f)
            return colors[5];
        if (r > 0.81f)
            return colors[4];
        if (r > 0.71f)
            return colors[3];
        if (r > 0.61f)
            return colors[2];
        if (r > 0.51f)
            return colors[1];
        return colors[0];
    }

    /// <summary>
    /// Age 40 gives 180. An age of 220 gives 0, and the float division in Update then gives
    /// infinity or NaN.
    /// </summary>
    int GetStandardHeartRate(int age)
    {
        return 220 - age;
    }
    #endregion
}
