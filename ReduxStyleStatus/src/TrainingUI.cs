/*
 * Runs the in-ride training screen for a structured workout. Start builds the step list, sizes and
 * draws the target-power chart, restores the current step and tip, and in team workouts sets up
 * the coach name and either course audio or a voice room. Each frame, Update refreshes rider
 * metrics, step and workout progress, tips, voice meters and the mic panel, and moves to the next
 * step once riding time passes the current step's end. Once per second, DrawRealTimeChart writes
 * new power samples into a 512-slot Vector4 buffer that the real-time chart's material draws, and
 * the overview chart scrolls to match. In team workouts Update does nothing more until ScrllToPos
 * sets findPos, and OnDestroy clears the chart buffer and leaves the voice room.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using Utils;

public class TrainingUI : MonoBehaviour
{
    public Text workoutNameText;

    public Slider workoutProgressSlider;
    public Text remainingTimeText;

    public Text curStepText;

    public TrainingStepItem itemPrefab;

    /// <summary>
    /// One TrainingStepItem per workout step, in step order, so TrainingManager.StepIndex can index
    /// it directly for selection.
    /// </summary>
    readonly List<TrainingStepItem> itemList = new List<TrainingStepItem>();

    public Transform detailParent;

    public Text workoutRateText;

    public Text speedText;
    public Text distanceText;
    public Text elevationText;
    public Text totalTimeText;

    public Text curTypeText;

    public Text curPowerText;
    public Text powerText;

    public Text ftpPercentText;

    public Text bpmText;

    public Text bpmPercentText;
    public Text bpmNameText;

    public Text rpmText;

    public Text targetRpmText;

    public Text rpmNameText;

    public Text curRemainTimeText;

    public Slider curRemainTimeSlider;

    public Image bpmIcon;
    public Image powerBg;
    public Image FTPBg;
    public Image heartBg;

    public Image timeSlierImage;

    public ScrollRect leftScrollRect;

    public Transform totalChartParent;
    public Transform realTimeChartParent;

    public ScrollRect scrollView;

    /// <summary>
    /// Combined with whether the focused rider is the local player before either chart is shown, so
    /// turning this off hides both charts.
    /// </summary>
    public bool showChart = true;

    public GameObject ridingTip;

    public Button aiRidingBtn;

    public Button microphoneBtn;
    public Image aiRidingImg;
    public Image microphoneImg;
    public Sprite[] aiRidingSprite;
    public Sprite[] micSprite;

    public GameObject coachTipObj;

    public SlideText coachNameText;
    public Image coachVoiceImage;

    public GameObject micingUI;

    public Text micnameText;
    public Text micstatusText;
    public Button miccloseBtn;
    public Image micfillImg;

    public GameObject leftCourseObj;

    public bool findCoach;

    /// <summary>
    /// Server time read when the mic panel opens. Update subtracts it from the current server time
    /// and divides by 1000 to show the elapsed call time in seconds.
    /// </summary>
    private long microTimer;

    /// <summary>
    /// Fraction of the real-time chart window at which the live sample stops moving right and the
    /// chart starts scrolling instead. GetTrueIndex, DrawRealTimeChart and the overview scroll in
    /// Update all use it.
    /// </summary>
    private readonly float scrollPercent = 0.7f;

    /// <summary>
    /// Interval in seconds between real-time chart redraws. Update subtracts it from totalTime
    /// rather than resetting to zero, so leftover frame time carries over.
    /// </summary>
    private readonly float timer = 1f;

    /// <summary>
    /// Filled by TryGetUser. While it is null in a team workout, RequstInfo keeps polling for it.
    /// </summary>
    sync_messages.UserInfo coachInfo;



    /// <summary>
    /// Converts the palette from Util.GetColors into Vector4s for the shader's colour array and
    /// uploads an all-zero 512-slot data array, so the material has both arrays before any samples
    /// are drawn.
    /// </summary>
    void Awake()
    {
        Color[] cs = Utils.Util.GetColors();

        Vector4[] data = new Vector4[cs.Length];

        for (int i = 0; i < cs.Length; i++)
        {
            data[i] = new Vector4(cs[i].r, cs[i].g, cs[i].b, cs[i].a);
        }

        // Every slot holds two seconds of samples: x,y hold the normalized power and colour index
        // of the first second, and z,w those of the second.
        dataArray = new Vector4[arrWidth];

        realTimeChartParent.GetComponent<Image>().material.SetVectorArray("_DataArray", dataArray);

        realTimeChartParent.GetComponent<Image>().material.SetVectorArray("_ColorArray", data);

    }

    /// <summary>
    /// Hides the given image after two seconds of real time, so it is unaffected by Time.timeScale.
    /// </summary>
    IEnumerator HideRightImge(Image img)
    {
        yield return new WaitForSecondsRealtime(2f);

        img.gameObject.SetActive(false);
    }

    /// <summary>
    /// Polls every half second of real time until the coach's profile is cached. It sends another
    /// profile request on each miss and has no retry limit, then shows the nickname once found.
    /// </summary>
    IEnumerator RequstInfo()
    {
        while (true)
        {
            yield return new WaitForSecondsRealtime(0.5f);
            GameController.manager.TryGetUser(GameController.manager.eventManager.selectedInfo.regimentInfo.coachId, out coachInfo);

            if (coachInfo != null)
            {
                coachNameText.Text = coachInfo.nickname;
                break;
            }
            else
            {
                NetworkController.manager.RequestUserProfile(new List<uint> { GameController.manager.eventManager.selectedInfo.regimentInfo.coachId });
            }
        }
    }

    /// <summary>
    /// Number of seconds the real-time chart window spans: 1024, or the whole workout duration if
    /// that is shorter. Set in Start.
    /// </summary>
    private float oneScreenTime;

    /// <summary>
    /// Maps a ride second to its slot in the 512-slot buffer. Before 70% of the window, the slot is
    /// simply (time-1)/2. After that it stays pinned at the 70% slot while the chart scrolls, until
    /// less than 30% of a window remains, when it moves right toward the end. Example with a 1024 s
    /// window and a 3600 s workout: time 101 → slot 50; time 1001 → slot 358; time 3400 → (1 -
    /// 200/1024) × 512 ≈ slot 412.
    /// </summary>
    public int GetTrueIndex(int time)
    {
        int val = (time - 1) / 2;

        int trueIndex;

        // Two seconds per slot, so a 1024 s window uses 512 slots and a 600 s workout uses 300.
        int pageRideTime = (int)(oneScreenTime * 0.5f);

        if (val > pageRideTime * scrollPercent)
        {
            if (GameController.manager.trainingMan.selectedWorkout.duration - time < oneScreenTime * (1 - scrollPercent))
            {
                trueIndex = (int)((1 - (GameController.manager.trainingMan.selectedWorkout.duration - time) / oneScreenTime) * (pageRideTime));
            }
            else
            {
                trueIndex = (int)(pageRideTime * scrollPercent);
            }
        }
        else
        {
            trueIndex = val;
        }

        // Keeps the result inside the slots this window uses, whatever the time value.
        return Mathf.Clamp(trueIndex, 0, pageRideTime - 1);
    }

    /// <summary>
    /// The order matters here. The step items, maxPower and the target chart are built before
    /// RestoreIndex and the tip setup, and the team-workout voice setup runs last.
    /// </summary>
    void Start()
    {
        // The close button on the mic panel sends permission 0 to end the shared-mic session. The
        // panel is then hidden through HideMicroUI, not here.
        miccloseBtn.onClick.AddListener(() =>
        {
            NetworkController.manager.SendTeamworkoutVoicePermission(0);
        });

        workoutNameText.text = GameController.manager.trainingMan.selectedWorkout.name;

        for (int i = 0; i < GameController.manager.trainingMan.selectedWorkout.stepList.Count; i++)
        {
            TrainingStepItem item = Instantiate(itemPrefab);

            item.transform.SetParent(detailParent, false);

            item.SetContent(GameController.manager.trainingMan.selectedWorkout.stepList[i]);

            itemList.Add(item);
        }

        //设置右侧模型
        float baseTime = 512f;
        // A workout of 1024 s or more gets an overview chart one unit wide per second of duration
        // and a real-time window spanning 1024 s. Shorter workouts fit the overview to 1024 and
        // let the window cover the whole duration.
        if (GameController.manager.trainingMan.selectedWorkout.duration >= baseTime * 2f)
        {
            totalChartParent.GetComponent<RectTransform>().sizeDelta = new Vector2(GameController.manager.trainingMan.selectedWorkout.duration, totalChartParent.GetComponent<RectTransform>().sizeDelta.y);
            realTimeChartParent.GetComponent<RectTransform>().sizeDelta = new Vector2(baseTime * 2f, totalChartParent.GetComponent<RectTransform>().sizeDelta.y);
            oneScreenTime = baseTime * 2f;
        }
        else
        {
            totalChartParent.GetComponent<RectTransform>().sizeDelta = new Vector2(baseTime * 2f, totalChartParent.GetComponent<RectTransform>().sizeDelta.y);
            // The real-time chart is widened by 1024/duration. For example, a 600 s workout gives
            // a width of about 1747.6.
            realTimeChartParent.GetComponent<RectTransform>().sizeDelta = new Vector2(baseTime * 2f * (baseTime * 2f / GameController.manager.trainingMan.selectedWorkout.duration), totalChartParent.GetComponent<RectTransform>().sizeDelta.y);
            oneScreenTime = GameController.manager.trainingMan.selectedWorkout.duration;
        }

        for (int i = 0; i < GameController.manager.trainingMan.selectedWorkout.stepList.Count; i++)
        {
            float power = 0;

            // The unit is compared case-insensitively. Anything other than watts is read as a
            // percentage of the user's FTP; for example, 75 with an FTP of 240 gives 180 W.
            if (GameController.manager.trainingMan.selectedWorkout.stepList[i].unit.ToLower() == "w")
                power = GameController.manager.trainingMan.selectedWorkout.stepList[i].targetPower;
            else
                power = GameController.manager.trainingMan.selectedWorkout.stepList[i].targetPower * 0.01f * GameController.manager.userInfo.FTP;

            if (power > maxPower)
                maxPower = power;
        }

        // Adds 20% headroom above the highest step target, so a 300 W peak gives a 360 W chart
        // ceiling.
        maxPower *= 1.2f;

        //由于课程数据可能不包含functionthersholdPower字段，取不到FTP值
        if (maxPower <= 0)
        {
            maxPower = GameController.manager.userInfo.FTP * 2f;
        }

        realTimeChartParent.GetComponent<Image>().material.SetFloat("_MaxPower", maxPower);

        // Needs maxPower to be final, because it sets the y-axis and clamps the points.
        InitTargetChart();

        // curTipIdx is still -1 here, so this call can only announce the first tip. The loop below
        // then moves the index to the current position.
        ShowTipOffset(BikeManager.manager.GetPlayer().PowerRidingTime);
        RestoreIndex();

        float time = BikeManager.manager.GetPlayer().PowerRidingTime;

        // Points curTipIdx at the last tip that has already begun, so later calls continue with
        // the next tip and do not replay earlier ones. With tips at 0, 60 and 120 s and time 90,
        // curTipIdx becomes 1. If every tip has already begun, the loop leaves the value from the
        // call above.
        for (int i = 0; i < GameController.manager.trainingMan.selectedWorkout.tipList.Count; i++)
        {
            if (time < GameController.manager.trainingMan.selectedWorkout.tipList[i].beginTime)
            {
                curTipIdx = i - 1;
                break;
            }
        }

        if (GameController.manager.CurMatchType == MatchType.TeamWorkout)
        {
            // When statsData already holds samples, the seconds between the last recorded coach
            // time and the current riding time are filled with zero-power samples, so the stats
            // timeline catches up before charting.
            if (BikeManager.manager.statsData.timelst.Count > 0)
            {
                MBike coach = BikeManager.manager.GetPlayerById(GameController.manager.eventManager.selectedInfo.regimentInfo.virtualCoachID);
                long nextTime = BikeManager.manager.statsData.timelst[BikeManager.manager.statsData.timelst.Count - 1];
                int next = 1;
                // The last entry of coachTimelst is a whole-second ride time, and the padding
                // starts from it. nextTime is the last entry of timelst, and each padded sample's
                // timestamp is 1000 after the previous one.
                int idx = BikeManager.manager.statsData.coachTimelst[BikeManager.manager.statsData.coachTimelst.Count - 1];

                if (coach != null && coach.recentRidingInfo != null)
                {
                    float ridingTime = 0;
                    // A coach pads up to its own riding time; other riders pad up to the time the
                    // virtual coach last reported.
                    if (GameController.manager.eventManager.IsCoach)
                    {
                        ridingTime = BikeManager.manager.GetPlayer().PowerRidingTime;
                    }
                    else
                    {
                        ridingTime = coach.recentRidingInfo.ridingtime;
                    }

                    ShowTipOffset(ridingTime);

                    // Adds one sample for each whole second from idx up to below ridingTime. For
                    // example, idx 100 and ridingTime 105.4 add six samples, stamped nextTime+1000
                    // through nextTime+6000.
                    for (int j = idx; j < ridingTime; j++)
                    {
                        BikeManager.manager.statsData.AddOne(0, 0, 0, 0, BikeManager.manager.GetPlayer().AccumulateDistance,
                            BikeManager.manager.GetPlayer().CurrentElevation, nextTime + next * 1000, false, 0);
                        next++;
                    }
                }
                else
                {
                    ShowTipOffset(BikeManager.manager.GetPlayer().PowerRidingTime);
                }
            }
            else
            {
                ShowTipOffset(BikeManager.manager.GetPlayer().PowerRidingTime);
            }
        }
        else
        {
            ShowTipOffset(BikeManager.manager.GetPlayer().PowerRidingTime);
        }

        if (GameController.manager.CurMatchType == MatchType.TeamWorkout)
        {
            // Uses the cached profile if there is one; otherwise RequstInfo fills in the coach
            // name later.
            GameController.manager.TryGetUser(GameController.manager.eventManager.selectedInfo.regimentInfo.coachId, out coachInfo);
            if (coachInfo == null)
            {
                StartCoroutine("RequstInfo");
            }
            else
            {
                coachNameText.Text = coachInfo.nickname;
            }

            if (GameController.manager.eventManager.selectedInfo.hasAudio)
            {
                // Courses with audio play a clip attached to this GameObject instead of joining a
                // voice room. In that case joinRoom stays false, so Update shows no voice level.
                GameController.manager.voiceMan.workoutAudio = new WorkoutAudio();
                GameController.manager.voiceMan.workoutAudio.AttachAudioSource(gameObject);
                GameController.manager.voiceMan.SetSpeakerLevel(GameController.manager.voiceMan.speakerVolume);
                // Only the file name part of the audio URL is passed to LoadMusic.
                string clipName = System.IO.Path.GetFileName(GameController.manager.eventManager.selectedInfo.audioUrl);
                StartCoroutine(GameController.manager.voiceMan.workoutAudio.LoadMusic(clipName));
            }
            else
            {
                GameController.manager.voiceMan.InitVoice();

                // The second argument is true for a coach or narrator. The result also turns on
                // the voice-level meter in Update.
                joinRoom = GameController.manager.voiceMan.JoinRoom(GameController.manager.eventManager.selectedInfo.eid.ToString(), GameController.manager.eventManager.IsCoach || GameController.manager.eventManager.IsNarrater);

                // Runs after a successful join and after the retry below. Coaches and narrators
                // get their mic opened once voice has initialised, and every participant's speaker
                // is switched on.
                Utils.Util.NoneParamFunction callback = () =>
                {
                    if (GameController.manager.eventManager.IsCoach || GameController.manager.eventManager.IsNarrater)
                    {
                        StartCoroutine(OpenMic());
                    }
                    GameController.manager.voiceMan.SpeakerOperation(true);
                };

                if (!joinRoom)
                {
                    // If the first join fails, a confirm dialog offers one retry. Confirming runs
                    // the callback whatever the second JoinRoom returns; cancelling leaves
                    // joinRoom false.
                    GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_837"),
                        () =>
                    {
                        joinRoom = GameController.manager.voiceMan.JoinRoom(GameController.manager.eventManager.selectedInfo.eid.ToString(), GameController.manager.eventManager.IsCoach || GameController.manager.eventManager.IsNarrater);
                        callback();
                    },
                    () =>
                    {
                    },
                    I18N.manager.GetText("BLS_69"), I18N.manager.GetText("Cancel"));
                }
                else
                {
                    callback();
                }
            }
        }
    }

    /// <summary>
    /// Lets TrainingManager choose the step for the current riding time, then scrolls the step list
    /// to it once the list is laid out.
    /// </summary>
    void RestoreIndex()
    {
        float time = BikeManager.manager.GetPlayer().PowerRidingTime;

        GameController.manager.trainingMan.ConfigStep(time);

        StartCoroutine(ScrllToPos());
    }

    /// <summary>
    /// Selects the current step item and scrolls the left list so that step is in view. It sets
    /// findPos, which lets Update run in team workouts.
    /// </summary>
    IEnumerator ScrllToPos()
    {
        //等待进入骑行场景后数据初始化完成

        yield return new WaitUntil(() => detailParent.childCount != 0);

        // The two end-of-frame waits come after the items exist, so the rect heights read below
        // include the new items.
        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        itemList[GameController.manager.trainingMan.StepIndex].SetSelected(true);

        // The scrollable range is the content height minus the viewport height. If the content is
        // shorter than the viewport, this is negative, the ratio clamps to 0, and the list stays
        // at the top.
        float height = detailParent.GetComponent<RectTransform>().rect.height - leftScrollRect.GetComponent<RectTransform>().rect.height;

        // Each step row is counted as 42 units. Step 5 with a content of 800 and a viewport of 400
        // gives 210/400 = 0.525, so the position is 0.475 (1 is the top).
        float norPos = Mathf.Clamp((GameController.manager.trainingMan.StepIndex * 42) / height, 0, 1);

        leftScrollRect.verticalNormalizedPosition = 1 - norPos;

        findPos = true;

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Waits for voice initialisation plus one second of real time, then clicks the main mic button
    /// through its onClick handlers, as if the user had pressed it.
    /// </summary>
    IEnumerator OpenMic()
    {
        yield return new WaitUntil(() => GameController.manager.voiceMan.initSuc);
        yield return new WaitForSecondsRealtime(1f);

        GameUIControl.instance.allButtonUI.mcBtn.onClick.Invoke();
    }


    /// <summary>
    /// Draws the whole workout's target power as a stepped white line, from 0 to duration on x and
    /// from 0 to maxPower on y.
    /// </summary>
    void InitTargetChart()
    {
        WMG_Axis_Graph axis_Graph;
        WMG_Series series;
        Utils.Util.DrawChart(totalChartParent, out axis_Graph, out series);
        axis_Graph.yAxis.hideGrid = true;
        axis_Graph.xAxis.hideGrid = true;
        axis_Graph.xAxis.AxisMaxValue = GameController.manager.trainingMan.selectedWorkout.duration;
        axis_Graph.xAxis.AxisMinValue = 0;

        axis_Graph.yAxis.AxisMaxValue = maxPower;
        axis_Graph.yAxis.AxisMinValue = 0;
        series.areaShadingType = WMG_Series.areaShadingTypes.None;
        series.pointWidthHeight = 1;
        series.lineScale = 1f;
        series.lineColor = Color.white;

        // Two points per step at the same height give a flat segment for each step and a vertical
        // jump between steps. The line starts and ends at zero power. For steps of 60 s at 100 W
        // and 120 s at 200 W, the points are (0,0), (0,100), (60,100), (60,200), (180,200), then
        // (duration,0).
        var pos = new List<Vector2>();
        pos.Add(new Vector2(0, 0));
        int p = 0;
        for (int i = 0; i < GameController.manager.trainingMan.selectedWorkout.stepList.Count; i++)
        {
            WorkoutStep ws = GameController.manager.trainingMan.selectedWorkout.stepList[i];
            float val = 0;
            // Here the unit is matched exactly: only "%" and "w" give a value, and any other unit
            // plots at 0.
            if (ws.unit == "%")
                val = GameController.manager.userInfo.FTP * (ws.targetPower / 100f);
            else if (ws.unit == "w")
                val = ws.targetPower;

            pos.Add(new Vector2(p, Mathf.Clamp(val, 0, maxPower)));
            pos.Add(new Vector2(p + ws.duration, Mathf.Clamp(val, 0, maxPower)));

            p += ws.duration;
        }

        pos.Add(new Vector2(GameController.manager.trainingMan.selectedWorkout.duration, 0));

        series.pointValues.SetList(pos);

        axis_Graph.Refresh();

    }

    /// <summary>
    /// Time since the last profile request for the mic speaker's name.
    /// </summary>
    private float requestTimer = 0;

    /// <summary>
    /// Ride second of the last sample written. The scrolling branch of DrawRealTimeChart shifts the
    /// buffer by the difference.
    /// </summary>
    private int lastDataTime = 0;

    /// <summary>
    /// True only after a successful voice-room join. It turns on the coach voice-level meter in
    /// Update.
    /// </summary>
    private bool joinRoom = false;
    Coroutine microCor;
    Coroutine aiRidingCor;

    void Update()
    {
        // While the mic panel is open, requestId is non-zero, and the speaker's profile is
        // re-requested every half second until found. requestCount is shared across all
        // ShowMicroUI calls, because neither ShowMicroUI nor HideMicroUI resets it.
        if (requestId != 0) {
            sync_messages.UserInfo t = null;
            requestTimer += Time.deltaTime;
            if (!GameController.manager.TryGetUser(requestId, out t) &&
                requestTimer > 0.5f && requestCount < 5)
            {
                requestTimer = 0;
                NetworkController.manager.RequestUserProfile(new List<uint> { requestId });
                ++requestCount;
            }

            if (GameController.manager.TryGetUser(requestId, out t))
            {
                micnameText.text = t.nickname;
            }
        }

        // The coach panel is shown only in team workouts. This runs before the early returns, so
        // it updates even when nothing else does.
        coachTipObj.gameObject.SetActiveFast(GameController.manager.CurMatchType == MatchType.TeamWorkout);

        if (GameController.manager.trainingMan.selectedWorkout == null || GameController.manager.trainingMan.selectedWorkout.stepList.Count == 0)
        {
            return;
        }

        // Team workouts wait for ScrllToPos, so step advancement and charting start only after the
        // current step has been restored.
        if (GameController.manager.CurMatchType == MatchType.TeamWorkout && !findPos)
        {
            return;
        }

        WorkoutStep curWorkoutStep = GameController.manager.trainingMan.CurStep;

        //判断该客户端显示教练信息还是玩家数据
        MBike mBike;

        mBike = BikeManager.manager.GetFocusPlayer();

        if (mBike == null)
            return;

        // Riding time always comes from the local player, even while another rider is focused.
        float curRidingTime = BikeManager.manager.GetPlayer().PowerRidingTime;

        // A coach or narrator sees their own speaker level; other participants see the incoming
        // voice level.
        if (joinRoom)
        {
            if (GameController.manager.eventManager.IsCoach || GameController.manager.eventManager.IsNarrater)
            {
                coachVoiceImage.fillAmount = GameController.manager.voiceMan.GetSpeakerLevel(true);
            }
            else
            {
                coachVoiceImage.fillAmount = GameController.manager.voiceMan.GetVoiceLevel();
            }
        }

        if (micingUI.activeInHierarchy)
        {
            // The difference between server times is divided by 1000 to get seconds for the h:m:s
            // label.
            float ft = NetworkController.manager.GetServerTime(Time.fixedTime) - microTimer;
            micstatusText.text = "<size=18>连麦中:</size>" + Utils.Util.SecondToStirngWithFormat(ft / 1000f, "h:m:s");
            micfillImg.fillAmount = GameController.manager.voiceMan.GetVoiceLevel();
        }

        // The chart redraw and overview scroll run at most once per timer interval, not every
        // frame.
        totalTime += Time.deltaTime;
        if (totalTime >= timer)
        {
            DrawRealTimeChart();

            //更新滚动条数据
            if (GameController.manager.trainingMan.selectedWorkout.duration > (1024))
            {
                // The scroll stays at 0 until riding time passes 716.8 s (70% of 1024) and reaches
                // 1 when 307.2 s remain. For a 3600 s workout at 2000 s, (2000 - 716.8)/2576 ≈
                // 0.498.
                float percent = (curRidingTime - ((1024) * scrollPercent)) / (GameController.manager.trainingMan.selectedWorkout.duration - 1024);

                scrollView.horizontalNormalizedPosition = Mathf.Clamp(percent, 0, 1);
            }

            totalTime -= timer;
        }

        // Shows the focused rider's data, while the step is always the local player's current
        // step.
        UpdateDataUI(mBike, curWorkoutStep);

        curStepText.text = (GameController.manager.trainingMan.StepIndex + 1).ToString() + "/" + GameController.manager.trainingMan.selectedWorkout.stepList.Count.ToString();

        workoutRateText.text = ((GameController.manager.trainingMan.MultiParam * 100f).ToString("0")) + "%";

        if (mBike == BikeManager.manager.GetPlayer())
        {
            // Only the local rider gets a step countdown. Example: a step of 300 s ending at 600,
            // at time 450, shows 2:30 with the slider at 0.5.
            curRemainTimeText.text = Utils.Util.SecondToStirngWithFormat(Mathf.Max((curWorkoutStep.endTime - curRidingTime), 0), "m:s");
            curRemainTimeSlider.value = 1 - ((curWorkoutStep.endTime - curRidingTime) / (curWorkoutStep.duration));
        }
        else
        {
            curRemainTimeText.text = "--";
            curRemainTimeSlider.value = 0;
        }

        //如果TeamWorkout模式下骑行时间超过课程时间，ui统一显示骑行结束，无其他区分表现
        workoutProgressSlider.value = curRidingTime / GameController.manager.trainingMan.selectedWorkout.duration;
        remainingTimeText.text = Utils.Util.SecondToStirngWithFormat(Mathf.Max(GameController.manager.trainingMan.selectedWorkout.duration - curRidingTime, 0), "h:m:s");

        //心率测试逻辑
        GameController.manager.trainingMan.CalCulateTestHeart(BikeManager.manager.GetPlayer().HeartRate);

        // Advances one step per frame, so a gap that skips several steps is caught up over the
        // next frames. Each time, the list is re-selected and tweened to the new step over 0.5 s,
        // using the same 42-unit row calculation as ScrllToPos.
        if (curRidingTime >= curWorkoutStep.endTime)
        {
            if (GameController.manager.CurMatchType == MatchType.Workout || GameController.manager.CurMatchType == MatchType.TeamWorkout)
            {
                foreach (TrainingStepItem item in itemList)
                {
                    item.SetSelected(false);
                }

                GameController.manager.trainingMan.EnterNextStep();

                itemList[GameController.manager.trainingMan.StepIndex].SetSelected(true);

                float height = detailParent.GetComponent<RectTransform>().rect.height - leftScrollRect.GetComponent<RectTransform>().rect.height;

                float norPos = Mathf.Clamp((GameController.manager.trainingMan.StepIndex * 42) / height, 0, 1);

                DOTween.To(() => leftScrollRect.verticalNormalizedPosition, x => leftScrollRect.verticalNormalizedPosition = x, 1 - norPos, 0.5f);
            }
        }

        if (GameController.manager.CurMatchType == MatchType.TeamWorkout)
        {
            MBike coach = BikeManager.manager.GetPlayerById(GameController.manager.eventManager.selectedInfo.regimentInfo.virtualCoachID);
            // Team-workout tips follow the virtual coach's reported riding time when there is one,
            // so all participants see them together. Otherwise they follow the local rider.
            if (coach != null && coach.recentRidingInfo != null)
            {
                ShowTipOffset(coach.recentRidingInfo.ridingtime);
            }
            else
            {
                ShowTipOffset(BikeManager.manager.GetPlayer().PowerRidingTime);
            }

            // Shown once per session, when riding time first goes past the workout duration.
            if (curRidingTime > GameController.manager.trainingMan.selectedWorkout.duration
                && !showTeamWorkoutEndAlert)
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("TeamWorkoutEndAlert"), 5);
                showTeamWorkoutEndAlert = true;
            }
        }
        else
        {
            ShowTipOffset(BikeManager.manager.GetPlayer().PowerRidingTime);
        }

        // Both charts and the course panel are shown only when the camera is on the local player.
        // This runs after DrawRealTimeChart, so this call sets the charts' final visibility for
        // the frame.
        bool isSelf = BikeManager.manager.GetPlayer() == BikeManager.manager.GetFocusPlayer();

        totalChartParent.gameObject.SetActiveFast(showChart & isSelf);

        realTimeChartParent.gameObject.SetActiveFast(showChart & isSelf);

        leftCourseObj.SetActiveFast(isSelf);

        CheckTorsion();
    }

    /// <summary>
    /// Starts at the 20-second threshold, so the first low-torsion check can fire straight away.
    /// </summary>
    private float torsionCoolDown = 20f;

    /// <summary>
    /// Warns about low torsion (below 5) only while no other warning alert is visible, then waits
    /// 20 seconds of frame time before checking again. The cooldown restarts only when a warning is
    /// actually shown.
    /// </summary>
    private void CheckTorsion()
    {
        if (torsionCoolDown < 20)
        {
            torsionCoolDown += Time.deltaTime;
            return;
        }

        if (BikeManager.manager.GetPlayer().Torsion < 5 && !GameController.manager.warningAlert.gameObject.activeInHierarchy)
        {
            GameController.manager.warningAlert.ShowWarningColorAlert(I18N.manager.GetText("limitTorsion"), Utils.Util.ColorFromString("#FFD836"), 24, 5);
            torsionCoolDown = 0;
        }
    }

    /// <summary>
    /// Fills the metric panel. The focused rider's live values are used only when that rider is the
    /// local user; other riders get values from their last reported riding info, and rows with no
    /// data show placeholders. Everything is blanked when canRiding is false.
    /// </summary>
    private void UpdateDataUI(MBike player, WorkoutStep step)
    {
        if (!GameController.manager.subscribeMan.canRiding)
        {
            DisableOtherData();
            DisableData();
            return;
        }

        // True when the focused bike belongs to the logged-in user. It decides which fields show
        // live values and which show placeholders.
        bool canShowData = player.bikeID == GameController.manager.userInfo.id;

        // Speed is converted from m/s to km/h, so 10 m/s shows 36.0.
        speedText.text = (player.Speed * 3.6f).ToString("0.0") + "<size=18>" + Utils.Util.GetUnit("km/h") + "</size>";

        curTypeText.text = step.zhName;

        powerText.text = player.Power.ToString("0");

        // Power is shown as a percentage of that rider's FTP; for example, 250 W at an FTP of 200
        // gives 125%.
        ftpPercentText.text = canShowData ? (player.Power / player.userInfo.FTP * 100f).ToString("0") + "%" : "--";

        powerText.color = canShowData ? Utils.Util.GetFTPColor(player.Power / player.userInfo.FTP) : Utils.Util.GetFTPColor(0);

        // The font shrinks from 80 to 66 once power reaches four digits.
        powerText.fontSize = player.Power >= 1000 ? 66 : 80;

        powerBg.color = GetStepColor(step);

        FTPBg.color = canShowData ? Utils.Util.GetFTPColor(player.Power / player.userInfo.FTP) : Utils.Util.GetFTPColor(0);

        timeSlierImage.color = GetStepColor(step);

        bool isMHR = GameController.manager.userInfo.heartRateType == HeartRateType.MaxHeartRate;
        // Heart rate divided by the rider's standard heart rate. The user's heart-rate type
        // setting chooses between the MHR and LTHR colour scales.
        float ratio = player.HeartRate / Utils.Util.GetStandardHeartRate(player.userInfo.id);
        if (canShowData)
        {
            heartBg.color = isMHR ? Utils.Util.GetMHRColor(ratio) : Utils.Util.GetLTHRColor(ratio);
            bpmText.color = isMHR ? Utils.Util.GetMHRColor(ratio) : Utils.Util.GetLTHRColor(ratio);
        }
        else
        {
            heartBg.color = Utils.Util.GetMHRColor(0);
            bpmText.color = Utils.Util.GetMHRColor(0);
        }

        if (canShowData)
        {
            targetRpmText.text = step.targetCadence.ToString("0") + Utils.Util.GetUnit("rpm");

            // The target cadence label is hidden for steps without a cadence target.
            targetRpmText.gameObject.SetActiveFast(!Mathf.Approximately(step.targetCadence, 0));

            curPowerText.text = GameController.manager.trainingMan.TargetPower > 0 ? GameController.manager.trainingMan.TargetPower.ToString("0") + Utils.Util.GetUnit("w") : "--";
        }
        else
        {
            curPowerText.text = "--";
            targetRpmText.gameObject.SetActiveFast(false);
        }


        // The compare uses the local player's power and speed, not the focused rider's. The tip
        // appears after 3 s in a row more than 20 W off target while moving, and the timer resets
        // as soon as power is back in range or the bike stops.
        if (Mathf.Abs(GameController.manager.trainingMan.TargetPower - BikeManager.manager.GetPlayer().Power) > 20 && !Mathf.Approximately(BikeManager.manager.GetPlayer().Speed, 0))
        {
            cadenceTipTimer += Time.deltaTime;

            ridingTip.gameObject.SetActiveFast(cadenceTipTimer >= 3f 
                && player == BikeManager.manager.GetPlayer());
        }
        else
        {
            cadenceTipTimer = 0;

            ridingTip.gameObject.SetActiveFast(false);
        }

        if(canShowData)
        {
            // Elevation comes from the session stats, not the bike. Below 1000 it shows metres;
            // otherwise kilometres to one decimal, so 1240 shows 1.2 km.
            elevationText.text = BikeManager.manager.statsData.totalElevation < 1000 ? BikeManager.manager.statsData.totalElevation.ToString("0") + "<size=18>" + Utils.Util.GetUnit("m") + "</size>" : (BikeManager.manager.statsData.totalElevation / 1000).ToString("0.0") + "<size=18>" + Utils.Util.GetUnit("km") + "</size>";
            // Switches to kilometres only above 1000; exactly 1000 still shows as metres.
            distanceText.text = player.AccumulateDistance > 1000 ? (player.AccumulateDistance / 1000).ToString("0.0") + "<size=18>" + Utils.Util.GetUnit("km") + "</size>" : player.AccumulateDistance.ToString("0") + "<size=18>" + Utils.Util.GetUnit("m") + "</size>";

            if (BLEBridge.manager.GetDeviceInfoByType(DeviceType.Heart) != null)
            {
                // The number shown comes straight from the heart-rate device, while the percentage
                // uses the bike's HeartRate value.
                bpmText.text = BLEBridge.manager.GetHeartRate().ToString("0");
                bpmPercentText.text = (player.HeartRate / Utils.Util.GetStandardHeartRate(player.userInfo.id) * 100f).ToString("0") + "%";

                bpmPercentText.color = Utils.Util.ColorFromString("#000000");
                bpmIcon.color = Utils.Util.ColorFromString("#000000");
                bpmNameText.color = Utils.Util.ColorFromString("#000000");
            }
            else
            {
                bpmText.text = "--";
                bpmPercentText.text = "--";
                bpmNameText.color = Utils.Util.ColorFromString("#CCCCCC");
                bpmPercentText.color = Utils.Util.ColorFromString("#CCCCCC");
                heartBg.color = Utils.Util.ColorFromString("#CCCCCC");
                bpmIcon.color = Utils.Util.ColorFromString("#CCCCCC");
            }

            if (BLEBridge.manager.GetDeviceInfoByType(DeviceType.Cadence) != null || BLEBridge.manager.GetDeviceInfoByType(DeviceType.SpinningBike) != null)
            {
                rpmText.text = player.Cadence.ToString("0");

                rpmText.color = Utils.Util.ColorFromString("#000000");
                rpmNameText.color = Utils.Util.ColorFromString("#000000");
            }
            else
            {
                rpmText.text = "--";

                rpmText.color = Utils.Util.ColorFromString("#CCCCCC");
                rpmNameText.color = Utils.Util.ColorFromString("#CCCCCC");
            }

            // With a recorded start time, the total is the server time elapsed since the start,
            // divided by 1000, plus lastRacingTime in seconds. Without one, only lastRacingTime is
            // shown.
            if (BikeManager.manager.startRidingTime != 0)
                totalTimeText.text = Utils.Util.SecondToStirngWithFormat((NetworkController.manager.GetServerTime(Time.fixedTime) - BikeManager.manager.startRidingTime) / 1000f + BikeManager.manager.stMan.lastRacingTime, "h:m:s:c");
            else
                totalTimeText.text = Utils.Util.SecondToStirngWithFormat(BikeManager.manager.stMan.lastRacingTime, "h:m:s:c");
        }
        else
        {
            DisableOtherData();

            // For another rider, the placeholders set above stay for any field the last riding
            // info does not cover, such as the heart-rate percentage.
            var ri = player.recentRidingInfo;

            if(ri != null)
            {
                elevationText.text = ri.elevation < 1000 ? ri.elevation.ToString("0") + "<size=18>" + Utils.Util.GetUnit("m") + "</size>" : ((float)ri.elevation / 1000).ToString("0.0") + "<size=18>" + Utils.Util.GetUnit("km") + "</size>";
                distanceText.text = ri.GetDistance() > 1000 ? (ri.GetDistance() / 1000).ToString("0.0") + "<size=18>" + Utils.Util.GetUnit("km") + "</size>" : ri.GetDistance().ToString("0") + "<size=18>" + Utils.Util.GetUnit("m") + "</size>";
                bpmText.text = ri.heartrate.ToString("0");
                rpmText.text = ri.cadence.ToString("0");
                totalTimeText.text = Utils.Util.SecondToStirngWithFormat(ri.ridingtime, "h:m:s:c");
            }
        }     
    }

    /// <summary>
    /// Resets the secondary metrics to greyed-out placeholders and a zero total time.
    /// </summary>
    public void DisableOtherData()
    {
        elevationText.text = "--" + "<size=18>" + Utils.Util.GetUnit("m") + "</size>";
        distanceText.text = "--" + "<size=18>" + Utils.Util.GetUnit("m") + "</size>";
        bpmText.text = "--";
        bpmPercentText.text = "--";
        bpmNameText.color = Utils.Util.ColorFromString("#CCCCCC");
        bpmPercentText.color = Utils.Util.ColorFromString("#CCCCCC");
        heartBg.color = Utils.Util.ColorFromString("#CCCCCC");
        bpmIcon.color = Utils.Util.ColorFromString("#CCCCCC");
        rpmText.text = "--";

        rpmText.color = Utils.Util.ColorFromString("#CCCCCC");
        rpmNameText.color = Utils.Util.ColorFromString("#CCCCCC");

        totalTimeText.text = Utils.Util.SecondToStirngWithFormat(0, "h:m:s:c");
    }

    /// <summary>
    /// Resets the main metrics to placeholders and the zero-level colours.
    /// </summary>
    public void DisableData()
    {
        speedText.text = "--";
        powerText.text = "--";

        ftpPercentText.text = 0 + "%";

        powerText.color = Utils.Util.GetFTPColor(0);

        FTPBg.color = Utils.Util.GetFTPColor(0);

        heartBg.color = Utils.Util.GetMHRColor(0);

        bpmText.color = Utils.Util.GetMHRColor(0);
    }

    /// <summary>
    /// Uid of the rider whose name the mic panel shows. Zero means no panel and no polling.
    /// </summary>
    uint requestId = 0;
    int requestCount = 0;

    /// <summary>
    /// Opens the mic panel for the given rider and hides the nearby-link button while it is open.
    /// If the name is not cached yet, it stays empty and Update keeps requesting it.
    /// </summary>
    public void ShowMicroUI(uint uid, bool canClose)
    {
        requestId = uid;
        microTimer = NetworkController.manager.GetServerTime(Time.fixedTime);
        micingUI.SetActiveFast(true);
        GameUIControl.instance.allButtonUI.mcNearByBtn.gameObject.SetActiveFast(false);
        
        sync_messages.UserInfo user;
        if (GameController.manager.TryGetUser(uid, out user))
        {
            micnameText.text = user.nickname;
        } else
        {
            micnameText.text = "";
            NetworkController.manager.RequestUserProfile(new List<uint> { uid });
        }

        miccloseBtn.gameObject.SetActiveFast(canClose);
    }

    /// <summary>
    /// Clearing requestId stops the name polling in Update.
    /// </summary>
    public void HideMicroUI()
    {
        micingUI.gameObject.SetActive(false);
        requestId = 0;
    }

    public void SetLinkNearbyBtnStatus(bool status)
    {
        GameUIControl.instance.allButtonUI.mcNearByBtn.gameObject.SetActiveFast(status);
    }

    float cadenceTipTimer = 0;

    bool findPos = false;

    /// <summary>
    /// Index of the last tip announced; -1 means none yet.
    /// </summary>
    int curTipIdx = -1;

    /// <summary>
    /// Announces the next tip when ridingTime reaches its start time, and sets the message stay
    /// time to that tip's duration first. It moves at most one tip per call, so several overdue
    /// tips come out one per call.
    /// </summary>
    void ShowTipOffset(float ridingTime)
    {
        if (curTipIdx + 1 < GameController.manager.trainingMan.selectedWorkout.tipList.Count
        && ridingTime >= GameController.manager.trainingMan.selectedWorkout.tipList[curTipIdx + 1].beginTime)
        {
            curTipIdx++;

            GameUIControl.instance.messageAlertUI.MsgStayTime = GameController.manager.trainingMan.selectedWorkout.tipList[curTipIdx].duration;
            GameController.manager.messageMan.AddItem(GameController.manager.trainingMan.selectedWorkout.tipList[curTipIdx].tip, 1, (int)MessageType.InRide_General);
        }
    }

    /// <summary>
    /// Colours a step by its target as a fraction of FTP. Percent targets are divided by 100, watt
    /// targets by the local player's FTP (300 W at an FTP of 250 gives 1.2), and any other unit is
    /// white.
    /// </summary>
    Color GetStepColor(WorkoutStep ws)
    {
        if (ws.unit == "%")
        {
            return Utils.Util.GetFTPColor(ws.targetPower / 100f);
        }
        else if (ws.unit == "w")
        {
            return Utils.Util.GetFTPColor(ws.targetPower / BikeManager.manager.GetPlayer().userInfo.FTP);
        }

        return Color.white;
    }

    /// <summary>
    /// Time accumulated toward the next chart redraw.
    /// </summary>
    float totalTime;

    /// <summary>
    /// Chart data uploaded to the material as _DataArray, with two seconds per slot as described in
    /// Awake.
    /// </summary>
    Vector4[] dataArray;

    /// <summary>
    /// Index of the first stats entry not yet drawn. SetShaderArray moves it to the end after each
    /// upload.
    /// </summary>
    int currentIndex;

    const int arrWidth = 512;

    /// <summary>
    /// Top of the chart scale: 1.2 times the highest step target in watts, or twice the FTP as a
    /// fallback. Written powers are divided by it.
    /// </summary>
    float maxPower;

    /// <summary>
    /// Writes each stats entry not yet drawn into the buffer, then uploads it. This reads
    /// coachTimelst and powerlst at the same index, so it assumes the two lists stay aligned. The
    /// branches match GetTrueIndex: fill in place before 70% of the window, shift-and-append in the
    /// middle, and fill toward the right near the end.
    /// </summary>
    void DrawRealTimeChart()
    {
        for (int i = currentIndex; i < BikeManager.manager.statsData.coachTimelst.Count; i++)
        {
            int time = BikeManager.manager.statsData.coachTimelst[i];

            int trueIndex = GetTrueIndex(time);

            // Odd seconds (mod 0) take the x,y half of a slot and even seconds (mod 1) take z,w.
            // For example, time 1 and time 2 both land in slot 0.
            int val = (time - 1) / 2;

            int pageRideTime = (int)(oneScreenTime * 0.5f);

            // Parity of the pinned 70% slot, used near the end to pick which half of a slot a
            // sample goes to. With 512 slots, ceil(358.4) = 359 gives 1, so mod 0 samples go to
            // x,y.
            int myIdx = Mathf.CeilToInt(pageRideTime * scrollPercent) % 2;

            int mod = (time - 1) % 2;

            float power = BikeManager.manager.statsData.powerlst[i];

            float idx = Utils.Util.GetFTPColorIdx(power / GameController.manager.userInfo.FTP);

            if (val > pageRideTime * scrollPercent)
            {
                if ((GameController.manager.trainingMan.selectedWorkout.duration - time) < oneScreenTime * (1 - scrollPercent))
                {
                    if (mod != myIdx)
                    {
                        dataArray[trueIndex] = new Vector4(power / maxPower, idx, dataArray[trueIndex].z, dataArray[trueIndex].w);
                    }
                    else
                    {
                        dataArray[trueIndex] = new Vector4(dataArray[trueIndex].x, dataArray[trueIndex].y, power / maxPower, idx);
                    }
                }
                else
                {
                    // Shifts everything up to the pinned slot left by one second for every second
                    // since the last sample. Each slot's z,w moves to its x,y, and the next slot's
                    // x,y fills its z,w. The pinned slot's second half is zeroed and then receives
                    // the new sample.
                    int distance = time - lastDataTime;
                    for (int j = 0; j < distance; j++)
                    {
                        for (int k = 0; k <= trueIndex; k++)
                        {
                            if (k != trueIndex)
                                dataArray[k] = new Vector4(dataArray[k].z, dataArray[k].w, dataArray[k + 1].x, dataArray[k + 1].y);
                            else
                                dataArray[k] = new Vector4(dataArray[k].z, dataArray[k].w, 0, 0);
                        }
                    }
                    dataArray[trueIndex] = new Vector4(dataArray[trueIndex].x, dataArray[trueIndex].y, power / maxPower, idx);
                }
            }
            else
            {
                // Before scrolling, trueIndex equals val, so this only fills one half of the slot
                // and keeps the other.
                if (mod == 0)
                {
                    dataArray[trueIndex] = new Vector4(power / maxPower, idx, dataArray[val].z, dataArray[val].w);
                }
                else if (mod == 1)
                {
                    dataArray[trueIndex] = new Vector4(dataArray[val].x, dataArray[val].y, power / maxPower, idx);
                }
            }

            // Records the time of the last written sample for the shift distance the next call
            // uses.
            lastDataTime = time;
        }

        SetShaderArray();
    }

    void SetShaderArray()
    {
        realTimeChartParent.GetComponent<Image>().material.SetVectorArray("_DataArray", dataArray);

        realTimeChartParent.gameObject.SetActiveFast(true);

        // Uses powerlst's count as the next starting index, on the same alignment assumption as
        // the loop.
        currentIndex = BikeManager.manager.statsData.powerlst.Count;
    }


    /// <summary>
    /// Clears the chart and training data, turns the mic off and, in team workouts, leaves the
    /// voice room for this event.
    /// </summary>
    void OnDestroy()
    {
        EmptyData();

        GameController.manager.voiceMan.MicOperation(false);
        if(GameController.manager.CurMatchType == MatchType.TeamWorkout)
            GameController.manager.voiceMan.QuitRoom(GameController.manager.eventManager.selectedInfo.eid.ToString());
    }

    /// <summary>
    /// Returns the shared chart material to an empty state (scale 1, all-zero buffer), then passes
    /// the destroy flag to TrainingManager.EmptyData.
    /// </summary>
    public void EmptyData(bool destroy = true)
    {
        realTimeChartParent.GetComponent<Image>().material.SetFloat("_MaxPower", 1f);

        dataArray = new Vector4[arrWidth];

        realTimeChartParent.GetComponent<Image>().material.SetVectorArray("_DataArray", dataArray);

        GameController.manager.trainingMan.EmptyData(destroy);
    }

    /// <summary>
    /// Makes the team-workout end alert appear only once.
    /// </summary>
    bool showTeamWorkoutEndAlert = false;
}
