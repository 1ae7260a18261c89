/*
 * Drives the personal info screen, whose Info, Title and Avatar pages are chosen through the
 * displayPage field of PersonalInfoReducer. Start wires the tab, back, code, rename and
 * avatar-equip buttons to reducer calls. Update redraws the page, header, VIP badge, avatar,
 * symbol icons and level bar when isDirty is set. Avatar selection is shared with IconItem tiles
 * through selectedIcon; equipping posts that tile's aid, then stores its rid as the user's avatar.
 * Esc closes open alerts before leaving.
 */
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.UI;
using Oma.FS.Communication;
using LitJson;
using System.Text;
using Utils;

public class PersonalInfoComponent : UIComponent, IShortcutHandler
{
    public Button backBtn;

    public GameObject infoPanel, titlePanel;
    public GameObject infoBottom, iconBottom;

    public Button infoBtn, titleBtn, avatarBtn;
    public Button avatarEquipBtn;

    public Button changeNameBtn;

    public Text[] texts;
    public Image[] btnBgs;

    public Button codeBtn;
    public NameAlert nameAlert;

    public Text nickNameText, titleText;

    public Image headIcon, vipIcon;

    public Text lvText, expText;
    public Image expImg;

    public Image[] rightIcons;

    private PersonalInfoReducer reducer;
    private HomePageReducer homePageReducer;

    private Color BtnHls = "#ffffff".ColorFromString();
    /// <summary>
    /// BtnNor differs from BtnHls only by the 0.2f argument passed to ColorFromString.
    /// </summary>
    private Color BtnNor = "#ffffff".ColorFromString(0.2f);

    // Use this for initialization
    void Start()
    {
        reducer = GameStatusManager.Inst().GetReducer<PersonalInfoReducer>();
        homePageReducer = GameStatusManager.Inst().GetReducer<HomePageReducer>();

        WatchForStatus(reducer.GetCurrentStatus(), homePageReducer.GetCurrentStatus());
        reducer.ShowInfoPage();

        backBtn.onClick.AddListener(() =>
        {
            GameStatusManager.Inst().GetReducer<HomePageReducer>().ShowHomePage();
        });

        infoBtn.onClick.AddListener(() =>
        {
            reducer.ShowInfoPage();
        });

        titleBtn.onClick.AddListener(() =>
        {
            reducer.ShowTitlePage();
        });

        avatarBtn.onClick.AddListener(() =>
        {
            reducer.ShowAvatarPage();
        });

        avatarEquipBtn.onClick.AddListener((() =>
        {
            var ms = new StringBuilder();

            var writer = new JsonWriter(ms);
            writer.WriteObjectStart();
            writer.WritePropertyName("aid");
            // Uses the tile chosen on the Avatar page; Update keeps this button non-interactable
            // while selectedIcon is null.
            writer.Write(reducer.GetCurrentStatus().selectedIcon.aid);
            writer.WriteObjectEnd();

            var reqContent = Encoding.UTF8.GetBytes(ms.ToString());

            StartCoroutine(

            SmartHTTP.SmartHTTP.POST
            (
                NetworkController.manager.HttpReqUrl + @"/api/v2/user/avatar/change",
                GameController.manager.serverToken,
                reqContent,
                (data) =>
                {
                    // The rid is copied only after the server accepts the aid, and then both
                    // reducers are refreshed.
                    GameController.manager.userInfo.avatar = reducer.GetCurrentStatus().selectedIcon.rid;

                    reducer.Refresh();
                    homePageReducer.Refresh();
                },
                (code) =>
                {
                    Debug.LogError(code);
                }
            )
        );
        }));

        codeBtn.onClick.AddListener(() =>
        {
            homePageReducer.ShowCodeAlert();
        });

        changeNameBtn.onClick.AddListener(() =>
        {
            reducer.ShowNameAlert();
        });

        // Invoking the Info button runs ShowInfoPage again, so the screen opens on the Info tab.
        infoBtn.onClick.Invoke();
    }

