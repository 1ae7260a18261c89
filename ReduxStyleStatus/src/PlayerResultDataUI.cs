/*
 * Fills the end-of-ride result screen. Start sets the rider name, avatar and ride label.
 * InitResultDataUI then adds summary figures that count up from zero, a slider that lights four
 * peak-power marks in turn, and power, heart-rate and cadence charts with minute axes below them.
 * Start must run first, because InitChart creates the graph and series objects that SetChartValue
 * fills. animTextCache keeps each label's displayed number between coroutine steps, and the -1
 * fields mark summary values not yet captured.
 */
using System.Collections;
using System.Collections.Generic;
using Michsky.UI.ModernUIPack;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using WordMountainGames;

public class PlayerResultDataUI : MonoBehaviour
{
    public Text nameText;
    public Text timeText;
    public Text matchTypeText;
    public Image avatarImg;

    //上侧文字数据
    public Text dataDistanceText;
    public Text dataClimbText;
    public Text dataTssText;
    public Text dataKcalText;
    public Text dataWKGText;

    //下侧关键数据
    public Text power5SecText;
    public Text power1MinText;
    public Text power5MinText;
    public Text power20MinText;
    public Text npText;
    public Text apText;
    public Slider dataBottomSlider;

    public Button powerChartBtn;
    public Button heartChartBtn;
    public Button cadenceChartBtn;

    /// <summary>
    /// -1 means the value has not been captured yet. ShowDataTween reads each source only while its
    /// field is negative, so later calls keep the first call's figures, even a 0.
    /// </summary>
    private float distanceValue = -1f;
    private float climbValue = -1;
    private float tssValue = -1;
    private float kcalValue = -1f;
    private float wkgValue = -1;

    /// <summary>
    /// Re-read on every ShowDataTween and clamped to zero or above.
    /// </summary>
    private float power5SecValue;
    private float power1MinValue;
    private float power5MinValue;
    private float power20MinValue;
    private float npValue = -1f;
    private float apValue = -1f;

    /// <summary>
    /// Serves both as the coroutine step in real seconds and as the slider increment per step, so
    /// the slider travels 1.0 in 50 steps, about one second.
    /// </summary>
    private readonly float timeDelta = 0.02f;
    /// <summary>
    /// Where the slider stops: 1, 0.6666, 0.3333 or 0, depending on which peak-power figures exist.
    /// </summary>
    private float sliderMaxValue;

    //custom X轴上的物体
    public Transform[] customXAxis;
    public GameObject axisItem;
    public GameObject[] addAxisItem;
    //图标节点
    public CanvasGroup[] charts;

    //用于数值滚动的缓存
    private Dictionary<Text, float> animTextCache = new Dictionary<Text, float>();
    //滑动条滑动上方节点
    public List<Image> dots;
    /// <summary>
    /// Paired with dots by index; ResetUI and PlayerSliderAnim use dots' indexes here, so this list
    /// needs at least as many entries as dots.
    /// </summary>
    public List<Text> powerTexts;
    public Color normalDotColor;
    public Color highLightDotColor;

    //图表分为功率、心率、踏频三种数据
    enum ChartType
    {
        Power,
        HeartRate,
        Cadence,
    }
    //Y轴上的序列节点

    private WMG_Axis_Graph powerGraph;
    private WMG_Series powerSeries;

    private WMG_Axis_Graph heartGraph;
    private WMG_Series heartSeries;

    private WMG_Axis_Graph cadenceGraph;
    private WMG_Series cadenceSeries;

    public ExpCtrl expCtrl;

