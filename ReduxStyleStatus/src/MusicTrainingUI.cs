/*
 * Only holds references to the widgets of a music training display: power, cadence, heart rate,
 * scores, step, type, time and progress.
 */
using UnityEngine;
using UnityEngine.UI;

public class MusicTrainingUI : MonoBehaviour
{
    public Text targetPowerText;
    public Text curPowerText;
    public Text targetCadenceText;
    public Text curCadenceText;
    public Text targetHeartRateText;
    public Text curHeartRateText;
    public Text totalscoreText;
    public Text scoreText;
    public Text curStepText;
    public Text curStepTimeText;
    public Text typeText;
    public Text totalTimeText;
    public Slider workoutProgressSlider;
}
