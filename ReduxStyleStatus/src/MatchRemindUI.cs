/*
 * Shows a countdown reminder for an upcoming event as a centered prompt that the user can collapse
 * to a left-side tip. SetContent stores the event and resets the view to the prompt. Update then
 * recomputes the time left every frame from the server clock and hides the whole object once it
 * reaches zero. Both join buttons close riding settings and record the event id and a Match
 * back-anchor on GameController.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class MatchRemindUI : MonoBehaviour
{

    public GameObject middleObj;
    public Text remindText;
    public Button joinBtn;
    public Button afterBtn;
    public GameObject leftTipObj;

    public Text eventNameText;
    public Text timeText;
    public Button leftJoinBtn;
    RemindEventInfo info;
    public void SetContent(RemindEventInfo _info)
    {
        info = _info;
        InitUI();              

    }

    void Start()
    {
        joinBtn.onClick.AddListener(() =>
        {
            GameUIControl.instance.ridingSettingUI.exitBtn.onClick.Invoke();
            GameController.manager.enterEid = info.RemindEventID;
            Debug.Log("info.RemindEventID : " + info.RemindEventID);
            GameController.manager.backAnchorInfo = new BackAnchorInfo(MatchType.Match);
            GameController.manager.backAnchorInfo.AddId(info.RemindEventID.ToString());
        });
        leftJoinBtn.onClick.AddListener(() =>
        {
            GameUIControl.instance.ridingSettingUI.exitBtn.onClick.Invoke();
            GameController.manager.enterEid = info.RemindEventID;
            Debug.Log("info.RemindEventID : " + info.RemindEventID);
            GameController.manager.backAnchorInfo = new BackAnchorInfo(MatchType.Match);
            GameController.manager.backAnchorInfo.AddId(info.RemindEventID.ToString());
        });

        afterBtn.onClick.AddListener(() =>
        {
            middleObj.gameObject.SetActive(false);
            leftTipObj.gameObject.SetActive(true);
        });
    }

    void Update()
    {
        // remindEventTime is scaled by 1000 to match the server time, so the result is in
        // milliseconds. It is divided by 1000 for the m:s display.
        var time = info.remindEventTime * 1000 - NetworkController.manager.GetServerTime(Time.fixedTime);
        timeText.text = I18N.manager.GetText("BLS_804") + Utils.Util.SecondToStirngWithFormat(time / 1000f, "m:s");
        // Update reads info every frame, so SetContent must run before this object is active.
        gameObject.SetActive(time > 0 ? true : false);
    }

    void InitUI()
    {
        gameObject.SetActiveFast(true);
        middleObj.SetActiveFast(true);
        leftTipObj.SetActiveFast(false);

        remindText.text = string.Format(I18N.manager.GetText("BLS_803"), info.remindEventName);
        eventNameText.text = info.remindEventName;
    }
}