    /// <summary>
    /// Static, so the last chart tab clicked is shared by every instance and stays set after this
    /// object is destroyed.
    /// </summary>
    public static ResultButton selectedResultBtn;
    /// <summary>
    /// ResetUI runs first so every label shows zero before any tween. Invoking the power button
    /// after InitChart selects the power chart and records its ResultButton. Any exception while
    /// loading the avatar leaves the image empty instead of stopping Start. Match types missing
    /// from the switch leave the ride label unchanged.
    /// </summary>
    void Start()
    {
        ResetUI();
    
        powerChartBtn.onClick.AddListener(() =>
        {
            selectedResultBtn = powerChartBtn.GetComponent<ResultButton>();
            Util.SetCanvasGroupState(true, charts[0]);
            Util.SetCanvasGroupState(false, charts[1]);
            Util.SetCanvasGroupState(false, charts[2]);
        });
        heartChartBtn.onClick.AddListener(() =>
        {
            selectedResultBtn = heartChartBtn.GetComponent<ResultButton>();
            Util.SetCanvasGroupState(false, charts[0]);
            Util.SetCanvasGroupState(true, charts[1]);
            Util.SetCanvasGroupState(false, charts[2]);
        });
        cadenceChartBtn.onClick.AddListener(() =>
        {
            selectedResultBtn = cadenceChartBtn.GetComponent<ResultButton>();
            Util.SetCanvasGroupState(false, charts[0]);
            Util.SetCanvasGroupState(false, charts[1]);
            Util.SetCanvasGroupState(true, charts[2]);
        });

        InitChart();
        powerChartBtn.onClick.Invoke();
        nameText.text = GameController.manager.userInfo.nickname;
        
        try
        {
            var equip = GameController.manager.equipMan.GetResourceByIdDirect(GameController.manager.userInfo.avatar);
            EquipMan.MakeSureResourceExist(equip);
            avatarImg.sprite = equip.theIcon;
        }
        catch
        {
            avatarImg.sprite = null;
        }
      
   

        //赛事不同类型
        switch (GameController.manager.CurMatchType)
        {
            case MatchType.FreeRiding:

                matchTypeText.text = I18N.manager.GetText("StartFreeRiding");
                break;
            case MatchType.RoadChallenge:
                matchTypeText.text = I18N.manager.GetText("SelectRoad");
                break;
            case MatchType.Competition:
                matchTypeText.text = GameController.manager.compLegInfo.routeType == RouteType.FreeRide
                    ? I18N.manager.GetText("BLS_111")
                    : I18N.manager.GetText("BLS_115");
                break;
            case MatchType.Workout:
                matchTypeText.text = GameController.manager.trainingMan.selectedWorkout.name;
                break;
            case MatchType.Match:
            case MatchType.TeamWorkout:
                matchTypeText.text = GameController.manager.eventManager.selectedInfo.name;
                break;
        }

        
    }

    /// <summary>
    /// Util.DrawChart supplies a graph and a series for each of the three chart roots, and
    /// SetChartValue later fills them. The y-axis labels are forced visible and shifted by -20.
    /// </summary>
    private void InitChart()
    {
        //自动调整坐标轴，因为刷新时坐标轴会直接重置，所以该效果无法达到，只能赋初值
       Util.DrawChart(charts[0].transform, out powerGraph, out powerSeries );
       Util.DrawChart(charts[1].transform, out heartGraph, out heartSeries );
       Util.DrawChart(charts[2].transform, out cadenceGraph, out cadenceSeries );

       powerGraph.yAxis.hideLabels = false;//对其设置始终不会刷新
       powerGraph.yAxis.AxisLabelSpaceOffset = -20f;
       heartGraph.yAxis.hideLabels = false;
       heartGraph.yAxis.AxisLabelSpaceOffset = -20f;
       cadenceGraph.yAxis.hideLabels = false;
       cadenceGraph.yAxis.AxisLabelSpaceOffset = -20f;

    }
    
