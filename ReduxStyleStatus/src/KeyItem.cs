/*
 * Shows one key reward tier and lets the player claim it. SetContent sets the visuals and stores
 * the tier index, and the claim button sends that index as the level in a GET request. On success,
 * the activity manager takes the returned data and the activity page plays a key effect near the
 * button.
 */
using UnityEngine;
using UnityEngine.UI;
using ReduxStyleStatus;
using Utils;
using Sicily.NCmd;
using NCmd;
using SmartHTTP;
using LitJson;

public class KeyItem : MonoBehaviour
{
	/// <summary>
	/// Tier index sent as the level query parameter. It is set by SetContent, so SetContent must
	/// run before a click.
	/// </summary>
	int index;
	public Image topBgImage;
	public Text desText;
	public Button getBtn;
	public Sprite[] btnBgs;
	public Sprite[] topBgs;

	Color normalDesTextColor = Util.ColorFromString("#97969DFF");
	Color accessDesTextColor = Util.ColorFromString("#FFFCCEFF");
	Color normalBtnTextColor = Util.ColorFromString("#52535AFF");
	Color getBtnTextColor = Color.black;

	void Start () {
		getBtn.onClick.AddListener (() => {
			// The button is disabled while the request is pending, so one click sends one request.
			// Both callbacks enable it again.
			getBtn.interactable = false;
			Debug.Log(NetworkController.manager.HttpReqUrl + "/topic/2018/april/keys?level=" + index);
			StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/topic/2018/april/keys?level=" + index, GameController.manager.serverToken, delegate (JsonData data) {
				GameController.manager.activityMan.ChangeLevelsInfo(data);
				// The effect starts at the button's x and z, but at the height of the object
				// tagged Key.
				FindObjectOfType<ActivityPageComponent>().PlayKeyEffect(new Vector3(getBtn.transform.position.x, GameObject.FindGameObjectWithTag("Key").transform.position.y, getBtn.transform.position.z));
				getBtn.interactable = true;
			}, delegate (long code) {
				Debug.Log(code);
				getBtn.interactable = true;
			}));
		});
	}
	public void SetContent(int status, int score, int idx) {
		index = idx;
		// Status 0 is locked: the button shows the score needed and is disabled. Status 1 is
		// claimable, with the button enabled. Status 2 is already received and disabled. Any other
		// value leaves the visuals unchanged.
		switch (status) {
			case 0:
				getBtn.GetComponent<Image>().sprite = btnBgs[0];
				getBtn.GetComponentInChildren<Text>().color = normalBtnTextColor;
				getBtn.GetComponentInChildren<Text>().text = score.ToString() + I18N.manager.GetText("ScoreUnlock");
				topBgImage.sprite = topBgs[0];
				desText.color = accessDesTextColor;
				getBtn.interactable = false;
				break;
			case 1:
				getBtn.GetComponent<Image>().sprite = btnBgs[1];
				getBtn.GetComponentInChildren<Text>().color = getBtnTextColor;
				getBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("Receive");
				topBgImage.sprite = topBgs[1];
				desText.color = normalDesTextColor;
				getBtn.interactable = true;
				break;
			case 2:
				getBtn.GetComponent<Image>().sprite = btnBgs[0];
				getBtn.GetComponentInChildren<Text>().color = normalBtnTextColor;
				getBtn.GetComponentInChildren<Text>().text = I18N.manager.GetText("Received");
				topBgImage.sprite = topBgs[1];
				desText.color = normalDesTextColor;
				getBtn.interactable = false;
				break;
			default:
				break;
		}
	}
}
