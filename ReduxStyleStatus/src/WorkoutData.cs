/*
 * Plain data types for the workout catalogue: categories hold PreWorkout classes, each class holds
 * WorkoutLists of Workouts, and a Workout carries its steps, tips, music files and an optional
 * MusicWorkout. Plan and Schedule hold dated entries. The only logic here is PreWorkout.shouldPay
 * and the creater default on Workout.
 */
using System.Collections.Generic;
using System.Net.Security;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using WorkoutStepInfoData;


public class WorkoutCat
{
    public string name;
    public string intro;
    public string image;
    public int personal;
    public WorkoutOriginIdx originIdx;
    public List<PreWorkout> workouts = new List<PreWorkout>();
}

public class PreWorkout
{
    public WorkoutOriginIdx originIdx;
    public long classid;
    public string classname;
    public string image;
    public string type;
    public string publisher;
    public int difficulty;
    public string intro;
    public bool isHas;
    public float price;
    public bool exclusive;
    public string buyUrl;
    public int trial;
    public string thumb;
    public string tag;
    /// <summary>
    /// workoutLists, like the other list fields here, starts empty rather than null.
    /// </summary>
    public List<WorkoutList> workoutLists = new List<WorkoutList>();
    public Sprite preInsideSprite;
    public Sprite preOutSprite;


    /// <summary>
    /// True only for a priced class the user does not own: a price of 0 never needs payment, while
    /// a price of 10 with isHas false does.
    /// </summary>
    public bool shouldPay
    {
        get
        {
            return price > 0 && !isHas;
        }
    }

}

/// <summary>
/// Fields without initialisers start at zero, null or false; the list fields start empty and
/// chartUrl starts as an empty string.
/// </summary>
public class Workout
{
    public WorkoutOriginIdx originIdx;
    public string chartUrl = "";
    /// <summary>
    /// Set from I18N each time a Workout is constructed, so I18N.manager must already exist at that
    /// point.
    /// </summary>
    public string creater = I18N.manager.GetText("BLS_75");
    public long id;
    public int available;
    public long classid; // the class (PreWorkout) the workout was listed in
    public string name;
    public int duration;
    public float IF;
    public float TSS;
    public string intro;
    public int cont;
    public int rest;
    public bool isFTP = false;
    public bool isRTT; // 是否可以随机路线
    public int lid; // 路线ID
    public bool direction; // 训练课程是否反向
    public List<WorkoutStep> stepList = new List<WorkoutStep>();
    public List<TipOffset> tipList = new List<TipOffset>();
    public List<MusicFile> musicFileList = new List<MusicFile>();
    public Sprite workoutSprite;
    public MusicWorkout musicWorkout;
}

public class MusicFile
{
    public string key;
    public string addr;
    public int size;
    public string hash;
    public int time;
}

/// <summary>
/// ScoreManager.Config reads time as the workout length and gives 10 points for each unit of it.
/// </summary>
public class MusicWorkout
{
    public int mwid; // 音乐套曲的ID
    public string name; // 名称
    public string thumb; // 缩略图
    public int time; // 共计秒
    public int posture; // 姿势 1->坐姿 2->站姿
    public int level; // 难度
    public int nums; // 编号
}

public class WorkoutStep
{
    public int idx; // step 数组里的 index，从 0 开始
    public int endTime; // Step 结束的训练时间，单位：秒
    public int intensity; // Step 的类型（Warmup、Rest、Work 等）
    public float targetPower; // step 的功率目标
    public float targetCadence; // Step 的踏频目标
    public float targetPowerLow; // step 的功率目标下限
    public float targetPowerHigh; // step 的功率目标上限
    public float targetCadenceLow; // Step 的踏频目标下限
    public float targetCadenceHigh; // Step 的踏频目标上限
    public float targetMinHeart; // Step 的心率下限
    public float targetMaxHeart; // Step 的心率上限
    public int duration; // 本 step 的时长
    public string unit;

    public string zhName; // 中文名

    public string enName;

    // 英文
    public int posture; // 姿势 1->坐姿 2->站立
    public string music; // 音乐ID 
}

public class PlanWorkoutInfo
{
    public int wid;
    public string name; // 课程的标题
    public int duration; // 训练时长
    public float IF; // 强度 <= 1
    public float TSS;
    public string thumb; // 配图
}

public class WorkoutList
{
    public string name;
    public WorkoutOriginIdx originIdx;
    public int endCount;
    public List<Workout> listDetails = new List<Workout>();
}
/// <summary>
/// duration here is a long, while Workout.duration is an int.
/// </summary>
public class Plan
{
    public System.DateTime date;
    public long workoutId;
    public string name;
    public long duration;
    public float TSS;
    public float IF;
}

public class Schedule
{
    public int trainClassId;
    /// <summary>
    /// Has no initialiser, so plans is null until it is assigned.
    /// </summary>
    public List<Plan> plans;
}


public class TipOffset
{
    public string key;
    public int action;
    public int step;
    public float offset;
    public string tip;
    public float duration;

    public float beginTime;
}
