/*
 * Runs the customer-service message page. Each time the page is enabled it fetches message history
 * into HomePageReducer. Start wires the buttons: sending first opens a confirmation panel, whose
 * send button posts the trimmed text and, on success, adds a local entry to the shared status
 * list. Every frame, Update resizes the input box to follow a hidden text that mirrors the input.
 * When the base class marks the page dirty, Update also rebuilds the message rows from
 * status.customMessageList, reusing existing children by index. The Esc and Enter handlers repeat
 * the back and confirm-send button actions.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using ReduxStyleStatus;
using SmartHTTP;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using LitJson;
using System.Text;
using Utils;

/// <summary>
/// Custom sevice.
/// </summary>
public class CustomSevice : UIComponent,IShortcutHandler
{
	#region CustomServicePage
	[Header("CustomService")]
	public GameObject CustomServicePage;
    public Button leaveMessagePage_BackBtn;
    public NGButton leaveMessagePage_SendBtn;
	public GameObject leaveMessagePage_NoneIcon;
    public GameObject leaveMessagePage_InputObject;
	public GameObject leaveMessagePage_InputDarkBg;
	public GameObject leaveMessagePage_InputLightBg;


   /// <summary>
   /// Nickname Text and Bridge Text,both in first page
   /// </summary>
	public Text leaveMessagePage_nicknameText;
	/// <summary>
	/// Mirrors the input text through onValueChanged, so Update can read its RectTransform height
	/// to see how many lines the message takes.
	/// </summary>
	public Text leaveMessagePage_bridgeText;


    public InputField leaveMessagePage_messageInput;


	/// <summary>
	/// Asks the next Update to count the list's children once and show or hide the empty-list icon
	/// to match.
	/// </summary>
	public bool leaveMessagePage_IsSetNoneIcon;
    public CustomMessageItem leaveMessagePage_MessageItem;
    public Transform leaveMessagePage_Parent;
    public Image QRcodeImage;
    public List<Transform> leaveMessagePage_Items = new List<Transform>();

	/// <summary>
	/// Current and last-seen heights of the bridge text; Update compares them each frame to grow or
	/// shrink the input box.
	/// </summary>
	private float brigeTextHeight_new = 16f;
	private float brigeTextHeight_old = 16f;

    private float messageInputHeight_new;
    private float messageInputHeight_old;

    //所有 Message的相关容器
    public ScrollRect leaveMessagePage_ShowItemView;
    public ScrollRect leaveMessagePage_InputView;
    #endregion

    public HomePageComponent homePage;

    #region LeavePage_2
    public GameObject leaveMessagePage_2;
	/// <summary>
	/// Records whether the confirmation panel is open; the Esc and Enter handlers branch on it.
	/// </summary>
	public bool isLeaveMessagePage_2Show = false;
    public Button leaveMessagePage_2_BackBtn;
    public Button leaveMessagePage_2_SendBtn;
    public Button leaveMessagePage_2_CancelBtn;
    #endregion

	private HomePageReducer homePageReducer;

	/// <summary>
	/// Captured once in Start; the button handlers change its customMessageList directly.
	/// </summary>
	private HomePageStatus status;

	/// <summary>
	/// Runs before Start on the first enable, so homePageReducer is set by the time Start uses it;
	/// each later enable fetches the history again.
	/// </summary>
	void OnEnable()
	{
        homePageReducer = GameStatusManager.Inst().GetReducer<HomePageReducer>();
        ShortcutKeyCenter.center.currentInterface = this;
        leaveMessagePage_messageInput.ActivateInputField();
		homePageReducer.isReceiveMessage = true;
		StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/customer/service?timestamp=",
											   GameController.manager.serverToken,
		                                       (data) => {
		                                       	Debug.Log(data.ToJson());
		                                       	GameStatusManager.Inst().GetReducer<HomePageReducer>().ParseMessageList(data);
		                                       	GameStatusManager.Inst().GetReducer<HomePageReducer>().Refresh();
		                                       }, (code) => {
		                                       	Debug.Log("Error:" + code);
		                                       }
		                                      ));
	}
	
    // Use this for initialization
    void Start()
    {
		WatchForStatus(homePageReducer.GetCurrentStatus());	
		status = homePageReducer.GetCurrentStatus();

        messageInputHeight_new = leaveMessagePage_messageInput.GetComponent<RectTransform>().sizeDelta.y;
        messageInputHeight_old = messageInputHeight_new;



        #region CustomServicePage
        // Hands shortcuts back to the home page and clears the local list, so the next enable
        // starts from a fresh fetch.
        leaveMessagePage_BackBtn.onClick.AddListener(() =>
        {
			ShortcutKeyCenter.center.currentInterface = homePage.GetComponent<IShortcutHandler>();
			CustomServicePage.SetActiveFast(false);
			homePageReducer.isReceiveMessage = false;
			status.customMessageList.Clear();
        });

		leaveMessagePage_SendBtn.onClick.AddListener(() =>
		{
            // Whitespace-only input is ignored and does not open the confirmation panel.
            if (leaveMessagePage_messageInput.text.Trim() == string.Empty)
            {
                return;
            }
            
			leaveMessagePage_2.SetActiveFast(true);
			isLeaveMessagePage_2Show = true;
            // The input is disabled while the panel is open so the text that will be sent cannot
            // change; every path that closes the panel enables it again.
            leaveMessagePage_messageInput.GetComponent<InputField>().enabled = false;
            Debug.Log(isLeaveMessagePage_2Show + "========");
        });
        #endregion

        #region leaveMessagePage_messageInput
        leaveMessagePage_messageInput.onValueChanged.AddListener((a) =>
        {
            leaveMessagePage_bridgeText.text = a;
        });
        #endregion

        #region LeavePage_2
        leaveMessagePage_2_BackBtn.onClick.AddListener(() =>
        {
            leaveMessagePage_2.SetActive(false);
            isLeaveMessagePage_2Show = false;
            leaveMessagePage_messageInput.GetComponent<InputField>().enabled = true;
        });

        leaveMessagePage_2_CancelBtn.onClick.AddListener(() =>
        {
            leaveMessagePage_2.SetActive(false);
            isLeaveMessagePage_2Show = false;
            leaveMessagePage_messageInput.GetComponent<InputField>().enabled = true;
        });

        // The posted body is a JSON object holding only the trimmed message text under content.
        leaveMessagePage_2_SendBtn.onClick.AddListener(() =>
            {
                leaveMessagePage_2.SetActive(false);
				StringBuilder sb = new StringBuilder();
				JsonWriter jw = new JsonWriter(sb);
				jw.WriteObjectStart();
				jw.WritePropertyName("content");
				jw.Write(leaveMessagePage_messageInput.text.Trim());
				jw.WriteObjectEnd();


				byte[] body = Encoding.UTF8.GetBytes(sb.ToString());


				StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/customer/service",
												GameController.manager.serverToken, body,
												(data) => {
										       		status.isSendBtnClick = true;
										       		// AddMessageInfo reads the input field at response
										       		// time, so it must run while the field still holds
										       		// the sent text; the dirty pass in Update later
										       		// empties it.
										       		AddMessageInfo((long)data["timestamp"]);
										       		homePageReducer.Refresh();
                                                    leaveMessagePage_IsSetNoneIcon = true;

                                                    isLeaveMessagePage_2Show = false;
                                                    leaveMessagePage_messageInput.GetComponent<InputField>().enabled = true;
													Debug.Log("uid = " + (int)data["uid"]);
													Debug.Log("content = " + (string)data["content"]);
													Debug.Log("timestamp = " + (int)data["timestamp"]);
										       	},
										       	(code) => {
										       		Debug.Log(code + "error");
										       		// On failure the panel is already hidden; this shows
										       		// a localized warning and enables the input again.
										       		GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_90"));
										       		isLeaveMessagePage_2Show = false;
										       		leaveMessagePage_messageInput.GetComponent<InputField>().enabled = true;
												}));
            });
        #endregion
    
    	QRcodeImage.sprite = Util.drawQRCode("https://h5.youzan.com/v2/im?c=wsc&v=2&kdt_id=YOUR_KDT_ID");
    }

    // Update is called once per frame
    void Update()
    {
		// Example: with old height 16, a new height of 32 changes nothing except pinning the box
		// at 64, and old stays 16. A later height of 48 is above both 16 and 35, so the box grows
		// by 21 to 85.
		brigeTextHeight_new = leaveMessagePage_bridgeText.GetComponent<RectTransform>().sizeDelta.y;


		if (brigeTextHeight_new > brigeTextHeight_old && 
		    brigeTextHeight_new > 35f)
		{
			Vector2 newsizeDelta = new Vector2(leaveMessagePage_messageInput.GetComponent<RectTransform>().sizeDelta.x,
			                                                  leaveMessagePage_messageInput.GetComponent<RectTransform>().sizeDelta.y + 21f);
			
			leaveMessagePage_messageInput.GetComponent<RectTransform>().sizeDelta = newsizeDelta;
            // Scrolls the input view to the bottom after it grows.
            StartCoroutine(ScrollToPosition(leaveMessagePage_InputView, 0f));
			brigeTextHeight_old = brigeTextHeight_new;

		}


		if (brigeTextHeight_new < brigeTextHeight_old && 
		    brigeTextHeight_new > 35f)
		{
			Vector2 newsizeDelta = new Vector2(leaveMessagePage_messageInput.GetComponent<RectTransform>().sizeDelta.x,
			                                                  leaveMessagePage_messageInput.GetComponent<RectTransform>().sizeDelta.y - 16f);
			leaveMessagePage_messageInput.GetComponent<RectTransform>().sizeDelta = newsizeDelta;
			brigeTextHeight_old = brigeTextHeight_new;
		}

		if (brigeTextHeight_new <= 35f)
		{
			leaveMessagePage_messageInput.GetComponent<RectTransform>().sizeDelta
				= new Vector2(leaveMessagePage_messageInput.GetComponent<RectTransform>().sizeDelta.x, 64f);
		}	

		if (IsFocusOnInputText(leaveMessagePage_InputObject))
		{
			leaveMessagePage_InputLightBg.SetActiveFast(true);
			leaveMessagePage_InputDarkBg.SetActiveFast(false);
		}
		else 
		{
			leaveMessagePage_InputDarkBg.SetActiveFast(true);
			leaveMessagePage_InputLightBg.SetActiveFast(false);
		}

		// Items is refilled from the parent's children each time; it is cleared only when
		// non-empty, so a zero count leaves it empty anyway.
		if (leaveMessagePage_IsSetNoneIcon)
		{
			foreach(Transform child in leaveMessagePage_Parent)
			{
				leaveMessagePage_Items.Add(child);
				Debug.Log(child.name);
			}

			if (leaveMessagePage_Items.Count == 0)
			{
				leaveMessagePage_NoneIcon.SetActiveFast(true);
			}
			else 
			{
				leaveMessagePage_NoneIcon.SetActiveFast(false);
				leaveMessagePage_Items.Clear();
			}
			 
			leaveMessagePage_IsSetNoneIcon = false;
		}



		// The message-list rebuild below runs only when the base class has marked the page dirty.
		if (!isDirty) return;
	
		(leaveMessagePage_Parent.GetComponent<VerticalLayoutGroup>()).padding.top = 1;
        CustomMessageItem[] messageItems = leaveMessagePage_Parent.GetComponentsInChildren<CustomMessageItem>();

		// Rows are reused by index and extra ones instantiated; a new row showing the localized
		// system-reply nickname clears isSendBtnClick, which cancels the scroll below.
		for (int i=0 ; i < status.customMessageList.Count; i++)
		{
			if (i < messageItems.Length)
			{
				messageItems[i].SetContent(status.customMessageList[i]);
			}
			else 
			{
				CustomMessageItem newItem = UnityEngine.Object.Instantiate(leaveMessagePage_MessageItem);
				newItem.transform.SetParent(leaveMessagePage_Parent,false);

				newItem.SetContent(status.customMessageList[i]);

				if (newItem.messageItem_NickName.text == I18N.manager.GetText("SystemReply"))
				{
					status.isSendBtnClick = false;
				}
            }
		}

		Util.DeleteChildren(leaveMessagePage_Parent, status.customMessageList.Count);
        if (status.isSendBtnClick)
        {
            // Position 0 is the bottom, so the newest message comes into view.
            StartCoroutine(ScrollToPosition(leaveMessagePage_ShowItemView, 0f));

        }
        leaveMessagePage_messageInput.text = string.Empty;

    	leaveMessagePage_NoneIcon.gameObject.SetActiveFast(status.customMessageList.Count == 0);
   }

    /// <summary>
    /// Returns true only when the selected object is that exact GameObject; selecting one of its
    /// children returns false.
    /// </summary>
    public bool IsFocusOnInputText(GameObject inputField)
    {
        if ((EventSystem.current.currentSelectedGameObject == null))
        {
            return false;
        }

        if (EventSystem.current.currentSelectedGameObject == inputField)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Waits four end-of-frame steps so layout rebuilds settle before setting the scroll position.
    /// </summary>
    IEnumerator ScrollToPosition(ScrollRect sc, float pos)
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        sc.verticalNormalizedPosition = pos;
    }

	/// <summary>
	/// With the panel open, Esc only closes it; otherwise it leaves the page and clears the list
	/// the same way the back button does.
	/// </summary>
	void IShortcutHandler.EscKeyOnClick()
	{
		if (isLeaveMessagePage_2Show)
		{
			leaveMessagePage_2.SetActiveFast(false);
			isLeaveMessagePage_2Show = false;
			leaveMessagePage_messageInput.GetComponent<InputField>().enabled = true;
			Debug.Log(isLeaveMessagePage_2Show + "========");
		}
		else 
		{
			ShortcutKeyCenter.center.currentInterface = homePage;
			CustomServicePage.SetActiveFast(false);
			homePageReducer.isReceiveMessage = false;
			status.customMessageList.Clear();
        }
	}

	void IShortcutHandler.TabKeyOnClick()
	{
	}

	/// <summary>
	/// Enter acts only while the panel is open; it resets the panel state, then invokes the
	/// confirm-send handler, which posts whatever the input holds.
	/// </summary>
	void IShortcutHandler.EnterKeyOnClick()
	{
		if (isLeaveMessagePage_2Show)
		{
			leaveMessagePage_2.SetActiveFast(false);
            leaveMessagePage_IsSetNoneIcon = true;
			isLeaveMessagePage_2Show = false;
			leaveMessagePage_messageInput.GetComponent<InputField>().enabled = true;
			leaveMessagePage_2_SendBtn.onClick.Invoke();
		}
	}

	void IShortcutHandler.ArrowKeyOnPress(KeyCode key)
	{
	}

	void IShortcutHandler.ArrowKeyOnRelease(KeyCode key)
	{
	}

    /// <summary>
    /// Adds the message info.
    /// </summary>
    /// <param name="timestamp">Timestamp.</param>
	public void AddMessageInfo(long timestamp)
	{
		// Stores the text as typed, untrimmed, with the player's nickname and the server's
		// timestamp, so it may differ from the trimmed text that was posted.
		CustomServiceInfo newinfo = new CustomServiceInfo();
		newinfo.content = leaveMessagePage_messageInput.text;
		newinfo.nickname = GameController.manager.userInfo.nickname;
		newinfo.time = timestamp;
		status.customMessageList.Add(newinfo);
	}
}
