/*
 * Drives the club room list screen from CircleReducer state. Start fetches the reducer, registers
 * its status with WatchForStatus, and wires each button to a reducer change or a NetworkController
 * request. Reducer calls only flip flags such as showCreateDialog and showPasswordDialog, and
 * Update redraws from the current status when isDirty is set. The rows come from
 * GameController.manager.combatMan.circleRoomLists, which the room list request refreshes. Update
 * reuses existing CircleRoomItem children, creates more when short, pads with empty rows up to
 * basicRoomCount and hands the rest to Util.DeleteChildren.
 */
using System;
using Lean.Touch;
using UnityEngine;
using UnityEngine.UI;
using ReduxStyleStatus;
using Utils;

// 俱乐部赛事管理
public class CircleRoomListComponent : UIComponent, IShortcutHandler
{
    CircleReducer reducer;
    public Button backBtn;
    public Button refreshBtn;
    public Button createRoomBtn;
    public Button questionBtn;
    public Button escBtn;
    public Button joinBtn;
    public Text tipsText;

    public GameObject createRoomPanel;
    public InputField nameInput;
    public InputField createPasswordInput;
    public Dropdown typeDropDown;
    public Dropdown ruleDropDown;
    public Button createConfirmBtn;
    public Button createCancelBtn;

    public GameObject enterRoomPanel;
    public InputField enterPasswordInput;
    public Button enterConfirmBtn;
    public Button enterCancelBtn;
    public Transform content;
    public CircleRoomItem itemPrefab;
    public Text ruleText;
    public Sprite[] sps;
    public CircleMatchPageComponent parent;
    /// <summary>
    /// Minimum number of rows on screen. A shorter room list is padded with empty rows, so 3 rooms
    /// still give 10 rows, 7 of them blank.
    /// </summary>
    int basicRoomCount = 10;

    void Start()
    {
        // The reducer must be fetched before WatchForStatus and before any listener runs, since
        // every handler below reads or changes it.
        reducer = ReduxStyleStatus.GameStatusManager.Inst().GetReducer<CircleReducer>();
        WatchForStatus(reducer.GetCurrentStatus());

        backBtn.onClick.AddListener(() =>
        {
            // Gives shortcut keys back to the parent page before the list closes, since OnEnable
            // took them for this component.
            ShortcutKeyCenter.center.currentInterface = parent.GetComponent<IShortcutHandler>();
            reducer.ChangeRoomList(false);
        });

        refreshBtn.onClick.AddListener(() =>
        {
            NetworkController.manager.SendCircleMatchRoomList();
            reducer.EmptyCurrentRoom();
        });
        createRoomBtn.onClick.AddListener(() =>
            {
                // Only a positive vid may create rooms. Anyone else gets a VIP alert whose confirm
                // action opens the subscription page in the browser.
                if (GameController.manager.memberShipInfo.vid > 0)
                {
                    // Options are rebuilt from combatMan on each open, so dropdown indexes match
                    // the rules and types lists used on confirm.
                    ruleDropDown.ClearOptions();
                    ruleDropDown.AddOptions(GameController.manager.combatMan.rules);
                    typeDropDown.ClearOptions();
                    typeDropDown.AddOptions(GameController.manager.combatMan.types);
                    typeDropDown.onValueChanged.AddListener((index) =>
                        {
                            // Choosing type index 1 hides the rule dropdown and its label; any
                            // other index shows them again.
                            ruleDropDown.gameObject.SetActive(index != 1);
                            ruleText.gameObject.SetActive(index != 1);
                        });
                    reducer.ChangeCreateDialog(true);
                }
                else
                {
                    GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("CreateRoomVipDes"), () =>
                        {
                            Application.OpenURL("http://u.lanvevia.example/subscription");
                        }, null, I18N.manager.GetText("ActiveVip"), string.Empty, 0, true, I18N.manager.GetText("tips"), true);
                }
            });
        questionBtn.onClick.AddListener(() =>
            {
                tipsText.gameObject.SetActive(!tipsText.gameObject.activeSelf);
            });
        escBtn.onClick.AddListener(() =>
            {
                reducer.ChangeRoomList(false);
            });
        joinBtn.onClick.AddListener(() =>
            {
                // A room with a non-empty password opens the password dialog first; otherwise the
                // join request goes out at once with the room's tid and 0. Update only lets this
                // button be pressed when a room is selected and its state is not 1.
                if (reducer.GetCurrentStatus().selItem.info.password != string.Empty)
                {
                    reducer.ChangePasswordDialog(true);
                }
                else
                {
                    NetworkController.manager.SendCircleRoomJoin(reducer.GetCurrentStatus().selItem.info.tid, 0);
                }

            });

