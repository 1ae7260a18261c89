/*
 * Fills one training step row with its name, target and duration, and tints the type icon by
 * target power against FTP. SetSelected copies that tint to the background or restores the fixed
 * normal color.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class TrainingStepItem : MonoBehaviour
{
    public Image typeIcon;
    public Text typeText;
    public Text percentText;
    public Text durationText;
    public Image backgroundImage;
    private Color normalColor = Util.ColorFromString("#E5E5E5FF");
    public void SetContent(WorkoutStep step)
    {
        typeText.text = step.zhName;
        // Units other than "%" or "w" leave the target text and icon color unchanged.
        if (step.unit == "%")
        {
            percentText.text = step.targetPower <= 0 ? "--" : step.targetPower.ToString() + "%FTP";
            typeIcon.color = Util.GetFTPColor(step.targetPower / 100);
        }
        else if (step.unit == "w")
        {
            percentText.text = step.targetPower.ToString() + Util.GetUnit("w", false);
            typeIcon.color = Util.GetFTPColor(step.targetPower / GameController.manager.userInfo.FTP);
        }
        durationText.text = Util.GetI18NTimeStr(step.duration);
    }

    public void SetSelected(bool select)
    {
        if (select)
        {
            // Uses the icon color set by SetContent, so SetContent has to run first for the tint
            // to match the step.
            backgroundImage.color = typeIcon.color;    
        }
        else
        {
            backgroundImage.color = normalColor;
        }
        
    }
}
