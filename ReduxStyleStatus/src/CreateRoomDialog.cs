/*
 * Collects the settings for a new room and sends them as a sync_messages.CreateRoomMsg. Start
 * wires every field: input filters, clamping listeners, hold-to-repeat time buttons that share one
 * timer, and a map list whose MapChooseItem children call MapSelected back. The OK button runs
 * GatherInput, which validates the fields and fills the message, and only on success hands it,
 * with this dialog, to SendCreateRoomReq. Errors are shown through FeedbackError, and OnSuccessed
 * loads the next scene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI.Extensions;

public class CreateRoomDialog : MonoBehaviour {

	public Button okBtn;
	public Button cancelBtn;
	public Toggle usePass;
	public Toggle isRacingMode;
	public GameObject passActiveObj;
	public GameObject passInactiveObj;
	public GameObject racingActObj;
	public GameObject racingInactObj;

	public Toggle mapChooseToggle;
	public RectTransform mapChooseDetail;
	public Transform mapChooseContent;
	public MapChooseItem mapItemPrefab;
	public MapChooseItem choosedMapItem;
	public Image mapChooseBackground;

	public UISelectableExtension hourUp;
	public UISelectableExtension hourDown;
	public UISelectableExtension minUp;
	public UISelectableExtension minDown;

	public InputField hourT;
	public InputField minT;
	public InputField totalDistance;
	public InputField roomNameT;
	public InputField playerNumT;
	public InputField descT;
	public InputField passwordT;

	public Button dismissErr;
	public GameObject errDialog;
	public I18NText errmsgT;

	bool shoudActInput = false;

	// Use this for initialization
	void Start() {
		// Returning '\0' from onValidateInput drops the typed character, so punctuation, a
		// backtick or a tilde can't enter the room name.
		roomNameT.onValidateInput += (string text, int charIndex, char addedChar) => {
			if (char.IsPunctuation(addedChar) || addedChar == '`' || addedChar == '~') {
				return '\0';
			}
			return addedChar;
		};

		dismissErr.onClick.AddListener(() => {
			errDialog.SetActive(false);
		});

		// Each item gets this dialog and its map right after Instantiate, before its own Start
		// runs and reads theMap.
		var allMaps = GameController.manager.roomMan.maps.Values.ToList();
		var count = allMaps.Count;

		for(var i= 0; i < count; i ++) {
			var map = allMaps[i];
			var item = Instantiate<MapChooseItem>(mapItemPrefab);
			item.theDialog = this;
			item.theMap = map;
			item.transform.SetParent(mapChooseContent, false);
		}

		if(count > 2) {
			mapChooseDetail.sizeDelta = new Vector2(mapChooseDetail.sizeDelta.x, mapChooseDetail.sizeDelta.y * 2);
		}

		mapChooseToggle.onValueChanged.AddListener((bool v) => {
			if (v) {
				mapChooseDetail.gameObject.SetActive(true);
				mapChooseBackground.enabled = true;
			}else {
				mapChooseDetail.gameObject.SetActive(false);
				mapChooseBackground.enabled = false;
			}
		});
		mapChooseToggle.isOn = false;

		// Clamps each edit to 1..999, so 0 becomes 1 and 1500 becomes 999. Text that doesn't
		// parse, including an empty field, is left as typed.
		totalDistance.onValueChanged.AddListener((string s) => {
			try {
				var h = int.Parse(totalDistance.text);
				h = Mathf.Clamp(h, 1, 999);
				totalDistance.text = h.ToString();
			}catch {
				
			}
		});

		totalDistance.text = "15";

		hourT.onValueChanged.AddListener((string s) => {
			try {
				var h = int.Parse(hourT.text);
				h = Mathf.Clamp(h, 0, 23);
				hourT.text = h.ToString("00");
			} catch {

			}
		});
		// One timer is shared by all four time buttons. A press resets it to 0.5 s. Each held
		// event subtracts Time.deltaTime, and once the timer is below zero it reruns the press and
		// sets 0.15 s. A held button therefore repeats after half a second, then about every 0.15
		// s.
		float btnHolderTimer = 0.5f;
		hourDown.OnButtonPress.AddListener((PointerEventData.InputButton arg0) => {
			try {
				var h = int.Parse(hourT.text);
				// hourDown adds an hour, so 23 wraps to 00. hourUp subtracts one, adding 24 first
				// so 00 becomes 23. The minute buttons do the same modulo 60.
				h = (h + 1) % 24;
				hourT.text = h.ToString("00");
				btnHolderTimer = 0.5f;
			} catch {

			}
		});
		hourDown.OnButtonHeld.AddListener((PointerEventData.InputButton arg0) => {
			btnHolderTimer -= Time.deltaTime;
			if(btnHolderTimer < 0) {
				hourDown.OnButtonPress.Invoke(arg0);
				btnHolderTimer = 0.15f;
			}
		});

		hourUp.OnButtonPress.AddListener((PointerEventData.InputButton arg0) => {
			try {
				var h = int.Parse(hourT.text);
				h = (h - 1 + 24) % 24;
				hourT.text = h.ToString("00");
				btnHolderTimer = 0.5f;
			} catch {

			}
		});
		hourUp.OnButtonHeld.AddListener((PointerEventData.InputButton arg0) => {
			btnHolderTimer -= Time.deltaTime;
			if (btnHolderTimer < 0) {
				hourUp.OnButtonPress.Invoke(arg0);
				btnHolderTimer = 0.15f;
			}
		});

		minT.onValueChanged.AddListener((string s) => {
			try {
				var h = int.Parse(minT.text);
				h = Mathf.Clamp(h, 0, 59);
				minT.text = h.ToString("00");
			} catch {

			}
		});
		minDown.OnButtonPress.AddListener((PointerEventData.InputButton arg0) => {
			try {
				var h = int.Parse(minT.text);
				h = (h + 1) % 60;
				minT.text = h.ToString("00");
				btnHolderTimer = 0.5f;
			} catch {

			}
		});
		minDown.OnButtonHeld.AddListener((PointerEventData.InputButton arg0) => {
			btnHolderTimer -= Time.deltaTime;
			if (btnHolderTimer < 0) {
				minDown.OnButtonPress.Invoke(arg0);
				btnHolderTimer = 0.15f;
			}
		});
		minUp.OnButtonPress.AddListener((PointerEventData.InputButton arg0) => {
			try {
				var h = int.Parse(minT.text);
				h = (h - 1 + 60) % 60;
				minT.text = h.ToString("00");
				btnHolderTimer = 0.5f;
			} catch {

			}
		});
		minUp.OnButtonHeld.AddListener((PointerEventData.InputButton arg0) => {
			btnHolderTimer -= Time.deltaTime;
			if (btnHolderTimer < 0) {
				minUp.OnButtonPress.Invoke(arg0);
				btnHolderTimer = 0.15f;
			}

		});

		// Default start time is 30 minutes after the current server time, shifted by the local
		// UTC offset (hours and minutes, as in GetSelectedTimeStamp).
		long timestamp = NetworkController.manager.GetServerTime(Time.fixedTime);
		var serverTime = JanFirst1970.AddSeconds((long)(timestamp / 1000));
		var curTimezone = System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now);
		var serverTimePlus8 = serverTime.Add(curTimezone).AddMinutes(30);

		var hour = serverTimePlus8.Hour;
		var min = serverTimePlus8.Minute;

		// These values are written without the 00 format, but the hourT and minT listeners above
		// run on this change and rewrite 9 as 09. A 30-minute lead lies inside the window that
		// GetSelectedTimeStamp accepts.
		hourT.text = hour.ToString();
		minT.text = min.ToString();

		// Runs only when editing ends. Text that doesn't parse counts as 0 and so becomes 50, and
		// values above 500 become 500.
		playerNumT.onEndEdit.AddListener((string s) => {
			int players;
			if (!int.TryParse(playerNumT.text, out players)) {
				players = 0;
			}
			players = Mathf.Clamp(players, 50, 500);
			playerNumT.text = players.ToString();
		});

		// Both toggles are turned on before their listeners exist and turned off at the end of
		// Start. That later change fires the listeners, which show both inactive objects.
		usePass.isOn = true;
		isRacingMode.isOn = true;

		usePass.onValueChanged.AddListener((bool arg) => {
			if (arg) {
				passActiveObj.SetActive(true);
				passInactiveObj.SetActive(false);

				passwordT.ActivateInputField();
			}else {
				passActiveObj.SetActive(false);
				passInactiveObj.SetActive(true);
			}
		});

		isRacingMode.onValueChanged.AddListener((bool arg) => {
			if (arg) {
				racingActObj.SetActive(true);
				racingInactObj.SetActive(false);
			} else {
				racingActObj.SetActive(false);
				racingInactObj.SetActive(true);
			}
		});

		okBtn.onClick.AddListener(() => {
			sync_messages.CreateRoomMsg msg;
			if(GatherInput(out msg)) {
				NetworkController.manager.SendCreateRoomReq(msg, this);
			}
		});

		cancelBtn.onClick.AddListener(() => {
			gameObject.SetActive(false);
		});

		usePass.isOn = false;
		isRacingMode.isOn = false;
	}

	public static DateTime JanFirst1970 = new DateTime(1970, 1, 1);

	private void FeedbackError(string type) {
		errmsgT.key = type;
		errmsgT.Refresh();

		errDialog.SetActive(true);
	}

	/// <summary>
	/// Checks the room name, the player limit (50..500), the chosen map and, with usePass on, a
	/// password, in that order. The first failure is shown through FeedbackError and returns false.
	/// targetMsg is assigned before any check, so the caller always gets an object, but it is
	/// filled only on success.
	/// </summary>
	public bool GatherInput(out sync_messages.CreateRoomMsg targetMsg) {
		var msg = new sync_messages.CreateRoomMsg();
		targetMsg = msg;

		var name = roomNameT.text.Trim();

		int userLimit;
		if (!int.TryParse(playerNumT.text, out userLimit)) {
			userLimit = 0;
		}
		var notice = descT.text.Trim();

		if(name == string.Empty) {
			FeedbackError("ErrRoomNameEmpty");
			return false;
		}

		if(userLimit < 50 || userLimit > 500) {
			FeedbackError("ErrRoomPlayerNotValid");
			return false;
		}

		if(choosedMapItem == null) {
			FeedbackError("ErrRoomMapNotChoose");
			return false;
		}

		var pass = passwordT.text.Trim();

		if(usePass.isOn && pass == string.Empty) {
			FeedbackError("ErrRoomMapNeedPassword");
			return false;
		}

		// The distance parse is inside the try, so text that is not a number shows an error
		// dialog.
		int distance;
		// In racing mode, a start time that doesn't parse or falls outside the window makes
		// GetSelectedTimeStamp throw, and that also ends here. Outside racing mode, rstart is not
		// set.
		try {
			distance = int.Parse(totalDistance.text);
			msg.match = isRacingMode.isOn;
			if(msg.match) {
				msg.rstart = GetSelectedTimeStamp();
			}
		} catch {
			FeedbackError("ErrRoomTimeNotValid");
			return false;
		}
		msg.isPub = !usePass.isOn;
		msg.map = choosedMapItem.theMap.id;
		msg.name = name;
		msg.notice = notice;
		msg.userLimit = userLimit;
		msg.password = pass;

		msg.distance = distance;

		return true;
	}

	/// <summary>
	/// Called by a clicked item. It removes the previous item's highlight, closes the picker by
	/// turning the toggle off, and writes the map name into the toggle's child InputField.
	/// </summary>
	public void MapSelected(MapChooseItem item) {
		if(choosedMapItem != null) {
			choosedMapItem.SetInactive();
		}
		choosedMapItem = item;

		mapChooseToggle.isOn = false;
		mapChooseToggle.transform.GetComponentInChildren<InputField>().text = item.theMap.name;
	}

	/// <summary>
	/// Also runs before Start the first time the dialog is shown. Hour, minute and distance keep
	/// their previous values, and shoudActInput makes the next Update focus the room name.
	/// </summary>
	private void OnEnable() {
		usePass.isOn = false;
		isRacingMode.isOn = false;
		roomNameT.text = string.Empty;

		playerNumT.text = string.Empty;

		mapChooseToggle.transform.GetComponentInChildren<InputField>().text = string.Empty;

		passwordT.text = string.Empty;

		descT.text = string.Empty;

		shoudActInput = true;
	}

	public void OnCreateFailed(string key) {
		FeedbackError(key);
	}

	/// <summary>
	/// Loads the scene two build indices ahead when the game controller is in racing mode,
	/// otherwise the next one.
	/// </summary>
	public void OnSuccessed(MapRoom r) {
		GameController.manager.roomMan.SetSelectedRoom(
			r.mapId, r.id, r.type,
			r.rstart, r.distance, 0u, false, 0, false
		);

		if(GameController.manager.isInRacingMode) {
			SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 2);
		}else {
			SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
		}
	}

	/// <summary>
	/// Tab moves from the room name to the player count to the map toggle. From any other focus,
	/// while the map toggle is active, Tab goes to the description.
	/// </summary>
	void Update() {
		if(shoudActInput) {
			shoudActInput = false;
			roomNameT.ActivateInputField();
		}else if(Input.GetKeyDown(KeyCode.Tab)) {
			if (roomNameT.isFocused) {
				playerNumT.ActivateInputField();
			}else if (playerNumT.isFocused) {
				mapChooseToggle.Select();
			}else if (mapChooseToggle.IsActive()) {
				descT.ActivateInputField();
			}
		}
	}

	/// <summary>
	/// Turns the hour and minute fields into a start time. The current local server time and the
	/// selection are both counted in minutes since midnight, and opt is how far ahead the selection
	/// lies. Less than 10 minutes ahead is moved to the next day, and more than 12 hours ahead
	/// throws. Example at 22:50: choosing 01:00 gives 60 - 1370 = -1310, plus 1440 = 130 minutes.
	/// Choosing 22:55 gives 5, which becomes 1445 and throws.
	/// </summary>
	long GetSelectedTimeStamp() {
		// Hour or minute text that doesn't parse throws here, and GatherInput reports it as
		// ErrRoomTimeNotValid.
		var hour = int.Parse(hourT.text);
		var min = int.Parse(minT.text);

		long timestamp = NetworkController.manager.GetServerTime(Time.fixedTime);
		var serverTime = JanFirst1970.AddSeconds((long)(timestamp / 1000));
		var curTimezone = System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now);
		var serverTimePlus = serverTime.Add(curTimezone);

		var sth = serverTimePlus.Hour;
		var stm = serverTimePlus.Minute;

		var totalTimeStamp = sth * 60 + stm;
		var selectTimeStamp = hour * 60 + min;
		var opt = selectTimeStamp - totalTimeStamp;

		if(opt < 10) {
			opt += 24*60;
		}

		if(opt > 12 * 60) {
			throw new System.Exception("Not Valid Time");
		}

		// Adds opt minutes to the local server time and then removes the UTC offset, giving UTC.
		// The current seconds carry over, so the result is not exactly on the minute.
		var selectTime = serverTimePlus.AddMinutes(opt).Subtract(curTimezone);

		var dt = (long)((selectTime - JanFirst1970).TotalMilliseconds + 0.5);//精确到毫秒
		return dt;
	}
}
