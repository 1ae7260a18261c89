/*
 * Fills the top bar's ride readouts each frame from the focused bike: power, cadence, heart rate,
 * speed, distance, time and elevation, showing "--" in every field when there is no bike manager
 * or no focused rider data. Power for the local player comes from the stats power list, either the
 * latest value or a three-sample average chosen once in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopBarController : MonoBehaviour
{
    public Text Power_text, Cadence_text, Heart_text, Speed_text, Distance_text, Time_text, elevation_text;

    private bool show3secPower;

    // Use this for initialization
    void Start() {
        var env = GameController.manager.envData;
        // powerIdx 1 selects the three-sample average.
        show3secPower = env.powerIdx == 1;
    }

    // Update is called once per frame
    void Update() {


        if (BikeManager.manager != null)
        {
            MBike mp = BikeManager.manager.GetFocusPlayer();
            if (mp == null || mp.recentRidingInfo == null)
            {
                Power_text.text = "--";
                Cadence_text.text = "--";
                Heart_text.text = "--";
                Speed_text.text = "--";
                Distance_text.text = "--";
                Time_text.text = "--";
                elevation_text.text = "--";
            }
            else
            {
                // When another rider is in focus, the readout shows that bike's own Power value.
                if (mp != BikeManager.manager.GetPlayer()) {
                    Power_text.text = mp.Power.ToString("0");
                } else if (BikeManager.manager.statsData.powerlst.Count <= 0) {
					Power_text.text = "--";
				} else if ( show3secPower ) {
                    var powerList = BikeManager.manager.statsData.powerlst;
                    int count = 3;
                    float power = 0;
                    // Sums the last three entries, using the latest for any missing index: [100,
                    // 200] gives 200 + 100 + 200 = 500, shown as 167.
                    while (count > 0) {
                        count--;
                        if (powerList.Count - count - 1 < 0) {
                            power += powerList[powerList.Count - 1];
                        } else {
                            power += powerList[powerList.Count - count - 1];
                        }
                    }
                    Power_text.text = (power/3).ToString("0");
                } else {
                    var powerList = BikeManager.manager.statsData.powerlst;
                    Power_text.text = powerList[powerList.Count - 1].ToString("0");
                }
                Cadence_text.text = mp.recentRidingInfo.cadence.ToString("0");
                Heart_text.text = mp.recentRidingInfo.heartrate.ToString("0");
                // Scaled by 3.6, the metres-per-second to kilometres-per-hour factor: 10 shows as
                // "36.0".
                Speed_text.text = (mp.Speed * 3.6f).ToString("0.0");
                // Divided by 1000, so 12345 shows as "12.3".
                Distance_text.text = ((float)mp.recentRidingInfo.totalDistance / 1000).ToString("0.0");
			var realMapMan = BikeManager.manager.realMapMan;
			// On a real map the time comes from its controller, cut to whole seconds by the uint
			// cast.
			if ( realMapMan != null ) {
					Time_text.text =  UISceneGameCtrl.SecondToTimeString( ( float )( uint )realMapMan.ctrl.TimePassed );
				} else {
					Time_text.text =  UISceneGameCtrl.SecondToTimeString( mp.recentRidingInfo.ridingtime );
				}
                elevation_text.text = mp.recentRidingInfo.elevation.ToString("0");

            }
        }
        else
        {
            Power_text.text = "--";
            Cadence_text.text = "--";
            Heart_text.text = "--";
            Speed_text.text = "--";
            Distance_text.text = "--";
            Time_text.text = "--";
            elevation_text.text = "--";
        }

    }
}
