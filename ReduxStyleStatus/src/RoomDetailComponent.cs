/*
 * Drives the room-detail panel of a circle match. It wires the name field, rule dropdown, buttons
 * and chat box to NetworkController requests, and redraws the room from
 * GameController.manager.combatMan.currentRoom. Update reapplies the creator-only controls and
 * header texts every frame, but rebuilds member slots, name, rule and chat only while isDirty is
 * set. Members are dealt by usergroup into RoomMemberItem slots under leftContent (1) and
 * middleContent (2) and RoomObItem slots under rightContent (3). Every request carries
 * currentRoom.tid, and rule ids sent are the dropdown index plus one.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
using System.Collections.Generic;
using LitJson;
using SmartHTTP;
using ReduxStyleStatus;

public class RoomDetailComponent : UIComponent
{
    public InputField nameInput;
    public Text ruleText;
    public Dropdown ruleDropDown;
    public RoomMemberItem memberPrefab;
    public RoomObItem obPrefab;
    public Transform leftContent;
    public Transform middleContent;
    public Transform rightContent;
    public Button startBtn;
    public Button disolveBtn;
    public Button editBtn;
    public Button leaveBtn;

    public Text roomChatPrefab;
    public Transform chatContent;
    /// <summary>
    /// Fetched in Start, which Unity runs before the first Update that reads the current status
    /// from it.
    /// </summary>
    CircleReducer reducer;

    public Image arrowImage;

    public ScrollRect chatSc;
    public InputField chatInput;
    /// <summary>
    /// Checked by Update: while false, pressing Enter focuses chatInput. The chat end-edit handler
    /// sets it back to false.
    /// </summary>
    bool isInputing;

    public Text desText;
    public Text leftTopText;
    public Text rightTopText;

    public CircleMatchPageComponent parent;

    /// <summary>
    /// OnEnable replaces any earlier onValueChanged listener each time the panel is enabled, and
    /// Start does the same. A single dropdown change sends the change request once.
    /// </summary>
    void OnEnable()
    {
        ruleDropDown.ClearOptions();
        ruleDropDown.AddOptions(GameController.manager.combatMan.rules);
        // Listeners are removed before value is reset to 0, so that reset does not reach the
        // network send below.
        ruleDropDown.onValueChanged.RemoveAllListeners();
        ruleDropDown.value = 0;
        ruleDropDown.onValueChanged.AddListener((int index) =>
        {
            // Dropdown index i maps to rule id i + 1. For example, index 2 is rule 3, and nothing
            // is sent when the room's elap is already 3.
            if (index + 1 == GameController.manager.combatMan.currentRoom.elap) return;
            // The request bundles the trimmed name with the rule, so a rule change also resubmits
            // whatever text nameInput holds.
            NetworkController.manager.SendCircleRoomChangeInfo(
                GameController.manager.combatMan.currentRoom.tid,
                nameInput.text.Trim(),
                ruleDropDown.value + 1
            );
        });
    }

    void Start()
    {
        // The circle status is handed to WatchForStatus from the UIComponent base. Update's
        // rebuild of slots and chat runs only while the base's isDirty is set.
        reducer = GameStatusManager.Inst().GetReducer<CircleReducer>();
        WatchForStatus(reducer.GetCurrentStatus());
        ruleDropDown.ClearOptions();
        ruleDropDown.AddOptions(GameController.manager.combatMan.rules);
        ruleDropDown.onValueChanged.RemoveAllListeners();
        ruleDropDown.value = 0;
        ruleDropDown.onValueChanged.AddListener((int index) =>
        {
            if (index + 1 == GameController.manager.combatMan.currentRoom.elap) return;
            NetworkController.manager.SendCircleRoomChangeInfo(
                GameController.manager.combatMan.currentRoom.tid,
                nameInput.text.Trim(),
                ruleDropDown.value + 1
            );
        });

        // The name field stays locked until editBtn unlocks it. onEndEdit sends the new name with
        // the current rule and relocks the field a frame later through DisableInput.
        nameInput.interactable = false;

        nameInput.onEndEdit.AddListener((string s) =>
        {
            StartCoroutine(DisableInput());
            NetworkController.manager.SendCircleRoomChangeInfo(
                GameController.manager.combatMan.currentRoom.tid,
                nameInput.text.Trim(),
                ruleDropDown.value + 1
            );
        });

        startBtn.onClick.AddListener(() =>
        {
            NetworkController.manager.SendCircleRoomStart(GameController.manager.combatMan.currentRoom.tid);
        });

        disolveBtn.onClick.AddListener(() =>
        {
            NetworkController.manager.SendCircleRoomDisolve(GameController.manager.combatMan.currentRoom.tid);
        });

        // This replaces the earlier listener on startBtn, so one click sends SendCircleRoomStart once.
        startBtn.onClick.RemoveAllListeners();
        startBtn.onClick.AddListener(() =>
        {
            NetworkController.manager.SendCircleRoomStart(GameController.manager.combatMan.currentRoom.tid);
        });

        leaveBtn.onClick.AddListener(() =>
        {
            NetworkController.manager.SendCircleRoomLeave(GameController.manager.combatMan.currentRoom.tid);
        });

        editBtn.onClick.AddListener(() =>
        {
            nameInput.interactable = true;
            nameInput.ActivateInputField();
        });

        chatInput.onEndEdit.AddListener((string s) =>
        {
            // Sends only when Enter or keypad Enter is down in the same frame the edit ends, so
            // leaving the field by clicking elsewhere sends nothing.
            if ((Input.GetKeyDown(KeyCode.KeypadEnter)) || (Input.GetKeyDown(KeyCode.Return)))
            {
                var text = chatInput.text.Trim();
                isInputing = false;
                // Whitespace-only input returns here without clearing or deactivating the field.
                if (text == string.Empty)
                {
                    return;
                }
                NetworkController.manager.SendCircleRoomChat(
                    GameController.manager.combatMan.currentRoom.tid,
                    chatInput.text.Trim()
                );
                // After sending, focus leaves the field and its text is cleared for the next
                // message.
                chatInput.DeactivateInputField();
                chatInput.text = string.Empty;
            }
        });
    }

    /// <summary>
    /// Yields one frame, then locks nameInput, so the lock happens after the end-edit callback has
    /// returned rather than inside it.
    /// </summary>
    IEnumerator<WaitForEndOfFrame> DisableInput()
    {
        yield return null;
        nameInput.interactable = false;
    }

    void Update()
    {
        // Enter focuses the chat box whenever isInputing is false.
        if ((Input.GetKeyDown(KeyCode.KeypadEnter)) || (Input.GetKeyDown(KeyCode.Return)))
        {
            if (!isInputing)
            {
                chatInput.ActivateInputField();
            }
        }
        // Visibility is recomputed each frame from whether the local user id equals
        // currentRoom.createrId. Start, dissolve, edit and arrow show only for the creator, and
        // leave shows only for others.
        startBtn.gameObject.SetActiveFast(GameController.manager.combatMan.currentRoom.createrId == GameController.manager.userInfo.id);
        disolveBtn.gameObject.SetActiveFast(GameController.manager.combatMan.currentRoom.createrId == GameController.manager.userInfo.id);
        leaveBtn.gameObject.SetActiveFast(GameController.manager.combatMan.currentRoom.createrId != GameController.manager.userInfo.id);
        // Room type 2 hides the rule controls, and type 1 hides the right header.
        ruleDropDown.gameObject.SetActiveFast(GameController.manager.combatMan.currentRoom.type != 2);
        ruleText.gameObject.SetActiveFast(GameController.manager.combatMan.currentRoom.type != 2);
        ruleDropDown.SetInteractable(GameController.manager.combatMan.currentRoom.createrId == GameController.manager.userInfo.id);
        editBtn.SetInteractable(GameController.manager.combatMan.currentRoom.createrId == GameController.manager.userInfo.id);
        editBtn.gameObject.SetActiveFast(GameController.manager.combatMan.currentRoom.createrId == GameController.manager.userInfo.id);
        arrowImage.gameObject.SetActiveFast(GameController.manager.combatMan.currentRoom.createrId == GameController.manager.userInfo.id);
        rightTopText.gameObject.SetActiveFast(GameController.manager.combatMan.currentRoom.type != 1);
        // Type 1 shows a single "teamer" header, while types 2 and 3 label the two columns Team
        // plus "1" or "2". Other types leave the header texts unchanged.
        switch (GameController.manager.combatMan.currentRoom.type)
        {
            case 1:
                leftTopText.text = I18N.manager.GetText("teamer");
                break;
            case 2:
                leftTopText.text = I18N.manager.GetText("Team") + "1";
                rightTopText.text = I18N.manager.GetText("Team") + "2";
                ruleText.gameObject.SetActiveFast(false);
                ruleDropDown.gameObject.SetActive(false);
                break;
            case 3:
                leftTopText.text = I18N.manager.GetText("Team") + "1";
                rightTopText.text = I18N.manager.GetText("Team") + "2";
                break;
            default:
                break;
        }

        desText.text = GameController.manager.combatMan.getMatchName(GameController.manager.combatMan.currentRoom.type);
        // Everything below runs only while isDirty is set.
        if (!isDirty)
        {
            return;
        }
        var status = reducer.GetCurrentStatus();
        // Passing true includes inactive slots, so slots hidden for type 2 rooms are still found
        // and refilled.
        RoomMemberItem[] leftItems = leftContent.GetComponentsInChildren<RoomMemberItem>(true);
        RoomMemberItem[] middleItems = middleContent.GetComponentsInChildren<RoomMemberItem>(true);
        RoomObItem[] rightItem = rightContent.GetComponentsInChildren<RoomObItem>(true);
        int usergroup1Count = 0;
        int usergroup2Count = 0;
        int usergroup3Count = 0;

        // Each member goes to the next free slot of its usergroup's column. Counters keep rising
        // past the slot count, so surplus members are skipped rather than wrapping. Members with
        // any other usergroup are ignored.
        for (int i = 0; i < GameController.manager.combatMan.currentRoom.members.Count; i++)
        {
            switch (GameController.manager.combatMan.currentRoom.members[i].usergroup)
            {
                case 1:
                    if (usergroup1Count < leftItems.Length)
                    {
                        leftItems[usergroup1Count].SetContent(GameController.manager.combatMan.currentRoom.members[i], GameController.manager.combatMan.currentRoom, 1);
                    }
                    usergroup1Count++;
                    break;
                case 2:
                    if (usergroup2Count < middleItems.Length)
                    {
                        middleItems[usergroup2Count].SetContent(GameController.manager.combatMan.currentRoom.members[i], GameController.manager.combatMan.currentRoom, 2);
                    }
                    usergroup2Count++;
                    break;
                case 3:
                    if (usergroup3Count < rightItem.Length)
                    {
                        rightItem[usergroup3Count].SetContent(GameController.manager.combatMan.currentRoom.members[i], GameController.manager.combatMan.currentRoom);
                    }
                    usergroup3Count++;
                    break;
                default:
                    break;
            }

        }

        // Remaining slots get null, which shows them as empty join targets. For example, 4 left
        // slots and 2 group-1 members fill slots 0 and 1 and leave slots 2 and 3 empty.
        for (int i = usergroup1Count; i < leftItems.Length; i++)
        {
            leftItems[i].SetContent(null, GameController.manager.combatMan.currentRoom, 1);
        }

        for (int i = usergroup2Count; i < middleItems.Length; i++)
        {
            middleItems[i].SetContent(null, GameController.manager.combatMan.currentRoom, 2);
        }

        for (int i = usergroup3Count; i < rightItem.Length; i++)
        {
            rightItem[i].SetContent(null, GameController.manager.combatMan.currentRoom);
        }

        nameInput.text = GameController.manager.combatMan.currentRoom.name;
        // Converts the 1-based rule id back to a dropdown index. Setting the value raises
        // onValueChanged, which sends nothing when the index matches the room's rule.
        ruleDropDown.value = GameController.manager.combatMan.currentRoom.elap - 1;

        // Type 2 keeps only the first slot of the left and middle columns visible, while other
        // types reactivate every slot. Slot 0 is not touched by either branch.
        if (GameController.manager.combatMan.currentRoom.type == 2)
        {
            for (int i = 1; i < leftItems.Length; i++)
            {
                leftItems[i].gameObject.SetActiveFast(false);
            }

            for (int i = 1; i < middleItems.Length; i++)
            {
                middleItems[i].gameObject.SetActiveFast(false);
            }

        }
        else
        {
            for (int i = 1; i < leftItems.Length; i++)
            {
                leftItems[i].gameObject.SetActiveFast(true);
            }

            for (int i = 1; i < middleItems.Length; i++)
            {
                middleItems[i].gameObject.SetActiveFast(true);
            }
        }

        // Chat rows reuse existing Text children in order and instantiate roomChatPrefab for any
        // extra entries. Without a true argument, only active Text children are collected.
        Text[] chatItems = chatContent.GetComponentsInChildren<Text>();
        CircleMemberInfo meInfo;
        for (int i = 0; i < GameController.manager.combatMan.currentRoom.chatInfos.Count; i++)
        {
            var chatInfo = GameController.manager.combatMan.currentRoom.chatInfos[i];
            meInfo = GameController.manager.combatMan.getCircleMemberInfoById(chatInfo.id);
            // Senders not found by getCircleMemberInfoById show as "--". A row reads
            // "[time]name:content"; for example, time 10:05, name A and content hi give
            // "[10:05]A:hi".
            var name = meInfo == null ? "--" : meInfo.nickname;
            if (i < chatItems.Length)
            {
                chatItems[i].text = "[" + chatInfo.time + "]" + name + ":" + chatInfo.content;
            }
            else
            {
                var text = GameObject.Instantiate(roomChatPrefab);
                text.text = "[" + chatInfo.time + "]" + name + ":" + chatInfo.content;
                text.transform.SetParent(chatContent, false);
            }
        }

        // The entry count is passed to Util.DeleteChildren after the fill loop, and then the view
        // is scrolled to the newest message.
        Util.DeleteChildren(chatContent, GameController.manager.combatMan.currentRoom.chatInfos.Count);
		StartCoroutine (scrollChatToBottom ());
    }

	/// <summary>
	/// Waits two frame ends before scrolling, so the move comes after the frames that added the
	/// rows. A normalized position of (0, 0) is the bottom of a vertical ScrollRect.
	/// </summary>
	IEnumerator<WaitForEndOfFrame> scrollChatToBottom()
	{
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		chatSc.normalizedPosition = new Vector2 (0f, 0f);
	}
}
