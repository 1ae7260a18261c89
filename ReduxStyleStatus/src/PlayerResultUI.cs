/*
 * Drives the end-of-ride panel. ShowResult sets the back-button label, then picks which sub-panel
 * to reveal from the match type and the upload manager's finish, rank, reason and limit values.
 * With isResult set, it also resizes the canvas scaler, makes the whole panel visible and runs the
 * FTP check, which can lead on to a heart-rate prompt. The continue button moves from the
 * competition result to the riding data, and the back button exits the game. ShowContent reports
 * whether the panel has been made visible.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// 骑手结果数据面板
/// </summary>
public class PlayerResultUI : MonoBehaviour
{
    public Button backBtn;
    public Button continueBtn;
    public RoadResultUI roadResultUI;
    public PlayerResultDataUI playerResultDataUI;
    public TrainingResultUI trainingResultUI;
    public CompResultUI compResultUI;
    public Text topNameText;
    public GameObject ftpUpdateGo;

    bool showContent;
    public bool ShowContent => showContent;

    // Start is called before the first frame update
    void Start()
    {
        // Reached from the competition result that DrawCompetitionResult shows; it swaps that
        // panel for the riding data, restores back and hides continue again.
        this.continueBtn.onClick.AddListener(delegate () {
            this.backBtn.gameObject.SetActiveFast(true);
            topNameText.text = I18N.manager.GetText("RidingData");
            Util.SetCanvasGroupState(true, playerResultDataUI.GetComponent<CanvasGroup>());
            Util.SetCanvasGroupState(false, compResultUI.GetComponent<CanvasGroup>());
            this.continueBtn.gameObject.SetActiveFast(false);
        });

        this.backBtn.onClick.AddListener(() =>
        {
            Util.ExitGame();
        });
    }

    void SetContentVisible()
    {
        Util.SetCanvasGroupState(true, GetComponent<CanvasGroup>());
        showContent = true;
    }

    public void ShowResult(bool isResult = false)
    {
        if (isResult)
        {
            GameUIControl.instance.ResizeCanvasScaler(false);
        }

        #region 按钮文字
        switch (GameController.manager.CurMatchType)
        {
            case MatchType.FreeRiding:
                this.backBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("Back");
                break;
            case MatchType.RoadChallenge:
                this.backBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("BLS_97");
                break;
            case MatchType.Competition:
                this.backBtn.GetComponentInChildren<Text>().text = GameController.manager.compLegInfo.routeType == RouteType.RT_Complex ? I18N.manager.GetText("BLS_98") : I18N.manager.GetText("BLS_99");
                break;
            case MatchType.Workout:
                this.backBtn.GetComponentInChildren<Text>().text = GameController.manager.trainingMan.isWorkoutInfoJoin ? I18N.manager.GetText("Back") : I18N.manager.GetText("BLS_100");
                break;
            case MatchType.Match:
            case MatchType.TeamWorkout:
                this.backBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("Back");
                break;
            default:
                break;
        }

        // A positive enterEid overrides whatever label the match type produced.
        if (GameController.manager.enterEid > 0)
        {
            this.backBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("Back");
        }
        #endregion

        // The FTP check runs before a sub-panel is chosen, and only when a real result is being
        // shown.
        if (isResult)
        {
            SetContentVisible();
            ShowFTPUpdate();
        }

        switch (GameController.manager.CurMatchType)
        {
            case MatchType.FreeRiding:
            case MatchType.RoadChallenge:
            case MatchType.Match:
                // A finished activity with a rank, or the result limit, shows the road result with
                // back hidden; otherwise the riding data is shown with back available. The data
                // panel is filled with the total riding time either way.
                if ((GameController.manager.recordUploadMan.activityFinish &&
                    GameController.manager.recordUploadMan.rank != -1) ||
                    (GameController.manager.recordUploadMan.ShowResultLimit))
                {
                    Util.SetCanvasGroupState(true, roadResultUI.GetComponent<CanvasGroup>());
                    roadResultUI.SetContent(GameController.manager.recordUploadMan.rank, GameController.manager.recordUploadMan.reason);
                    backBtn.gameObject.SetActive(false);
                }
                else
                {
                    Util.SetCanvasGroupState(true, playerResultDataUI.GetComponent<CanvasGroup>());
                    backBtn.gameObject.SetActive(true);
                }
                playerResultDataUI.InitResultDataUI(GameUIControl.instance.totalRidingTime.SecondToStirngWithFormat());
                break;
            case MatchType.Competition:
                // Trace: an unfinished activity goes to DrawCompetitionResult, which then shows
                // the riding data. A finished one with rank -1, reason 1 and no limit also goes
                // there but gets the competition result. Any other finished state shows the road
                // result.
                if (!GameController.manager.recordUploadMan.activityFinish)
                {
                    DrawCompetitionResult();
                }
                else
                {
                    if (GameController.manager.recordUploadMan.rank != -1 ||
                    GameController.manager.recordUploadMan.reason != 1 ||
                    GameController.manager.recordUploadMan.ShowResultLimit)
                    {
                        roadResultUI.SetContent(GameController.manager.recordUploadMan.rank, GameController.manager.recordUploadMan.reason);
                        Util.SetCanvasGroupState(true, roadResultUI.GetComponent<CanvasGroup>());
                    }
                    else
                    {
                        DrawCompetitionResult();
                    }
                }
                break;
            case MatchType.Workout:
            case MatchType.TeamWorkout:
                // Workouts always show the training result with back hidden, whatever the upload
                // state.
                playerResultDataUI.InitResultDataUI(GameUIControl.instance.totalRidingTime.SecondToStirngWithFormat());
                Util.SetCanvasGroupState(true, trainingResultUI.GetComponent<CanvasGroup>());
                this.backBtn.gameObject.SetActiveFast(false);
                this.trainingResultUI.SetContent();
                break;
            default:
                break;
        }
    }

    void ShowFTPUpdate()
    {

        // Used by both FTP sources below. An out-of-range value only gets an OK alert that hides
        // ftpUpdateGo. A valid value asks for confirmation: confirm, when not offline, sends the
        // new FTP and then offers the heart-rate update; cancel hides ftpUpdateGo and still offers
        // the heart-rate update.
        Util.IntParamFunction showFTPUpdate = ((ftp) =>
        {
            if (ftp < Util.minFTP || ftp > Util.maxFTP)
            {
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("UpdateFTPDescInvalid"), () =>
                {
                    ftpUpdateGo.SetActiveFast(false);
                }, null, I18N.manager.GetText("OK"),"",-1,false, "",true);
                return;
            }
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("UpdateFTPDesc00") + ftp + I18N.manager.GetText("UpdateFTPDesc01"), () =>
            {
                if (NetworkController.manager.status == ConnectionStatus.OffLine)
                {
                    GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_225"));
                    return;
                }
                sync_messages.UserAttrChange userAttrChange = sync_messages.UserAttrChange.AttrChangeFromPlayer(GameController.manager.userInfo);
                userAttrChange.FTP = ftp;
                NetworkController.manager.SendAttrInfo(userAttrChange);
                UpdateHeartRate(ftp);
            }, () =>
            {
                ftpUpdateGo.SetActiveFast(false);
                UpdateHeartRate(0);
            },I18N.manager.GetText("BLS_51"),I18N.manager.GetText("BLS_227"),-1,false,"",true);
            return;
        });

        int ftp;
        // For an FTP-test workout the value comes from the workout's id; zero means there is
        // nothing to propose, so the prompt object is hidden.
        if ((GameController.manager.CurMatchType == MatchType.TeamWorkout || GameController.manager.CurMatchType == MatchType.Workout) && GameController.manager.trainingMan.selectedWorkout.isFTP)
        {
            ftp = (int)Util.GetFTPById(GameController.manager.trainingMan.selectedWorkout.id);
            if (ftp == 0)
            {
                ftpUpdateGo.SetActiveFast(false);
                return;
            }
            showFTPUpdate(ftp);
            return;
        }
        // Otherwise 90 percent of the 8-minute average power is proposed, truncated to an integer.
        // It is offered only if it beats the stored FTP by at least 10: an average of 250 yields
        // about 225, which clears a stored FTP of 210 but not one of 220.
        ftp = BikeManager.manager.statsData.AvgPower8min > 0 ? (int)(BikeManager.manager.statsData.AvgPower8min * 0.9f) : 0;

        if (ftp >= GameController.manager.userInfo.FTP+10)
        {
            showFTPUpdate(ftp);
            return;
        }

        ftpUpdateGo.SetActiveFast(false);
    }

    void UpdateHeartRate(int ftp = 0)
    {
        // Only a Workout whose selected workout has this exact id can reach a heart-rate prompt; a
        // zero value from the lookup ends it quietly.
        if (GameController.manager.CurMatchType == MatchType.Workout && GameController.manager.trainingMan.selectedWorkout.id == 35285)
        {
            int heartRate = (int)Util.GetHeartRateById(GameController.manager.trainingMan.selectedWorkout.id);
            if (heartRate == 0)
            {
                return;
            }

            // Values outside minHeartRate to maxLTHR only get a warning; an in-range value is
            // offered as the new LTHR, sent with mhrMode 1 when confirmed and online.
            if (heartRate < Util.minHeartRate || heartRate > Util.maxLTHR)
            {
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("HeartRateTestWarning"), null, null, "", "",-1,false,"",true);
            }
            else
            {
                GameController.manager.infoConfirmAlert.ShowWithText(string.Format(I18N.manager.GetText("UpdateHeartRate"), heartRate), () =>
                {
                    if (NetworkController.manager.status == ConnectionStatus.OffLine)
                    {
                        GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_225"));
                        return;
                    }
                    sync_messages.UserAttrChange userAttrChange = sync_messages.UserAttrChange.AttrChangeFromPlayer(GameController.manager.userInfo);
                    userAttrChange.mhrMode = 1;
                    userAttrChange.LTHR = (uint)heartRate;
                    NetworkController.manager.SendAttrInfo(userAttrChange);
                }, () =>
                {
                }, I18N.manager.GetText("BLS_51"), I18N.manager.GetText("BLS_227"), -1, false, "", true);
            }
        }
    }

    /// <summary>
    /// 结算竞赛
    /// </summary>
    public void DrawCompetitionResult()
    {
        // A finished activity shows the competition result with continue and no back; otherwise
        // the riding data is shown with back. The data panel is filled in both cases, ready for
        // continue.
        if (GameController.manager.recordUploadMan.activityFinish)
        {
            continueBtn.gameObject.SetActiveFast(true);
            Util.SetCanvasGroupState(true, this.compResultUI.GetComponent<CanvasGroup>());
            this.compResultUI.InitUI();
            this.backBtn.gameObject.SetActive(false);
        }
        else
        {
            Util.SetCanvasGroupState(true, playerResultDataUI.GetComponent<CanvasGroup>());
            this.backBtn.gameObject.SetActive(true);
        }
        playerResultDataUI.InitResultDataUI(GameUIControl.instance.totalRidingTime.SecondToStirngWithFormat());
    }
}