    /// <summary>
    /// Captures the figures to animate and restarts the tween coroutine. Stopping it by name first
    /// keeps repeated calls from running two loops that would both advance the same labels.
    /// </summary>
    public void ShowDataTween()
    {
        var np = BikeManager.manager.statsData.NP;

        float _tss = GameController.manager.recordUploadMan.ridingRecord.TSS;
        if (tssValue < 0)
        {
            tssValue = _tss;
        }
        if (npValue < 0)
        {
            npValue = np;
        }
        if (apValue < 0)
        {
            apValue = BikeManager.manager.statsData.AvgPower();
        }
        if (kcalValue < 0)
        {
            kcalValue = BikeManager.manager.statsData.Calorie();
        }
        if (wkgValue < 0)
        {
            wkgValue = BikeManager.manager.statsData.AvgPower() / GameController.manager.userInfo.weight;
        }
        if (distanceValue < 0)
        {
            // Divided by 1000: 12345 becomes 12.345, shown as 12.3.
            distanceValue = BikeManager.manager.GetPlayer().AccumulateDistance / 1000f;
        }
        if (climbValue < 0)
        {
            climbValue = BikeManager.manager.statsData.totalElevation;
        }


        power5SecValue = BikeManager.manager.statsData.AvgPower5sec > 0
            ? BikeManager.manager.statsData.AvgPower5sec
            : 0;
        power1MinValue = BikeManager.manager.statsData.AvgPower1min > 0
            ? BikeManager.manager.statsData.AvgPower1min
            : 0;
        power5MinValue = BikeManager.manager.statsData.AvgPower5min > 0
            ? BikeManager.manager.statsData.AvgPower5min
            : 0;
        power20MinValue = BikeManager.manager.statsData.AvgPower20min > 0
            ? BikeManager.manager.statsData.AvgPower20min
            : 0;

        // The checks run from the longest peak down, so the shortest missing peak decides. A
        // 3-minute ride has a 1-minute peak but no 5- or 20-minute one, giving 0.6666 and then
        // 0.3333, so the slider stops at the 1-minute mark.
        sliderMaxValue = 1;
        if (Mathf.Approximately(power20MinValue, 0))
        {
            sliderMaxValue = 0.6666f;
        }
        if (Mathf.Approximately(power5MinValue, 0))
        {
            sliderMaxValue = 0.3333f;
        }
        if (Mathf.Approximately(power1MinValue, 0))
        {
            sliderMaxValue =0;
        }


        StopCoroutine("DataTweenFunction");
        StartCoroutine("DataTweenFunction");

        expCtrl.AddExp(BikeManager.manager.deltaExp,BikeManager.manager.expReturnCode);
    }

    /// <summary>
    /// Puts the labels, slider and dot animations back to zero. It leaves animTextCache and the
    /// captured summary fields as they are, so a later tween continues from the cached numbers.
    /// </summary>
    public void ResetUI()
    {
  

        dataDistanceText.text = "0";
        dataClimbText.text = "0";
        dataTssText.text = "0";
        dataKcalText.text = "0";
        dataWKGText.text = "0";


        power5SecText.text = "0.0";
        power1MinText.text = "0.0";
        power5MinText.text = "0.0";
        power20MinText.text = "0.0";
        npText.text = "0<size=26>" + Util.GetUnit("W")+"</size>";
        apText.text = "0<size=26>" + Util.GetUnit("W") + "</size>";
        dataBottomSlider.value = 0;
        for (int i = 0; i < dots.Count; i++)
        {
            dots[i].color = normalDotColor;
            dots[i].GetComponent<Animator>().SetBool("scale", false);
            powerTexts[i].GetComponent<Animator>().SetBool("scale", false);
        }
      
    }


   
    /// <summary>
    /// Runs until it is stopped. Every 0.02 real seconds, unaffected by Time.timeScale, it moves
    /// the slider one step toward sliderMaxValue, snapping to it once reached, and advances the
    /// labels.
    /// </summary>
    IEnumerator DataTweenFunction()
    {
        // Only the peak label under the slider advances, at 0.08 of its target per step. The bands
        // are below 0.33, 0.33 to 0.66, 0.66 to just under 1, and 1. Each of the first three lasts
        // about 16 steps, enough to reach the target in 13. Dots that are already lit stay lit.
        while (true)
        {
            //sliderMaxValue匀速运动至指定位置
            if (dataBottomSlider.value < sliderMaxValue)
            {
                dataBottomSlider.value += timeDelta ;
            }
            else
            {
                dataBottomSlider.value = sliderMaxValue;
            }
            //单独的数据赛做一个标识
            if (Mathf.Approximately(dataBottomSlider.value, 1))
            {
                //动画数据滚动
                AddValue(power20MinText, power20MinValue, timeDelta *4, "0.0");
                PlayerSliderAnim(3);
            }
            else if (dataBottomSlider.value >= 0.66f)
            {
                AddValue(power5MinText, power5MinValue, timeDelta * 4, "0.0");
                PlayerSliderAnim(2);
            }
            else if (dataBottomSlider.value >= 0.33f)
            {
                AddValue(power1MinText, power1MinValue, timeDelta * 4, "0.0");
                PlayerSliderAnim(1);
            }
            else
            {
                AddValue(power5SecText, power5SecValue, timeDelta * 4, "0.0");
                PlayerSliderAnim(0);
            }

            // Summary labels grow by 0.02 of their target per step, so they reach it after 50
            // steps, about one second.
            AddValue(dataDistanceText, distanceValue, timeDelta, "0.0");
            AddValue(dataClimbText, climbValue, timeDelta, "0.0");
            AddValue(dataTssText, tssValue, timeDelta, "0.0");
            AddValue(dataKcalText, kcalValue, timeDelta, "0.0");
            AddValue(dataWKGText, wkgValue, timeDelta, "0.0", "<size=20>" + Util.GetUnit("W/kg")+"</size>");
            AddValue(npText, npValue, timeDelta, "0.0", "<size=26>" + Util.GetUnit("W")+"</size>");
            AddValue(apText, apValue, timeDelta, "0.0", "<size=26>" + Util.GetUnit("W")+"</size>");

            yield return new WaitForSecondsRealtime(timeDelta);
        }
    }

