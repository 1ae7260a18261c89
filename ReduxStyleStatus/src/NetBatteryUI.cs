/*
 * Refreshes a clock label and a battery slider every 30 seconds. The first refresh happens on the
 * first Update because the counter starts at the full interval.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

//用于显示时间，以及手机电量
public class NetBatteryUI : MonoBehaviour
{
    public Text timeText;
    public Slider batterySlider;

    private float timer = 30f;
    void Start()
    {

        batterySlider.gameObject.SetActive(false);
    }
    float t = 30;
    void Update()
    {


        t += Time.deltaTime;
        if (t >= timer)
        {
            // Subtracting the interval instead of zeroing the counter keeps later refreshes from
            // drifting.
            t -= timer;
            UpdateData();
        }
    }
    void UpdateData()
    {
        timeText.text = System.DateTime.Now.ToString("t");
        batterySlider.value = SystemInfo.batteryLevel;
    }
}
