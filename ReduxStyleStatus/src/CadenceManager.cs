/*
 * Scores how closely a rider holds a target cadence over a session. CalScore is called once per
 * sample and accumulates three things: closeness points, the length of the current run of
 * near-exact samples, and pauses where cadence is zero. GetTotalScore then adds the closeness
 * points, the run bonuses and a continuity bonus. That bonus is ten percent of the other two,
 * shrinks with each medium pause and drops to zero after one long pause.
 */
using UnityEngine;

public class CadenceManager
{
    private int correctScore;
    private int attachScore;
    private int attachCount;
    private int stopCount;
    private int stopMintubeCount;
    private int maxStopCount;

    public int AttachCount { get { return attachCount; } }

    /// <summary>
    /// 获得总分数 Get total score
    /// </summary>
    /// <returns></returns>
    public int GetTotalScore()
    {
        // Folds the still-open run into attachScore before summing; the field keeps the added
        // amount.
        if (correctScore != 0)
        {
            attachScore += GetAttachScore(attachCount);
        }
        return correctScore + attachScore + GetContinuityScore(correctScore, attachScore, maxStopCount , stopMintubeCount);
    }

    /// <summary>
    /// 计算得分 Calculate score
    /// </summary>
    /// <param name="targetNum">目标圈速 target cadence</param>
    /// <param name="currentNum">当前圈速 current cadence</param>
    public void CalScore(int targetNum, int currentNum)
    {
        // Example: target 80 and current 77 give a difference of 3, which adds 3 points. A
        // difference of 6 or more adds nothing.
        int difference = Mathf.Abs(targetNum - currentNum);

        //correct_score
        switch (difference)
        {
            case 0:
            case 1:
                correctScore += 5;
                break;
            case 2:
                correctScore += 4;
                break;
            case 3:
                correctScore += 3;
                break;
            case 4:
                correctScore += 2;
                break;
            case 5:
                correctScore += 1;
                break;
            default:
                correctScore = correctScore;
                break;
        }

        //attach_score
        if (difference <= 1)
        {
            attachCount++;
        }
        else
        {
            // A miss closes the run: the run is scored by its length and the count restarts.
            attachScore += GetAttachScore(attachCount);
            attachCount = 0;
        }

        //stop_mintube_count
        if (currentNum == 0)
        {
            stopCount++;
        }
        else
        {
            // Pause lengths are counted in calls. A pause that is still running is only measured
            // when a nonzero sample arrives.
            if (stopCount > maxStopCount)
            {
                maxStopCount = stopCount;
            }
            // Only pauses of 61 to 299 samples count as medium. A pause of 300 or more instead
            // zeroes the continuity bonus through maxStopCount.
            if (stopCount > 60 && stopCount < 300)
            {
                stopMintubeCount++;
            }

            stopCount = 0;
        }

    }

    /// <summary>
    /// 计算持续时间内的奖励分数 Calculate continuity score in any time
    /// </summary>
    /// <param name="correctScore">正确分数</param>
    /// <param name="attachScore">附着分数</param>
    /// <param name="maxStopCount">单次暂停最大时长</param>
    /// <param name="stopMintubeCount">时长超过1分钟的暂停次数</param>
    /// <returns></returns>
    private int GetContinuityScore(int correctScore, int attachScore, int maxStopCount, int stopMintubeCount)
    {
        float continuityScore = (attachScore + correctScore) * 0.1f;

        if (maxStopCount >= 300)
        {
            continuityScore = 0;
        }
        else
        {
            // Each medium pause removes a fifth of the base bonus. Base 60 with two such pauses
            // leaves 60 - 24 = 36, and five or more pauses bring it to zero or below.
            continuityScore -= (continuityScore * 0.2f) * stopMintubeCount;
        }

        return (int)continuityScore;
    }


    /// <summary>
    /// 取得附着分数 Get Attach Score
    /// </summary>
    /// <param name="attach_count"></param>
    /// <returns></returns>
    private int GetAttachScore(int attachCount)
    {
        int score = 0;

        // Runs shorter than 5 earn nothing. For example, 12 samples give 1200, 35 give 7000 and 61
        // give 18300.
        if (attachCount > 60)
        {
            score = attachCount * 300;

        }
        else if (attachCount > 30)
        {
            score = attachCount * 200;

        }
        else if (attachCount > 10)
        {
            score = attachCount * 100;
        }
        else if (attachCount >= 5)
        {
            score = attachCount * 100;
        }

        return score;
    }

}
