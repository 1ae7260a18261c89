/*
 * Holds the workout catalog parsed from LitJson data and the progress of the workout being ridden.
 * Catalog parsers fill categories, PreWorkout classes keyed by classid, and workout summaries
 * keyed by id or mwid. ParseOneRidingWorkout and ParseOneMusicWorkout then build a full workout,
 * with its nested steps flattened in order and given cumulative end times, and it replaces the
 * summary in its dictionary. During a ride, selectedWorkout and stepIndex pick CurStep;
 * EnterNextStep and ConfigStep move stepIndex, and TargetPower scales the step's target by FTP and
 * MultiParam. Step names come from whichever intensity table ResetIntensity last chose, at parse
 * time.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using LitJson;
using System;

public class TrainingMan
{
    /// <summary>
    /// Replaced wholesale by ParseAllWorkoutCat; each category's position in this list equals its
    /// originIdx.catIdx.
    /// </summary>
    public List<WorkoutCat> cats = new List<WorkoutCat>();
    /// <summary>
    /// Cleared and refilled by ParseAllPlanWorkout, one entry per element of the server array.
    /// </summary>
    public List<PlanWorkoutInfo> planWorkoutInfos = new List<PlanWorkoutInfo>();

    /// <summary>
    /// Keyed by classid. Catalog parsing keeps the first object seen for a classid.
    /// ParseRidingWorkoutList and ParseMusicWorkoutList update that same object in place, so
    /// category lists holding the reference see the details, or they create and register a new one
    /// for an unknown classid.
    /// </summary>
    public Dictionary<long, PreWorkout> preWorkoutDict = new Dictionary<long, PreWorkout>();
    /// <summary>
    /// List parsers add a summary only when the id is absent; ParseOneRidingWorkout overwrites the
    /// entry with the full workout including its steps.
    /// </summary>
    public Dictionary<long, Workout> workoutDict = new Dictionary<long, Workout>();   //骑行视频
    /// <summary>
    /// Keyed by musicWorkout.mwid and filled the same way as workoutDict by the music list parser
    /// and the single music workout parser.
    /// </summary>
    public Dictionary<long, Workout> musicWorkoutDict = new Dictionary<long, Workout>();  // 音乐视频
    /// <summary>
    /// Filled by ParseTeamWorkoutParams from key/value pairs; a later pair with the same key
    /// overwrites an earlier one.
    /// </summary>
    public Dictionary<int, int> teamWorkoutParamDict = new Dictionary<int, int>();

    public bool isWorkoutInfoJoin = false;

    public Workout _selectedWorkout;    // 骑行中的视频
    /// <summary>
    /// CurStep, TargetPower, EnterNextStep, ConfigStep and CalCulateTestHeart all dereference this,
    /// so it must be set before any of them run; EmptyData with destroy true sets it back to null.
    /// </summary>
    public Workout selectedWorkout
    {
        get
        {
            return _selectedWorkout;
        }
        set
        {
            _selectedWorkout = value;
        }
    }

    public int StepIndex
    {
        get {
            return stepIndex;
        }
    }
    private float multiParam = 1;
    /// <summary>
    /// Writes are clamped to minParam..maxParam: 1.5 is stored as 1.3 and 0.5 as 0.7, so the target
    /// can move at most 30% either way.
    /// </summary>
    public float MultiParam
    {
        get {
            return multiParam; 
        }
        set
        { 
            if (value <= minParam)
                value = minParam;
            else if (value >= maxParam)
                value = maxParam;
            multiParam = value;
        }
    }
    /// <summary>
    /// A percent step is relative to the user's FTP: FTP 250, targetPower 80 and MultiParam 1.1
    /// give 250 × 0.8 × 1.1 = 220. A watt step only multiplies, so 200 × 1.1 = 220. Any other unit
    /// returns 0. The parsers lowercase the unit, so a server "W" still matches.
    /// </summary>
    public float TargetPower
    {
        get {
            if (CurStep.unit == "%")
                return GameController.manager.userInfo.FTP * (CurStep.targetPower / 100.0f) * MultiParam;
            else if (CurStep.unit == "w")
                return CurStep.targetPower * MultiParam;
            return 0.0f;
        }
    }

    /// <summary>
    /// Zero-based index into selectedWorkout.stepList; EnterNextStep and ConfigStep keep it within
    /// 0 to Count - 1.
    /// </summary>
    private int stepIndex = 0;  // 从0开始

    /// <summary>
    /// Indexes the list directly, so it needs a selected workout with at least one step.
    /// </summary>
    public WorkoutStep CurStep
    {
        get
        {
            return selectedWorkout.stepList[stepIndex];
        }
    }

    public const float minParam = 0.7f;
    public const float maxParam = 1.3f;

    /// <summary>
    /// Running sum and count of accepted samples behind avgHeartRateForTest;
    /// ResetTestHeartCalculation clears them when EmptyData runs.
    /// </summary>
    private float totalHeartRate = 0;
    private int totalHeartRateCount = 0;
    public float avgHeartRateForTest = 0;


    void ResetTestHeartCalculation()
    {
        totalHeartRate = 0;
        totalHeartRateCount = 0;
        avgHeartRateForTest = 0;
    }

    /// <summary>
    /// Tracks only the workout with id 35285 and ignores readings at or below 0.1. Only samples
    /// taken while stepIndex is 21 are added to the sum, but the average is recomputed on every
    /// accepted reading from whatever has been gathered so far.
    /// </summary>
    public void CalCulateTestHeart(float heart)
    {
        if (this.selectedWorkout.id != 35285)//非心率运动视频
            return;

        if (heart <= 0.1f)
        {
            //心率数据错误
            return;
        }

        if (this.stepIndex == 21)
        {
            totalHeartRate += heart;
            totalHeartRateCount++;
        }
        avgHeartRateForTest = totalHeartRate / totalHeartRateCount;

    }

    /// <summary>
    /// EnterNextStep sets stepStart and stepEnd to true on each advance; EmptyData resets stepStart
    /// and isFinish but leaves stepEnd as it is.
    /// </summary>
    public bool stepStart = true;
    public bool stepEnd = false;
    /// <summary>
    /// Once true, EnterNextStep returns at once until EmptyData clears it.
    /// </summary>
    public bool isFinish = false;

    /// <summary>
    /// Workouts whose id is in this list are flagged isFTP when ParseOneRidingWorkout builds them.
    /// </summary>
    List<long> ftpIds;
    public TrainingMan()
    {
        ftpIds = new List<long>() {
            46580,      //临界功率
            36560,   //时间特性
            32477,      //组合运动 和 配重运动
            35285       // 组合运动 和 配重运动
        };
    }

    /// <summary>
    /// Rewinds ride progress to the first step with a multiplier of 1, clears the heart-rate
    /// average and turns ergOn back on. With destroy false the selected workout and aiRiding are
    /// kept, so the same workout can restart from the beginning.
    /// </summary>
    public void EmptyData(bool destroy = true)
    {
        ResetTestHeartCalculation();
        this.stepStart = true;
        this.isFinish = false;
        Debug.Log("EmptyData");
        stepIndex = 0;
        // Assigns the field directly rather than through MultiParam; 1 lies inside the clamp range
        // anyway.
        multiParam = 1;
        GameController.manager.ergOn = true;
        if (destroy)
        {
            GameController.manager.aiRiding = false;
            selectedWorkout = null;
        }
    }

    /// <summary>
    /// Indexed by a step's intensity value, so intensities must lie in 0 to 5; any other value
    /// makes step parsing throw IndexOutOfRangeException.
    /// </summary>
    private static string[] intensity_name_cn = new string[] { "骑行", "恢复", "热身", "冷却", "全力冲刺", "20分钟计时赛" };
    private static string[] intensity_name_en = new string[] { "Ride", "Restore", "Warm-up", "Cooling", "Sprint", "20 min time trial" };
    private static string[] intensity_name_tw = new string[] { "騎行", "恢復", "熱身", "冷卻", "全力冲刺", "20分钟计时赛" };
    /// <summary>
    /// Static, so the table ResetIntensity chooses is shared by every TrainingMan. It applies to
    /// steps parsed afterwards, not to steps already built.
    /// </summary>
    private static string[] intensity_name = intensity_name_cn;

    /// <summary>
    /// Expects an array of two-element arrays, so [[1,5],[2,8]] becomes {1: 5, 2: 8}. The
    /// dictionary is cleared first, so entries from an earlier call do not survive.
    /// </summary>
    public void ParseTeamWorkoutParams(JsonData data)
    {
        teamWorkoutParamDict.Clear();
        for (int i = 0; i<data.Count; i++)
        {
            teamWorkoutParamDict[(int)data[i][0]] = (int)data[i][1];
        }
    }

    /// <summary>
    /// Moves to the next step and raises both step flags. Stepping past the end pins stepIndex to
    /// the last step, clears stepStart and sets isFinish: with three steps at index 2, the index
    /// becomes 3, is pulled back to 2 and the workout finishes.
    /// </summary>
    public void EnterNextStep()
    {
        // 比赛过程中到达终点，此时不再进入下一步
        if (isFinish)
            return;

        stepIndex++;       
        this.stepEnd = true;
        this.stepStart = true;
        Debug.Log("EnterNextStepstepStart" + stepStart + "stepend" + stepEnd);
        if (stepIndex >= selectedWorkout.stepList.Count)
        {
            stepIndex = selectedWorkout.stepList.Count - 1;
            this.stepStart = false;

            isFinish = true;
        }

    }

/// <summary>
/// Finds the step that contains an elapsed time by counting steps that end strictly before it,
/// which works because endTime is cumulative. With end times 60, 180 and 300, time 60 gives step 0,
/// 61 gives 1, and 400 counts 3 and is clamped to 2. Unlike EnterNextStep, it does not touch
/// isFinish or the step flags.
/// </summary>
public void ConfigStep(float time)
    {
        int step = 0;
        for (int i = 0; i < selectedWorkout.stepList.Count; i++)
        {
            if (time > selectedWorkout.stepList[i].endTime)
                step++;
        }
        stepIndex = Mathf.Clamp(step, 0, (selectedWorkout.stepList.Count - 1));
    }

    /// <summary>
    /// Every element must carry wid, name, duration, if, tss and thumb; a missing key or wrong type
    /// throws from LitJson and leaves the list partly filled.
    /// </summary>
    public void ParseAllPlanWorkout(JsonData data)
    {
        planWorkoutInfos.Clear();
        for (int i = 0; i < data.Count; i++)
        {
            PlanWorkoutInfo planWorkoutInfo = new PlanWorkoutInfo();
            planWorkoutInfo.wid = (int)data[i]["wid"];
            planWorkoutInfo.name = (string)data[i]["name"];
            planWorkoutInfo.duration = (int)data[i]["duration"];
            planWorkoutInfo.IF = (float)(float)data[i]["if"];
            planWorkoutInfo.TSS = (float)(float)data[i]["tss"];
            planWorkoutInfo.thumb = (string)data[i]["thumb"];
            planWorkoutInfos.Add(planWorkoutInfo);
        }
    }

    /// <summary>
    /// Each category's list position becomes its catIdx, which then flows into every PreWorkout's
    /// originIdx.
    /// </summary>
    public void ParseAllWorkoutCat (JsonData data)
    {
        cats.Clear ();
        int length = data.Count;
        for (int i = 0; i < length; i++)
        {
            cats.Add(ParseWorkoutCat (data [i], i));
        }
    }
    /// <summary>
    /// Builds one category and registers each of its classes in preWorkoutDict. A category without
    /// a content key yields an empty workouts list.
    /// </summary>
    WorkoutCat ParseWorkoutCat(JsonData data,int idx)
    {
        Debug.Log(data.ToJson());
        WorkoutCat workoutCat = new WorkoutCat();
        workoutCat.originIdx = new WorkoutOriginIdx();
        workoutCat.originIdx.catIdx = idx;
        workoutCat.name = (string)data["name"];
        workoutCat.intro = (string)data["intro"];
        workoutCat.image = (string)data["image"];
        workoutCat.personal = (int)data["personal"];
        if (data.Keys.Contains("content"))
        {
            int length = data["content"].Count;
            JsonData contents = data["content"];
            for (int i = 0; i < length; i++)
            {
                PreWorkout preWorkout = new PreWorkout();
                preWorkout.classid = (long)contents[i]["classid"];
                preWorkout.classname = (string)contents[i]["classname"];
                // WorkoutOriginIdx is a struct, since the optional parameters below default to new
                // WorkoutOriginIdx(). This line therefore copies it, and setting preWorkOutId next
                // changes only this class's copy, not the category's.
                preWorkout.originIdx = workoutCat.originIdx;
                preWorkout.originIdx.preWorkOutId = preWorkout.classid;
                preWorkout.type = (string)contents[i]["type"];
                preWorkout.difficulty = (int)contents[i]["difficulty"];
                preWorkout.exclusive = (bool)contents[i]["exclusive"];
                preWorkout.price = (float)(float)contents[i]["price"];
                preWorkout.thumb = (string)contents[i]["thumb"];
                // tag is optional: if reading it throws, the exception is logged and tag keeps its
                // previous value.
                try
                {
                    preWorkout.tag = (string)contents[i]["tag"];
                }catch(Exception e)
                {
                    Debug.LogException (e);
                }
                workoutCat.workouts.Add(preWorkout);
                // If two categories list the same classid, the dictionary keeps the first object
                // while each category still holds its own.
                if (!preWorkoutDict.ContainsKey (preWorkout.classid)) {
                    preWorkoutDict.Add (preWorkout.classid, preWorkout);
                }
            }
        }
        return workoutCat;
    }

    /// <summary>
    /// Applies a class's detail: grouped workout lists, with each summary registered in
    /// workoutDict. A known classid updates the catalog's object in place. An unknown one gets a
    /// new PreWorkout that also reads classname and difficulty and is flagged isMyTeamWork.
    /// endCount is the running total of workouts up to and including each list, so lists of 3 and 2
    /// give 3 and 5.
    /// </summary>
    public void ParseRidingWorkoutList(JsonData data)
    {
        
        long classid = (long)data["classid"];
        PreWorkout preWorkout = null;
        Debug.Log(data.ToJson());
        if (preWorkoutDict.TryGetValue(classid, out preWorkout))
        {
            // Cleared first so that parsing the same class again replaces its lists instead of
            // appending duplicates.
            preWorkout.workoutLists.Clear();
            preWorkout.publisher = (string)data["publisher"];
            preWorkout.intro = (string)data["intro"];
            preWorkout.isHas = (bool)data["is_has"];
            preWorkout.price = (float)(float)data["price"];
            preWorkout.trial = (int)data["trial"];
            try
            {
                preWorkout.tag = (string)data["tag"];
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            preWorkout.thumb = (string)data["thumb"];
            // buy_addr is optional; when reading it fails, buyUrl becomes an empty string.
            try
            {
                preWorkout.buyUrl = (string)data["buy_addr"];
            }catch(Exception e)
            {
                preWorkout.buyUrl = "";
            }
            JsonData content = data["content"];

            int num = 0;
            for (int i = 0; i < content.Count; i++)
            {
                JsonData second = content[i];
                WorkoutList workoutList = new WorkoutList();
                workoutList.name = (string)second["name"];
                JsonData workoutJson = second["workouts"];
                Debug.Log(workoutJson.ToJson());
                num += workoutJson.Count;
                workoutList.endCount = num;
                for (int j = 0; j < workoutJson.Count; j++)
                {
                    Workout workout = ParseRidingWorkout(workoutJson[j]);
                    // ParseRidingWorkout reads no classid, so the parent class's id is stamped on
                    // each summary.
                    workout.classid = classid;
                    workoutList.listDetails.Add(workout);
                    // Keeps the first entry for an id, so a detail already built by
                    // ParseOneRidingWorkout is not replaced by a summary.
                    if (!workoutDict.ContainsKey(workout.id))
                    {
                        workoutDict.Add(workout.id, workout);
                    }
                }
                preWorkout.workoutLists.Add(workoutList);
            }
            return;
        }
        else
        {
            preWorkout = new PreWorkout();
            preWorkout.classid = classid;
            // In this branch the existing-class branch's fields are duplicated here with classname
            // and difficulty added.
            preWorkout.classname = (string)data["classname"];
            preWorkout.difficulty = (int)data["difficulty"];
            preWorkout.workoutLists.Clear();
            preWorkout.publisher = (string)data["publisher"];
            preWorkout.intro = (string)data["intro"];
            preWorkout.isHas = (bool)data["is_has"];
            preWorkout.price = (float)(float)data["price"];
            preWorkout.trial = (int)data["trial"];
            preWorkout.thumb = (string)data["thumb"];
            try
            {
                preWorkout.tag = (string)data["tag"];
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            try
            {
                preWorkout.buyUrl = (string)data["buy_addr"];
            }
            catch (Exception e)
            {
                preWorkout.buyUrl = "";
            }
            JsonData content = data["content"];

            int num = 0;
            for (int i = 0; i < content.Count; i++)
            {
                JsonData second = content[i];
                WorkoutList workoutList = new WorkoutList();
                workoutList.name = (string)second["name"];
                JsonData workoutJson = second["workouts"];
                num += workoutJson.Count;
                workoutList.endCount = num;

                for (int j = 0; j < workoutJson.Count; j++)
                {
                    Workout workout = ParseRidingWorkout(workoutJson[j]);
                    workout.classid = classid;
                    workoutList.listDetails.Add(workout);
                    if (!workoutDict.ContainsKey(workout.id))
                    {
                        workoutDict.Add(workout.id, workout);
                    }
                }
                preWorkout.workoutLists.Add(workoutList);
            }

            // The new object is registered only after all its lists parse, so a throw part-way
            // leaves the class unregistered. TryGetValue has just failed, so Add finds no existing
            // key.
            preWorkout.originIdx = new WorkoutOriginIdx();
            preWorkout.originIdx.isMyTeamWork = true;
            preWorkoutDict.Add(preWorkout.classid, preWorkout);
        }
    }

    // 音乐视频
    public void ParseMusicWorkoutList(JsonData data)
    {

        // Mirrors ParseRidingWorkoutList for music classes, except that workouts are keyed by
        // musicWorkout.mwid in musicWorkoutDict and are not stamped with the classid.
        long classid = (long)data["classid"];
        PreWorkout preWorkout = null;
        Debug.Log(data.ToJson());
        if (preWorkoutDict.TryGetValue(classid, out preWorkout))
        {
            preWorkout.workoutLists.Clear();
            preWorkout.publisher = (string)data["publisher"];
            preWorkout.intro = (string)data["intro"];
            preWorkout.isHas = (bool)data["is_has"];
            preWorkout.price = (float)(float)data["price"];
            preWorkout.trial = (int)data["trial"];
            try
            {
                preWorkout.tag = (string)data["tag"];
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            preWorkout.thumb = (string)data["thumb"];
            try
            {
                preWorkout.buyUrl = (string)data["buy_addr"];
            }
            catch (Exception e)
            {
                preWorkout.buyUrl = "";
            }
            JsonData content = data["content"];

            int num = 0;
            for (int i = 0; i < content.Count; i++)
            {
                JsonData second = content[i];
                WorkoutList workoutList = new WorkoutList();
                workoutList.name = (string)second["name"];
                JsonData workoutJson = second["workouts"];
                Debug.Log(workoutJson.ToJson());
                num += workoutJson.Count;
                workoutList.endCount = num;
                for (int j = 0; j < workoutJson.Count; j++)
                {
                    Workout workout = ParseMusicWorkout(workoutJson[j]);
                    workoutList.listDetails.Add(workout);
                    if (!musicWorkoutDict.ContainsKey(workout.musicWorkout.mwid))
                    {
                        musicWorkoutDict.Add(workout.musicWorkout.mwid, workout);
                    }
                }
                preWorkout.workoutLists.Add(workoutList);
            }
            return;
        }
        else
        {
            preWorkout = new PreWorkout();
            preWorkout.classid = classid;
            preWorkout.classname = (string)data["classname"];
            preWorkout.difficulty = (int)data["difficulty"];
            preWorkout.workoutLists.Clear();
            preWorkout.publisher = (string)data["publisher"];
            preWorkout.intro = (string)data["intro"];
            preWorkout.isHas = (bool)data["is_has"];
            preWorkout.price = (float)(float)data["price"];
            preWorkout.trial = (int)data["trial"];
            preWorkout.thumb = (string)data["thumb"];
            try
            {
                preWorkout.tag = (string)data["tag"];
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            try
            {
                preWorkout.buyUrl = (string)data["buy_addr"];
            }
            catch (Exception e)
            {
                preWorkout.buyUrl = "";
            }
            JsonData content = data["content"];

            for (int i = 0; i < content.Count; i++)
            {
                JsonData second = content[i];
                WorkoutList workoutList = new WorkoutList();
                workoutList.name = (string)second["name"];
                JsonData workoutJson = second["workouts"];

                for (int j = 0; j < workoutJson.Count; j++)
                {
                    Workout workout = ParseMusicWorkout(workoutJson[j]);
                    workoutList.listDetails.Add(workout);
                    if (!musicWorkoutDict.ContainsKey(workout.musicWorkout.mwid))
                    {
                        musicWorkoutDict.Add(workout.musicWorkout.mwid, workout);
                    }
                }
                preWorkout.workoutLists.Add(workoutList);
            }

            preWorkout.originIdx = new WorkoutOriginIdx();
            preWorkout.originIdx.isMyTeamWork = true;
            preWorkoutDict.Add(preWorkout.classid, preWorkout);
        }
    }

    /// <summary>
    /// Reads only a riding workout's summary: no steps or tips, and duration is taken from time
    /// rather than summed from steps.
    /// </summary>
    Workout ParseRidingWorkout(JsonData workouts)
    {
        Workout workout = new Workout();
        workout.id = (uint)(long)workouts["wid"];
        // available is optional and defaults to 0 when reading it fails.
        try
        {
            workout.available = (int)workouts["available"];
        }
        catch (Exception e)
        {
            workout.available = 0;
        }
        workout.name = (string)workouts["name"];

        workout.IF = (float)(float)workouts["IF"];
        workout.TSS = (float)(float)workouts["TSS"];
        workout.intro = (string)workouts["intro"];
        // 获取实际时长
        workout.duration = (int)workouts["time"];
        // 获取缩略图
        workout.chartUrl = (string)workouts["thumb"];
        return workout;
    }
    // 音乐视频
    Workout ParseMusicWorkout(JsonData data)
    {
        // Fills only the nested MusicWorkout summary and leaves the outer id unset, so callers key
        // the result by mwid.
        Workout workout = new Workout();
		workout.musicWorkout = new MusicWorkout();
		workout.musicWorkout.mwid = (int)data["mwid"];
		workout.musicWorkout.name = (string)data["name"];
		workout.musicWorkout.thumb = (string)data["thumb"];
		workout.musicWorkout.time = (int)data["time"];
		workout.musicWorkout.posture = (int)data["posture"];
		workout.musicWorkout.level = (int)data["level"];
		workout.musicWorkout.nums = (int)data["nums"];

        return workout;
    }

    /// <summary>
    /// Builds the full riding workout, flattens its steps and stores it in workoutDict, replacing
    /// any summary for the same id. The originIdx argument is a struct copy that receives this
    /// workout's id as workoutId.
    /// </summary>
    public void ParseOneRidingWorkout(JsonData entry, WorkoutOriginIdx originIdx = new WorkoutOriginIdx ())
    {
        Debug.Log("entry : " + entry.ToJson());
        Workout workout = new Workout();

        workout.id = (long)entry["wid"];
        workout.name = (string)entry["name"];
        // Starts at 0 because ParseRidingWorkoutSteps uses duration as each step's running start
        // time and leaves the total length in it.
        workout.duration = 0;
        workout.IF = (float)(float)entry["IF"];
        workout.TSS = (float)(float)entry["TSS"];
        // creater falls back to a fixed default name when the key is missing.
        try
        {
            workout.creater = (string)entry["creater"];
        }
        catch {
            workout.creater = "Lanvevia";
        }
        workout.intro = (string)entry["intro"];
        workout.originIdx = originIdx;
        workout.originIdx.workoutId = workout.id.ToString();
        
        try
        {
            workout.creater = (string)entry["creater"];
        }catch
        {
            workout.creater = "Lanvevia";
        }

        workout.cont = 0;
        workout.rest = 0;
        workout.isFTP = ftpIds.Contains(workout.id);
        workout.tipList = new List<TipOffset>();
        workout.stepList = new List<WorkoutStep>();

        try
        {
            workout.lid = (int)entry["entrance"]["id"];
            workout.direction = (bool)entry["entrance"]["dir"];
        }
        catch (Exception e)
        {
            // 骑行视频不需要解析这两个变量，这里用try catch避免解析过程中报错
        }

        ParseRidingWorkoutSteps(workout, entry);
        // Indexer assignment overwrites, unlike the add-if-absent used by the list parsers.
        workoutDict[workout.id] = workout;
    }

    /// <summary>
    /// Flattens the step tree into w.stepList. A block with repeat holds inner steps that are
    /// emitted that many times, each parsed afresh: [A, {repeat: 2, steps: [B, C]}, D] becomes A,
    /// B, C, B, C, D with idx 0 to 5. With durations A 60, B 30, C 30 and D 60, the end times are
    /// 60, 90, 120, 150, 180 and 240.
    /// </summary>
    void ParseRidingWorkoutSteps (Workout w, JsonData entry)
    {
        int length = entry ["steps"].Count;
        Debug.Log(length);
        Debug.Log(entry["steps"].ToJson());
        int idx = 0;
        for (int i = 0; i < length; i++)
        {
            JsonData content = entry ["steps"] [i];
            if (content.Keys.Contains("repeat"))//循环
            {
                int repeat = (int)content["repeat"];
                JsonData steps = content["steps"];
                for (int j = 0; j < repeat; j++)
                {
                    for (int k = 0; k < steps.Count; k++)
                    {
                        JsonData content1 = steps[k];
                        // w.duration here is the sum of the earlier steps, which is this step's
                        // start time; the step's tips use it for beginTime.
                        WorkoutStep workoutStep = ParseRidingWorkoutStep(content1, w.tipList, idx, w.duration);
                        w.stepList.Add(workoutStep);
                        w.duration += workoutStep.duration;
                        workoutStep.endTime = w.duration;
                        idx++;
                    }
                }
            }
            else
            {
                WorkoutStep workoutStep = ParseRidingWorkoutStep(content, w.tipList, idx, w.duration);
                w.stepList.Add(workoutStep);
                w.duration += workoutStep.duration;
                workoutStep.endTime = w.duration;
                idx++;
            }
        }
        // Workout-level tips get no beginTime, and their step defaults to -1 when the key is
        // missing, whereas step tips get the step's idx.
        if (entry.Keys.Contains("tips"))
        {
            int tipsLength = entry["tips"].Count;
            for(int i = 0; i < tipsLength; i++)
            {
                JsonData content = entry["tips"][i];
                TipOffset tipOffset = new TipOffset();
                tipOffset.offset = (float)(float)content["offset"];
                tipOffset.tip = (string)content["tip"];
                tipOffset.duration = (float)(float)content["last"];
                try
                {
                    tipOffset.step = (int)content["step"];
                }catch
                {
                    tipOffset.step = -1;
                }
                
                w.tipList.Add(tipOffset);
            }
        }
    }


    // 音乐视频
    public void ParseOneMusicWorkout(JsonData entry, WorkoutOriginIdx originIdx = new WorkoutOriginIdx())
    {
        // Builds a full music workout from cid, posture and level, its file list and its steps,
        // and stores it in musicWorkoutDict by mwid, replacing any summary.
        Debug.Log("entry : " + entry.ToJson());
        Workout workout = new Workout();
		workout.musicWorkout = new MusicWorkout ();
		workout.musicWorkout.mwid = (int)entry["cid"];
		workout.musicWorkout.name = (string)entry["name"];
		workout.musicWorkout.posture = (int)entry["posture"];
		workout.musicWorkout.level = (int)entry["level"];
        workout.originIdx = originIdx;
        workout.originIdx.workoutId = workout.id.ToString();

        try
        {
            workout.creater = (string)entry["creater"];
        }
        catch
        {
            workout.creater = "Lanvevia";
        }

        workout.cont = 0;
        workout.rest = 0;

        // Every file entry needs key, addr, size, hash and time.
        int musicLength = entry["files"].Count;
        Debug.Log(entry["files"].ToJson());
        workout.musicFileList.Clear();
        for (int i = 0; i < musicLength; i++)
        {
            JsonData content = entry["files"][i];
            MusicFile mf = new MusicFile();
            mf.key = (string)content["key"];
            mf.addr = (string)content["addr"];
            mf.size = (int)content["size"];
            mf.hash = (string)content["hash"];
            mf.time = (int)content["time"];
            workout.musicFileList.Add(mf);
        }

        workout.tipList = new List<TipOffset>();
        workout.stepList = new List<WorkoutStep>();

        ParseMusicWorkoutSteps(workout, entry);
		musicWorkoutDict[workout.musicWorkout.mwid] = workout;
    }

    void ParseMusicWorkoutSteps(Workout w, JsonData entry)
    {
        // Music steps have no repeat blocks: each entry becomes one step, with endTime accumulated
        // as in the riding version.
        int length = entry["steps"].Count;
        Debug.Log(length);
        Debug.Log(entry["steps"].ToJson());
        int idx = 0;
        for (int i = 0; i < length; i++)
        {
            JsonData content = entry["steps"][i];
                WorkoutStep workoutStep = ParseMusicWorkoutStep(content, w.tipList, idx, w.duration);
                w.stepList.Add(workoutStep);
                w.duration += workoutStep.duration;
                workoutStep.endTime = w.duration;
                idx++;
        }
    }

    // 音乐视频
    public WorkoutStep ParseMusicWorkoutStep(JsonData content, List<TipOffset> offset_lst, int idx, float stepBeginTime)
    {
        // Like ParseRidingWorkoutStep, but duration is a plain number, the step also carries
        // posture and music, target types 5 and 6 give minimum and maximum heart rate, and tips
        // also carry key and action.
        WorkoutStep ws = new WorkoutStep();
        ws.intensity = (int)content["intensity"];
        ws.zhName = intensity_name[ws.intensity];
        // enName is the same string as zhName; both come from the current table.
        ws.enName = ws.zhName;

        ws.duration = (int)content["duration"];
        ws.posture = (int)content["posture"];

        ws.music = (string)content["music"];
        int length = content["target"].Count;

        // -1 marks no target of that kind. A present target whose value fails to read becomes 0,
        // and types other than 3 to 6 are ignored.
        ws.targetCadence = -1;
        ws.targetPower = -1;
        for (int i = 0; i < length; i++)
        {
            JsonData target = content["target"][i];

            if (target["type"] != null)
            {
                // Targets whose type is JSON null are skipped.
                if (target["type"].GetJsonType() == JsonType.None)
                    continue;
                int type = (int)target["type"];
                switch (type)
                {
                    case 3:
                        try
                        {
                            ws.targetCadence = (float)(float)target["value"];
                        }
                        catch
                        {
                            ws.targetCadence = 0;
                        }
                        // Cadence below 0.1, including negatives, is treated as no cadence and
                        // stored as 0.
                        if (ws.targetCadence < 0.1f)
                        {
                            ws.targetCadence = 0;
                        }
                        break;
                    case 4:
                        try
                        {
                            ws.targetPower = (float)(float)target["value"];
                        }
                        catch
                        {
                            ws.targetPower = 0;
                        }
                        // Lowercased so that TargetPower's comparison with "w" matches either
                        // case.
                        ws.unit = ((string)target["unit"]).ToLower();
                        break;
                    case 5:
                        try
                        {
                            ws.targetMinHeart = (float)(float)target["value"];
                        }
                        catch
                        {
                            ws.targetMinHeart = 0;
                        }
                       
                        break;
                    case 6:
                        try
                        {
                            ws.targetMaxHeart = (float)(float)target["value"];
                        }
                        catch
                        {
                            ws.targetMaxHeart = 0;
                        }
                        break;
                }
            }
        }

        if (content.Keys.Contains("tips")){
            int len = content["tips"].Count;
            for (int i = 0; i < len; i++)
            {
                JsonData tp = content["tips"][i];
                TipOffset tipOffset = new TipOffset();
                tipOffset.offset = (float)(float)tp["offset"];
                tipOffset.tip = (string)tp["tip"];
                tipOffset.duration = (float)(float)tp["last"];
                tipOffset.key = (string)tp["key"];
                tipOffset.action = (int)tp["action"];

                // Absolute time within the workout: a step starting at 120 with offset 15 gives
                // 135.
                tipOffset.beginTime = stepBeginTime + tipOffset.offset;
                tipOffset.step = idx;
                offset_lst.Add(tipOffset);
            }
        }
        
        return ws;
    }

    /// <summary>
    /// Chooses the intensity name table from I18N.manager.currentLang; any other language code
    /// leaves the current table in place.
    /// </summary>
    public void ResetIntensity() {
        switch (I18N.manager.currentLang)
        {
            case "zh-cn":
                intensity_name = intensity_name_cn;
                break;
            case "en":
                intensity_name = intensity_name_en;
                break;
            case "zh-tw":
                intensity_name = intensity_name_tw;
                break;
        }
    }

    //骑行
    public WorkoutStep ParseRidingWorkoutStep(JsonData content, List<TipOffset> offset_lst, int idx, float stepBeginTime)
    {
        // Reads one riding step: the intensity name, a duration nested under duration.value,
        // cadence (type 3) and power (type 4) targets, and tips whose beginTime is the step start
        // plus offset.
        WorkoutStep ws = new WorkoutStep ();
        ws.intensity = (int)content ["intensity"];
        ws.zhName = intensity_name[ws.intensity];
        ws.enName = ws.zhName;

        ws.duration = (int)content ["duration"]["value"];
        
        int length = content ["target"].Count;

        

        // -1 means the step sets no target of that kind; target types other than 3 and 4 are
        // ignored.
        ws.targetCadence = -1;
        ws.targetPower = -1;
        for (int i = 0; i < length; i++)
        {
            JsonData target = content ["target"] [i];
            
            if (target["type"] != null)
            {
                if (target["type"].GetJsonType() == JsonType.None)
                    continue;
                int type = (int)target["type"];
                switch (type)
                {
                    case 3:
                        try
                        {
                            ws.targetCadence = (float)(float)target["value"];
                        }
                        catch
                        {
                            ws.targetCadence = 0;
                        }
                        if (ws.targetCadence < 0.1f)
                        {
                            ws.targetCadence = 0;
                        }
                        break;
                    case 4:
                        try
                        {
                            ws.targetPower = (float)(float)target["value"];
                        }
                        catch
                        {
                            ws.targetPower = 0;
                        }
                        ws.unit = ((string)target["unit"]).ToLower();
                        break;
                }
            }
        }

        if (content.Keys.Contains("tips"))
        {
            int len = content["tips"].Count;
            for (int i = 0; i < len; i++)
            {
                JsonData tp = content["tips"][i];
                TipOffset tipOffset = new TipOffset();
                tipOffset.offset = (float)(float)tp["offset"];
                tipOffset.tip = (string)tp["tip"];
                tipOffset.duration = (float)(float)tp["last"];
                tipOffset.beginTime = stepBeginTime + tipOffset.offset;
                tipOffset.step = idx;
                offset_lst.Add(tipOffset);
            }
        }

        return ws;
    }

    /// <summary>
    /// The rides finished in this session, newest last.
    /// </summary>
    public List<HistoryEntry> histories = new List<HistoryEntry>();

    /// <summary>
    /// Appends without any duplicate check.
    /// </summary>
    public void AddOneHistory(HistoryEntry entry)
    {
        histories.Add(entry);
    }

	
}