        createConfirmBtn.onClick.AddListener(() =>
            {
                // A blank or whitespace-only name stops here with a warning and sends nothing.
                if (nameInput.text.Trim() == string.Empty)
                {
                    GameController.manager.ShowWarningAlert(I18N.manager.GetText("InputRoomName"));
                    return;
                }

                CreateRoomInfo info = new CreateRoomInfo();
                info.name = nameInput.text.Trim();
                // Dropdown indexes start at 0 but type and elap are sent starting at 1: the first
                // option sends 1, the second sends 2.
                info.type = typeDropDown.value + 1;
                info.elap = ruleDropDown.value + 1;
                info.map = 4;
                // An empty password is sent as an empty string; otherwise only the Md5Sum of the
                // trimmed text is sent.
                info.passwd = createPasswordInput.text.Trim() == string.Empty ? string.Empty : NetworkController.manager.Md5Sum(createPasswordInput.text.Trim());
                NetworkController.manager.SendCreateCircleRoom(info);
            });
        createCancelBtn.onClick.AddListener(() =>
            {
                reducer.ChangeCreateDialog(false);
            });

        enterConfirmBtn.onClick.AddListener(() =>
            {
                // The typed password is hashed the same way as at creation and compared on the
                // client with the selected room's stored password. The join request is sent only
                // if they match.
                if (NetworkController.manager.Md5Sum(enterPasswordInput.text.Trim()) != (ReduxStyleStatus.GameStatusManager.Inst().GetReducer<CircleReducer>().GetCurrentStatus().selItem.info.password))
                {
                    GameController.manager.ShowWarningAlert(I18N.manager.GetText("PwdError"));
                    return;
                }

                NetworkController.manager.SendCircleRoomJoin(ReduxStyleStatus.GameStatusManager.Inst().GetReducer<CircleReducer>().GetCurrentStatus().selItem.info.tid, 0);
            });
        enterCancelBtn.onClick.AddListener(() =>
            {
                reducer.ChangePasswordDialog(false);
            });


    }

    void OnEnable()
    {
        // Each time the list is shown it takes over shortcut keys and asks the server for the
        // current room list.
        ShortcutKeyCenter.center.currentInterface = this;
        NetworkController.manager.SendCircleMatchRoomList();
    }

    CircleStatus status;
    void Update()
    {
        // Redraws only after the watched status has been marked dirty.
        if (!isDirty)
        {
            return;
        }

        status = reducer.GetCurrentStatus();

        createRoomPanel.gameObject.SetActiveFast(status.showCreateDialog);
        enterRoomPanel.gameObject.SetActiveFast(status.showPasswordDialog);
        // Every redraw clears the create and password inputs and sets both dropdowns back to their
        // first option.
        nameInput.text = String.Empty;
        createPasswordInput.text = String.Empty;
        ruleDropDown.value = 0;
        typeDropDown.value = 0;
        enterPasswordInput.text = String.Empty;

        // The join button looks and acts disabled when nothing is selected or the selected room
        // has state 1. sps[0] is its sprite in that case and sps[1] when it can be pressed.
        if (status.selItem == null || (status.selItem != null && status.selItem.info.state == 1))
        {
            joinBtn.GetComponentInChildren<Text>().color = "979797FF".ColorFromString();
            joinBtn.image.sprite = sps[0];
            joinBtn.image.color = Color.white;
            joinBtn.SetInteractable(false);
        }
        else
        {
            joinBtn.GetComponentInChildren<Text>().color = Color.black;
            joinBtn.image.sprite = sps[1];
            joinBtn.image.color = "#ffd843ff".ColorFromString();
            joinBtn.SetInteractable(true);
        }

        // Existing rows are reused by index and new ones are made only when the list is longer
        // than the children present. For 12 rooms and 10 children, rows 0 to 9 are refilled and 2
        // are instantiated.
        CircleRoomItem[] items = content.GetComponentsInChildren<CircleRoomItem>();
        for (var i = 0; i < GameController.manager.combatMan.circleRoomLists.Count; i++)
        {
            //赛事列表
            if (i < items.Length)
            {
                items[i].SetContent(GameController.manager.combatMan.circleRoomLists[i]);
            }
            else
            {
                CircleRoomItem item = Instantiate<CircleRoomItem>(itemPrefab);
                item.SetContent(GameController.manager.combatMan.circleRoomLists[i]);
                item.transform.SetParent(content, false);
            }
        }
        // With 12 rooms, DeleteChildren is passed 12. With 3 rooms, rows 3 to 9 are first filled
        // with null content and it is passed basicRoomCount.
        if (GameController.manager.combatMan.circleRoomLists.Count >= basicRoomCount)
        {
            Util.DeleteChildren(content, GameController.manager.combatMan.circleRoomLists.Count);
        }
        else
        {
            //赛事列表空位
            for (int i = GameController.manager.combatMan.circleRoomLists.Count; i < basicRoomCount; i++)
            {
                if (i < items.Length)
                {
                    items[i].SetContent(null);
                }
                else
                {
                    CircleRoomItem item = Instantiate<CircleRoomItem>(itemPrefab);
                    item.SetContent(null);
                    item.transform.SetParent(content, false);
                }
            }
            Util.DeleteChildren(content, basicRoomCount);
        }
        
    }

    /// IShortcutHandler

    void IShortcutHandler.EscKeyOnClick()
    {
        // Esc acts exactly like the back button, including handing shortcut keys back to the
        // parent page.
        backBtn.onClick.Invoke();
    }

    /// <summary>
    /// Tab, Enter and the arrow keys do nothing on this screen.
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
