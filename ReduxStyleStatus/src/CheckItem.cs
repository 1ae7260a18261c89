/*
 * Fills one checkpoint row. The name comes from compLegInfo.points at idx, the rider's time comes
 * from data, and the difference against that point's reference time picks the colors and the label
 * text.
 */
using UnityEngine;
using UnityEngine.UI;
using Fit;
using Utils;

public class CheckItem : MonoBehaviour
{
    public Image topIcon;
    public Text nameText;
    public Text scoreText;
    public Text diffText;
    public Text diffTimeText;


    public void SetContent(CheckPointData data, int idx)
    {
        nameText.text = GameController.manager.compLegInfo.points[idx].name;
        scoreText.text = Util.SecondToStirngWithFormat(data.time);

        float ground = GameController.manager.compLegInfo.points[idx].time;
        // A reference time of zero counts as having no reference. The row is greyed, both
        // difference texts are hidden, and the method returns before any comparison.
        if (Mathf.Approximately(ground, 0))
        {
            diffTimeText.color = Util.ColorFromString("#ABAEB8");
            topIcon.color = Util.ColorFromString("#ABAEB8");
            diffTimeText.gameObject.SetActive(false);
            diffText.gameObject.SetActive(false);

            return;
        }

        // A positive value means the rider beat the reference. For example, a reference of 120 and
        // data.time of 115 give 5, which takes the first branch. Exactly equal times take the
        // third branch.
        float diffTime = ground - data.time;
        if (diffTime > 0)
        {
            diffTimeText.color = Util.ColorFromString("#32F769");
            topIcon.color = Util.ColorFromString("#32F769");

            diffText.color = Util.ColorFromString("#4EA867");
            diffText.text = I18N.manager.GetText("BLS_182");
        }
        else if (diffTime < 0)
        {
            diffTimeText.color = Util.ColorFromString("#F84B5E");
            topIcon.color = Util.ColorFromString("#F84B5E");

            diffText.color = Util.ColorFromString("#CC4545");
            diffText.text = I18N.manager.GetText("BLS_183");
        }
        else
        {
            diffTimeText.color = Util.ColorFromString("#97C6FF");
            topIcon.color = Util.ColorFromString("#97C6FF");

            diffText.color = Util.ColorFromString("#7C97C7");
            diffText.text = I18N.manager.GetText("BLS_184");
        }

        // Shown as an absolute value, since the sign is already carried by the color and the
        // label.
        diffTimeText.text = Util.SecondToStirngWithFormat(Mathf.Abs(diffTime));
    }
}
