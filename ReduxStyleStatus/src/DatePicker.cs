/*
 * Fills a dropdown with dayAfter consecutive dates starting today, formatted yyyy-MM-dd, and maps
 * the chosen index back to a midnight DateTime. With dayAfter 7, the options run from today to six
 * days ahead, and GetSelect for index 2 returns the day after tomorrow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DatePicker : MonoBehaviour
{
    public Dropdown date;
    System.DateTime start;
    public int dayAfter = 7;
    private List<string> lst = new List<string>();

	// Use this for initialization
	void Start () {
        start = DateTime.Now;
        var day = start;

        date.ClearOptions();
        for (int i=0; i<dayAfter; i++)
        {
            lst.Add(day.ToString("yyyy-MM-dd"));
            day = start.AddDays(i + 1);
        }
        date.AddOptions(lst);
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public System.DateTime GetSelect()
    {
        var aimDay = date.value;
        var day = start.AddDays(aimDay);
        return new System.DateTime(day.Year, day.Month, day.Day);
    }
}
