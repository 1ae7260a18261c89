/*
 * Shows the member page: nickname, equipped title, membership end date, member icon, avatar and
 * level progress. Its buttons lead back to the home page, to the code alert and to an external web
 * page. Start wires the buttons to HomePageReducer, and Update redraws the page while isDirty is
 * set. Esc closes the code alert if it is open and otherwise acts as the back button.
 */
using UnityEngine;
using UnityEngine.UI;

using ReduxStyleStatus;

public class VipComponent : UIComponent, IShortcutHandler
{
    /**
     *  0. back, codeBtn
     *  1. nameText, titleText, equipImage, remainTimeText,
     */
    public Button backBtn;
    public Text nameText;
    public Text titleText;
    public Text remainTimeText;

    public Button codeBtn;

    public Button vipBtn;
    public Image vipIcon;
    public Image headIcon;
    public Text lvText;
    public Text expText;

    public Image expImg;
    HomePageReducer reducer;
    void Start()
    {
        reducer = ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.HomePageReducer>();
        WatchForStatus(reducer.GetCurrentStatus());
        backBtn.onClick.AddListener(() =>
        {
            reducer.ShowHomePage();
        });
        codeBtn.onClick.AddListener(() =>
        {
            reducer.ShowCodeAlert();
        });

        vipBtn.onClick.AddListener(() =>
        {
            Application.OpenURL("http://u.vendor.example/subscription");
        });
    }

    void Update()
    {
        if (!isDirty) return;
        nameText.text = reducer.GetCurrentStatus().nickname;
        Debug.Log("exp : " + GameController.manager.memberShipInfo.experied_at);
		remainTimeText.text = I18N.manager.GetText("VipRemainTime") + ":" + Utils.Util.TimeStampToTimeStr(GameController.manager.memberShipInfo.experied_at, "yyyy-MM-dd");
        // The end date uses the pattern yyyy-MM-dd and is hidden when experied_at is 0.
        remainTimeText.gameObject.SetActive(GameController.manager.memberShipInfo.experied_at != 0);
        titleText.text = GameController.manager.userInfo.achievementInfo.name;

        // Only a negative vid hides the icon; 0 and above look up the icon resource, and a failed
        // lookup clears the sprite without changing whether the icon is shown.
        if (GameController.manager.memberShipInfo.vid < 0)
        {
            vipIcon.gameObject.SetActiveFast(false);
        }
        else
        {
            try
            {
                EquipResource re = GameController.manager.equipMan.GetResourceByIdDirect(GameController.manager.memberShipInfo.icon);

                EquipMan.MakeSureResourceExist(re);
                vipIcon.sprite = re.theIcon;
                vipIcon.gameObject.SetActiveFast(true);
            }
            catch (System.Exception ex)
            {
                vipIcon.sprite = null;
            }
        }

        try
        {
            EquipResource exre = GameController.manager.equipMan.GetResourceByIdDirect(GameController.manager.userInfo.avatar);
            EquipMan.MakeSureResourceExist(exre);
            headIcon.sprite = exre.theIcon;
        }
        catch (System.Exception ex)
        {
            headIcon.sprite = null;
        }

        // Level values appear only after hasLoadedConfig is set. The bar fills by progress inside
        // the current level: e.g. prev 100, current 150 and next 200 give 0.5.
        if (reducer.GetCurrentStatus().hasLoadedConfig)
        {

            MemberShip.LevelStatus ct = GameController.manager.memberShipInfo.CurrentLevelStatus;
            this.lvText.text = "Lv." + ct.level;
            this.expText.text = ct.current_exp + "/" + ct.next_exp;
            expImg.fillAmount = (ct.current_exp - ct.prev_exp) * 1.0f / (ct.next_exp - ct.prev_exp);
        }
    }

    void OnEnable()
    {
        // Becoming enabled makes this component the target of ShortcutKeyCenter's key callbacks.
        ShortcutKeyCenter.center.currentInterface = this;
    }

    void IShortcutHandler.EscKeyOnClick()
    {
        if (reducer.GetCurrentStatus().showCodeAlert)
        {
            reducer.HideCodeAlert();
        }
        else
        {
            backBtn.onClick.Invoke();
        }
    }
    /// <summary>
    /// Tab, Enter and arrow keys do nothing on this page.
    /// </summary>
    void IShortcutHandler.TabKeyOnClick()
    {

    }
    void IShortcutHandler.EnterKeyOnClick()
    {

    }
    void IShortcutHandler.ArrowKeyOnPress(KeyCode key)
    {

    }
    void IShortcutHandler.ArrowKeyOnRelease(KeyCode key)
    {

    }
}
