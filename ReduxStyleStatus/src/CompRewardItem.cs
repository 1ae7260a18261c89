/*
 * Fills one row of a competition reward list from a RewardInfo and the competition name. It picks
 * which badges and rule text to show from the reward's type and state. CompRwardPanel creates one
 * copy of this item per award and calls SetContent on it. The check button then opens the
 * equipment page and closes both the reward panel and the detail panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
using I2.Loc;
using SmartHTTP;
using ReduxStyleStatus;


public class CompRewardItem : MonoBehaviour
{
    public Image rewardIcon;
    public Text nameText;
    public Text timeLimitText;
    public Text priceText;
    public Text purchCodeText;

    public GameObject purchaseGo;
    public GameObject usedGo;
    public GameObject sellOutGo;
    public Text ruleText;
    public GameObject checkRewardGo;

    public Button checkBtn;

    /// <summary>
    /// All five visibility flags are worked out again on every call from rewardType and
    /// rewardState. Because of this, a row never keeps a badge that an earlier reward switched on.
    /// </summary>
    public void SetContent(RewardInfo info,string compName)
    {
        nameText.text = info.name;
        rewardIcon.sprite = info.rewardSprite;
        timeLimitText.text = I18N.manager.GetText("BLS_827") + Util.TimeStampToTimeStr(info.startTime, "yyyy-MM-dd") + " ~  " + Util.TimeStampToTimeStr(info.endTime, "yyyy-MM-dd"); 
        priceText.text = info.price + I18N.manager.GetText("BLS_829");
        purchCodeText.text = I18N.manager.GetText("BLS_828") + "  <SIZE=24>" + info.code + "</SIZE>";
        purchCodeText.color = info.rewardState == RewardState.Used?Util.ColorFromString("#838790FF"):Util.ColorFromString("#97C6FFFF");
        // The purchase block shows only for code rewards that are neither NoGet nor SellOut. So a
        // Used code still shows it, together with usedGo.
        purchaseGo.SetActiveFast(info.rewardType == RewardType.Code&&info.rewardState!=RewardState.NoGet && info.rewardState != RewardState.SellOut);
        usedGo.SetActiveFast(info.rewardType == RewardType.Code && info.rewardState == RewardState.Used);
        checkRewardGo.gameObject.SetActiveFast(info.rewardType == RewardType.Equipment && info.rewardState == RewardState.Get);
        // The rule text is visible only while the reward is NoGet, whatever its type.
        ruleText.gameObject.SetActiveFast(info.rewardState == RewardState.NoGet);
        sellOutGo.SetActiveFast(info.rewardState == RewardState.SellOut);
        // Code rewards use one key for both conditions, filled with either the leg name or the
        // competition name. Equipment rewards use a separate key for each condition. Any other
        // condition leaves ruleText.text as it was.
        if (info.rewardType == RewardType.Code)
        {
            if (info.rewardCondition == "legs")
            {
                ruleText.text = string.Format(I18N.manager.GetText("BLS_830"), info.legName);
            }
            else if (info.rewardCondition == "challenge")
            {
                ruleText.text = string.Format(I18N.manager.GetText("BLS_830"), compName);
            }
           
        }
        else if (info.rewardType == RewardType.Equipment)
        {
            if (info.rewardCondition == "legs")
            {
                ruleText.text = string.Format(I18N.manager.GetText("GKC_830"), info.legName);
            }
            else if (info.rewardCondition == "challenge")
            {
                ruleText.text = string.Format(I18N.manager.GetText("GKC_831"), compName);
            }
        }

        // Clearing first stops repeated SetContent calls on one item from stacking handlers. The
        // closure below captures this call's info.
        checkBtn.onClick.RemoveAllListeners();
        checkBtn.onClick.AddListener(() =>
        {
            // The equipment is passed through the static EquipmentUI.equipInfo, and then the shown
            // page switches to Equip. After that, the reward panel's back button and the detail
            // panel's back button are invoked, so both close as if they had been clicked.
            EquipmentUI.equipInfo = info.equipmentInfo;
            GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Equip);
            GameController.manager.backAnchorInfo = null;
            CompetitionBasicUI.Instance.detailPanel.compRwardPanel.backButton.onClick.Invoke();
            CompetitionBasicUI.Instance.detailPanel.backBtn.onClick.Invoke();
        });
    }
}
