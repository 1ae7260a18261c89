/*
 * Drives the two-rider chase panel. A coroutine refreshes each side's weight, lap, power, speed,
 * cadence, heart rate and the gap once per second. Update refreshes the focused rider's lap, race
 * clock and extra-lap marker every frame. The two buttons move the camera to the first or second
 * combat member and set clickLeft, which picks the side the gap is measured from. Both riders are
 * looked up by id from the combat manager on each pass, so a missing rider, or one with no riding
 * info, shows "--" rather than old values.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ChaseDataInfo : MonoBehaviour {
    public Text leftNameText;
    public Text distanceText;
    public Text rightNameText;
    public Text currentLapText;
    public Text timeText;
    public Text addTimeText;

    public Text leftWeightText;
    public Text leftLapText;
    public Text leftPowerText;
    public Text leftSpeedText;
    public Text leftCadenceText;
    public Text leftHeartText;

    public Text rightWeightText;
    public Text rightLapText;
    public Text rightPowerText;
    public Text rightSpeedText;
    public Text rightCadenceText;
    public Text rightHeartText;

    public Button leftPlayerBtn;
    public Button rightPlayerBtn;
    /// <summary>
    /// True measures the gap from the first member against the second; false reverses the roles.
    /// Starts true, so the first member's side is used until a button is pressed.
    /// </summary>
    private bool clickLeft = true;

	void Start () {
        StartCoroutine(showInfo());
        leftPlayerBtn.onClick.AddListener(() => {
            MBike switchToPlayer=null;
            clickLeft = true;
            // clickLeft is set before the lookup, so the gap flips sides even when the rider is
            // not found and the camera stays put. The lookup finds the local rider too.
            if ((switchToPlayer = BikeManager.manager.GetPlayerById(GameController.manager.combatMan.firstMemberId)) == null) return;
            // The view is switched only when the rider is not already focused.
            if (BikeManager.manager.GetFocusPlayer() != switchToPlayer) BikeManager.manager.SwitchPlayerView(switchToPlayer);
        });
        rightPlayerBtn.onClick.AddListener(() =>
        {
            MBike switchToPlayer = null;
            clickLeft = false;
            if ((switchToPlayer = BikeManager.manager.GetPlayerById(GameController.manager.combatMan.secondMemberId)) == null) return;
            if (BikeManager.manager.GetFocusPlayer() != switchToPlayer) BikeManager.manager.SwitchPlayerView(switchToPlayer);
        });
    }

    /// <summary>
    /// Endless one-second loop started once from Start; each side is filled independently, so one
    /// rider can show data while the other shows "--".
    /// </summary>
    IEnumerator showInfo() {
        while (true) {
            MBike firstBike = BikeManager.manager.GetPlayerById(GameController.manager.combatMan.firstMemberId);
            MBike secondBike = BikeManager.manager.GetPlayerById(GameController.manager.combatMan.secondMemberId);
            if (firstBike!=null && firstBike.recentRidingInfo != null)
            {
                leftWeightText.text = firstBike.userInfo.weight.ToString("0.0");
                try
                {
                    // Integer division gives completed laps, and one is added for the lap in
                    // progress unless that would pass totalLap. Route 1000 m, 3 laps: 2500 m gives
                    // 2 then 3 ("3/3"); 3200 m gives 3, which stays "3/3". Any exception here
                    // shows "--" for the lap only.
                    int currentLap = (int)(((float)firstBike.recentRidingInfo.totalDistance) / firstBike.Tracker.route.totalDistance);
                    if (currentLap < GameController.manager.combatMan.totalLap) currentLap++;
                    leftLapText.text = currentLap.ToString("0") + "/" + GameController.manager.combatMan.totalLap.ToString();
                }
                catch
                {
                    leftLapText.text = "--";
                }
                leftPowerText.text = firstBike.Power.ToString();
                // Multiplying by 3.6 turns metres per second into km/h, shown with one decimal.
                leftSpeedText.text = (firstBike.Speed * 3.6f).ToString("0.0");
                leftCadenceText.text = (firstBike.recentRidingInfo.cadence).ToString("0");
                leftHeartText.text = (firstBike.recentRidingInfo.heartrate).ToString("0");
                leftNameText.text = firstBike.userInfo.nickname;
            }
            else
            {
                leftWeightText.text = "--";
                leftLapText.text = "--";
                leftPowerText.text = "--";
                leftSpeedText.text = "--";
                leftCadenceText.text = "--";
                leftHeartText.text = "--";
                leftNameText.text = "--";
            }

            if(secondBike!=null && secondBike.recentRidingInfo != null)
            {
                rightWeightText.text = secondBike.userInfo.weight.ToString("0.0");
                try
                {
                    // Same lap rule as the left side, using the second rider's own route length.
                    int currentLap = (int)(((float)secondBike.recentRidingInfo.totalDistance) / secondBike.Tracker.route.totalDistance);
                    if (currentLap < GameController.manager.combatMan.totalLap) currentLap++;
                    rightLapText.text = currentLap.ToString("0") + "/" + GameController.manager.combatMan.totalLap.ToString();
                }
                catch
                {
                    rightLapText.text = "--";
                }
                rightPowerText.text = secondBike.Power.ToString();
                rightSpeedText.text = (secondBike.Speed * 3.6f).ToString("0.0");
                rightCadenceText.text = (secondBike.recentRidingInfo.cadence).ToString("0");
                rightHeartText.text = (secondBike.recentRidingInfo.heartrate).ToString("0");
                rightNameText.text = secondBike.userInfo.nickname;
            }
            else
            {
                rightWeightText.text = "--";
                rightLapText.text = "--";
                rightPowerText.text = "--";
                rightSpeedText.text = "--";
                rightCadenceText.text = "--";
                rightHeartText.text = "--";
                rightNameText.text = "--";
            }

            // The gap needs riding info from both riders; otherwise it shows "--".
            if (firstBike!=null&&secondBike!=null&& firstBike.recentRidingInfo != null && secondBike.recentRidingInfo != null)
            {
                float deltaDis = 0f;
                if (clickLeft)
                {
                    // The other rider's distance is moved forward by the difference in ridingtime
                    // times its current speed, so both distances refer to the same moment. The
                    // chosen rider's lead is then taken from half the route. Route 1000 m, first
                    // at 700 m, second at 400 m, same time: lead 300, gap 500 - 300 = 200 m.
                    deltaDis = secondBike.Tracker.route.totalDistance/2f - (firstBike.recentRidingInfo.totalDistance - (secondBike.recentRidingInfo.totalDistance + (firstBike.recentRidingInfo.ridingtime - secondBike.recentRidingInfo.ridingtime) * secondBike.Speed));
                }
                else deltaDis = firstBike.Tracker.route.totalDistance/2f - (secondBike.recentRidingInfo.totalDistance - (firstBike.recentRidingInfo.totalDistance + (secondBike.recentRidingInfo.ridingtime - firstBike.recentRidingInfo.ridingtime)  * firstBike.Speed));
                // A lead of more than half the route would give a negative gap, so it is clamped
                // to 0 m.
                if (deltaDis < 0) deltaDis = 0;
                distanceText.text = deltaDis.ToString("0")+"m";
            }
            else
            {
                distanceText.text = "--";
            }
            yield return new WaitForSeconds(1);
        }
    }
      
	/// <summary>
	/// Runs each frame, separately from the one-second coroutine, so the lap and clock track the
	/// focused rider, not the button sides.
	/// </summary>
	void Update () {
        MBike focusBike = BikeManager.manager.GetFocusPlayer();
        if (focusBike==null||focusBike.recentRidingInfo==null)
        {
            currentLapText.text = "--";
            timeText.text = "--";
            if (GameController.manager.combatMan.isFinalAddLap)
                addTimeText.gameObject.SetActive(true);
            else
                addTimeText.gameObject.SetActive(false);
            return;
        }

        uint totalLap = GameController.manager.combatMan.totalLap;
        // Ceil counts a partly ridden lap as the current one: 1500 m on a 1000 m route gives 2,
        // and 0 m gives 0. This uses no totalLap cap, unlike showInfo.
        float currentLap = Mathf.Ceil(((float)focusBike.recentRidingInfo.totalDistance ) / focusBike.Tracker.route.totalDistance);
        currentLapText.text = currentLap.ToString() + "/" + totalLap.ToString();

        // The focused rider's own ridingtime only picks the format: over 3600 s uses the hour
        // format. The time shown comes from CombatControl.ridingTime.
        if (((float)focusBike.recentRidingInfo.ridingtime) > 3600f)
            timeText.text = UISceneGameCtrl.SecondToTimeString(GameController.manager.combatMan.theCtrl.ridingTime);
        else
            timeText.text = UISceneGameCtrl.SecondToMinTimeString(GameController.manager.combatMan.theCtrl.ridingTime);
        
        // The extra-lap marker follows isFinalAddLap on every frame. It is also set in the
        // no-rider branch above, so it is right even with nothing focused.
        if (GameController.manager.combatMan.isFinalAddLap)
            addTimeText.gameObject.SetActive(true);
        else
            addTimeText.gameObject.SetActive(false);
    }
}
