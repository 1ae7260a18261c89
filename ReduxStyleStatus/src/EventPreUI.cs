/*
 * Shows the pre-start panel for the selected event. OnEnable fills in static details and switches
 * labels between match events and other event types. Update counts down to the event start in
 * server time and hides the panel when it reaches zero. A one-second coroutine refreshes the
 * enrolled count from nearby-rider data when it is available.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Utils;
using System.Collections;

public class EventPreUI : MonoBehaviour
{
    public Text countdownText;

    public Text nameText;
    public Text publisherText;
    public Text commonValueText1;
    public Text commonValueText2;
    public Text commonValueText3;
    public Text commonValueText4;
    public Text commonText1;
    public Text commonText2;
    public Text commonText3;

    /// <summary>
    /// Holds the server time in milliseconds when the panel was enabled. Update uses it to tell
    /// whether the panel was open before the start.
    /// </summary>
    private long enterTime;

    private void OnEnable()
    {
        EventInfo selectInfo = GameController.manager.eventManager.selectedInfo;
        nameText.text = selectInfo.name;
        publisherText.text = selectInfo.creator;
        // selectInfo.time divided by 60, labeled as minutes.
        commonValueText2.text = (selectInfo.time / 60).ToString() + "min";
        commonValueText4.text = selectInfo.enrolledNum.ToString("0");

        if (selectInfo.type == "match")
        {
            commonText1.text = I18N.manager.GetText("BLS_188");
            commonText2.text = I18N.manager.GetText("ClosingTime");
            commonText3.text = I18N.manager.GetText("TotalAscend");

            // Values under 1000 are shown in meters, and larger ones in km, both with one decimal.
            // For example, 850 becomes "850.0m" and 12345 becomes "12.3km".
            commonValueText1.text = selectInfo.matchInfo.distance < 1000f ? selectInfo.matchInfo.distance.ToString("0.0") + "m" : (selectInfo.matchInfo.distance / 1000f).ToString("0.0") + "km";
            commonValueText3.text = selectInfo.matchInfo.elevation < 1000f ? selectInfo.matchInfo.elevation.ToString("0.0") + "m" : (selectInfo.matchInfo.elevation / 1000f).ToString("0.0") + "km";

        }
        else
        {
            commonText1.text = I18N.manager.GetText("Difficulty");
            commonText2.text = I18N.manager.GetText("BLS_192");
            commonText3.text = I18N.manager.GetText("BLS_193");
            commonValueText1.text = Util.GetDifficulty(selectInfo.regimentInfo.difficulty);
            commonValueText3.text = selectInfo.regimentInfo.type;
        }

        // The coroutine is stopped by name before it is started, so enabling the panel again never
        // leaves two refresh loops running.
        StopCoroutine("UpdateEnrollNum");
        StartCoroutine("UpdateEnrollNum");

        enterTime = NetworkController.manager.GetServerTime(Time.fixedTime);

    }
    void Update()
    {
        // startTime is multiplied by 1000 to match the millisecond server clock. For example, a
        // start 90,000 ms away shows 1:30.
        var temp = GameController.manager.eventManager.selectedInfo.startTime * 1000L - NetworkController.manager.GetServerTime(Time.fixedTime);

        countdownText.text = Util.SecondToStirngWithFormat(temp / 1000.0f, "m:s");
        var isOut = temp <= 0;
        gameObject.SetActiveFast(!isOut);
        // On the frame the countdown hits zero, the panel hides itself. The training data is
        // emptied only if the panel was entered before the start time, so opening it after the
        // start just hides it.
        if (isOut && enterTime < GameController.manager.eventManager.selectedInfo.startTime * 1000L)
        {
            GameUIControl.instance.trainingUI.EmptyData();
        }
    }

    IEnumerator UpdateEnrollNum()
    {
        while (true)
        {
            // Real-time waits keep the refresh at one second even if Time.timeScale changes.
            yield return new WaitForSecondsRealtime(1.0f);
            if (BikeManager.manager.nearByDatas != null)
            {
                if (GameUIControl.instance.nearByUI.selfSymbolInited)
                {
                    var data = BikeManager.manager.nearByDatas;
                    int enrollnum = 0;
                    // The count is the number of nearby positions whose symbol equals the player's
                    // own symbol, once that symbol is initialized.
                    for (int i = 0; i < data.positions.Count; i++)
                    {
                        if (data.positions[i].symbol == GameUIControl.instance.nearByUI.selfSymbol)
                        {
                            enrollnum++;
                        }
                    }
                    commonValueText4.text = enrollnum.ToString("0");
                }
                else
                {
                    // Until the self symbol is known, or when there is no nearby data, the
                    // server's enrolledNum is shown.
                    commonValueText4.text = GameController.manager.eventManager.selectedInfo.enrolledNum.ToString("0");
                }
            }
            else
            {
                commonValueText4.text = GameController.manager.eventManager.selectedInfo.enrolledNum.ToString("0");
            }
        }

    }
}
