/*
 * Fills one leaderboard row for a leg. SetContent draws another rider's RankInfo with a
 * rank-dependent background, a medal, a formatted time, w/kg, weight, and an outline when the row
 * belongs to the logged-in user. SetSelfContent draws the current user's own entry from a
 * BasicLegInfo. When fetchRank is false, it shows "-" and a no-record object instead of the
 * results.
 */
using SmartHTTP;  
using UnityEngine;  
using UnityEngine.UI;  
using Utils;

public class LegRankItem : MonoBehaviour
{
    public Image rankBgImg;
    public Text rankText;
    public Text nameText;
    public Text timeText;
    public Text wkgText;
    public Text weightText;
    public Image medalImg;
    public Image outLineImg;
    public Button dingBtn;
    public GameObject withOutRecordObj;
    public GameObject timeObj;

    public Sprite[] medalSprites;

    public RankInfo lrankInfo;


    public void SetContent(RankInfo lrankInfo)
    {
        this.lrankInfo = lrankInfo;

        // Ranks 1, 2 and 3 each get their own background colour, and every other rank shares a
        // fourth colour.
        switch (lrankInfo.rank)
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

        // The medal sprite order matches the one used in LegItem. An unknown or empty medal hides
        // the image.
        switch (lrankInfo.medal)
        {
            case "bronze":
                medalImg.sprite = medalSprites[0];
                break;
            case "silver":
                medalImg.sprite = medalSprites[1];
                break;
            case "gold":
                medalImg.sprite = medalSprites[2];
                break;
            default:
                medalImg.gameObject.SetActive(false);
                break;
        }

        rankText.text = lrankInfo.rank.ToString();
        nameText.text = lrankInfo.nickName;
        Debug.Log("timetimetimetimetime" + lrankInfo.time);
        // The seconds value is formatted with the "m:s:c" pattern through the
        // SecondToStirngWithFormat extension.
        timeText.text = lrankInfo.time.SecondToStirngWithFormat("m:s:c");

        // Values are shown with one decimal place, so 3.456 becomes "3.5", followed by the unit
        // text.
        wkgText.text = lrankInfo.wkg.ToString("0.0") + ("w/kg").GetUnit(false);
        weightText.text = lrankInfo.weight.ToString("0.0") + (I18N.manager.GetText("BLS_27")).GetUnit(false);

        // The outline is visible only on the row whose uid equals the logged-in user's id.
        outLineImg.gameObject.SetActiveFast(lrankInfo.uid == GameController.manager.userInfo.id);

    }


    /// <summary>
    /// The rank background colour is not set here. The name comes from the logged-in user's profile
    /// rather than from the record.
    /// </summary>
    public void SetSelfContent(BasicLegInfo info)
    {
        lrankInfo = info.rankInfo;

        switch (info.rankInfo.medal)
        {
            case "bronze":
                medalImg.sprite = medalSprites[0];
                break;
            case "silver":
                medalImg.sprite = medalSprites[1];
                break;
            case "gold":
                medalImg.sprite = medalSprites[2];
                break;
            default:
                medalImg.gameObject.SetActive(false);
                break;
        }

        // fetchRank decides both this rank text and, below, whether the result fields or
        // withOutRecordObj are visible. The texts are still filled in when they end up hidden.
        rankText.text = info.fetchRank ? info.rankInfo.rank.ToString() : "-";
        nameText.text = GameController.manager.userInfo.nickname;

        timeText.text = info.rankInfo.time.SecondToStirngWithFormat("m:s:c");

        wkgText.text = info.rankInfo.wkg.ToString("0.0") + ("w/kg").GetUnit(false);
        weightText.text = info.rankInfo.weight.ToString("0.0") + (I18N.manager.GetText("BLS_27")).GetUnit(false);

        wkgText.gameObject.SetActiveFast(info.fetchRank);
        timeText.gameObject.SetActiveFast(info.fetchRank);
        dingBtn.gameObject.SetActiveFast(info.fetchRank);
        weightText.gameObject.SetActiveFast(info.fetchRank);
        withOutRecordObj.gameObject.SetActiveFast(!info.fetchRank);


    }
}
