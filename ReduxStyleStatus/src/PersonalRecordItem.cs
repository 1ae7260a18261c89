/*
 * Fills one personal record row with place, date and a record time formatted by
 * UISceneGameCtrl.SecondToTimeString.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PersonalRecordItem : MonoBehaviour {

    public Text placeText;
    public Text dateText;
    public Text recordText;

    DateTime current;
    private DateTime time = new DateTime(1970, 1, 1, 0, 0, 0);

    public void setContent(int place, long timeStamp, float record)
    {
        placeText.text = place.ToString();
        // The millisecond stamp loses its sub-second part. The date is the UTC calendar date
        // without padding, so 86,400,000 shows as 1970-1-2.
        current = time.AddSeconds((int)(timeStamp / 1000));
        dateText.text = current.Year + "-" + current.Month + "-" + current.Day;
        recordText.text = UISceneGameCtrl.SecondToTimeString(record);
    }



}
