/*
 * Shows power-limit warnings and lock notices for the rider, using the shared limitChecker state
 * on BikeManager. It only acts in competition, road challenge and workout, or in a match that has
 * started. CheckLimit is called from outside; each call picks a panel state (locked, newly limited
 * or clear) and, separately, briefly shows a left-side tip whenever current power is over the
 * watts-per-kilogram cap times the user's weight. Two coroutines hide the warning after 10 seconds
 * and the power tip after 1 second. All three buttons open the same rider-level alert.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class LimitUI : MonoBehaviour
{
    public GameObject lockTips;
    public Text remainTimeText;
    public GameObject warningTips;
    public Text warnTopTipText;
    public GameObject limitLeftTips;

    public Button leftPowerWarningBtn;
    public Button PowerLimitBtn;
    public Button PowerLockBtn;

    void Start()
    {
        leftPowerWarningBtn.onClick.AddListener(() =>
        {
            GameController.manager.riderLevelAlert.showLevelAlert();
        });
        PowerLimitBtn.onClick.AddListener(() =>
        {
            GameController.manager.riderLevelAlert.showLevelAlert();
        });
        PowerLockBtn.onClick.AddListener(() =>
        {
            GameController.manager.riderLevelAlert.showLevelAlert();
        });
    }
    public void CheckLimit()
    {
        // Any other match type, or a Match whose activity has not started, returns here and leaves
        // every panel as it was.
        if (GameController.manager.CurMatchType != MatchType.Competition && GameController.manager.CurMatchType != MatchType.RoadChallenge
         && !(GameController.manager.CurMatchType == MatchType.Match && GameController.manager.activityCtrlMan.matchStart) && GameController.manager.CurMatchType != MatchType.Workout)
        {
            return;
        }
        if (BikeManager.manager.limitChecker.LockSelf)
        {
            lockTips.SetActiveFast(true);
            int time = BikeManager.manager.limitChecker.RemainLockTime;
            // Up to 60 the time is shown in one unit. Above that it becomes time/60+1, capped at
            // 10, in another unit. For example, 61 gives 2, 120 gives 3 and 900 gives min(16,10) =
            // 10.
            remainTimeText.text = I18N.manager.GetText("BLS_804") + (time <= 60 ? time.ToString() + I18N.manager.GetText("BLS_378") : Mathf.Min(time / 60 + 1, 10).ToString() + I18N.manager.GetText("BLS_356"));
            warningTips.SetActiveFast(false);
        }
        else if (BikeManager.manager.limitChecker.LimitSelf && !BikeManager.manager.limitChecker.shownLimitUI)
        {
            // Setting the flag on the shared checker stops later calls from showing the warning
            // again while LimitSelf stays true.
            BikeManager.manager.limitChecker.shownLimitUI = true;
            // The coroutine is stopped by name before it is restarted, so the 10-second hide timer
            // starts over instead of a second timer running beside it.
            StopCoroutine("HideWarningTips");
            StartCoroutine("HideWarningTips");
            warningTips.SetActiveFast(true);
            warnTopTipText.text = "您的实时功率已超出" + Util.GetRiderLevel(GameController.manager.userInfo.ability) + I18N.manager.GetText("BLS_409");
            lockTips.SetActiveFast(false);
        }
        else if (!BikeManager.manager.limitChecker.LockSelf && !BikeManager.manager.limitChecker.LimitSelf)
        {
            // Panels clear only when the rider is neither locked nor limited. A limit whose
            // warning was already shown matches no branch, so the panels stay as they are.
            warningTips.SetActiveFast(false);
            lockTips.SetActiveFast(false);
        }
        // A LimitWKG of zero or less turns this tip off. For example, a 3.0 cap at 70 kg shows the
        // tip above 210 W, and each new call restarts its 1-second hide.
        if (BikeManager.manager.limitChecker.LimitWKG > 0 && BLEBridge.manager.GetPower() > BikeManager.manager.limitChecker.LimitWKG * GameController.manager.userInfo.weight)
        {
            limitLeftTips.SetActiveFast(true);
            StopCoroutine("HideWarningPowerTips");
            StartCoroutine("HideWarningPowerTips");
        }
    }
    IEnumerator HideWarningTips()
    {
        yield return new WaitForSecondsRealtime(10f);
        warningTips.SetActiveFast(false);
    }
    IEnumerator HideWarningPowerTips()
    {
        yield return new WaitForSecondsRealtime(1f);
        limitLeftTips.SetActiveFast(false);
    }
}
