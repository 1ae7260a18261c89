/*
 * Fills a post-training summary panel with the player's avatar, level, nickname, selected workout,
 * intensity factor, TSS and total riding time, all read from shared game managers when SetContent
 * is called. Its button swaps this panel for the riding-data panel.
 */
using UnityEngine;
using UnityEngine.UI;
using DataDecrypt;
using Utils;

public class TrainingResultUI : MonoBehaviour {
    public Button checkBtn;
    public Image iconImg;
    public Text nameText;
    public Text lvText;
    public Text workoutName;
    public Text timeText,tssText,ifText;
    public GameObject ftpUpdateGo;

    void Start() {
        // Clicking shows the riding-data panel's CanvasGroup, hides this one, retitles the header
        // and reveals the back button.
        checkBtn.onClick.AddListener(delegate () {
            Util.SetCanvasGroupState(true, GameUIControl.instance.playerResultUI.playerResultDataUI.GetComponent<CanvasGroup>());
            Util.SetCanvasGroupState(false, this.GetComponent<CanvasGroup>());
            GameUIControl.instance.playerResultUI.topNameText.text = I18N.manager.GetText("RidingData");
            GameUIControl.instance.playerResultUI.backBtn.gameObject.SetActiveFast(true);
        });
    }
    public void SetContent() {
        GameUIControl.instance.playerResultUI.topNameText.text = I18N.manager.GetText("BLS_224");
        iconImg.sprite = GameController.manager.equipMan.GetResourceByIdDirect(GameController.manager.userInfo.avatar).theIcon;
        lvText.text = "LV"+GameController.manager.memberShipInfo.GetLevel(GameController.manager.memberShipInfo.experience);
        nameText.text = GameController.manager.userInfo.nickname;
        workoutName.text = GameController.manager.trainingMan.selectedWorkout.name;

        float np = BikeManager.manager.statsData.NP;
        // Intensity factor is normalized power over FTP; NP 180 and FTP 200 give 0.90, shown as
        // "0.90". Being float division, an FTP of zero yields infinity or NaN rather than
        // throwing.
        float ifValue = (float)np / GameController.manager.userInfo.FTP;
        float tss = GameController.manager.recordUploadMan.ridingRecord.TSS;
        ifText.text = ifValue.ToString("0.00");
        tssText.text = tss.ToString("0.0");
        // The cast truncates fractional seconds before formatting.
        timeText.text = Util.SecondToStirngWithFormat((int)GameUIControl.instance.totalRidingTime, "h:m:s");

    }

}
