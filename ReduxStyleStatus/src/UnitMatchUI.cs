/*
 * Fills a match header with the current user's avatar, nickname and membership level on Start, and
 * wires two buttons that show and hide the rules page.
 */
using UnityEngine;
using UnityEngine.UI;



public class UnitMatchUI : MonoBehaviour
{
    public Image avatarImage;
    public Text nickNameText;
    public Text levelText;
    public Button ruleBtn;
    public Button ruleBackBtn;
    public GameObject rulePage;

    // Use this for initialization
    void Start()
    {
        // 用户头像
        avatarImage.sprite = GameController.manager.equipMan.GetResourceByIdDirect(GameController.manager.userInfo.avatar).theIcon;

        // 昵称
        nickNameText.text = GameController.manager.userInfo.nickname;
        // The level is shown after "LV", so level 7 becomes "LV7".
        levelText.text = "LV" + GameController.manager.memberShipInfo.CurrentLevelStatus.level;

        ruleBtn.onClick.AddListener(
            delegate
            {
                rulePage.SetActive(true);
            }
            );

        ruleBackBtn.onClick.AddListener(
            delegate
            {
                rulePage.SetActive(false);
            }
            );
    }



} //UnitMatchUI
