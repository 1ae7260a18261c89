/*
 * Keeps a running workout score. Cadence scoring is handed to a CadenceManager, while the power
 * and heart-rate shares grow with the number of CalScore calls that saw a reading above zero.
 * Config must run first, since both shares divide by totalTime.
 */
using UnityEngine;

public class ScoreManager
{
    /// <summary>
    /// 踏频组件
    /// </summary>
    private readonly CadenceManager cadenceMan = new CadenceManager();

    /// <summary>
    /// 功率分数
    /// </summary>
    private int powerTime = 0, heartRateTime = 0, totalTime = 0;
    private int cadenceScore = 0, powerScore = 0, heartScore = 0, totalScore = 0;

    /// <summary>
    /// 配置训练信息
    /// </summary>
    /// <param name="musicWorkout">训练数据信息</param>
    public void Config(MusicWorkout musicWorkout)
    {
        totalTime = musicWorkout.time;
        // Ten points per workout second; the power and heart shares are fractions of this total.
        totalScore =musicWorkout.time* 10;
    }

    /// <summary>
    /// 计算得分
    /// </summary>
    /// <param name="power">功率</param>
    /// <param name="targetCadence">目标踏频</param>
    /// <param name="cadence">设定踏频</param>
    /// <param name="heartRate">心率</param>
    public void CalScore(float power, int targetCadence, int cadence, float heartRate)
    {
        cadenceMan.CalScore(targetCadence, cadence);

        // Example: a time of 600 gives totalScore 6000. After 300 calls with power above 0,
        // powerScore is 300 × 6000 × 0.1 / 600 = 300, and 300 heart-rate calls give 450.
        if (power>0)
        {
            powerTime++;
        }
        //功率10% * 10
        powerScore = (int)(powerTime * totalScore * 0.1f /totalTime);

        if(heartRate>0)
        {
            heartRateTime++;
        }
        //心率15% * 10
        heartScore = (int)(heartRateTime * totalScore * 0.15f/ totalTime);
    }

    /// <summary>
    /// 获取总的得分
    /// </summary>
    public int GetTotalScore()
    {
        cadenceScore = cadenceMan.GetTotalScore();
        Debug.Log("Score : " + (cadenceScore + powerScore + heartScore));
        return cadenceScore + powerScore + heartScore;
    }

    /// <summary>
    /// 获取连击数
    /// </summary>
    public int GetContinuityCount()
    {
        return cadenceMan.AttachCount;
    }
}
