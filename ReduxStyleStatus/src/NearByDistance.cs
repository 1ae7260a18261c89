/*
 * Fills one row of a route ranking with a rider's nickname and formatted time, and colors the row
 * by who it belongs to and where it sits.
 */
using UnityEngine;
using UnityEngine.UI;

public class NearByDistance : MonoBehaviour
{
    public Text nickname;
    public Text distanceText;
    public RouteListInfo info;
    Color yellowColor = Utils.Util.ColorFromString("#FFD836FF");
    Color grayColor = Utils.Util.ColorFromString("#E5E5E5", 0.8f);
    Color whiteColor = Utils.Util.ColorFromString("#FFFFFF", 0.8f);
    public void SetContent(RouteListInfo _info, int index)
    {
        info = _info;
        // A null info leaves the row's previous text and color unchanged.
        if (info != null)
        {
            nickname.text = info.userInfo.nickname;
            // The value is the rider's time on the route, formatted as h:m:s:c.
            distanceText.text = Utils.Util.SecondToStirngWithFormat(info.time, "h:m:s:c");
            if (_info.userInfo.uid == GameController.manager.userInfo.id)
            {
                // The local user's row is always yellow, whatever its index.
                gameObject.GetComponent<Image>().color = yellowColor;
            }
            else
            {
                // Other rows alternate by index: odd rows get translucent gray and even rows
                // translucent white, so index 3 is gray and index 4 is white.
                if (index % 2 == 1)
                {
                    gameObject.GetComponent<Image>().color = grayColor;
                }
                else
                {
                    gameObject.GetComponent<Image>().color = whiteColor;
                }
            }
        }
    }
}
