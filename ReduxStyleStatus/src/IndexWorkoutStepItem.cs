/*
 * Fills one workout step row with its index, name, target and duration, and tints the left image
 * by target power relative to FTP.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class IndexWorkoutStepItem : MonoBehaviour
{
    public Image leftImg;
    public Image Bg;
    public Text typeText;
    public Text targetPercentText;
    public Text timeText;
    public Text postureText;

    private string[] colors = { "#2A344C", "#222A3C" };
    public void SetContent(WorkoutStep step, int index)
    {
        leftImg.GetComponentInChildren<Text>().text = index.ToString();
        typeText.text = step.zhName;
        // For "%" the target is already a percent, so 75 becomes 0.75 for the color; for "w" the
        // watts are divided by the user's FTP. Any other unit leaves the target text and color
        // unchanged.
        if (step.unit == "%")
        {
            targetPercentText.text = step.targetPower <= 0 ? "--" : step.targetPower.ToString() + "%FTP";
            leftImg.color = Util.GetFTPColor(step.targetPower / 100f);
        }
        else if (step.unit == "w")
        {
            targetPercentText.text = step.targetPower.ToString() + "w";
            leftImg.color = Util.GetFTPColor(step.targetPower / GameController.manager.userInfo.FTP);
        }

        timeText.text = Util.GetI18NTimeStr(step.duration, true);
    }
}
