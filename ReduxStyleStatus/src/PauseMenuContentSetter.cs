/*
 * Fills a pause-menu ride summary from a BikeManager's statsData: distance, time, calories,
 * elevation, NP, TSS, peak powers and three distribution charts. SetAllContent writes everything
 * in one pass. Update then shows only the chart that matches the SelectBox index, and that box is
 * set up on the first SetAllContent call.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Utils;

public class PauseMenuContentSetter : MonoBehaviour
{
    public Text disText;
    public Text timeText;
    public Text calText;
    public Text slopeText;
    public Text npText;
    public Text tssText;
    public Text power5sec;
    public Text power1min;
    public Text power5min;
    public Text power20min;
    public ChartSetter powerChart;
    public ChartSetter cadenceChart;
    public ChartSetter heartChart;
    public SelectBox box;

    private float time;
    /// <summary>
    /// Guards the one-time SelectBox setup in SetAllContent.
    /// </summary>
    private bool first = true;

    public void SetAllContent(BikeManager man)
    {
        var powerList = man.statsData.powerlst;
        var speedList = man.statsData.speedlst;
        var cadenceList = man.statsData.cadencelst;
        var heartList = man.statsData.heartlst;
        var distanceList = man.statsData.distancelst;
        MBike player = man.GetPlayer();
        var dis = man.statsData.AccumulateDistance;
        var time = man.statsData.ridingTime;
        var ei = man.statsData.totalElevation;
        // A histogram of power readings truncated to whole watts, skipping zero and negative
        // readings. For example, 250.7 and 250.2 both count toward key 250.
        Dictionary<int, int> powerDic = new Dictionary<int, int>();
        foreach (var power in powerList)
        {
            int realP = (int)power;
            if (realP > 0)
            {
                if (powerDic.ContainsKey(realP))
                {
                    powerDic[realP] += 1;
                }
                else
                {
                    powerDic[realP] = 1;
                }
            }
        }
        var calorie = man.statsData.Calorie();
        disText.text = (dis / 1000f).ToString("0.0");
        uint r = (uint)time;
        // The clock uses the real map controller's elapsed time when one exists, but TSS below
        // still uses ridingTime.
        if(BikeManager.manager.realMapMan != null)
        {
            r = (uint)BikeManager.manager.realMapMan.ctrl.TimePassed;
        }
        // Splits seconds into hours, minutes and seconds, e.g. 3725 shows 01:02:05.
        var hours = r / 3600;
        r = r % 3600;
        var minutes = r / 60;
        r = r % 60;
        var seconds = r;
        timeText.text = hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00");
        calText.text = calorie.ToString("0");
        slopeText.text = ei.ToString("0");
        npText.text = man.NP.ToString("0");
        if (GameController.manager.userInfo.FTP > 0)
        {
            var IF = man.NP / GameController.manager.userInfo.FTP;
            // Dividing by FTP × 36 folds TSS's per-hour scaling and ×100 together. For example,
            // 3600 s at NP 200 with FTP 200 gives IF 1 and TSS 100.
            var tss = time * man.NP * IF / (GameController.manager.userInfo.FTP * 36);
            tssText.text = tss.ToString("0.0");
        }
        else
        {
            tssText.text = "--";
        }
        powerChart.SetData(powerDic);
        cadenceChart.SetData3(cadenceList);
        heartChart.SetData3(heartList);
        // Each peak power starts as -- and is replaced only when its average is positive.
        power5sec.text = "--";
        power1min.text = "--";
        power5min.text = "--";
        power20min.text = "--";
        if (man.statsData.avgPower5sec > 0)
        {
            power5sec.text = man.statsData.avgPower5sec.ToString("0");
        }
        if (man.statsData.avgPower1min > 0)
        {
            power1min.text = man.statsData.avgPower1min.ToString("0");
        }
        if (man.statsData.avgPower5min > 0)
        {
            power5min.text = man.statsData.avgPower5min.ToString("0");
        }
        if (man.statsData.avgPower20min > 0)
        {
            power20min.text = man.statsData.avgPower20min.ToString("0");
        }
        if (first)
        {
            // Index 1 preselects the power entry. The list order (cadence, power, heart) is the
            // order Update maps 0, 1, 2 to.
            box.ReInitNormal(new List<string>() { I18N.manager.GetText("CadenceDistribution"), I18N.manager.GetText("PowerDistribution"), I18N.manager.GetText("HeartDistribution") }, 1);
            first = false;
        }
    }
    void OnEnable()
    {
        time = Time.realtimeSinceStartup;
    }
    void OnDisable()
    {

    }
    void Update()
    {
        // Any index outside 0 to 2 leaves the charts as they were.
        if (box.GetSelected() == 1)
        {
            powerChart.gameObject.SetActiveFast(true);
            heartChart.gameObject.SetActiveFast(false);
            cadenceChart.gameObject.SetActiveFast(false);
        }
        else if (box.GetSelected() == 0)
        {
            powerChart.gameObject.SetActiveFast(false);
            heartChart.gameObject.SetActiveFast(false);
            cadenceChart.gameObject.SetActiveFast(true);
        }
        else if (box.GetSelected() == 2)
        {
            powerChart.gameObject.SetActiveFast(false);
            heartChart.gameObject.SetActiveFast(true);
            cadenceChart.gameObject.SetActiveFast(false);
        }
    }
}
