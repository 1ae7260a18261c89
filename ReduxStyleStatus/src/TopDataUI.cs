/*
 * Shows a rider's summary of total distance, weekly distance, weekly climb and weekly ride time as
 * text labels. Each label shows "--" from Start until SetContent passes a positive value for it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopDataUI : MonoBehaviour {

    public Text totalDistanceText;
	public Text weekDistanceText;
	public Text weekClimbText;
	public Text weekRideText;

    int hour;
    int minute;
    string timeStr = string.Empty;

    void Start()
    {
        totalDistanceText.text = "--";
        weekDistanceText.text = "--";
        weekClimbText.text = "--";
        weekRideText.text = "--";
    }

    void Update()
    {

    }


    /// <summary>
    /// Distances are divided by 1000 and shown with one decimal, so 12345 becomes "12.3km";
    /// elevation is truncated to whole metres.
    /// </summary>
    public void SetContent(float totalDis,float weekDis,float weekElevation,float weekTime)
    {
        if(totalDis > 0)
        {
            totalDistanceText.text = (totalDis / 1000).ToString("0.0") + "km";
        } else
        {
            totalDistanceText.text = "--";
        }

        if(weekDis > 0)
        {
            weekDistanceText.text = (weekDis / 1000).ToString("0.0") + "km";
        }
        else
        {
            weekDistanceText.text = "--";
        }

        if (weekElevation > 0)
        {
            weekClimbText.text = ((int)weekElevation).ToString() + "m";
        }
        else
        {
            weekClimbText.text = "--";
        }

        if (weekTime > 0)
        {
            // weekTime is read as seconds: 3725 gives 3725/60=62, so hour 1 and minute 2, shown as
            // "1h 2m". A value of 45 gives hour 0 and minute 0, leaving an empty label rather than
            // "--".
            hour = (int)weekTime / 60 / 60;
            minute = (int)weekTime / 60 % 60;
            timeStr = string.Empty;
            if (hour > 0)
            {
                timeStr += hour.ToString();
                timeStr += "h ";
            }
            if (minute > 0)
            {
                timeStr += minute.ToString();
                timeStr += "m";
            }
            weekRideText.text = timeStr;
        }
        else
        {
            weekRideText.text = "--";
        }
    }

   
}
