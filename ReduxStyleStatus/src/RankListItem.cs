/*
 * Fills one row of a ranking list with the rank, user name and either a time or a distance. Ranks
 * 1 to 3 show a medal image instead of the number, and SetStyle picks a primary or non-primary
 * color.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
using sync_messages;

public class RankListItem : MonoBehaviour
{
    public Text rank;
    public Text username;
    public Text record;
    public Image[] rankImgs;
    public Sprite[] deviceSp;
    public Image icon;
 
    public Color primaryColor;
    public Color nonPrimaryColor;
    void Start()
    {
    }

    public void SetContent(int r, string n, float secs, uint device)
    {
        // 125.5 seconds gives m = 2 and s = 5.5, shown as "02:05.50". From one hour up, the format
        // switches: 3725 seconds gives h = 1, m = 2, s = 5, shown as "01:02:05" without fractions.
        int m = (int)(secs / 60);
        float s = secs - m * 60;
        if (m < 60)
        {
        	record.text = m.ToString("00") + ":" + s.ToString("00.00");
        }
        else
        {
        	int h = (int)(m / 60);
        	m = m % 60;
        	record.text = h.ToString("00") + ":" + m.ToString("00") + ":" + s.ToString("00");
        }

        rank.text = r.ToString();
        rankImgs[0].gameObject.SetActive(false);
        rankImgs[1].gameObject.SetActive(false);
        rankImgs[2].gameObject.SetActive(false);
        // Rank r shows rankImgs[r - 1] and hides the number; any other rank shows the number, with
        // a smaller font once it has two or more digits.
        if (r >= 1 && r <= 3)
        {
            rankImgs[r - 1].gameObject.SetActiveFast(true);
            rank.gameObject.SetActive(false);
        }
        else
        {
            rank.gameObject.SetActive(true);
            if (r >= 10)
            {
                rank.fontSize = 13;
            }
            else
            {
                rank.fontSize = 16;
            }
        }

        username.text = n;

        // The icon is touched only for device values 1, 2 and 3, so any other value keeps the
        // previous sprite.
        if (icon != null)
        {
            if (device == 1u)
            {
                icon.sprite = deviceSp[0];
            }
            else if(device == 2u)
            {
                icon.sprite = deviceSp[0];
            }
            else if(device == 3u)
            {
                icon.sprite = deviceSp[0];
            }
        }
    }

    public void SetDistanceContent(int r, string n, uint dis)
    {
        rank.text = r.ToString();
        rankImgs[0].gameObject.SetActive(false);
        rankImgs[1].gameObject.SetActive(false);
        rankImgs[2].gameObject.SetActive(false);
        if (r >= 1 && r <= 3)
        {
            rankImgs[r - 1].gameObject.SetActiveFast(true);
            rank.gameObject.SetActive(false);
        }
        else
        {
            rank.gameObject.SetActive(true);
            if (r >= 10)
            {
                rank.fontSize = 13;
            }
            else
            {
                rank.fontSize = 16;
            }
        }

        username.text = n;
        // Distances above 1000 show in kilometres with one decimal (1500 shows "1.5km"), while
        // exactly 1000 still shows "1000m".
        if (dis > 1000)
        {
            record.text = ((float)dis / 1000).ToString("0.0") + "km";
        }
        else
        {
            record.text = dis.ToString("0") + "m";
        }
    }

    /// <summary>
    /// Colors the icon along with the texts, when there is one.
    /// </summary>
    public void SetStyle(bool isPrimary)
    {
        if (isPrimary)
        {
            record.color = primaryColor;
            rank.color = primaryColor;
            username.color = primaryColor;
            if (icon != null)
            {
                icon.color = primaryColor;
            }
        }
        else
        {
            record.color = nonPrimaryColor;
            rank.color = nonPrimaryColor;
            username.color = nonPrimaryColor;
            if (icon != null)
            {
                icon.color = nonPrimaryColor;
            }
        }
    }

    /// <summary>
    /// Unlike SetStyle, these two leave the icon's color alone.
    /// </summary>
    public void SetPriColor()
    {
        record.color = primaryColor;
        rank.color = primaryColor;
        username.color = primaryColor;
    }

    public void ClearPriColor()
    {
        record.color = nonPrimaryColor;
        rank.color = nonPrimaryColor;
        username.color = nonPrimaryColor;
    }
}
