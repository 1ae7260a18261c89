/*
 * Fills one leaderboard row from a RouteListInfo and tints it: the local user's row is yellow, and
 * other rows alternate between gray and white by index.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class RoadRankItem : MonoBehaviour
{
    public SlideText slideText;
    public Text rankText;
    public Text nickname;
    public Text timeText;

    public RouteListInfo info;

    Color yellowColor = Utils.Util.ColorFromString("#FFD836FF");
    Color grayColor = Utils.Util.ColorFromString("#E5E5E5", 0.8f);
    Color whiteColor = Utils.Util.ColorFromString("#FFFFFF", 0.8f);

    /// <summary>
    /// A null info is stored but leaves the texts and color unchanged. Index 3 gives the gray tint
    /// and index 4 gives white; the local user check takes priority over both.
    /// </summary>
    public void SetContent(RouteListInfo _info, int index)
    {
        info = _info;
        if(info != null)
        {
            slideText.Text = info.userInfo.nickname;
            rankText.text = info.rank.ToString();
            timeText.text = Utils.Util.SecondToStirngWithFormat((float)info.time, "m:s:c");
            if (_info.userInfo.uid == GameController.manager.userInfo.id)
            {
                GetComponent<Image>().color = yellowColor;
            }
            else if(index %2 == 1)
            {

                GetComponent<Image>().color = grayColor;
            }
            else
            {
                GetComponent<Image>().color = whiteColor;
            }
        }
    }
}
