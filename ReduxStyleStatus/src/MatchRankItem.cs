/*
 * Fills one row of a competition ranking. SetContent draws another entrant's rank with a
 * rank-dependent background, their level derived from experience, their name and time, and an
 * outline for the logged-in user. SetSelfContent draws the current user's row, where -1 for rank
 * or time means no result.
 */
using SmartHTTP;  
using UnityEngine;  
using UnityEngine.UI;  
using Utils;

public class MatchRankItem : MonoBehaviour
{
    public Image rankBgImg;
    public Text rankText;
    public Text levelText;
    public Text nameText;
    public Text timeText;
    public Image outLineImage;

    public void SetContent(CompetitionRankInfo crankInfo)
    {
        int rank = crankInfo.rank;
        switch (rank)
        {
            case 1:
                rankBgImg.color = Util.ColorFromString("#DD9E20FF");
                break;
            case 2:
                rankBgImg.color = Util.ColorFromString("#9597A5FF");
                break;
            case 3:
                rankBgImg.color = Util.ColorFromString("#A57D6AFF");
                break;
            default:
                rankBgImg.color = Util.ColorFromString("#374056FF");
                break;
        }

        rankText.text = crankInfo.rank.ToString();
        // The level is worked out from the entrant's experience points through
        // memberShipInfo.GetLevel.
        levelText.text = "LV" + GameController.manager.memberShipInfo.GetLevel(crankInfo.userInfo.experience);
        nameText.text = crankInfo.userInfo.nickName;
        timeText.text = crankInfo.time.SecondToStirngWithFormat("m:s:c");

        // The outline is only switched on here and never switched off.
        if(crankInfo.userInfo.uid == GameController.manager.userInfo.id) 
        {
            outLineImage.gameObject.SetActive(true);
        }
    }
    public void SetSelfContent(int rank,float time)
    {
        // A rank of -1 shows "-", so for example rank 7 shows "7".
        string rankString = rank == -1 ? "-" : rank.ToString();
        rankText.text = rankString;
        levelText.text = "LV" + GameController.manager.memberShipInfo.GetLevel(GameController.manager.userInfo.experience);
        nameText.text = GameController.manager.userInfo.nickname;
        // Mathf.Approximately compares the float against -1 with a tolerance. A time of -1 shows
        // the localized text for key BLS_120 instead of a formatted time.
        string timeString = Mathf.Approximately(time,-1)? I18N.manager.GetText("BLS_120") : time.SecondToStirngWithFormat("m:s:c");
        timeText.text = timeString;
    }
}
