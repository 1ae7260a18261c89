/*
 * Runs the in-ride toolbar. Start wires each button to a camera, direction, device, training or
 * settings action. Each frame, Update shows, enables and relabels the buttons from the match type
 * and from shared GameController, BikeManager and GameUIControl state. Quitting goes through one
 * confirm method per match type, chosen by the exit button, QuitGame or QuitCall. Each confirm
 * method shows one of two dialogs, depending on whether the player's accumulated distance is above
 * 500. Above it, confirming uploads a record and opens the result screen; otherwise, confirming
 * finishes the FIT file, clears the ST file and exits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ANT;
using SuperReplay;
using Bag;
using Fit;
using Utils;

public class RidingSettingUI : MonoBehaviour
{

    /// <summary>
    /// In a road challenge, only the first turn-around request asks for confirmation; this flag
    /// records whether that has happened yet.
    /// </summary>
    private bool firstRevertDir = true;

    public Button deviceBtn;

    public Button exitBtn;

    public Button powerSwitchBtn;

    public Button showPowerChartBtn;

    public Button powerUpBtn;

    public Button powerDownBtn;

    public Button changeViewBtn;

    public Button turnBackBtn;

    public Image trainingSwitchImg;

    public Image trainingChartImg;

    public Sprite[] powerSwitchSprites;

    public Button settingBtn;

    public Button menuBtn;

    public Sprite[] menuSps;

    public GridLayoutGroup grid;

    public SystemSettingUI systemSettingUI;

    public RouteChanger routeChanger;

    void Start()
    {
        changeViewBtn.onClick.AddListener(() => {
            // The camera switcher advances its own camera, and Update relabels this button with
            // the new index.
            BikeManager.manager.__cameraSwitcher.UpdateCamera();
        });

        turnBackBtn.onClick.AddListener(() => {

            // Turning around is ignored while the player's speed is approximately zero.
            if (Mathf.Approximately(BikeManager.manager.GetPlayer().Speed, 0))
            {
                return;
            }
            if(GameController.manager.CurMatchType == MatchType.RoadChallenge && firstRevertDir)
            {
                GameController.manager.infoConfirmAlert.ShowWithText(string.Format(I18N.manager.GetText("BLS_835"), GameController.manager.exerInfo.name),
                    () =>
                    {
                        GameUIControl.instance.nearByUI.nearByBtn.onClick.Invoke();
                        BikeManager.manager.TurnAround();
                    }, () =>
                    {

                    }, I18N.manager.GetText("ChangeDir"), I18N.manager.GetText("Cancel"), -1, false);
                // The flag clears as soon as the dialog opens, whatever the player chooses, so the
                // next press turns around without asking.
                firstRevertDir = false;
                return;
            }
            // The nearby panel's button is clicked before TurnAround, both here and in the
            // confirmed path.
            GameUIControl.instance.nearByUI.nearByBtn.onClick.Invoke();
            BikeManager.manager.TurnAround();


        });

        // Free riding uses the road challenge quit flow. The other listed match types have their
        // own confirm method, and unlisted types do nothing.
        exitBtn.onClick.AddListener(() => {
            if(GameController.manager.CurMatchType == MatchType.RoadChallenge || GameController.manager.CurMatchType == MatchType.FreeRiding)
            {
                RoadChallengeQuitConfirm();
            }
            else if(GameController.manager.CurMatchType == MatchType.Competition)
            {
                CompetitionQuitConfirm();
            }
            else if (GameController.manager.CurMatchType == MatchType.Workout)
            {
                WorkoutQuitConfirm();
            }
            else if(GameController.manager.CurMatchType == MatchType.TeamWorkout)
            {
                TeamWorkOutQuitConfirm();
            }
            else if(GameController.manager.CurMatchType == MatchType.Match)
            {
                MatchQuitConfirm();
            }
        });

        deviceBtn.onClick.AddListener(() => {

            GameUIControl.instance.ResizeCanvasScaler(false);
            GameUIControl.instance.deviceUI.gameObject.SetActive(true);
        });

        powerSwitchBtn.onClick.AddListener(() => {
            // Flipping ergOn is reflected in trainingSwitchImg on the next Update.
            GameController.manager.ergOn = !GameController.manager.ergOn;
        });

        // Each press moves the training multiplier by 0.01. Update disables these buttons when the
        // value is approximately 1.3 or 0.7.
        powerUpBtn.onClick.AddListener(() => {
            GameController.manager.trainingMan.MultiParam += 0.01f;
        });
        powerDownBtn.onClick.AddListener(() => {
            GameController.manager.trainingMan.MultiParam -= 0.01f;
        });

        showPowerChartBtn.onClick.AddListener(() => {
            GameUIControl.instance.trainingUI.showChart = !GameUIControl.instance.trainingUI.showChart;
        });

        settingBtn.onClick.AddListener(() => {
            GameUIControl.instance.systemSettingUI.gameObject.SetActiveFast(true);
        });

        // The sprite is picked from the state before the toggle: an open menu switches to
        // menuSps[0] as it closes, and a closed one switches to menuSps[1] as it opens. Resize
        // then recounts the visible buttons.
        menuBtn.onClick.AddListener(() => {
            if (grid.gameObject.activeInHierarchy)
            {
                menuBtn.GetComponent<Image>().sprite = menuSps[0];
            }
            else
            {
                menuBtn.GetComponent<Image>().sprite = menuSps[1];
            }
            grid.gameObject.SetActive(!grid.gameObject.activeInHierarchy);
            StartCoroutine(Resize());
        });
        // In competition rides, the toolbar is moved up by 100 units.
        if(GameController.manager.CurMatchType == MatchType.Competition)
        {
            transform.position = new Vector2(transform.position.x, transform.position.y + 100);
        }
        StartCoroutine(Resize());
    }

    // Update is called once per frame
    void Update()
    {
        // Visibility follows routeChanger.CanRevertDirection() every frame, so the button hides
        // whenever reversing is not allowed.
        turnBackBtn.gameObject.SetActiveFast(routeChanger.CanRevertDirection());

        // Both toggle images use powerSwitchSprites[0] for on and powerSwitchSprites[1] for off.
        trainingSwitchImg.sprite = GameController.manager.ergOn ? powerSwitchSprites[0] : powerSwitchSprites[1];

        trainingChartImg.sprite = GameUIControl.instance.trainingUI.showChart ? powerSwitchSprites[0] : powerSwitchSprites[1];
        // The four training controls appear only in Workout and TeamWorkout.
        powerUpBtn.gameObject.SetActiveFast(GameController.manager.CurMatchType == MatchType.Workout || GameController.manager.CurMatchType == MatchType.TeamWorkout);
        powerDownBtn.gameObject.SetActiveFast(GameController.manager.CurMatchType == MatchType.Workout || GameController.manager.CurMatchType == MatchType.TeamWorkout);
        powerSwitchBtn.gameObject.SetActiveFast(GameController.manager.CurMatchType == MatchType.Workout || GameController.manager.CurMatchType == MatchType.TeamWorkout);
        showPowerChartBtn.gameObject.SetActiveFast(GameController.manager.CurMatchType == MatchType.Workout || GameController.manager.CurMatchType == MatchType.TeamWorkout);
        powerUpBtn.interactable = !Mathf.Approximately(GameController.manager.trainingMan.MultiParam, 1.3f);
        powerDownBtn.interactable = !Mathf.Approximately(GameController.manager.trainingMan.MultiParam, 0.7f);


        // The camera index is zero-based, so camera 0 is labelled "1".
        changeViewBtn.GetComponentInChildren<Text>().text = (BikeManager.manager.__cameraSwitcher.curCamera + 1).ToString();
    }


    /// <summary>
    /// A public quit entry that dispatches through GameUIControl.instance.ridingSettingUI. Like the
    /// exit button, it sends FreeRiding to the road challenge flow; match types without a case do
    /// nothing.
    /// </summary>
    public void QuitGame()
    {
        switch (GameController.manager.CurMatchType)
        {
            case (MatchType.FreeRiding):
                GameUIControl.instance.ridingSettingUI.RoadChallengeQuitConfirm();
                break;
            case (MatchType.Workout):
                GameUIControl.instance.ridingSettingUI.WorkoutQuitConfirm();
                break;
            case (MatchType.RoadChallenge):
                GameUIControl.instance.ridingSettingUI.RoadChallengeQuitConfirm();
                break;
            case (MatchType.Competition):
                GameUIControl.instance.ridingSettingUI.CompetitionQuitConfirm();
                break;
            case (MatchType.Match):
                GameUIControl.instance.ridingSettingUI.MatchQuitConfirm();
                break;
            case (MatchType.TeamWorkout):
                GameUIControl.instance.ridingSettingUI.TeamWorkOutQuitConfirm();
                break;

        }
    }

    /// <summary>
    /// Waits until the end of the frame so that buttons toggled this frame have settled. It then
    /// sets the grid's constraint count to the number of active Buttons under it, capped at 4: six
    /// visible buttons give 4, and three give 3.
    /// </summary>
    IEnumerator Resize()
    {

        yield return new WaitForEndOfFrame();
        grid.constraintCount = Mathf.Clamp(grid.transform.GetComponentsInChildren<Button>().Length, 0, 4);
    }
    /// <summary>
    /// Works like QuitGame, except that FreeRiding goes to WorkoutQuitConfirm.
    /// </summary>
    public void QuitCall()
    {
        switch(GameController.manager.CurMatchType)
        {
            case (MatchType.FreeRiding):
                GameUIControl.instance.ridingSettingUI.WorkoutQuitConfirm();
                break;
            case (MatchType.Workout):
                GameUIControl.instance.ridingSettingUI.WorkoutQuitConfirm();
                break;
            case (MatchType.RoadChallenge):
                GameUIControl.instance.ridingSettingUI.RoadChallengeQuitConfirm();
                break;
            case (MatchType.Competition):
                GameUIControl.instance.ridingSettingUI.CompetitionQuitConfirm();
                break;
            case (MatchType.Match):
                GameUIControl.instance.ridingSettingUI.MatchQuitConfirm();
                break;
            case (MatchType.TeamWorkout):
                GameUIControl.instance.ridingSettingUI.TeamWorkOutQuitConfirm();
                break;
        }
    }

    /// <summary>
    /// Total riding time is the server time minus startRidingTime, divided by 1000, plus
    /// stMan.lastRacingTime. For example, a difference of 150000 and a last racing time of 30 give
    /// 180. Here it is stored before the dialog opens.
    /// </summary>
    public void RoadChallengeQuitConfirm()
    {
        GameUIControl.instance.totalRidingTime = (NetworkController.manager.GetServerTime(Time.fixedTime) - BikeManager.manager.startRidingTime) / 1000f + BikeManager.manager.stMan.lastRacingTime;
        // Above 500 accumulated distance, confirming uploads the road challenge, and the upload
        // callback hides the loading UI and shows the result. In both branches, the cancel
        // callback does nothing.
        if(BikeManager.manager.GetPlayer().AccumulateDistance > 500)
        {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_213"), () =>{

                GameController.manager.recordUploadMan.UploadRoadChallenge(() =>
                {
                    GameController.manager.loadingUI.Hide();
                    GameUIControl.instance.playerResultUI.ShowResult();
                });
            },()=>{ }, I18N.manager.GetText("Quit"), I18N.manager.GetText("ContinueGame"));
        }
        else
        {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_214"), () =>
            {
                // The FIT file is finished before the ST file is cleared and the game exits, and
                // this branch makes no upload call.
                BikeManager.manager.FinishFitWritting();
                LanveviaSTManager.ClearSTFile(BikeManager.manager.stMan.fullName);
                Util.ExitGame();
            }, () => { }, I18N.manager.GetText("Quit"), I18N.manager.GetText("ContinueGame"));

        }
    }

    /// <summary>
    /// Works like the road challenge flow, but both branches set ReloadCid to compeCid. The upload
    /// branch also finishes the FIT file and locks the player's speed before uploading the
    /// competition.
    /// </summary>
    public void CompetitionQuitConfirm()
    {
        GameUIControl.instance.totalRidingTime = (NetworkController.manager.GetServerTime(Time.fixedTime) - BikeManager.manager.startRidingTime) / 1000f + BikeManager.manager.stMan.lastRacingTime;
        if (BikeManager.manager.GetPlayer().AccumulateDistance > 500)
        {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_213"), () => {
                BikeManager.manager.FinishFitWritting();
                GameController.manager.ReloadCid = GameController.manager.compeCid;
                BikeManager.manager.GetPlayer().LockSpeed();
                GameController.manager.recordUploadMan.UploadCompetition(() =>
                {
                    GameController.manager.loadingUI.Hide();
                    GameUIControl.instance.playerResultUI.ShowResult();
                });
            }, () => { }, I18N.manager.GetText("Quit"), I18N.manager.GetText("ContinueGame"));
        }
        else
        {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_214"), () =>
            {
                GameController.manager.ReloadCid = GameController.manager.compeCid;
                BikeManager.manager.FinishFitWritting();
                LanveviaSTManager.ClearSTFile(BikeManager.manager.stMan.fullName);
                Util.ExitGame();
            }, () => { }, I18N.manager.GetText("Quit"), I18N.manager.GetText("ContinueGame"));

        }
    }

    /// <summary>
    /// Here the riding time is computed inside the confirm callback, so it includes the time the
    /// dialog stayed open. Confirming then finishes the FIT file, locks the speed and uploads a
    /// common record, with null as the second callback.
    /// </summary>
    public void WorkoutQuitConfirm()
    {

        if (BikeManager.manager.GetPlayer().AccumulateDistance > 500)
        {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_213"), () =>{
                GameUIControl.instance.totalRidingTime = (NetworkController.manager.GetServerTime(Time.fixedTime) - BikeManager.manager.startRidingTime) / 1000f + BikeManager.manager.stMan.lastRacingTime;
                BikeManager.manager.FinishFitWritting();
                BikeManager.manager.GetPlayer().LockSpeed();
                GameController.manager.recordUploadMan.UploadCommonRecord(() =>
                {
                    GameController.manager.loadingUI.Hide();
                    GameUIControl.instance.playerResultUI.ShowResult();
                }, null);
                
            }, () => { }, I18N.manager.GetText("Quit"), I18N.manager.GetText("ContinueGame"));
        }
        else
        {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_214"), () => {
                BikeManager.manager.FinishFitWritting();
                LanveviaSTManager.ClearSTFile(BikeManager.manager.stMan.fullName);
                Util.ExitGame();
            }, () => { }, I18N.manager.GetText("Quit"), I18N.manager.GetText("ContinueGame"));

        }
    }

    /// <summary>
    /// Follows the same flow as WorkoutQuitConfirm, uploading a common record for team workouts.
    /// </summary>
    public void TeamWorkOutQuitConfirm()
    {
        if (BikeManager.manager.GetPlayer().AccumulateDistance > 500)
        {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_213"), () => {
                GameUIControl.instance.totalRidingTime = (NetworkController.manager.GetServerTime(Time.fixedTime) - BikeManager.manager.startRidingTime) / 1000f + BikeManager.manager.stMan.lastRacingTime;
                BikeManager.manager.FinishFitWritting();
                BikeManager.manager.GetPlayer().LockSpeed();
                GameController.manager.recordUploadMan.UploadCommonRecord(() =>
                {
                    GameController.manager.loadingUI.Hide();
                    GameUIControl.instance.playerResultUI.ShowResult();
                }, null);

            }, () => { }, I18N.manager.GetText("Quit"), I18N.manager.GetText("ContinueGame"));
        }
        else
        {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_214"), () => {
                BikeManager.manager.FinishFitWritting();
                LanveviaSTManager.ClearSTFile(BikeManager.manager.stMan.fullName);
                Util.ExitGame();
            }, () => { }, I18N.manager.GetText("Quit"), I18N.manager.GetText("ContinueGame"));

        }
    }

    /// <summary>
    /// The upload branch here locks the speed and uploads without calling FinishFitWritting. The
    /// short-ride branch still finishes the FIT file before clearing the ST file and exiting.
    /// </summary>
    public void MatchQuitConfirm()
    {
        if (BikeManager.manager.GetPlayer().AccumulateDistance > 500)
        {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_213"), () => {
                GameUIControl.instance.totalRidingTime = (NetworkController.manager.GetServerTime(Time.fixedTime) - BikeManager.manager.startRidingTime) / 1000f + BikeManager.manager.stMan.lastRacingTime;
                BikeManager.manager.GetPlayer().LockSpeed();
                GameController.manager.recordUploadMan.UploadCommonRecord(() =>
                {
                    GameController.manager.loadingUI.Hide();
                    GameUIControl.instance.playerResultUI.ShowResult();
                }, null);

            }, () => { }, I18N.manager.GetText("Quit"), I18N.manager.GetText("ContinueGame"));
        }
        else
        {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_214"), () => {
                BikeManager.manager.FinishFitWritting();
                LanveviaSTManager.ClearSTFile(BikeManager.manager.stMan.fullName);
                Util.ExitGame();
            }, () => { }, I18N.manager.GetText("Quit"), I18N.manager.GetText("ContinueGame"));

        }
    }


}
