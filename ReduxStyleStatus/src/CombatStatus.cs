/*
 * Shows a per-frame stat card for one bike, which setBike assigns. Until that bike has riding
 * info, every stat reads "--". After that it shows the lap, power, speed, heart rate and cadence
 * with small unit suffixes, and a zero heart rate or cadence still shows "--".
 */
using UnityEngine;
using UnityEngine.UI;

public class CombatStatus : MonoBehaviour {
    public MBike selfBike;
    public Text statNameText;
    public Text statRankText;

    public Text statPowerText;
    public Text statSpeedText;
    public Text statBPMText;
    public Text statRPMText;

    public void setBike(MBike bike) {
        selfBike = bike;
    }

    private void Update() {
        if (selfBike == null) return;
        if (selfBike.recentRidingInfo == null) {
            statNameText.text = selfBike.userInfo.nickname;
            statRankText.text = "--";
            statPowerText.text = "--";
            statPowerText.text = "--";
            statSpeedText.text = "--";
            statBPMText.text = "--";
            statRPMText.text = "--";
        }
        else {
            statNameText.text = selfBike.userInfo.nickname;
            
            uint totalLap = GameController.manager.combatMan.totalLap;
            // Rounds the ridden distance up to laps, so 2300 over a 1000 route shows "3"; a
            // distance of exactly 0 shows "0".
            float nowLap = Mathf.Ceil((float)selfBike.recentRidingInfo.totalDistance / selfBike.Tracker.route.totalDistance);
            statRankText.text = nowLap.ToString() + "/" + totalLap.ToString();

            statPowerText.text = selfBike.Power.ToString("0") + "<size=14>w</size>";
            statSpeedText.text = (selfBike.Speed * 3.6f).ToString("0.0") + "<size=14>km/h</size>";
            if(selfBike.recentRidingInfo.heartrate == 0) {
                statBPMText.text = "--";
            } else {
                statBPMText.text = selfBike.recentRidingInfo.heartrate.ToString("0") + "<size=14>BPM</size>";
            }
            if(selfBike.recentRidingInfo.cadence == 0) {
                statRPMText.text = "--";
            }else {
                statRPMText.text = selfBike.recentRidingInfo.cadence.ToString("0") + "<size=14>RPM</size>";
            }
        }
    }
}
