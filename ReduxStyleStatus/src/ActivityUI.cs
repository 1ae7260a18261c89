/*
 * Fetches the activity list each time the panel is enabled and parses each entry into a dictionary
 * keyed by aid. It then rebuilds the list rows, reusing existing ActiveItem rows and destroying
 * any extras. Selection travels through the static selectedItem field: Update compares it with
 * curItem each frame and, when it changes, calls ShowInfoContent. ShowInfoContent marks that
 * activity as read, recomputes the activity dot, and fills either the image pane or the text pane.
 * While firstComeIn is set, a five-second countdown replaces the close button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Utils;
using System.Linq;
using SmartHTTP;
using ReduxStyleStatus;

//活动详情界面
public class ActivityUI : MonoBehaviour
{
	public ActiveItem item;

	public Transform itemParent;
    public Image showImage;

    public GameObject imgObj;
    public GameObject textObj;

	public Text activeTimeText;
	public Text describeText;
	public Button closeBtn;
	public Button joinBtn;

	public GameObject bottomObj;

	public ScrollRect leftScroll;
	public ScrollRect rightScroll;

	public Text closeInvokeTxt;

	public bool firstComeIn = false;

	/// <summary>
	/// Keyed by aid, so a repeated aid keeps the entry parsed last; it is replaced with an empty
	/// dictionary on every enable.
	/// </summary>
	Dictionary<string, ActiveInfo> activityDict;

	/// <summary>
	/// Pooled rows kept across enables; row i always shows the i-th value of activityDict.
	/// </summary>
	List<ActiveItem> itemList = new List<ActiveItem>();


	/// <summary>
	/// Join-button target, written only when a text activity is shown.
	/// </summary>
	string openURL = "";

	void OnEnable()
	{
		// The image stays hidden until the request ends; both the success callback and the error
		// callback show it again.
		showImage.gameObject.SetActiveFast(false);
		leftScroll.verticalNormalizedPosition = 1;
		activityDict = new Dictionary<string, ActiveInfo>();
		StartCoroutine (SmartHTTP.SmartHTTP.GET (NetworkController.manager.HttpReqUrl + "/api/v2/match/activities", GameController.manager.serverToken, (dt) => {
			// Stores NetManager.GetTime() divided by 1000 as the last time the activity panel was
			// opened.
			PlayerPrefs.SetString("activityLastClickTime", (NetManager.GetTime()/1000).ToString() );
			for(int i = 0; i < dt.Count; i++)
			{
				ParseActivityInfo(dt[i]);
			}
            showImage.gameObject.SetActiveFast(true);
			ShowActivities();
				
			
		}, (code) =>
		{
            showImage.gameObject.SetActiveFast(true);
            return;
		}));
		// The countdown coroutine runs on GameController.manager rather than on this component.
		if(firstComeIn)
			GameController.manager.StartCoroutine(FiveSecsClose());
		return;
	}

	void Start () {
		closeBtn.onClick.AddListener(() =>
			{
				GameStatusManager.Inst().GetReducer<IndexReducer>().SetActivePanelStatus(false);
				gameObject.SetActive(false);
				GameController.manager.revertRiding = true;
			});

		joinBtn.onClick.AddListener(() =>
			{
				Application.OpenURL(openURL);
			});
	}

	/// <summary>
	/// Shows 5, 4, 3, 2, 1 one second apart, then clears firstComeIn, which makes Update swap the
	/// countdown text for the close button.
	/// </summary>
	IEnumerator FiveSecsClose()
	{
		for(int i = 5; i > 0; i--)
		{
			closeInvokeTxt.text = string.Format(I18N.manager.GetText("CloseInvokeText"), i);
			yield return new WaitForSeconds(1);
		}
		firstComeIn = false;
	}

	/// <summary>
	/// Rows follow the enumeration order of activityDict.Values. For example, 3 activities with 5
	/// existing rows update rows 0 to 2, and the loop below destroys rows 3 and 4.
	/// </summary>
	void ShowActivities() {
		var activityList = activityDict.Values.ToList();
		for (int i = 0; i < activityDict.Count; i++)
		{
			ActiveItem item;
			if(i < itemList.Count)
			{
				item = itemList[i];
				itemList[i].SetContent(activityList[i]);
			}

			else
			{
				item = Instantiate(this.item);
				item.transform.SetParent(itemParent, false);
				item.SetContent(activityList[i]);
				itemList.Add(item);
			}


			// Selects the first row so the detail pane is never left empty after a refresh.
			if(i == 0)
				item.ClickSelf();
		}

		// Every surplus item is removed from the list and destroyed.
		while(itemList.Count > activityDict.Count)
		{
			// The index activityDict.Count always points at the first surplus row, because each
			// removal shifts the next one into that slot.
			Destroy(itemList[activityDict.Count].gameObject);
			itemList.RemoveAt(activityDict.Count);
		}
   	}

	/// <summary>
	/// Entries whose type is neither "image" nor "text" keep only aid, title and type.
	/// </summary>
	void ParseActivityInfo(JsonData data)
	{
		ActiveInfo activityInfo = new ActiveInfo();
		activityInfo.aid = (string)data["aid"];
		activityInfo.title = (string)data["title"];
		activityInfo.type = (string)data["type"];
		switch(activityInfo.type)
		{
			case "image":
				activityInfo.detailImageUrl = (string)data["image"]["url"];
				activityInfo.simpleImageUrl = (string)data["image_low"]["url"];

				activityInfo.link = (string)data["link"];
				break;
			case "text":
				activityInfo.content = (string)data["content"];
				activityInfo.startTime = (long)data["start_at"];
				activityInfo.endTime = (long)data["end_at"];
				// A text entry may lack a link; reading it then fails and the link becomes empty,
				// which later hides the join bar.
				try{
					activityInfo.link = (string)data["link"];
				}catch{
					activityInfo.link = "";
				}
				break;
		}

		activityDict [activityInfo.aid] = activityInfo;
	}

	/// <summary>
	/// curItem is the row last shown; selectedItem is static, so all instances share one selection.
	/// </summary>
	private ActiveItem curItem;
	public static ActiveItem selectedItem;
	void ShowInfoContent(ActiveItem item)
	{
		ActiveInfo info = item.info;

		// The read mark is per user; for example, aid "a1" and user id 7 give the key
		// "ActiveIda1_7".
		string key = info.aid + "_" + GameController.manager.userInfo.id;
		PlayerPrefs.SetString("ActiveId" + key, key);
		GameController.manager.activeDotDic["ActiveId"+key] = false;

		bool showDot = false;
		// The activity dot stays on while any entry in activeDotDic is still true.
		foreach(bool dot in GameController.manager.activeDotDic.Values)
		{
			if(dot)
			{
				showDot = dot;
			}
		}

		// Writes to the reducer only when the dot status actually changes.
		if(GameStatusManager.Inst().GetReducer<IndexReducer>().GetDotStatus(DotType.Activity) != showDot)
		{
			GameStatusManager.Inst().GetReducer<IndexReducer>().SetDotStatus(DotType.Activity, showDot);
		}

		switch(info.type)
		{
			case "image":
                // Dark placeholder with no sprite until a download callback sets the colour to
                // white.
                showImage.color = Util.ColorFromString("#232837FF");
                showImage.sprite = null;

                imgObj.gameObject.SetActiveFast(true);
                textObj.SetActiveFast(false);
				ShowImage(info);
                // Clears old listeners so a click opens and reports only the activity now shown.
                showImage.GetComponent<Button>().onClick.RemoveAllListeners();
                showImage.GetComponent<Button>().onClick.AddListener(() =>
                    {
					Application.OpenURL(info.link);
					Dictionary<string, string> extraInfoDict = new Dictionary<string, string>();
					extraInfoDict.Add("name", info.title);
					extraInfoDict.Add("type", info.type);
					extraInfoDict.Add("aid", info.aid);
					extraInfoDict.Add("link", info.link);
					StatisticsHelper.Instance().SendStats(StatisticsHelper.ActivityAccessKey, info.aid, extraInfoDict);
				});
				break;
			case "text":
				textObj.SetActiveFast(true);
                imgObj.gameObject.SetActiveFast(false);

				activeTimeText.text = Util.TimeStampToTimeStr(info.startTime, "yyyy-MM-dd") + " ~ " + Util.TimeStampToTimeStr(info.endTime, "yyyy-MM-dd");

				describeText.text = info.content;

				bottomObj.SetActiveFast(info.link != "");
				openURL = info.link;
				break;
		}

		item.dotObj.SetActiveFast(false);
		// Resets the detail scroll whenever a different activity is shown.
		rightScroll.verticalNormalizedPosition = 0;
	}


	/// <summary>
	/// Starts the low-resolution download and the detailed download together. The low-resolution
	/// callback does nothing once the detailed image has arrived, so a late low-resolution image
	/// cannot replace it.
	/// </summary>
	void ShowImage(ActiveInfo info)
	{
		bool showDetail = false;
		Util.NoneParamFunction downloadCallback = () =>
		{
            Vector2 nowSize = showImage.GetComponent<RectTransform>().sizeDelta;
            // Keeps the width and sets the height from the texture's aspect ratio; a width of 600
            // and a 1200x800 texture give a height of 400.
            showImage.GetComponent<RectTransform>().sizeDelta = new Vector2(nowSize.x, nowSize.x / showImage.sprite.texture.width * showImage.sprite.texture.height);
            showImage.color = Color.white;
		};
		StartCoroutine(Util.DownloadImage(info.simpleImageUrl, null, () =>
				{
					if(showDetail)
					{
						return;
					}
					// The low-resolution download has no target Image, so its sprite is read from
					// Util.cachedImageDic.
					showImage.sprite = Util.cachedImageDic[info.simpleImageUrl];
					downloadCallback();
				}));
		StartCoroutine(Util.DownloadImage(info.detailImageUrl, showImage, () => 
				{
					showDetail = true;
					downloadCallback();
				}));
	}

	void Update()
	{
		closeBtn.gameObject.SetActiveFast(!firstComeIn);
		closeInvokeTxt.gameObject.SetActiveFast(firstComeIn);
		// Both are null before any selection, so nothing is shown until a row is clicked.
		if(curItem == selectedItem)
		{
			return;
		}
		curItem = selectedItem;
		ShowInfoContent(selectedItem);

		// Highlights only the selected row and clears the highlight on every other row.
		foreach(var i in itemList)
		{
			i.SetSelectedStatus(i == selectedItem);
		}
	}

}
