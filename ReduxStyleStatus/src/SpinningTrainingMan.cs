/*
 * Parses spinning course JSON into SpinningTrainingInfo records keyed by cid and tracks progress
 * through the selected course. ParseOneInfo builds the file table, a step list with begin and end
 * times, and a flat tip list with absolute begin times. selectInfo and stepIndex then drive
 * CurStep, TargetCadence and TargetPower. EnterNextStep moves forward, and EmptyData resets the
 * index and can also drop the selection.
 */
using System;
using System.Collections.Generic;

public class SpinningTrainingInfo
{
    public long cid;
    public string name;
    public string desc;
    public string thumb;
    public float duration;
    public int posture;
    public int level;
    public Dictionary<string, SpinningTrainingFileInfo> fileInfos = new Dictionary<string, SpinningTrainingFileInfo>();
    public List<SpinningTrainingStep> stepList = new List<SpinningTrainingStep>();
    public List<SpinningTrainingTip> tipList = new List<SpinningTrainingTip>();
}

public class SpinningTrainingFileInfo
{
    public string key;
    public string addr;
    public float size;
    public string hash;
}
/// <summary>
/// A step's targetPower and targetCadence stay -1 when the course gives no target of that kind.
/// </summary>
public class SpinningTrainingStep
{
    public string durationUnit;
    public float duration;
    public float targetPower = -1;
    public string targetPowerUnit;
    public float targetCadence = -1;
    public int type;
    public string music;
    public int posture;

    /// <summary>
    /// Course-relative times filled in by ParseOneInfo; a step's beginTime equals the endTime of
    /// the step before it.
    /// </summary>
    public float endTime;
    public float beginTime;
}

public class SpinningTrainingTip
{
    public float offset;
    public float duration;
    public int action;
    public string voice;
    public string tip;

    /// <summary>
    /// Course-relative start: the owning step's begin time plus offset.
    /// </summary>
    public float beginTime;
}

public class SpinningTrainingMan
{
    public Dictionary<long, SpinningTrainingInfo> spinningTrainingInfos = new Dictionary<long, SpinningTrainingInfo>();
    public SpinningTrainingInfo selectInfo;
    private int stepIndex;

    public int StepIndex
    {
        get
        {
            return stepIndex;
        }
    }
    /// <summary>
    /// Needs selectInfo to be set and stepList to be non-empty; otherwise this throws.
    /// </summary>
    public SpinningTrainingStep CurStep
    {
        get
        {
            return selectInfo.stepList[stepIndex];
        }
    }
    public float TargetCadence
    {
        get
        {
            return selectInfo.stepList[stepIndex].targetCadence;
        }
    }
    /// <summary>
    /// Converts the step target to watts. With unit % and an FTP of 250, a target of 80 gives 200
    /// W; unit w returns the value as is; any other unit, including none, gives 0.
    /// </summary>
    public float TargetPower
    {
        get
        {
            if (CurStep.targetPowerUnit == "%")
            {
                return GameController.manager.userInfo.FTP * (CurStep.targetPower / 100f);
            }
            else if (CurStep.targetPowerUnit == "w")
            {
                return CurStep.targetPower;
            }
            return 0;
        }
    }
    public void EmptyData(bool destroy = true)
    {
        UnityEngine.Debug.Log("EmptyData");
        stepIndex = 0;
        if (destroy)//运行结束，每次结束都会重置数据，只有退出时才清空selectInfo
        {
            GameController.manager.aiRiding = false;
            selectInfo = null;
        }
    }

    /// <summary>
    /// Clamps at the last step, so calls past the end keep returning the final step.
    /// </summary>
    public void EnterNextStep()
    {
        stepIndex++;
        if (stepIndex >= selectInfo.stepList.Count)
        {
            stepIndex = selectInfo.stepList.Count - 1;
        }
    }

    public void ParseOneInfo(LitJson.JsonData data)
    {
        SpinningTrainingInfo info = new SpinningTrainingInfo();
        info.cid = (long)data["cid"];
        info.name = (string)data["name"];
        info.desc = (string)data["desc"];
        info.thumb = (string)data["thumb"];
        info.duration = (float)(float)data["duration"];
        info.level = (int)data["level"];
        info.posture = (int)data["posture"];
        info.fileInfos = new Dictionary<string, SpinningTrainingFileInfo>();
        info.stepList = new List<SpinningTrainingStep>();
        info.tipList = new List<SpinningTrainingTip>();

        var files = data["files"];
        for (int i = 0; i < files.Count; i++)
        {
            SpinningTrainingFileInfo fileInfo = new SpinningTrainingFileInfo();
            fileInfo.key = (string)files[i]["key"];
            fileInfo.addr = (string)files[i]["addr"];
            fileInfo.size = (float)(float)files[i]["size"];
            fileInfo.hash = (string)files[i]["hash"];
            // Add throws on a repeated key, which aborts the parse.
            info.fileInfos.Add(fileInfo.key, fileInfo);
        }

        // tipOffset and beginTime both sum the raw step durations. For example, durations of 60
        // and 120 give steps at 0–60 and 60–180, and a tip at offset 30 in the second step starts
        // at 90.
        float tipOffset = 0;
        float beginTime = 0;
        var steps = data["steps"];
        for (int i = 0; i < steps.Count; i++)
        {
            SpinningTrainingStep stepData = new SpinningTrainingStep();
            var duration = steps[i]["duration"];
            stepData.duration = (float)(float)duration["value"];
            stepData.durationUnit = (string)duration["unit"];
            var targets = steps[i]["target"];
            for (int j = 0; j < targets.Count; j++)
            {
                // Any target whose type is not 4 is taken as cadence, so when there are several,
                // the last one wins.
                if ((int)targets[j]["type"] == 4)//power
                {
                    // The unit is lowercased so TargetPower's comparison matches W as w.
                    stepData.targetPowerUnit = ((string)targets[j]["unit"]).ToLower();
                    stepData.targetPower = (float)(float)targets[j]["value"];
                }
                else//cadence
                {
                    stepData.targetCadence = (float)(float)targets[j]["value"];
                }
            }
            stepData.type = (int)steps[i]["intensity"];
            stepData.music = (string)steps[i]["music"];
            stepData.posture = (int)steps[i]["posture"];

            var tips = steps[i]["tips"];
            for (int j = 0; j < tips.Count; j++)
            {
                SpinningTrainingTip tipData = new SpinningTrainingTip();
                tipData.offset = (float)(float)tips[j]["offset"];
                tipData.duration = (float)(float)tips[j]["last"];
                tipData.action = (int)tips[j]["action"];
                tipData.voice = (string)tips[j]["key"];
                tipData.tip = (string)tips[j]["tip"];

                tipData.beginTime = tipOffset + tipData.offset;
                info.tipList.Add(tipData);
            }

            tipOffset += stepData.duration;
            stepData.endTime = tipOffset;
            stepData.beginTime = beginTime;
            beginTime += stepData.duration;

            info.stepList.Add(stepData);
        }

        // The indexer assignment replaces any earlier course with the same cid.
        spinningTrainingInfos[info.cid] = info;
    }
}
