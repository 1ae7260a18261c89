/*
 * Drives a toggle for team training mode and keeps HomePageReducer's isTeamTrainingModeOn in step
 * with it. The mode can be on only for a user whose vid is above 0 and who created the current
 * team. __TrainingMode applies that rule on Start and on each later enable, the change listener
 * rejects other cases with an alert, and Update forces the toggle off every frame once membership
 * or team is lost. Update also hides the controls for non-creators and redraws the label, flag and
 * background from the status while isDirty is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using ReduxStyleStatus;

public class TeamTrainingModeToggle : UIComponent
{


    public Toggle toggle;

    public Image bg;
    public Text text;

    public Sprite normalSp;
    public Sprite actSp;
    public CanvasGroup[] cgs;
    public Image inTeamTrainingFlag;
    HomePageReducer reducer;
    Color norTextColor = Utils.Util.ColorFromString("#ececec");
	Color actTextColor = Utils.Util.ColorFromString("#000000");

	Color norBgColor = Utils.Util.ColorFromString("#484f5a");
	Color actBgColor = Utils.Util.ColorFromString("#ffd843");

    void __TrainingMode()
    {

        if (GameController.manager.memberShipInfo.vid > 0 && GameController.manager.teamMan.currentTeam != null && GameController.manager.teamMan.currentTeam.createrID == GameController.manager.userInfo.id )
        {
            reducer.SetTeamTrainingModeStatus(true);
            toggle.isOn = true;
        }
        else
        {
            reducer.SetTeamTrainingModeStatus(false);
            toggle.isOn = false;
        }
    }

    void OnEnable()
    {
        // On first activation OnEnable runs before Start has fetched the reducer; Start then calls
        // __TrainingMode itself.
        if (reducer == null) return;
        __TrainingMode();

    }
    
    void Start()
    {
     
        reducer = ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.HomePageReducer>();
        WatchForStatus(reducer.GetCurrentStatus());
        __TrainingMode();
        toggle.onValueChanged.AddListener((s) =>
        {
            // Setting isOn to false inside this listener raises onValueChanged again with false,
            // which lands in this branch and clears the status once more.
            if (!s)
            {
                toggle.isOn = false;
                reducer.SetTeamTrainingModeStatus(false);
                return ;
            }
                
            if (GameController.manager.memberShipInfo.vid <= 0)
            {
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("TeamTrainingModeVipDesc"),()=>
                {
                    Application.OpenURL("http://u.vendor.example/subscription");
                },null, I18N.manager.GetText("ActiveVip") ,"", 0, true, I18N.manager.GetText("tips"), true);
                toggle.isOn = false;
                reducer.SetTeamTrainingModeStatus(false);
                return ;
            }
            if (GameController.manager.teamMan.currentTeam == null)
            {
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("TeamTrainingModeNoTeamDesc"), () => { }, null, string.Empty, string.Empty, -1, false, string.Empty, true);
                toggle.isOn = false;
                reducer.SetTeamTrainingModeStatus(false);
                return ;
            }

            // A non-creator who switches the toggle on leaves the status unchanged.
            if (GameController.manager.teamMan.currentTeam != null && GameController.manager.teamMan.currentTeam.createrID == GameController.manager.userInfo.id )
            {
                 reducer.SetTeamTrainingModeStatus(s);
            }
               
        });
    }

    void Update()
    {

        if (GameController.manager.memberShipInfo.vid <= 0)
        {
            // Forcing isOn off here goes through the listener, which also clears the status.
            toggle.isOn = false;  
        }
        if (GameController.manager.teamMan.currentTeam == null)
        {
            toggle.isOn = false;
        }

        // Controls stay visible with no team; they are hidden only when the current team was
        // created by someone else.
        if (GameController.manager.teamMan.currentTeam != null && GameController.manager.teamMan.currentTeam.createrID != GameController.manager.userInfo.id)
        {
            foreach (CanvasGroup cg in cgs)
            {
                cg.interactable = false;
                cg.alpha = 0;
                cg.blocksRaycasts = false;
            }
        }
        else
        {
            foreach (CanvasGroup cg in cgs)
            {
                cg.interactable = true;
                cg.alpha = 1;
                cg.blocksRaycasts = true;
            }

        }


        // Only the visuals below wait for isDirty; the checks above run every frame.
        if (!isDirty) return;

        HomePageStatus current = reducer.GetCurrentStatus();

        if(current.isTeamTrainingModeOn)
        {

            text.color = actTextColor;
            text.text = I18N.manager.GetText("TeamTrainingModeCancel");
            inTeamTrainingFlag.gameObject.SetActiveFast(true);
            bg.sprite = actSp;
        }
        else {

            text.color = norTextColor;
            text.text = I18N.manager.GetText("TeamTrainingMode");
            inTeamTrainingFlag.gameObject.SetActiveFast(false);
            bg.sprite = normalSp;
        }
    }
}
