/*
 * Drives an in-game chat panel that holds normal chat lines and paid horn broadcasts. Buttons
 * choose the message type, and both the send button and Enter send through the network controller
 * and then close the panel. Incoming chat arrives through AddOneMessage, while horn entries are
 * rebuilt from the common status reducer whenever the base component is dirty. Enter opens the
 * panel; while it is closed, the message list still shows for three seconds after a new message or
 * a drag. Normal chat is limited by a shared counter that is refilled to 12 every 60 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Plain holder for one chat line's time, sender and text.
/// </summary>
public class ChatItemData
{
	public string time;
	public string name;
	public string content;
}
public class ChatUI : ReduxStyleStatus.UIComponent
	, UnityEngine.EventSystems.IBeginDragHandler
	, UnityEngine.EventSystems.IDragHandler
	, UnityEngine.EventSystems.IEndDragHandler
{

	public Button chatButton;
	public Button hornButton;

	public CanvasGroup chatBtnCg;
	public CanvasGroup hornBtnCg;

	public GameObject chatSc;
	public Transform chatMsgContent;

	public Button sendMsgButton;
	public Image sendButtonImg;

	MsgType curType;

	public GameObject chatBtnInner;
	public GameObject hornBtnInner;


	public ChatItem chatPrefab;

	public Text hornNumberText;

	public InputField input;

	float sendTimer = 0;
	float showTimer = 0f;

	public bool isDraging;

	List<ChatItem> hornItems = new List<ChatItem>();

	/// <summary>
	/// Static, so the remaining quota is shared by every ChatUI instance.
	/// </summary>
	static public int sendNumber;

	ReduxStyleStatus.CommonMsgReducer reducer;
	
	/// <summary>
	/// Counts normal chat items only and is capped at 100 by AddOneMessage; horn items are tracked
	/// separately in hornItems.
	/// </summary>
	int curMsgNumber;

	public GameObject hideBg;
	public GameObject topGo;


	public CanvasGroup inputCanvas;

	public Image middleImage;
	
	// Use this for initialization
	void Start()
	{
		sendNumber = 12;
		sendTimer = 60f;
		showTimer = 0f;
		reducer = ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.CommonMsgReducer>();
		WatchForStatus(reducer.GetCurrentStatus());
		chatButton.onClick.AddListener (() => {
			// Choosing a mode dims the other button to half alpha, tints the send button and puts
			// focus back in the input.
			chatBtnCg.alpha = 1f;
			hornBtnCg.alpha = 0.5f;
			curType = MsgType.chat;
			chatBtnInner.SetActive(true);
			hornBtnInner.SetActive(false);
			sendButtonImg.color = Utils.Util.ColorFromString("#11cceeaa");
			input.ActivateInputField();
		});
		hornButton.onClick.AddListener (() => {
			chatBtnCg.alpha = 0.5f;
			hornBtnCg.alpha = 1f;
			curType = MsgType.horn;
			chatBtnInner.SetActive(false);
			hornBtnInner.SetActive(true);
			sendButtonImg.color = Utils.Util.ColorFromString("#ffd843ff");
			input.ActivateInputField();
		});

		sendMsgButton.onClick.AddListener (() => {
			string s = input.text.Trim ();
			// Blank input sends nothing but still closes the panel.
			if (s == string.Empty) {
				StartCoroutine(stopInput());
				return;
			}

			if (curType == MsgType.chat) {
				NetworkController.manager.SendNormalPlayerMsg(s, GameController.manager.userInfo.nickname);

				input.text = string.Empty;

				StartCoroutine(stopInput());
			} else if (GameController.manager.memberShipInfo.typhonNumber > 0) {
				NetworkController.manager.SendHornMsg (s);
				input.text = string.Empty;
				StartCoroutine(stopInput());
			}
		});

		input.onEndEdit.AddListener ((string s) => {
			// onEndEdit also fires when focus is lost, so sending is limited to the frame in which
			// Enter was pressed.
			if (Input.GetKeyDown (KeyCode.KeypadEnter) || Input.GetKeyDown (KeyCode.Return)) {

				
				string ss = input.text.Trim ();
				if (ss == string.Empty) {
					StartCoroutine(stopInput());
					return;
				}

				if (curType == MsgType.chat) {

					// With the quota at zero, the text is kept and the panel stays open. The quota
					// drops in AddOneMessage when a message carrying the player's own id arrives.
					if (sendNumber == 0) {
						return;
					}

					NetworkController.manager.SendNormalPlayerMsg(ss, GameController.manager.userInfo.nickname);

					input.text = string.Empty;
					StartCoroutine(stopInput());
				} else if (GameController.manager.memberShipInfo.typhonNumber > 0) {
					NetworkController.manager.SendHornMsg (ss);
					input.text = string.Empty;
					StartCoroutine(stopInput());
				}
			}
		});



	
	}

    /// <summary>
    /// Hides the panel two frames later, after the frame of the Enter press, so the Enter check in
    /// Update does not set showSelf back to true.
    /// </summary>
    IEnumerator stopInput() {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        showSelf = false;
    }

	// Update is called once per frame
	void Update()
	{

		// Refills the normal chat quota to 12 every 60 seconds.
		sendTimer -= Time.deltaTime;
		if(sendTimer <= 0) {
			sendTimer = 60f;
			sendNumber = 12;
		}

        
        // Copies the input field's focus into GameController every frame.
        GameController.manager.charUIisFocus = input.isFocused;

        if(Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            if(!showSelf) 
            {
                showSelf = true;
            } 

            
        }

        

        if(showSelf) 
        {
            middleImage.enabled = true;
            topGo.SetActiveFast(true);
            chatSc.SetActiveFast(true);
            hideBg.gameObject.SetActive(true);

            if(!input.isFocused) {
                input.ActivateInputField();
            }
            
        } else 
        {
            middleImage.enabled = false;
            topGo.SetActiveFast(false);
            chatSc.SetActiveFast(false);
            hideBg.gameObject.SetActive(false);

            if(input.isFocused) 
            {
                input.DeactivateInputField();
            }

            // While the panel is closed, the message list stays visible for showMsgDuration
            // seconds, counting down, after a new message or a drag sets it to 3.
            if(showMsgDuration > 0)
            {
                chatSc.SetActiveFast(true);
                showMsgDuration -= Time.deltaTime;
            } else 
            {
                chatSc.SetActiveFast(false);
            }
            
            
        }
        

        

        if(!isDirty)
        {
            return;
        }


		ReduxStyleStatus.CommonStatus s = reducer.GetCurrentStatus();

		int oldSize = hornItems.Count;
		// Existing horn items are reused in order and more are created when needed. Leftovers
		// beyond the status list's size are hidden rather than destroyed.
		for(int i = 0; i < s.typhons.Size; i++) {
			var t = s.typhons[i];
			if(i < oldSize) {
				// timestamp is in Unix seconds and is shown in local time as hours and minutes.
				hornItems[i].SetContent("[" + new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(t.timestamp).ToLocalTime().ToString("HH:mm") + "]        <color=#ffd843>" + t.name + ":</color><color=#fffcc6>" + t.content + "</color>", true);
				hornItems[i].gameObject.SetActiveFast(true);
			} else {
				ChatItem prefab = Instantiate(chatPrefab);
				prefab.SetContent("[" + new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(t.timestamp).ToLocalTime().ToString("HH:mm") + "]        <color=#ffd843>" + t.name + ":</color><color=#fffcc6>" + t.content + "</color>", true);
				prefab.transform.SetParent(chatMsgContent, false);
				hornItems.Add(prefab);
			}
		}

		for(int i = s.typhons.Size; i < oldSize; i++) {
			hornItems[i].gameObject.SetActiveFast(false);
		}

		int hornNumber = GameController.manager.memberShipInfo.typhonNumber;
        // Counts above 99 are shown as 99+.
        hornNumberText.text = hornNumber > 99 ? "99+" : hornNumber.ToString();

        StartCoroutine(ScrollToBottom(chatSc));
	}

	public void SetIsDraging(bool isDg) 
	{
		isDraging = isDg;
		if(isDraging) {
			showMsgDuration = 3;
		}
	}

	public void AddOneMessage(int id, string name, string content) 
	{
		if (id == GameController.manager.userInfo.id ) 
		{
			sendNumber--;
		}

		// At 100 normal lines, the oldest child that is not a horn item is destroyed before the
		// new one is added, so the count stays at 100.
		if (curMsgNumber >= 100) 
		{
			int idx = 0;
			while (hornItems.Contains(chatMsgContent.transform.GetChild(idx).GetComponent<ChatItem>())) idx++;
			GameObject g = chatMsgContent.transform.GetChild(idx).gameObject;
			// Unparenting removes the item from the child list at once, because Destroy only takes
			// effect at the end of the frame.
			g.transform.parent = null;
			Destroy(g);
			curMsgNumber = 100;
		} else {
			curMsgNumber++;
		}
		ChatItem prefab = Instantiate(chatPrefab);

		prefab.transform.SetParent(chatMsgContent, false);

        // The time comes from the local clock when the message arrives, not from the server.
        var time = "[" + System.DateTime.Now.ToString("HH:mm") + "]";

        var cs = time + "<color=#2af6b7>" + name + ":</color>" + content;

        prefab.SetContent(cs, false);
        StartCoroutine(ScrollToBottom(chatSc));
        
        showMsgDuration = 3;
	}

    float showMsgDuration;

    bool showSelf;


	/// <summary>
	/// Waits for the end of the frame so the layout includes the new item before the list jumps to
	/// the bottom.
	/// </summary>
	public IEnumerator ScrollToBottom(GameObject go) 
	{
		yield return new WaitForEndOfFrame();
		go.GetComponent<ScrollRect>().verticalNormalizedPosition = 0;
	}


    


    public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData) 
	{
		// Every drag start keeps the list visible for another three seconds, even while the panel
		// is closed.
		showMsgDuration = 3;
		isDraging = true;
	}
	public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData) 
	{
	}
	public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData) 
	{
		isDraging = false;
	}
}