    /// <summary>
    /// 动态改变文本值,每次调用都将对应文本值加上指定比例的值
    /// </summary>
    /// <param name="t">文本组件</param>
    /// <param name="value">指定文本值</param>
    /// <param name="ratio">比例</param>
    /// <param name="format">格式</param>
    /// <param name="unit">单位</param>
    void AddValue(Text t, float value,float ratio, string format, string unit = "")
    {
        // Starts from the cached number, or from 0 on a label's first call, adds value × ratio and
        // clamps at value. Example: value 250 with ratio 0.02 adds 5 per call and shows 250 on the
        // 50th call. With these ratios, a target of zero or below, or one at or under the cached
        // number, is shown at once.
        float curValue = 0;
        if (animTextCache.ContainsKey(t) )
        {
            curValue = animTextCache[t];
        }

        curValue += value * ratio;

        if (curValue >= value)
        {
            t.text = value.ToString(format) + unit;
            animTextCache[t] = value;
        }
        else
        {
            t.text = curValue.ToString(format) + unit;
            animTextCache[t] = curValue;
        }
    }
    //标识上方节点为点亮状态，并作特效
    void  PlayerSliderAnim(int dotIndex)
    {
       // Returns early once a dot is lit, so each dot's animators are switched only on the
       // slider's first entry into its band, until ResetUI dims the dot again.
       if (dots[dotIndex].color == highLightDotColor)
           return;
        dots[dotIndex].color = highLightDotColor;
        // The trigger here uses "scale", the same name ResetUI clears. Animator parameter names
        // are case-sensitive.
        dots[dotIndex].GetComponent<Animator>().SetBool("scale", true);
        powerTexts[dotIndex].GetComponent<Animator>().SetBool("scale", true);
    }
    /// <summary>
    /// 初始化结果数据界面UI
    /// </summary>
    /// <param name="timeStr">骑行时间文本</param>
    public void  InitResultDataUI(string timeStr)
    {
        // Each chart index from 0 to 2 pairs with the customXAxis and addAxisItem entries of the
        // same index, in power, heart-rate, cadence order.
        ShowDataTween();
        SetChartValue(ChartType.Power, powerGraph, powerSeries);
        SetChartValue(ChartType.HeartRate,heartGraph, heartSeries);
        SetChartValue(ChartType.Cadence, cadenceGraph, cadenceSeries);
        DrawCustomXAxis(customXAxis[0],addAxisItem[0]);
        DrawCustomXAxis(customXAxis[1], addAxisItem[1]);
        DrawCustomXAxis(customXAxis[2], addAxisItem[2]);
        timeText.text = timeStr;
    }