    /// <summary>
    /// btnBgs and texts are parallel arrays indexed 0 for Info, 1 for Title and 2 for Avatar. Only
    /// the given index is highlighted, and texts needs at least as many entries as btnBgs.
    /// </summary>
    void ShowBtnEffect(int index)
    {
        for (int i = 0; i < btnBgs.Length; i++)
        {
            btnBgs[i].gameObject.SetActive(i == index);
            texts[i].color = i == index ? BtnHls : BtnNor;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // This is checked every frame ahead of the dirty test, so it follows selectedIcon as soon
        // as a tile is clicked.
        avatarEquipBtn.interactable = reducer.GetCurrentStatus().selectedIcon != null;

        if (!isDirty)
        {
            return;
        }

        var curStatus = reducer.GetCurrentStatus();

        if (curStatus.displayPage == "Info")
        {
            infoPanel.SetActiveFast(true);
            infoBottom.SetActiveFast(true);
            iconBottom.SetActiveFast(false);

            titlePanel.SetActiveFast(false);

            ShowBtnEffect(0);
        }
        else if (curStatus.displayPage == "Title")
        {
            // The Title page hides the info panel and leaves both bottom bars as they were.
            infoPanel.SetActiveFast(false);
            titlePanel.SetActiveFast(true);

            ShowBtnEffect(1);
        }
        else if (curStatus.displayPage == "Avatar")
        {
            // The Avatar page reuses the info panel but swaps the info bottom bar for the icon
            // bottom bar.
            infoPanel.SetActiveFast(true);
            infoBottom.SetActiveFast(false);
            iconBottom.SetActiveFast(true);

            titlePanel.SetActiveFast(false);

            ShowBtnEffect(2);
        }

        nickNameText.text = homePageReducer.GetCurrentStatus().nickname;
        titleText.text = homePageReducer.GetCurrentStatus().titleInUse;

        // Only a negative vid hides the badge; a vid of 0 shows it, unlike NameAlert, where VIP
        // needs a vid above zero.
        if (GameController.manager.memberShipInfo.vid < 0)
        {
            vipIcon.gameObject.SetActiveFast(false);
        }
        else
        {
            try
            {
                var res = GameController.manager.equipMan.GetResourceByIdDirect(GameController.manager.memberShipInfo.icon);
                EquipMan.MakeSureResourceExist(res);

                vipIcon.sprite = res.theIcon;
                vipIcon.gameObject.SetActiveFast(true);
            }
            catch
            {
                // A failed load clears the sprite but leaves the badge's active state as it was.
                vipIcon.sprite = null;
            }
        }

        try
        {
            var res = GameController.manager.equipMan.GetResourceByIdDirect(GameController.manager.userInfo.avatar);
            EquipMan.MakeSureResourceExist(res);

            headIcon.sprite = res.theIcon;
        }
        catch
        {
            headIcon.sprite = null;
        }

        // Symbols past the number of icon slots are skipped. Each shown icon's LayoutElement takes
        // the sprite's pixel size, so a 64×32 sprite gets width 64 and height 32.
        for (int i = 0; i < GameController.manager.memberShipInfo.symbols.Count; i++)
        {
            if (i >= rightIcons.Length)
            {
                continue;
            }

            rightIcons[i].gameObject.SetActiveFast(true);

            try
            {
                var res = GameController.manager.equipMan.GetResourceByIdDirect(GameController.manager.memberShipInfo.symbols[i]);
                EquipMan.MakeSureResourceExist(res);

                rightIcons[i].sprite = res.theIcon;

                var le = rightIcons[i].GetComponent<LayoutElement>();

                le.preferredWidth = res.theIcon.rect.size.x;
                le.preferredHeight = res.theIcon.rect.size.y;
            }
            catch
            {
                rightIcons[i].sprite = null;
            }
        }

        // Slots beyond the symbol count are hidden; with more symbols than slots, this loop does
        // nothing.
        for (int i = GameController.manager.memberShipInfo.symbols.Count; i < rightIcons.Length; i++)
        {
            rightIcons[i].gameObject.SetActiveFast(false);
        }

        var st = GameController.manager.memberShipInfo.CurrentLevelStatus;

        lvText.text = "Lv." + st.level;
        expText.text = st.current_exp + "/" + st.next_exp;
        // Multiplying by 1.0f forces floating-point division. With prev 100, next 300 and current
        // 150, the bar fills (150-100)/(300-100) = 0.25.
        expImg.fillAmount = (st.current_exp - st.prev_exp) * 1.0f / (st.next_exp - st.prev_exp);

        // The rename dialog's visibility follows showNameAlert on every redraw.
        nameAlert.gameObject.SetActive(curStatus.showNameAlert);
    }

    void OnEnable()
    {
        // Makes this screen the current shortcut target whenever it is enabled.
        ShortcutKeyCenter.center.currentInterface = this;
    }

    void IShortcutHandler.EscKeyOnClick()
    {
        // Esc closes the top layer first: the rename dialog, then the code alert, and only then
        // leaves through the back button.
        if (reducer.GetCurrentStatus().showNameAlert)
        {
            reducer.HideNameAlert();
        }
        else if (homePageReducer.GetCurrentStatus().showCodeAlert)
        {
            homePageReducer.HideCodeAlert();
        }
        else
        {
            backBtn.onClick.Invoke();
        }
    }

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
