/*
 * Shows the current checkpoint's name, the rider's time for it and the signed gap to that
 * checkpoint's stored target time. The name and target are both read through
 * routeDataMan.curCheckPointIdx.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class CheckPointItem : MonoBehaviour {
    public Text nameText;
    public Text timeText;
    public Text timeDiffText;

    public Color normalColor;
    public Color upColor;
    public Color downColor;

    public void SetContent(float curTime) {

        float target = GameController.manager.compLegInfo.points[GameController.manager.compMan.routeDataMan.curCheckPointIdx].time;

        // A positive diff means the rider took longer than the target: curTime 75 against target
        // 70 gives diff 5, upColor and a "+" before 5 seconds formatted as m:s:c.
        float diff = curTime - target;

        if (diff < 0)
        {
            timeDiffText.color = downColor;
        }
        else if (diff > 0)
        {
            timeDiffText.color = upColor;
        }
        else {
            timeDiffText.color = normalColor;
        }

        timeText.text = Util.SecondToStirngWithFormat(curTime, "h:m:s:c");
        
        // A target of zero is treated as having no reference time, so the gap is hidden instead of
        // showing the whole elapsed time as a difference.
        if (Mathf.Approximately(0.0f, target)) {
            timeDiffText.gameObject.SetActiveFast(false);
        }
        else {
            timeDiffText.gameObject.SetActiveFast(true);
            timeDiffText.text = (diff > 0 ? "+" : "-") + Util.SecondToStirngWithFormat(Mathf.Abs(diff), "m:s:c") ;
        }

        nameText.text = GameController.manager.compLegInfo.points[GameController.manager.compMan.routeDataMan.curCheckPointIdx].name;
    }
}
