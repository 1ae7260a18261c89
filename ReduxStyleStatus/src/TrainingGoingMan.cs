/*
 * Runs a structured workout on screen and records it. Init builds one list item per step, resets
 * timing and opens a FIT file. SetDuration is then called over and over with the total riding
 * time: it moves through the steps, updates the progress items, writes about one record per second
 * and refreshes the target and remaining-time panel. SetPause folds paused time out of the elapsed
 * duration, and SetUserInput colours the targets against live power and cadence. CalSummary closes
 * the FIT file and works out calories, completion, NP-based IF and TSS, and an FTP estimate.
 */
using UnityEngine;
using UnityEngine.UI;
using Michsky.UI.ModernUIPack;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BaseData;
using Utils;

public class TrainingGoingMan : MonoBehaviour
{
    /// <summary>
    /// Server time taken in Init; it is also the start time handed to the FIT writer.
    /// </summary>
    [System.NonSerialized]
    public long startRidingTime;
    public TrainingGoingItem itemPrefab;
    public Transform itemParent;
    List<WorkoutStep> stepLst;
    public Workout workout;
    public bool IsInit = false;
    public Text workoutName;
    public Text workoutTotalDuration;
    public float totalDuration;

    public Button pauseButton;
    public Text pauseText;
    public float contentitemSpacing = 1.5f;
    /// <summary>
    /// Elapsed workout seconds with paused time removed. SetDuration recomputes it on each call.
    /// </summary>
    float currentduration;
    public float CurrentDuration
    {
        get
        {
            return currentduration;
        }
    }
    /// <summary>
    /// Index of the step in progress. It equals stepLst.Count once every step is done, and the
    /// getters below then return their "no step" values.
    /// </summary>
    int currentStep;
    /// <summary>
    /// Cumulative end time of the current step. For steps of 300 s and 600 s it is 300 during the
    /// first step and 900 during the second.
    /// </summary>
    float nextStepDuration;
    public Text RemainTime;
    public Text TargetPower;
    public Text TargetCadence;
    public Text TargetPowerUnit;
    public Text TargetCadUnit;
    public Color normTargetColor;
    public Color highTargetColor;
    public Color lowTargerColor;
    public GameObject tipObj;
    public Text tipContent;

    private FitWriter fitWriter;

    public string fitPath;

    /// <summary>
    /// Scrolls so that item idx sits two rows below the top. Row height is preferredHeight plus
    /// spacing, so a height of 40 and spacing of 1.5 give 41.5 × (5 − 2) = 124.5 for idx 5. For idx
    /// below 2 the offset is negative. The normalized position is then kept within 0..1.
    /// </summary>
    void ScrollToItem(int idx)
    {
        RectTransform rectTransform = sRect.content;
        float targetPos = (itemPrefab.GetComponent<LayoutElement>().preferredHeight + contentitemSpacing) * (idx - 2);
        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, targetPos);
        
