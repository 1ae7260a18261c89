/*
 * Fills one row of a race results table with a rider's rank, times and power figures, and switches
 * the row between highlighted and normal colours. SetContent writes the texts, the level badge
 * found from the user's ability and the device icon, and records whether the rank is flagged.
 * SetSelf and ResetToNormal then recolour every element but keep a flagged rank red, so they
 * depend on SetContent running first. HideContent sets the canvas alpha to 0, and SetContent sets
 * it back to 1.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class RacingResultItem : MonoBehaviour {
    public Text rankText;
    public Text nicknameText;
    public Text timeText;
    public Text timeDiffText;
    public Text NPText;
    public Text WKGText;
    public Text WeightText;
    public Text heartRateText;
    public Color priColor;
    public Image levelIcon;
    public Text levelText;
    public Image icon;
    public Sprite[] sps;
    public Image bgImage;
    public CanvasGroup bgCanvas;
    /// <summary>
    /// SetContent sets this when rank 9999 comes with a non-zero limit; it keeps the rank text red
    /// through recolouring.
    /// </summary>
    private bool isLimit = false;
    public bool IsLimit
    {
        get
        {
            return isLimit;
        }
    }

    /// <summary>
    /// The ability values junior, normal, pro2, pro1 and pro select indices 0 through 4.
    /// </summary>
    public Sprite[] levelSps; //0-4


	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void SetSelf()
    {
        if(!isLimit)
        {
            rankText.color = priColor;
        }
        else
        {
            rankText.color = Util.ColorFromString("#D52020FF");
        }
        
        nicknameText.color = priColor;
        timeText.color = priColor;
        timeDiffText.color = priColor;
        NPText.color = priColor;
        WKGText.color = priColor;
        WeightText.color = priColor;
        heartRateText.color = priColor;
        icon.color = priColor;
        levelIcon.color = priColor;
        levelText.color = priColor;

    }

    public void ResetToNormal()
    {
       if(!isLimit)
        {
            rankText.color = Color.white;
        }
        else
        {
            rankText.color = Util.ColorFromString("#D52020FF");
        }
        nicknameText.color = Color.white;
        timeText.color = Color.white;
        timeDiffText.color = Color.white;
        NPText.color = Color.white;
        WKGText.color = Color.white;
        WeightText.color = Color.white;
        heartRateText.color = Color.white;
        icon.color = Color.white;
        levelIcon.color = Color.white;
        levelText.color = Color.white;
    }

    public void HideContent()
    {
        bgCanvas.alpha = 0;
        
    }

    public void SetContent(uint rank, uint id, string nick, int second, int secondDiff, uint NP, float WKG, uint heart,uint deviceType = 0,uint limit = 0)
    {
        sync_messages.UserInfo user = null;
       // If the user is not found, both the level icon and the level text are hidden; an unknown
       // ability logs an error, shows -- and hides only the icon.
       if(GameController.manager.TryGetUser(id,out user))
        {
            // The key is the ability followed by Level, for example pro1Level.
            string I18nKey = user.ability + "Level";
            levelText.text = I18N.manager.GetText(I18nKey);
            switch(user.ability)
            {
                case "junior":
                    levelIcon.sprite = levelSps[0];
                    break;
                case "normal":
                    levelIcon.sprite = levelSps[1];
                    break;
                case "pro2":
                    levelIcon.sprite = levelSps[2];
                    break;
                case "pro1":
                    levelIcon.sprite = levelSps[3];
                    break;
                case "pro":
                    levelIcon.sprite = levelSps[4];
                    break;
                default:
                    Debug.LogError("level is error");
                    levelText.text = "--";
                    levelIcon.gameObject.SetActive(false);
                    break;
            }

        }
        else
        {
            levelIcon.gameObject.SetActive(false);
            levelText.gameObject.SetActive(false);
        }

        bgCanvas.alpha = 1;
        // Rank 9999 marks a rider without a rank: a non-zero limit shows the StateDoubt text in
        // red at size 14, and otherwise the rank shows --.
        if(rank==9999)
        {
            if(limit!=0)
            {
                rankText.text = I18N.manager.GetText("StateDoubt");
                rankText.fontSize = 14;
                rankText.color = Util.ColorFromString("#D52020FF");
                isLimit = true;
            }
            else
            {
                rankText.text = "--";
                isLimit = false;
            }
            
        }
        else
        {
            rankText.text = rank.ToString();
            isLimit = false;
        }
        nicknameText.text = nick;
        if (second > 0)
        {
            int t = second;
            // Integer division runs before the conversion to float, so only whole units are kept;
            // for example, 3725 s shows as 01:02:05.
            float h = t /3600;
            float m = (t % 3600) / 60;
            float s = (t % 3600) % 60;
            timeText.text = h.ToString("00") + ":" + m.ToString("00") + ":" + s.ToString("00");
            t = secondDiff;
            h = t / 3600;
            m = (t % 3600) / 60;
            s = (t % 3600) % 60;
            // The gap is shown as total minutes and seconds, so 3725 s shows as 62:05; the + sign
            // is added only when the gap is positive.
            timeDiffText.text = (h * 60 + m).ToString("0") + ":" + s.ToString("00");
            if(t>0)
            {
                timeDiffText.text = "+" + timeDiffText.text;
            }
        }
        else
        {
            timeText.text = "--";
            timeDiffText.text = "--";
        }

        if (NP>0)
        {
            NPText.text = NP.ToString()+"w";
        }
        else
        {
            NPText.text = "--";
        }

        if(WKG > 0)
        {
            WKGText.text = WKG.ToString("0.0") + "w/kg";
        }
        else
        {
            WKGText.text = "--";
        }

        if(WKG>0)
        {
           // Weight is power divided by power-to-weight; for example, 250 w at 3.5 w/kg shows
           // 71kg.
           WeightText.text = ((float)NP / WKG).ToString("0") + "kg";
        }
        else
        {
            WeightText.text = "--";
        }

        if(heart>0)
        {
            heartRateText.text = heart.ToString()+"bpm";
        }
        else
        {
            heartRateText.text = "--";
        }
        // Device types 1 to 3 select sprites 0 to 2; any other value hides the icon.
        if(deviceType>0 && deviceType<4)
        {
            icon.sprite = sps[deviceType - 1];
            icon.enabled = true;
        }
        else
        {
            icon.enabled = false;
        }

    }
}
