/*
 * Counts a race duration down on timeRemainText in real time. Once it reaches zero, it runs a
 * second countdown of 120 one-second ticks and then shows endMessageText.
 */
using UnityEngine;
using UnityEngine.UI;

public class RacingAfter : MonoBehaviour
{

    bool startedLoop = false;
    bool startCountDown = false;

    float timer = 1f;
    float countDownTimer = 1f;
    /// <summary>
    /// Counts ticks, not seconds directly: each tick is one pass of the one-second countDownTimer,
    /// so 120 ticks take about two minutes.
    /// </summary>
    float countDownTotalTime = 120f;

    float timeRemain = 0f;
    public Text timeRemainText;

    public GameObject endMessageText;

    bool hasChangedDuration = false;
    float timeStamp = 0f;

    void Start()
    {
        countDownTimer = 1.0f;
        countDownTotalTime = 120f;
        
    }

    void Update()
    {
        if (startedLoop)
        {
            ChangeLabelString();
        }
        if(startCountDown)
        {
            // This phase uses the scaled Time.deltaTime, unlike the real-time race countdown.
            countDownTimer -= Time.deltaTime;
            if(countDownTimer <= 0)
            {
                countDownTotalTime --;
                if(countDownTotalTime <= 0)
                {
                    endMessageText.SetActive(true);
                    startCountDown = false;
                }
                countDownTimer = 1.0f;
            }
        }
    }

    void ChangeLabelString()
    {
        // Subtracts the real time passed since the last frame, so Time.timeScale does not slow the
        // race countdown.
        timeRemain = timeRemain - (Time.realtimeSinceStartup - timeStamp);
        timeStamp = Time.realtimeSinceStartup;
        if(timeRemain <= 0)
        {
            // Stops this loop and starts the tick countdown, with the label pinned at zero.
            startedLoop = false;
            timeRemainText.text = "00:00:00";
            startCountDown = true;
        }
        else
        {
            timeRemainText.text = UISceneGameCtrl.SecondToTimeString(timeRemain);
        }
    }

    public void startWithDuration(int duration)
    {
        // Only the first call sets the duration; later calls just resume the loop from the time
        // left.
        if(!hasChangedDuration)
        {
            timeRemain = duration;
            timeStamp = Time.realtimeSinceStartup;
            timeRemainText.text = UISceneGameCtrl.SecondToTimeString(duration);
            hasChangedDuration = true;
        }
        startedLoop = true;
    }
}