        if (sRect.verticalNormalizedPosition < 0)
        {
            sRect.verticalNormalizedPosition = 0;
        }
        if (sRect.verticalNormalizedPosition > 1)
        {
            sRect.verticalNormalizedPosition = 1;
        }
    }

    
	// Use this for initialization
	void Start ()
	{
        pauseButton.onClick.AddListener(PauseButtonOnClick);
    }
	
	void PauseButtonOnClick( )
    {
        BikeManager.manager.ToggleTrainingStartStop();
    }

    /// <summary>
    /// −1 means no SetDuration call has happened yet. SetPause ignores calls until it is set.
    /// </summary>
    float start_time = -1;

    /// <summary>
    /// Resets timing and creates the step items in step order, because SetDuration finds each item
    /// with GetChild(currentStep). stepLst[0] is read, so the workout needs at least one step or
    /// this throws.
    /// </summary>
    public void Init(Workout w)
    {
        pausedTime = 0;
        lastchecktime = 0;
        start_time = -1;
        begin_stamp = NetManager.GetTime();
        workoutName.text = w.name;
        // Whole minutes, truncated: 2750 s shows "45".
        workoutTotalDuration.text = ((int)(w.duration / 60)).ToString("0");
        totalDuration = w.duration;
        workout = w;
        stepLst = w.stepList;

        foreach (WorkoutStep s in stepLst)
        {
            TrainingGoingItem go = Instantiate(itemPrefab); 
            go.Init(s.duration, s.zhName);
            go.SetUnfinished();
            go.transform.SetParent(itemParent, false);
        }
        currentStep = 0;
        nextStepDuration = stepLst[0].duration;
        IsInit = true;

        SetPanelContent();

        // The FIT files go in a subfolder of the user's Personal folder, which is created if it is
        // missing.
        string fitDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        string outputDir = Path.Combine(Path.Combine(fitDir, "Lanvevia"), "WorkoutFit");

        if (!Directory.Exists(outputDir))
        {
            Directory.CreateDirectory(outputDir);
        }

        long startTime =(long)NetworkController.manager.GetServerTime(Time.fixedTime); 
        this.startRidingTime = startTime;
        
        System.DateTime currentTime = System.DateTime.Now;

        // The name is built from the user id and the local time parts with no zero padding, so
        // one-digit months, hours and so on make shorter names.
        string filename = GameController.manager.userInfo.id.ToString("0") + "_" + currentTime.Year + "-" + currentTime.Month + "-" + currentTime.Day + "-" + currentTime.Hour + "-" + currentTime.Minute + "-" + currentTime.Second + ".fit";

        fitWriter = new FitWriter( Path.Combine( outputDir,filename ) , startTime);
        fitPath = Path.Combine(outputDir, filename);
    }

    public List<float> powerlst_for_NP;
    public List<float> avgPowerLst;
    float NP4 = 0;
    public float NP = 0;
    float completionX2 = 0;
    public int completion = 0;
    public float cal;
    public float TSS;
    public float IF;

    /// <summary>
    /// Rolling-average NP. From the 30th sample on, each call averages the last 30 powers and
    /// raises that average to the fourth power. It keeps a running mean of those values in NP4 and
    /// takes the fourth root. At a steady 200 W every term is 200⁴, so NP is 200. WritingFitInfo
    /// calls this at most once per second of workout time, so the window is about 30 s.
    /// </summary>
    void CalNp(float power)
    {
        powerlst_for_NP.Add(power);
        if(powerlst_for_NP.Count < 30)
        {
            return;
        }
        float avg = 0;
        int idx = powerlst_for_NP.Count-1;
        int cnt = 30;
        while(cnt > 0)
        {
            avg += powerlst_for_NP[idx];
            cnt--;
            idx--;
        }
        avg = Mathf.Pow(avg / 30, 4);
        int cnt2 = avgPowerLst.Count;
        avgPowerLst.Add(avg);
        // Incremental mean: cnt2 is the count before adding, so (old·n + x)/(n+1).
        NP4 = (NP4 * cnt2 + avg) / avgPowerLst.Count ;
        NP = Mathf.Pow(NP4, 1f/4f);
    }

    public List<float> powerlst;
    public List<float> cadencelst;
    public List<float> heartlst;
    public List<float> timelst;

    [System.NonSerialized]
    public long begin_stamp= 0 ;
    /// <summary>
    /// Starts at −1 so that the first sample always passes the 1000 ms gap check.
    /// </summary>
    long lastStamp = -1 ;


    /// <summary>
    /// Writes one sample and adds it to the summary totals. It does nothing if there is no writer
    /// (before Init or after CalSummary), if the workout is under 0.1 s, or if less than 1000 ms of
    /// workout time has passed since the last record. Timing uses currentduration, so paused time
    /// does not advance records.
    /// </summary>
    void WritingFitInfo()
    {
        if (fitWriter == null)
        {
            return;
        }
        MBike bike = BikeManager.manager.GetPlayer();

        if (currentduration < 0.1f)
        {
            return;

        }
        // Record timestamp in milliseconds, counted from begin_stamp set in Init plus unpaused
        // workout time.
        long epoch_time = begin_stamp + (long)(currentduration * 1000.0f);
        if (epoch_time - lastStamp < 1000)
        {
            return;

        }
        lastStamp = epoch_time;

        // In FTP test mode, only samples taken during step FTPValidSegEdx count toward
        // CalculatedFTP.
        if (GameController.manager.inFTPTestMode)
        {
            if(GameController.manager.FTPValidSegEdx == currentStep)
            {
                ftpPowerCount++;
                totalFTPPower += bike.Power;
            }

        }


        fitWriter.WriteRecord( bike.Power, bike.Speed, bike.Cadence, bike.HeartRate, bike.AccumulateDistance, bike.CurrentElevation, bike.CurrentSlope, 
            epoch_time, bike.transform.position.x, bike.transform.position.z,false);

        CalNp(bike.Power);
        powerlst.Add(bike.Power);
        cadencelst.Add(bike.Cadence);
        heartlst.Add(bike.HeartRate);
        timelst.Add(currentduration);

        // Adds the squared gap from the midpoint of the power band. Steps with a negative low
        // bound have no target and are skipped. For FTP workouts the band is in percent of FTP:
        // 90–110 % at an FTP of 250 gives a target of 250 W, so riding at 240 W adds 100.
        if (currentStep < stepLst.Count && stepLst[currentStep].targetPowerLow > 0)
        {
            if (workout.isFTP)
            {
                completionX2 += Mathf.Pow(bike.Power - (stepLst[currentStep].targetPowerLow + stepLst[currentStep].targetPowerHigh) / 2 * GameController.manager.userInfo.FTP / 100 , 2 );
            }
            else
            {
                completionX2 += Mathf.Pow(bike.Power - (stepLst[currentStep].targetPowerLow + stepLst[currentStep].targetPowerHigh) / 2, 2);
            }
        }
        // Running sums that CalSummary divides by avgCount to get averages.
        avgPower += bike.Power;
        avgCadence += bike.Cadence;
        avgSpeed += bike.Speed;
        avgHeart += bike.HeartRate;
        avgCount++;
    }

    /// <summary>
    /// Releases the writer if CalSummary never ran, since CalSummary sets fitWriter to null.
    /// </summary>
    private void OnDestroy()
    {
        if (fitWriter != null)
        {
            fitWriter.Destroy();
        }
    }

    float avgPower = 0;
    float avgCadence = 0;
    float avgHeart = 0; 
    float avgSpeed = 0;
    int avgCount = 0;
    /// <summary>
    /// Finishes the recording. It needs a live fitWriter, so it belongs after Init and runs once.
    /// Calories are average power × RidingTime / 990: 200 W for 3600 s gives about 727.
    /// </summary>
    public void CalSummary()
    {
        BikeManager bikeManager = BikeManager.manager;
        MBike bike = bikeManager.GetPlayer();
        cal = (avgPower / avgCount) * bike.RidingTime / 990f;

        fitWriter.EndWriting(bikeManager.statsData.totalElevation, bike.AccumulateDistance, totalDuration,  cal ,
           bikeManager.statsData.maxPower, bikeManager.statsData.maxSpeed, bikeManager.statsData.maxCadence, bikeManager.statsData.maxHeart,
           avgPower / avgCount, avgSpeed / avgCount, avgCadence / avgCount, avgHeart / avgCount 
            ,NetworkController.manager.GetServerTime(Time.fixedTime));
        // With the writer null, later WritingFitInfo calls write nothing.
        fitWriter = null;
        // RMS gap from the target. completion = 100 − RMS, kept within 0..100, so a mean square of
        // 100 gives 90. avgCount counts every sample, including those from steps with no target.
        // When avgCount is 0 the division result is replaced by a completion of 0.
        completionX2 = completionX2 / avgCount;
        if (avgCount > 0)
        {
            completion = (int)Mathf.Clamp(100.0f - Mathf.Sqrt(completionX2), 0f, 100f);
        }
        else
        {
            completion = 0;
        }

        // Without a positive FTP, IF and TSS are set to −1 as "not available".
        if (GameController.manager.userInfo.FTP <= 0)
        {
            IF = -1;
            TSS = -1;
        }
        else
        {
            IF = NP / GameController.manager.userInfo.FTP;
            // FTP·36 stands for FTP·3600/100, which turns seconds into hours and scales the result
            // to a score. For 3600 s, NP 200 and FTP 250: IF 0.8 and TSS = 3600·200·0.8/9000 = 64.
            TSS = (totalDuration * NP * IF) / (GameController.manager.userInfo.FTP * 36);
        }

        // 95 % of the mean power over the counted FTP-test samples.
        CalculatedFTP = totalFTPPower / ftpPowerCount * 0.95f;
    }

    private int ftpPowerCount = 0;
    private float totalFTPPower = 0;

    public float CalculatedFTP = 0;

    public ScrollRect sRect;
    /// <summary>
    /// Compares live values with the current step's bands, which are in percent of FTP for FTP
    /// workouts. A negative low bound means no target: both arrows are hidden and the normal colour
    /// is used. Values equal to a bound count as in range. Power and cadence are judged separately.
    /// </summary>
    public void SetUserInput(float power, float cadence)
    {
        if (!IsInit || currentStep >= stepLst.Count)
            return;
        
        WorkoutStep step = stepLst[currentStep];
        float lowPow = 0; 
        float highPow = 0;
        if (workout.isFTP == false)
        {
            lowPow = step.targetPowerLow;
            highPow = step.targetPowerHigh;
        }
        else
        {
            lowPow = step.targetPowerLow * GameController.manager.userInfo.FTP / 100;
            highPow = step.targetPowerHigh * GameController.manager.userInfo.FTP / 100;
        }

        float lowCad = step.targetCadenceLow; 
        float highCad = step.targetCadenceHigh;

        if (lowPow < 0)
        {
            powerTooHigh.gameObject.SetActive(false);
            powerTooLow.gameObject.SetActive(false);
            TargetPower.color = normTargetColor;
            TargetPowerUnit.color = normTargetColor;

        }
        else if (power > highPow)
        {
            powerTooHigh.gameObject.SetActive(true);
            powerTooLow.gameObject.SetActive(false);
            TargetPower.color = highTargetColor;
            TargetPowerUnit.color = highTargetColor;
        }
        else if (power < lowPow)
        {
            powerTooHigh.gameObject.SetActive(false);
            powerTooLow.gameObject.SetActive(true);
            TargetPower.color = lowTargerColor;
            TargetPowerUnit.color = lowTargerColor;
        }
        else
        {
            powerTooHigh.gameObject.SetActive(false);
            powerTooLow.gameObject.SetActive(false);
            TargetPower.color = normTargetColor;
            TargetPowerUnit.color = normTargetColor;
        }

        if (lowCad < 0)
        {
            cadenceTooHigh.gameObject.SetActive(false);
            cadenceTooLow.gameObject.SetActive(false);
            TargetCadence.color = normTargetColor;
            TargetCadUnit.color = normTargetColor;
        }
        else if (cadence > highCad)
        {
            cadenceTooHigh.gameObject.SetActive(true);
            cadenceTooLow.gameObject.SetActive(false);
            TargetCadence.color = highTargetColor;
            TargetCadUnit.color = highTargetColor;
        }
        else if (cadence < lowCad)
        {
            cadenceTooHigh.gameObject.SetActive(false);
            cadenceTooLow.gameObject.SetActive(true);
            TargetCadence.color = lowTargerColor;
            TargetCadUnit.color = lowTargerColor;
        }
        else
        {
            cadenceTooHigh.gameObject.SetActive(false);
            cadenceTooLow.gameObject.SetActive(false);
            TargetCadence.color = normTargetColor;
            TargetCadUnit.color = normTargetColor;
        }
    }

    public Image powerTooHigh;
    public Image powerTooLow;
    public Image cadenceTooHigh;
    public Image cadenceTooLow;
    [System.NonSerialized]
    public float lastchecktime;
    [System.NonSerialized]
    public float pausedTime;

    /// <summary>
    /// Meant to be called while riding time keeps running during a pause. It adds the time since
    /// the last check to pausedTime and moves lastchecktime forward. With start_time 10,
    /// lastchecktime 50 and a call at 65, pausedTime grows by 5 and lastchecktime becomes 55.
    /// SetDuration then takes the same span off currentduration.
    /// </summary>
    public void SetPause(float totalRidingTime)
    {
        if (start_time < 0)
        {
            return;
        }

        float pdt = totalRidingTime - start_time - lastchecktime;
        pausedTime += pdt;
        lastchecktime = totalRidingTime - start_time;
    }

    /// <summary>
    /// Main tick. The first call fixes start_time, so elapsed time is counted from then, minus
    /// pausedTime. It needs Init first, and it stops changing anything once all steps are finished.
    /// </summary>
    public void SetDuration(float totalRidingTime)
    {
        if (!IsInit || currentStep >= stepLst.Count)
            return;
        
        if (start_time < 0)
        {
            start_time = totalRidingTime;
        }
        lastchecktime = totalRidingTime - start_time;
        currentduration = lastchecktime - pausedTime;

        // Moves at most one step per call, even if the elapsed time has already passed several
        // step ends.
        if (currentduration > nextStepDuration)
        {
            itemParent.GetChild(currentStep).GetComponent<TrainingGoingItem>().SetFinished();
            currentStep++;
            if (currentStep >= stepLst.Count)
            {
                currentStep = stepLst.Count;
                return;
            }
            else
            {
                nextStepDuration += stepLst[currentStep].duration;
                // Fraction of the new step already done. For a 600 s step ending at 900 with
                // currentduration at 450: 1 − 450/600 = 0.25.
                float ongoingPos = 1 - ((nextStepDuration - currentduration) / stepLst[currentStep].duration);
                itemParent.GetChild(currentStep).GetComponent<TrainingGoingItem>().SetOngoing(ongoingPos);

                ScrollToItem(currentStep);
            }
        }
        else
        {
            float ongoingPos = 1 - ((nextStepDuration - currentduration) / stepLst[currentStep].duration);
            itemParent.GetChild(currentStep).GetComponent<TrainingGoingItem>().SetOngoing(ongoingPos);

        }

        // Samples are recorded only up to the workout's total duration.
        if (currentduration <= totalDuration)
            WritingFitInfo();

        SetPanelContent();
    }

    float tipShowTimer = 0;
    bool enableTipShow = true;

    /// <summary>
    /// Shows the tip and blocks further tips until TipDisp hides it after tip.duration seconds.
    /// </summary>
    void SetTipConent(TipOffset tip)
    {
        this.tipShowTimer = tip.duration;
        tipContent.text = tip.tip;
        tipObj.SetActive(true);
        enableTipShow = false;
        StartCoroutine("TipDisp");
    }

    /// <summary>
    /// Waits in scaled time, so a changed timeScale changes how long the tip stays up.
    /// </summary>
    IEnumerator TipDisp()
    {
        
        yield return new WaitForSeconds(tipShowTimer);
        tipContent.text = string.Empty;
        tipObj.SetActive(false);
        enableTipShow = true;
    }

    public GameObject targetPowerObj;
    public Text targetPowerText;
    /// <summary>
    /// Midpoint of the power band, converted from percent of FTP when isFTP is set. It returns 0
    /// when there is no step or no target.
    /// </summary>
    public float GetTargetPower( )
    {
        if (currentStep >= stepLst.Count || !IsInit || stepLst[currentStep].targetPowerLow < 0)
        {
            return 0;
        }

        if (workout.isFTP == false)
        {
            return (stepLst[currentStep].targetPowerHigh + stepLst[currentStep].targetPowerLow) / 2f;
        }

        return (stepLst[currentStep].targetPowerHigh + stepLst[currentStep].targetPowerLow) / 2f *
            GameController.manager.userInfo.FTP / 100;
    }

    public float GetTargetCadence()
    {
        if (currentStep >= stepLst.Count || !IsInit || stepLst[currentStep].targetCadenceLow < 0)
        {
            return 0;
        }

        return (stepLst[currentStep].targetCadenceLow + stepLst[currentStep].targetCadenceHigh) / 2f;
    }

    public int GetTargetSectionDuration( )
    {
        if (currentStep >= stepLst.Count || !IsInit)
        {
            return 0;
        }

        return stepLst[currentStep].duration;
    }

    public int GetSectionIdx( )
    {
        if (currentStep >= stepLst.Count || !IsInit)
        {
            return -1;
        }

        return currentStep;
    }

    float targetPowerHideSecs;
    Coroutine targetPowerPromptHideCoroutine;
    //下调提示
    public void SetTargetDowngradePrompt(bool show, string text, float secs = 30)
    {
        targetPowerHideSecs = secs;
        targetPowerObj.SetActiveFast(show);
        if (text != targetPowerText.text)
        {
            targetPowerText.text = text;
        }
        if (targetPowerPromptHideCoroutine != null)
        {
            StopCoroutine(targetPowerPromptHideCoroutine);
            targetPowerPromptHideCoroutine = null;
        }
        targetPowerPromptHideCoroutine = StartCoroutine(DelayHideTargetDowngradePrompt());
    }

    IEnumerator DelayHideTargetDowngradePrompt()
    {
        yield return new WaitForSecondsRealtime(targetPowerHideSecs);
        targetPowerObj.gameObject.SetActiveFast(false);
    }

    /// <summary>
    /// Shows midpoint targets ("--" when the low bound is negative) and the time left in the step.
    /// 125.7 s left shows "02:05".
    /// </summary>
    void SetPanelContent()
    {
        if (currentStep >= stepLst.Count || !IsInit )
            return;
        
        WorkoutStep step = stepLst[currentStep];
        if (step.targetPowerLow < 0)
        {
            TargetPower.text = "--";
        }
        else
        {
            if (workout.isFTP == false)
                TargetPower.text = ((step.targetPowerHigh + step.targetPowerLow) / 2f).ToString("0");
            else
                TargetPower.text = ((step.targetPowerHigh + step.targetPowerLow) / 2f * GameController.manager.userInfo.FTP / 100).ToString("0");
        }

        if (step.targetCadenceLow < 0)
        {
            TargetCadence.text = "--";
        }
        else
        {
            TargetCadence.text = ((step.targetCadenceHigh + step.targetCadenceLow) / 2f).ToString("0");
        }

        float remainDur = nextStepDuration - currentduration;
        int min = (int)(remainDur / 60);
        int sec = (int)(remainDur - (60 * min));
        RemainTime.text = min.ToString("00") + ":" + sec.ToString("00");


        float workoutRemain = totalDuration - currentduration;
        // Remaining workout minutes, rounded by the "0" format rather than truncated: 170 s shows
        // "3".
        workoutTotalDuration.text = (Mathf.Clamp(workoutRemain, 0,  totalDuration) / 60).ToString("0");

        // A tip with a negative step is timed from the workout start; any other tip is timed from
        // the start of its own step, which is nextStepDuration minus the step's duration. A tip
        // fires during the 2 s after its offset, and only the first match is shown.
        if (enableTipShow)
        {
            foreach (var t in workout.tipList)
            {
                if (t.step < 0)
                {
                    if (currentduration - t.offset < 2 && currentduration - t.offset > 0)
                    {
                        SetTipConent(t);
                        break;
                    }
                }
                else if( t.step == currentStep)
                {
                    float tt = currentduration - (nextStepDuration - step.duration);
                    if (tt - t.offset < 2 && tt - t.offset > 0 )
                    {
                        SetTipConent(t);
                        break;
                    }
                }

            }
        }
    }

    /// <summary>
    /// Uses the workout's own duration. Unlike SetDuration, this can be true before every step item
    /// is marked finished.
    /// </summary>
    public bool IsEnded()
    {
       return currentduration >= workout.duration; 
    }

    public Image targePowerIndicator;
    public Sprite[] targetPowerIcons;
    public Text targetPowerPrompt;
    /// <summary>
    /// Icon 0 means target power is on and icon 1 means off. The prompt text comes from I18N keys.
    /// </summary>
    public void SetTargetPowerOnOff(bool s)
    {
        if (s)
        {
            targePowerIndicator.sprite = targetPowerIcons[0];
            targetPowerPrompt.text = I18N.manager.GetText("TargetPowerOn");
        }
        else
        {
            targePowerIndicator.sprite = targetPowerIcons[1];
            targetPowerPrompt.text = I18N.manager.GetText("TargetPowerOff");
        }
    }

    // Update is called once per frame
    void Update ()
	{
        // Only the creator of the current team sees the pause button. The label follows
        // BikeManager's trainingStart flag every frame.
        if (GameController.manager.teamMan.currentTeam != null && GameController.manager.teamMan.currentTeam.createrID == GameController.manager.userInfo.id)
        {
            pauseButton.gameObject.SetActive(true);
        }
        else
        {
            pauseButton.gameObject.SetActive(false);
        }


        if (BikeManager.manager.trainingStart)
        {
            pauseText.text = I18N.manager.GetText("PauseTraining");
        }
        else
        {
            pauseText.text = I18N.manager.GetText("StartTraining");
        }
    }
}