    //根据图标功能类型不同设置节点的值
    void SetChartValue(ChartType t, WMG_Axis_Graph graph, WMG_Series series)
    {
        // Builds about 50 sampled points plus inserted key points. Each x is the time since the
        // first positive sample, taken from timelst and divided by 1000, and each y is the sample.
        // It then sets the axis ranges and replaces the series points.
        float max = 0;
        float max1 = 0;

        float incX = 1.0f;
        float xAxisItemCount = 50;

        List<Vector2> lists = new List<Vector2>();
        List<float> tempList = BikeManager.manager.statsData.powerlst;
        max1 = 0;

        switch (t)
        {
            case ChartType.Power:
                tempList = BikeManager.manager.statsData.powerlst;
                break;
            case ChartType.HeartRate:
                tempList = BikeManager.manager.statsData.heartlst;
                break;
            case ChartType.Cadence:
                tempList = BikeManager.manager.statsData.cadencelst;
                break;

        }

      
        //跳过开始无数据得部分
        int i0 = 0;
        // Skips leading samples of zero or below. If none is positive, i0 equals Count, no points
        // are added and the y axis falls back to 200.
        for (; i0 < tempList.Count; i0++)
        {
            if (tempList[i0] > 0)
            {
                break;
            }
        }
        // Steps through the remaining samples so that about 50 are plotted, with a step of never
        // less than 1. Example: 600 samples with i0 = 100 give a step of 10, plotting indexes 100,
        // 110, … 590.
        incX = (tempList.Count - i0) / xAxisItemCount;

        if (incX < 1)
        {
            incX = 1;
        }
        
        int keyPointIndex = 0;
        int lastKeypointIndex = 0; //判断上次的keypoint index存储在散点序列，避免重复添加点
        for (float i = i0; i < tempList.Count; i += incX)
        {
            if ((int) i >= tempList.Count)
            {
                break;
            }
            //添加关键点的值
            if ((int) i > lastKeypointIndex )
            {
                //去掉关键点在实际点之前的部分
                for (; keyPointIndex < BikeManager.manager.statsData.keyPointIndexes.Count; keyPointIndex++)
                {
                    // keyPointIndexes is read in list order and the scan resumes where it stopped.
                    // Each key point before the current sample becomes its own point, so values
                    // between samples still appear. The first key point at or past the sample is
                    // remembered, and scanning waits until sampling passes it.
                    lastKeypointIndex = BikeManager.manager.statsData.keyPointIndexes[keyPointIndex];
                    if (lastKeypointIndex >= (int) i)
                    {
                        break;
                    }
                    lists.Add( new Vector2(
                        (BikeManager.manager.statsData.timelst[lastKeypointIndex]-
                         BikeManager.manager.statsData.timelst[i0])/
                        1000f, tempList[lastKeypointIndex]));
                }
            }


            // max ends as the x of the last sampled point and becomes the end of the x axis. max1
            // tracks the largest sampled value, not counting key points.
            max = (BikeManager.manager.statsData.timelst[(int) i] - BikeManager.manager.statsData.timelst[i0]) / 1000f;
            lists.Add(new Vector2(
                (BikeManager.manager.statsData.timelst[(int) i] - BikeManager.manager.statsData.timelst[i0]) / 1000f,
                tempList[(int) i]));
            if (tempList[(int)i] > max1)
            {
                max1 = tempList[(int)i];
            }
        }

        
        
        

        graph.xAxis.AxisMinValue = 0;
        graph.yAxis.AxisMinValue = 0;
        graph.xAxis.AxisMaxValue = max;
        // Top of the y axis: 200 when nothing was positive, otherwise 10% headroom plus 10, so a
        // peak of 300 gives 340.
        if (Mathf.Approximately(max1, 0f))
        {
            max1 = 200;
        }
        else
        {
            max1 = max1 * 1.1f + 10;
        }

        graph.yAxis.AxisMaxValue = max1;
        
        series.pointValues.SetList(lists);
        graph.Refresh();
    }

