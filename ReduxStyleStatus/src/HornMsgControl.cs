/*
 * Keeps a message list in step with the CommonMsgReducer status and sends new messages typed by
 * the user. Start registers the status with WatchForStatus and wires the buttons; Update rebuilds
 * the rows only while isDirty is set, then scrolls to the bottom. Two buttons switch between a
 * collapsed view (hornSM) and an expanded one. In the collapsed view, the timer and inTransition
 * fields show new messages for five seconds and then hide the list again.
 */
using System;
using System.Collections;
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using LitJson;
using UnityEngine.EventSystems;
using Utils;

public class HornMsgControl : UIComponent
{
    public Text hornMsgPrefab;
    public Transform hornMsgParent;
    public ScrollRect hornScrollRect;
    public Image bottomBg;

    public InputField input;
    public Button sendBtn;
    public Button toBigBtn;
    public Button toSmallBtn;

    public Text[] hornNumber;

    public GameObject hornSM, hornBG;
    public GameObject msgsBg, contentBg;

    private CommonMsgReducer reducer;
    private bool inTransition;
    private float timer;

    private void Start()
    {
        reducer = GameStatusManager.Inst().GetReducer<CommonMsgReducer>();
        WatchForStatus(reducer.GetCurrentStatus());

        toSmallBtn.onClick.AddListener((() =>
        {
            hornSM.gameObject.SetActiveFast(true);
            hornBG.gameObject.SetActiveFast(false);
            contentBg.gameObject.SetActiveFast(false);
            msgsBg.gameObject.SetActiveFast(false);
            bottomBg.gameObject.SetActive(false);

            inTransition = false;
        }));

        toBigBtn.onClick.AddListener((() =>
        {
            hornSM.gameObject.SetActiveFast(false);
            hornBG.gameObject.SetActiveFast(true);
            contentBg.gameObject.SetActiveFast(true);
            msgsBg.gameObject.SetActiveFast(true);
            bottomBg.gameObject.SetActive(true);

            inTransition = false;
        }));

        sendBtn.onClick.AddListener((() =>
        {
            var str = input.text.Trim();
            // A send needs a positive typhonNumber and non-blank trimmed text; the field is
            // cleared only when a send is issued, so rejected text stays in place.
            if (GameController.manager.memberShipInfo.typhonNumber > 0 && str != string.Empty)
            {
                NetworkController.manager.SendHornMsg(str);

                input.text = string.Empty;
            }
        }));

        input.onEndEdit.AddListener((s) =>
        {
            // onEndEdit also fires when the field merely loses focus, so this key check limits
            // sending to an Enter or keypad Enter press.
            if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
            {
                var str = input.text.Trim();
                if (GameController.manager.memberShipInfo.typhonNumber > 0 && str != string.Empty)
                {
                    NetworkController.manager.SendHornMsg(str);

                    input.text = string.Empty;
                }
            }
        });
    }

    private void Update()
    {
        timer += Time.deltaTime;

        // inTransition stays true after the list is hidden; only the two view buttons clear it.
        if (timer >= 5 && inTransition)
        {
            contentBg.gameObject.SetActiveFast(false);
            msgsBg.gameObject.SetActiveFast(false);
        }

        if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            // Pressing Enter while the field is unfocused puts the caret back in it, so typing a
            // message needs no click.
            if (!input.isFocused)
            {
                input.ActivateInputField();
            }
        }

        if (!isDirty)
        {
            return;
        }

        var status = reducer.GetCurrentStatus();
        var items = hornMsgParent.GetComponentsInChildren<Text>();

        var count = items.Length;

        // Text children are reused by index, and new ones are instantiated only past them. The
        // timestamp is Unix seconds shown as local HH:mm, so 3600 reads 01:00 for a UTC user.
        for (int i = 0; i < status.typhons.Size; i++)
        {
            var msg = status.typhons[i];
            if (i < count)
            {
                items[i].text = "<color=#ffffff>[" + new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(msg.timestamp).ToLocalTime().ToString("HH:mm") + "]</color><color=#ffd843>" + msg.name + ":</color><color=#fffcc6>" + msg.content + "</color>";
            }
            else
            {
                var inst = Instantiate(hornMsgPrefab);
                inst.text = "<color=#ffffff>[" + new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(msg.timestamp).ToLocalTime().ToString("HH:mm") + "]</color><color=#ffd843>" + msg.name + ":</color><color=#fffcc6>" + msg.content + "</color>";
                inst.transform.SetParent(hornMsgParent, false);
            }
        }

        // Surplus rows are hidden rather than destroyed.
        for (int i = status.typhons.Size; i < count; i++)
        {
            items[i].gameObject.SetActiveFast(false);
        }

        StartCoroutine(scrollToBottom());

        var num = GameController.manager.memberShipInfo.typhonNumber;
        foreach (var text in hornNumber)
        {
            // Counts above 99 are capped: 150 shows 99+, while 99 shows 99.
            text.text = num > 99 ? "99+" : num.ToString();
        }

        contentBg.gameObject.SetActiveFast(true);
        msgsBg.gameObject.SetActiveFast(true);
        // Restarting the timer here means the collapsed view hides the list five seconds after the
        // latest message.
        if (hornSM.activeInHierarchy)
        {
            inTransition = true;
            timer = 0;
        }
    }

    // fix the ScrollRect can't scroll to bottom issue
    IEnumerator scrollToBottom()
    {
        // Two end-of-frame waits let the layout resize the content for new rows first; 0 is the
        // bottom edge for verticalNormalizedPosition.
        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        hornScrollRect.verticalNormalizedPosition = 0.0f;
    }
}