    /// <summary>
    /// Picks 3 or 4 axis segments, using integer minutes. Under 240 seconds the answer is 4.
    /// Otherwise, for 3-minute and 4-minute blocks, the seconds left after the whole blocks are
    /// divided by the block count × 60, and 3 wins only when its share is smaller. Example: 600 s
    /// gives 60/180 ≈ 0.33 against 120/120 = 1, so 3; 480 s gives 1 against 0, so 4. From 240 s on,
    /// both block counts are at least 1.
    /// </summary>
    int GetItemCount(int sec)//根据秒数获取显示点的数量
    {
        if (sec < 4 * 60  )
            return 4;
        float remain3 = sec - sec /60 / 3 * 3 *60 ;
        
        float remain4 = sec - sec /60 / 4 * 4 *60 ;
        
        if (remain3/ (sec /60 / 3 * 60) <  remain4 / (sec /60 / 4 * 60) )
        {
            return 3;
        }
        else
        {
            return 4;
        }
        
    }

    /// <summary>
    /// Rebuilds the minute axis under a chart from the total riding time. It draws up to
    /// GetItemCount equal segments of whole minutes, each with a flexible width equal to its
    /// seconds, then a tail for the remainder and a total label. Example: 630 s gives 3 segments of
    /// 3 minutes, width 180, labelled "", 3 and 6, then a tail of width 90 labelled 9, and a total
    /// of 10 min 30 s.
    /// </summary>
    void DrawCustomXAxis(Transform parent, GameObject addItem)
    {
        Util.DeleteChildren(parent, 1);

        int totalSec = (int ) GameUIControl.instance.totalRidingTime;
        int worth = GetItemCount(totalSec);

        int realMinute = totalSec / 60;
        // When there are fewer whole minutes than worth, each minute gets its own segment. Under a
        // minute, count and interval are 0, and count is then raised to 1, so one zero-width
        // segment is still drawn.
        int count = realMinute > worth ? worth : realMinute;

        int interval = count == 0 ? 0 : realMinute / count;
        int isStay = BikeManager.manager.statsData.powerlst.Count - count * interval == 0 ? 0 : 1;
        
        if (count == 0)
        {
            count = 1;
        }

        for (int i = 0; i < count; i++)
        {
            GameObject item = Instantiate(axisItem);
            item.SetActive(true);
            item.GetComponent<LayoutElement>().flexibleWidth = interval * 60;
            if (i == 0)
            {
                item.GetComponentInChildren<Text>().text = "";
            }
            else
            {
                item.GetComponentInChildren<Text>().text = (i * interval).ToString("0");
            }
            item.transform.SetParent(parent, false);
        }
        // The tail is added only when isStay is set and at least one full minute was ridden. Its
        // label is count × interval minutes.
        if (isStay != 0 && realMinute != 0)
        {
            GameObject item = Instantiate(axisItem);
            item.SetActive(true);
            item.GetComponent<LayoutElement>().flexibleWidth =
                totalSec - count * interval * 60;
            item.GetComponentInChildren<Text>().text =
                ( realMinute / count * count).ToString();
            item.transform.SetParent(parent, false);

            // A tail of no more than 0.4 of a segment keeps its width but is drawn without its
            // label and images; for example, 60 s after 180 s segments gives 0.33.
            if ((totalSec - count * interval * 60) / (float) (interval * 60) <= 0.4f)
            {
                item.GetComponentInChildren<Text>().text = "";
                foreach(var p in item.GetComponentsInChildren<Image>())
                {
                    p.enabled = false;
                }
            }
        }

        // Rides under a minute show only the seconds part, for example 45 s.
        string tempStr = "";
        if (realMinute > 0)
        {
            tempStr = realMinute.ToString("0") + Util.GetUnit("min");
        }
        addItem.GetComponentInChildren<Text>().text = tempStr +
                                                      (totalSec - realMinute * 60)
                                                      .ToString("0") + Util.GetUnit("s");
    }
}
