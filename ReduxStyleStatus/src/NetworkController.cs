/*
 * A Unity singleton component that carries the client's server traffic over two channels: HTTP
 * coroutines through SmartHTTP, and a real-time ENet link through enetClient. The HTTP coroutines
 * cover login, profile and equipment updates, room entry and match results. The ENet link carries
 * time sync, riding state, profiles, positions and voice permission. Start registers one handler
 * per message number with MessageDispatcher; handlers read either protobuf or UTF-8 JSON payloads.
 * The status field gates sending: profile requests need TimeSynced or later, and riding-state and
 * turnaround publishes need exactly PositionInit, which SendEnterRoom sets before connecting.
 * After a connection-out message, ConnectTracker paces the reconnect and the auth reply decides
 * whether the link counts as connected again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using Lanvevia.proto;
using LitJson;
using Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using ProtoBuf;
using SmartHTTP;
using torlarex;
using sync_messages;
using ReduxStyleStatus;

/// <summary>
/// Awake keeps one instance alive across scene loads in the static manager field, and other
/// components reach the network through that field.
/// </summary>
public class NetworkController : MonoBehaviour
{
	// Connection
	public ConnectionStatus status = ConnectionStatus.OffLine;
	public ServerType serverType;
	/// <summary>
	/// Values are numbered from 0 in declaration order, and Unity stores serverType by that number,
	/// so reordering members changes which server an existing scene or prefab selects.
	/// </summary>
	public enum ServerType
	{
		SoltaZo = 0,
		Test,
		ObteDor,
		Formal,
		Show,
		US
	}

	/// <summary>
	/// Maps serverType to the HTTP base that every request URL in this class is appended to; any
	/// value outside the listed cases falls back to the SoltaZo base.
	/// </summary>
	public string HttpReqUrl {
		get {
			switch (serverType) {
			case ServerType.SoltaZo:
				return "http://dev-a.example";
			case ServerType.Test:
				return "http://test.example";
			case ServerType.ObteDor:
				return "http://dev-b.example";
			case ServerType.Formal:
				return "http://match.example";
			case ServerType.Show:
				return "http://show.example";
			case ServerType.US:
				return "http://match-us.example";
			default:
				return "http://dev-a.example";
			}
		}
	}
	[HideInInspector]
	public int _lastRecordingKey = -1;

	[HideInInspector]
	public float clientFixTime = -1f;

	/// <summary>
	/// Replaced by the selected server's domain in Login and WalkToIp before the ENet client is
	/// reconfigured.
	/// </summary>
	public string host = "203.0.113.28";
	public EnetClientThread enetClient = new EnetClientThread();

	public static NetworkController manager;
	/// <summary>
	/// Set true by a time sync reply or a 200 auth reply, and false on connection-out;
	/// RequestUserProfile, PublishStatus and PublishTurnAround send nothing while it is false.
	/// </summary>
	public bool isConnected = false;
	/// <summary>
	/// Set when a kick popup arrives and cleared on the next successful login.
	/// </summary>
	bool beKicked = false;
	public GameObject waitingObj;
	/// <summary>
	/// True once SendEnterRoom or WalkToIp has opened the ride link; only then does a
	/// connection-out message start a reconnect, and DisConnect with reset clears it.
	/// </summary>
	bool enetEstablish = false;

	const float timeout = 3f;
	/// <summary>
	/// Server time recorded at the last call to GetRoundTripTime that saw a new packet; compared
	/// against the current server time to detect a silent link.
	/// </summary>
	long lastServerTime;
	/// <summary>
	/// Last receive stamp read from enetClient, used only to tell whether a packet has arrived
	/// since the previous GetRoundTripTime call.
	/// </summary>
	uint lastReceiveTime;

	/// <summary>
	/// Tracks one reconnect attempt: Start stamps the time and marks Reconnecting, HasTimeout paces
	/// retries, and OnRecvConnection moves the status on when the auth reply arrives.
	/// </summary>
	class ConnectTracker
	{
		public enum ConnectTrackerStatus
		{
			Reconnecting,
			ReconnectFinish,
			ReconnectAvailiable
		};

		public ConnectTrackerStatus Status
		{
			get {return _status;}
			set {
				_status = value;
			}
		}

		/// <summary>
		/// Stamp from NetManager.GetTime, which the time code in this class treats as milliseconds;
		/// it stays 0 until the first Start.
		/// </summary>
		public long startTime;

		public void Start()
		{
			startTime = NetManager.GetTime();
			Status = ConnectTrackerStatus.Reconnecting;
		}

		public bool HasTimeout()
		{
			// True once 10000 ms have passed since Start, so ConnectEnet waits about ten seconds
			// between attempts after the first.
			return (NetManager.GetTime()-startTime >= 10000);
		}

		/// <summary>
		/// Builds the auth request as a JSON object with one "token" property holding
		/// GameController's current server token. The message is rebuilt on every call, so a token
		/// refreshed by a later login is picked up.
		/// </summary>
		public Protocol CreateConnectMsg()
		{
			var msgno = (int)Message.Type.MSG_AUTH_REQUEST;
			System.Text.StringBuilder msgBodyStringBuilder = new System.Text.StringBuilder ();
			JsonWriter msgBodyJsonWriter = new JsonWriter (msgBodyStringBuilder);
			msgBodyJsonWriter.WriteObjectStart ();
			msgBodyJsonWriter.WritePropertyName ("token");
			msgBodyJsonWriter.Write (GameController.manager.serverToken);
			msgBodyJsonWriter.WriteObjectEnd ();
			MemoryStream stream = new MemoryStream (Encoding.UTF8.GetBytes (msgBodyStringBuilder.ToString ()));
			return new Protocol(){
				msgno=msgno,
				stream=stream};			
		}

		/// <summary>
		/// Starts as ReconnectFinish, so OnRecvConnection ignores auth replies until ConnectEnet
		/// has marked an attempt as Reconnecting.
		/// </summary>
		ConnectTrackerStatus _status = ConnectTrackerStatus.ReconnectFinish;
	}

	ConnectTracker reconnectTracker = new ConnectTracker ();

	public long GetServerTime(float now)
	{
		if (NetworkInfo.server_time < 0) 
		{
			if (NetworkInfo.dummy_server_time < 0) 
			{
				NetworkInfo.dummy_server_time = NetManager.GetTime ();
			}
			return Convert.ToInt64(now * 1000) + NetworkInfo.dummy_server_time;
		} 
		else
		{
			var spanSinceSync = (now - clientFixTime) * 1000;
			var estimatedServerTime = Convert.ToInt64(spanSinceSync) + NetworkInfo.server_time;

			// The comparison is in seconds, so the anchor moves only after more than 1000 s.
			// local_time and server_time then advance by the same amount, which keeps their
			// difference and therefore the mapping from wall clock to server time.
			if (now - clientFixTime > 1000f)
			{
				clientFixTime = now;
				
				NetworkInfo.local_time += estimatedServerTime - NetworkInfo.server_time;
				NetworkInfo.server_time = estimatedServerTime;              
			}
			// Wall-clock projected server time running more than 1000 ms ahead of the frame-time
			// estimate means the frame clock has drifted. The anchor is then moved to now, and the
			// estimate is recomputed from Time.fixedTime, which AdjustLocalTime has just stored,
			// so elapsed time is about zero.
			if (GetServerTimeDiff(estimatedServerTime) > 1000)
			{
				AdjustLocalTime ();
				estimatedServerTime = GetServerTime(Time.fixedTime);
			}
			return estimatedServerTime;
		}
	}

	public long GetServerTimeDiff(long server_time_check)
	{
		// GetTime minus local_time plus server_time projects server time from the wall clock, and
		// the checked value is subtracted from that projection. For example, GetTime 2000,
		// local_time 1000 and server_time 5000 project 6000; a check of 5500 gives 500. The result
		// is negative when the checked value runs ahead.
		long diff = NetManager.GetTime() - NetworkInfo.local_time + NetworkInfo.server_time - server_time_check;
		return diff;
	}

	public void AdjustLocalTime()
	{
		long localTime = NetManager.GetTime ();
		// Moves the anchor to the current moment without changing the mapping: server_time
		// advances by the wall time elapsed since local_time. For example, local_time 1000,
		// server_time 50000 and GetTime 1200 give server_time 50200 and local_time 1200.
		NetworkInfo.server_time = localTime - NetworkInfo.local_time + NetworkInfo.server_time;
		NetworkInfo.local_time = localTime;
		clientFixTime = Time.fixedTime;
	}

	void Awake()
	{
		// The first instance survives scene loads; any later copy destroys its own GameObject, so
		// the handlers and the ENet state live on one object.
		if(manager == null)
		{
			DontDestroyOnLoad (gameObject);
			manager = this;
		}
		else if (manager != this)
		{
			Destroy (gameObject);
		}
	}

	void Start ()
	{
		// ENet is initialized here and deinitialized only in OnDestroy of the instance held in
		// manager.
		ENet.Library.Initialize ();  
		MessageDispatcher.Instance.SetDispatcher ((int)Message.Type.MSG_TIMESYNC_REQUEST, OnSyncTimeReceive);
		MessageDispatcher.Instance.SetDispatcher ((int)Message.Type.MSG_RIDING_STATE_NOTIFICATION, OnReceiveSyncMsg);
		MessageDispatcher.Instance.SetDispatcher ((int)Message.Type.MSG_USER_PROFILE_NOTIFICATION, OnReceiveProfiles);
		MessageDispatcher.Instance.SetDispatcher ((int)Message.Type.MSG_USER_POSITIONS_NOTIFICATION, OnReceiveNearByPlayerMsg);
		MessageDispatcher.Instance.SetDispatcher ((int)Message.Type.MSG_POPUP_NOTIFICATION, OnRecvPopUp);
		MessageDispatcher.Instance.SetDispatcher ((int)Message.Type.MSG_CONNECTION_OUT, OnRecvConnectionOut);
		MessageDispatcher.Instance.SetDispatcher ((int)Message.Type.MSG_AUTH_RESPONSE, OnRecvConnection);
		// Riding-state and turnaround notifications share OnReceiveSyncMsg, which tells them apart
		// by msgno.
		MessageDispatcher.Instance.SetDispatcher ((int)Message.Type.MSG_TURNAROUND_NOTIFICATION, OnReceiveSyncMsg);
		MessageDispatcher.Instance.SetDispatcher ((int)Message.Type.MSG_MATCH_LIMIT, OnReceiveMatchAchievement);
		MessageDispatcher.Instance.SetDispatcher ((int)Message.Type.MSG_VOICE_NOTIFICATION, OnReceiveVoicePermission);
		MessageDispatcher.Instance.SetDispatcher ((int)Message.Type.MSG_MAP_USER_POSITION_NOTIFICATION, OnReceiveMapPlayerIcons);
		StartCoroutine ("KeepCabTime");
	}

	/// <summary>
	/// Re-runs SyncTime every 600 s while the status is TimeSynced or later. The comparison relies
	/// on the declaration order of ConnectionStatus, and each sync burst finishes before the next
	/// wait starts.
	/// </summary>
	IEnumerator KeepCabTime()
	{
		while (true)
		{
			yield return new WaitForSeconds (600);
			if (status >= ConnectionStatus.TimeSynced)
			{
				yield return StartCoroutine (SyncTime ());
			}
		}
	}

	void OnReceiveMapPlayerIcons(int msgno, MemoryStream stream)
	{
		try
		{
			// The stream is rewound before protobuf reads it; on any failure the raw bytes are
			// logged in hex, and the message is dropped.
			stream.Seek (0, SeekOrigin.Begin);
			MsgUserMiniMapMessage message = Serializer.Deserialize<MsgUserMiniMapMessage> (stream);

			if (BikeManager.manager != null)
			{
				BikeManager.manager.UpdateMapIcons (message);
			}
		}catch
		{
			Debug.LogError ("wat!!!");
			Debug.LogError (BitConverter.ToString (stream.ToArray ()));
		}
	}


	/// <summary>
	/// Sends ten time sync requests 0.2 s apart, about two seconds in all, after resetting
	/// NetworkInfo.delay to 9999. Each request carries the current local time, and serverTime is
	/// set to -1.
	/// </summary>
	IEnumerator SyncTime()
	{
		int loopCount = 10;
		NetworkInfo.delay = 9999f;
		while(loopCount > 0)
		{
			loopCount--;
			try
			{
				SyncTimeMsg syncTimeMsg = new SyncTimeMsg();
				syncTimeMsg.localTime = NetManager.GetTime();
				syncTimeMsg.serverTime = -1;
				// loopCount is decremented before this test, so the ninth request is the only one
				// sent without duringCab set; the other nine set it to true.
				if (loopCount == 1)
				{
					MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(JsonUtility.ToJson(syncTimeMsg)));
					enetClient.SendEnetMessage ((int)Message.Type.MSG_TIMESYNC_REQUEST, stream, true);
					}
					else
					{
						syncTimeMsg.duringCab = true;
					MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(JsonUtility.ToJson(syncTimeMsg)));
					enetClient.SendEnetMessage ((int)Message.Type.MSG_TIMESYNC_REQUEST, stream, true);
					}
				}
			catch(Exception)
			{
			}
			yield return new WaitForSeconds (0.2f);
		}
	}

	/// <summary>
	/// Hashes the UTF-8 bytes with MD5 and writes each byte as two lowercase hex digits; for
	/// example, 0x0a becomes "0a". MD5 yields 16 bytes, so the result is always 32 characters and
	/// the final PadLeft leaves it unchanged. Login uses this for password hashes.
	/// </summary>
	public string Md5Sum(string strToEncrypt)
	{
		UTF8Encoding ue = new UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);
		
		// encrypt bytes
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);
		
		// Convert the encrypted bytes back to a string (base 16)
		string hashString = "";
		
		for (int i = 0; i < hashBytes.Length; i++)
		{
			hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}
		return hashString.PadLeft(32, '0');
	}

	private void OnRecvPopUp(int msgno, MemoryStream stream)
	{
		try
		{
			string kickInfo = Encoding.UTF8.GetString(stream.ToArray());
			// Only a popup whose "style" is "kick" is acted on; the handler then disconnects with
			// reset, logs out, returns to the index page and scene 0, shows the kicked alert, and
			// destroys the in-game UI. Other styles are ignored, and parse errors are logged.
			if ((string)JsonMapper.ToObject (kickInfo) ["style"] == "kick")
			{
				beKicked = true;
				DisConnect();
				ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.LoginReducer>().Logout();
				ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.IndexReducer>().SetShowPage(PageType.Index);
				SceneManager.LoadScene(0);
				GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_82"));

				if (GameUIControl.instance != null)
				{
					Destroy(GameUIControl.instance.gameObject);
					GameUIControl.instance = null;
				}
			}
		}catch(Exception e)
		{
			Debug.LogError(e);
		}
	}

	private void OnSyncTimeReceive(int msgno, MemoryStream stream)
	{
		try
		{
			string syncTimeMsg = Encoding.UTF8.GetString (stream.ToArray());
			SyncTimeMsg timeMsg = JsonUtility.FromJson<SyncTimeMsg> (syncTimeMsg);
			// A reply flagged needCalibratTime changes nothing: no status, time or connection
			// update.
			if (timeMsg.needCalibratTime) { return; }
			
			// Raises the status only when it is below TimeSynced, so a rider already at
			// PositionInit is not moved back.
			if (status < ConnectionStatus.TimeSynced)
			{
				status = ConnectionStatus.TimeSynced;
			}

			Debug.Log ("TIME SYNCED");
			// The reply holds the server time and the local time at which the request was sent.
			// AdjustLocalTime then advances both to now, which adds the elapsed round trip to the
			// server time; for example, sent at 1000, server 50000 and now 1200 give 50200.
			NetworkInfo.server_time = timeMsg.__serverTime;
			NetworkInfo.local_time = timeMsg.__localTime;
			AdjustLocalTime ();

			isConnected = true;
		}catch(Exception e)
		{
			Debug.LogError("wat!!!");
			Debug.LogError(e);
			Debug.LogError(BitConverter.ToString(stream.ToArray()));
		}
	}

	public void FetchEventRank()
	{
		// The rank URL is the match-finish path followed by the selected event id, and the request
		// is authorized with the server token; only the "ranks" field of the reply is used.
		StartCoroutine (SmartHTTP.SmartHTTP.GET (manager.HttpReqUrl + RequestUrl.matchFinishUrl + GameController.manager.eventManager.selectedInfo.eid, GameController.manager.serverToken, (data)=> {
			JsonData ranks = data["ranks"];
			GameController.manager.matchRankMan.SetRankContent(ranks);
			return;
		}, (code) => {
			Debug.Log("code : " + code);
			return;
		}));
	}

	public void OnReceiveMatchAchievement(int msgno, MemoryStream stream)
	{
		try
		{
			string msg = Encoding.UTF8.GetString(stream.ToArray());
			Debug.Log("data : " + msg);
			// The JSON maps onto MatchResultInfo, and only its username is shown, between two
			// localized texts, as a MinusLap message.
			MatchResultInfo info = JsonMapper.ToObject<MatchResultInfo>(msg);
			MessageContent content = new MessageContent();
			content.type = MessageAlertType.MinusLap;
            content.message = I18N.manager.GetText("CombatModeResult1") + info.username + I18N.manager.GetText ("BLS_798");
			GameController.manager.messageMan.AddItem (content);
		}
		catch(Exception e)
		{
			Debug.LogError("Net Error");
			Debug.LogError(e);
			Debug.LogError(BitConverter.ToString(stream.ToArray()));
		}
	}

	/// <summary>
	/// 收到附近骑手数据
	/// </summary>
	/// <param name="msgno"></param>
	/// <param name="stream"></param>
	private void OnReceiveNearByPlayerMsg(int msgno, MemoryStream stream)
	{
		try
		{
			stream.Seek (0, SeekOrigin.Begin);
			MsgUserPositionsMessage nearybyPlayers = Serializer.Deserialize<MsgUserPositionsMessage> (stream);

			// Keeps only the newest snapshot: a packet whose serverTimeSec is not later than the
			// stored one is dropped. The receive time is updated either way, so it reflects the
			// last packet of any age.
			if (BikeManager.manager.nearByDatas == null || BikeManager.manager.nearByDatas.serverTimeSec < nearybyPlayers.serverTimeSec)
			{
				BikeManager.manager.nearByDatas = nearybyPlayers;
			}
			BikeManager.manager.nearByReceiveTime = NetManager.GetTime ();
		}catch
		{
			Debug.LogError ("wat!!!");
			Debug.LogError (BitConverter.ToString (stream.ToArray ()));
		}
	}

	/// <summary>
	/// Leaves and rejoins the event's voice room, named by the selected event id. The mic is muted
	/// first, and the steps are separated by one-second waits in real time, unaffected by
	/// timeScale. A failed join stops the sequence; otherwise the mic is opened only for an author,
	/// and the speaker is turned on.
	/// </summary>
	IEnumerator JoinVoiceRoom(bool isAuthor)
	{
        yield return new WaitForEndOfFrame();
        GameController.manager.voiceMan.MicOperation(false);
        bool quitSuc = GameController.manager.voiceMan.QuitRoom(GameController.manager.eventManager.selectedInfo.eid.ToString());
        if (!quitSuc)
        {
            Debug.LogWarning("QuitRoom returned false");
        }
        yield return new WaitForSecondsRealtime(1f);
		bool joinSuc = GameController.manager.voiceMan.JoinRoom (GameController.manager.eventManager.selectedInfo.eid.ToString (), isAuthor);
        if (!joinSuc)
        {
            yield break;
        }
        yield return new WaitForSecondsRealtime(1f);
        GameController.manager.voiceMan.MicOperation(isAuthor);
		GameController.manager.voiceMan.SpeakerOperation (true);		
	}

	private void OnReceiveVoicePermission(int msgno, MemoryStream stream)
	{
		try
		{
			string message = Encoding.UTF8.GetString(stream.ToArray());
			Debug.Log("]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]");
			Debug.LogError(message);
			JsonData data = JsonMapper.ToObject(message);
			bool talkUser = false;
			// "narraters" holds the user ids allowed to speak. If the local user is listed, the
			// user rejoins as a speaker and the mic UI shows the "from" user.
			for (int j = 0; j < data["narraters"].Count; j++)
			{
				if ((uint)(long)data["narraters"][j] == GameController.manager.userInfo.id)
				{
					GameController.manager.StartCoroutine (JoinVoiceRoom (true));
					GameUIControl.instance.trainingUI.ShowMicroUI ((uint)(long)data ["from"], false);
					talkUser = true;
					break;
				}
			}
			// Listeners who are neither coach nor narrater rejoin as plain listeners; a coach or
			// narrater who is not listed does not rejoin here.
			if (!talkUser && !GameController.manager.eventManager.IsCoach && !GameController.manager.eventManager.IsNarrater)
			{
				GameController.manager.StartCoroutine (JoinVoiceRoom (false));
				GameUIControl.instance.trainingUI.HideMicroUI ();
			}
			// For a coach or narrater, the UI follows the first listed id. If that id is above
			// 1000, the mic UI is shown for it, but only when this user sent the change, and the
			// link-nearby button is disabled. Otherwise, the mic UI is hidden and the button is
			// enabled. An empty list only hides the mic UI.
			if (GameController.manager.eventManager.IsCoach || GameController.manager.eventManager.IsNarrater)
			{
				if (data ["narraters"].Count > 0)
				{
					if ((float)(uint)(long)data["narraters"][0] > 1000)
					{
						if ((uint)(long)data ["from"] == GameController.manager.userInfo.id)
						{
							GameUIControl.instance.trainingUI.ShowMicroUI ((uint)(long)data ["narraters"] [0], true);
						}
						GameUIControl.instance.trainingUI.SetLinkNearbyBtnStatus (false);
					}
					else
					{
						GameUIControl.instance.trainingUI.HideMicroUI ();
						GameUIControl.instance.trainingUI.SetLinkNearbyBtnStatus (true);
					}
				}
				else
				{
					GameUIControl.instance.trainingUI.HideMicroUI ();
				}
			}
		}
		catch
		{
			Debug.LogError("wat!!!");
			Debug.LogError(BitConverter.ToString(stream.ToArray()));
		}
	}

	/// <summary>
	/// Sends account and password hash to the login URL without a token, after pointing host and
	/// the ENet client at the server chosen in the login state, if one is chosen.
	/// </summary>
	public void Login(bool isAutoLogin = false)
	{
		LoginReducer reducer = ReduxStyleStatus.GameStatusManager.Inst().GetReducer<LoginReducer>();
		LoginStatus loginStatus = reducer.GetCurrentStatus();
		if (loginStatus.selectedServer != null)
		{
			host = loginStatus.selectedServer.domain;
			enetClient.Config(loginStatus.selectedServer.domain, loginStatus.selectedServer.port);
		}
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		JsonWriter writer = new JsonWriter(stringBuilder);
		writer.WriteObjectStart();
		writer.WritePropertyName("account");
        writer.Write(reducer.GetCurrentStatus().username);
		writer.WritePropertyName("password");
		// A manual login sends the remembered account's stored hash when an account is selected,
		// or otherwise the MD5 of the typed password. An auto login reads the password stored in
		// PlayerPrefs, copies it into the login state, and sends its hash; a missing key gives the
		// hash of an empty string.
		if (!isAutoLogin)
        {
			// a remembered account shows stars for its password and keeps only the password's hash
			writer.Write(loginStatus.selectedAccount != null ? loginStatus.selectedAccount.md5Password : Md5Sum(reducer.GetCurrentStatus().password));
		}
		else
        {
            reducer.GetCurrentStatus().password = PlayerPrefs.GetString("password", "");
			writer.Write(Md5Sum(PlayerPrefs.GetString("password", "")));
		}
		writer.WriteObjectEnd();

		byte[] bytes = Encoding.UTF8.GetBytes(stringBuilder.ToString());
		StartCoroutine(SmartHTTP.SmartHTTP.POST(HttpReqUrl + RequestUrl.loginUrl, "", bytes, (data) =>  { 
			GameController.manager.loadingUI.Hide();
            // On success, the returned tokens and user info are stored, the nickname and trimmed
            // username are saved, the stored plain password is deleted, and the login state is
            // marked successful; beKicked is cleared for the new session.
            UserInfo info = ParseHelper.ParseUserInfo(data["userinfo"]);
            GameController.manager.UpdateUserInfo (info, (string)data ["token"], (string)data ["refresh_token"]);
            GameController.manager.firstComeIn = true;
			PlayerPrefs.SetString("nickname",GameController.manager.userInfo.nickname);
            PlayerPrefs.SetString("username", reducer.GetCurrentStatus().username.Trim());
			PlayerPrefs.DeleteKey("password");
            reducer.LoginSuccessful();
			GameController.manager.firstShowInfoDress = true;	
			GameController.manager.subscribeMan = new SubscribeManager ();
			GameController.manager.memberShipInfo.experience = info.experience;
            Debug.Log("User Logined as: " + GameController.manager.userInfo.nickname);
			beKicked = false;
			try
			{
				// A reply without need_change_nickname, or one that does not cast to bool, leaves
				// the flag false.
				GameController.manager.changeNameFlag = (bool)data ["userinfo"] ["need_change_nickname"];
			}
			catch
			{
				GameController.manager.changeNameFlag = false;
			}
		}, (code) => {
			// 403 and 404 map to wrong-password and unknown-account messages, and any other code
			// gets a general failure text; the loading UI is hidden in every case.
			if (code == 403)
            {
				reducer.LoginFailed(I18N.manager.GetText("PwdError"));
			}else if (code == 404)
            {
				reducer.LoginFailed(I18N.manager.GetText("NoAccount"));
			}
			else
			{
				reducer.LoginFailed(I18N.manager.GetText("BLS_290"));
			}
			GameController.manager.loadingUI.Hide();
			Debug.Log("REQUEST ERROR WITH CODE: " + code);
		}));
	}

	// the old ride protocol's requests: a JSON object body on the ride link, as SendTeamworkoutVoicePermission sends it
	private void SendJsonMessage(int msgno, Action<JsonWriter> writeFields)
	{
		StringBuilder stringBuilder = new StringBuilder ();
		JsonWriter writer = new JsonWriter (stringBuilder);
		writer.WriteObjectStart ();
		writeFields (writer);
		writer.WriteObjectEnd ();
		enetClient.SendEnetMessage (msgno, new MemoryStream (Encoding.UTF8.GetBytes (stringBuilder.ToString ())), true);
	}

	public void SendTeamworkoutVoicePermission(uint uid)
	{
		try
		{
			StringBuilder stringBuilder = new StringBuilder ();
			JsonWriter writer = new JsonWriter (stringBuilder);

			writer.WriteObjectStart ();
			writer.WritePropertyName ("narraters");
			writer.WriteArrayStart ();
			// A uid of 0 sends an empty "narraters" array; a coach or narrater receiving that list
			// hides the mic UI in OnReceiveVoicePermission.
			if (uid != 0)
			{
				writer.Write ((long)uid);
			}
			writer.WriteArrayEnd ();
			writer.WriteObjectEnd ();
			var ret = new MemoryStream (Encoding.UTF8.GetBytes (stringBuilder.ToString ()));
			enetClient.SendEnetMessage ((int)Message.Type.MSG_VOICE_NOTIFICATION, ret, true);
			Debug.Log("SEND MSG............" + isConnected.ToString());
		}
		catch(Exception e)
		{
			Debug.LogError(e);
		}
	}

	// the old ride protocol in the ride: stage events, chat and horns, the lead ride's end, circle-race progress
	public void SendStageEvent(StageEvent evt)
	{
		SendJsonMessage (Message.MSG_SEND_STAGE_EVENT, w => {
			w.WritePropertyName ("type"); w.Write (evt.type);
			w.WritePropertyName ("direction"); w.Write (evt.direction);
			w.WritePropertyName ("action"); w.Write (evt.action);
			// Integer ids and counts are written through the long overload, so they go out as JSON
			// integers.
			w.WritePropertyName ("id"); w.Write ((long)evt.id);
			w.WritePropertyName ("distance"); w.Write (evt.distance);
			w.WritePropertyName ("NP"); w.Write ((long)evt.NP);
			w.WritePropertyName ("WKG"); w.Write (evt.WKG);
			w.WritePropertyName ("heartrate"); w.Write ((long)evt.heartrate);
			w.WritePropertyName ("device"); w.Write ((long)evt.device);
			w.WritePropertyName ("limit"); w.Write ((long)evt.limit);
		});
	}

	public void SendHornMsg(string text)
	{
		// The horn always carries the local user's nickname, while SendNormalPlayerMsg takes the
		// name from its caller.
		SendJsonMessage (Message.MSG_SEND_HORN_MSG, w => {
			w.WritePropertyName ("name"); w.Write (GameController.manager.userInfo.nickname);
			w.WritePropertyName ("content"); w.Write (text);
		});
	}

	public void SendNormalPlayerMsg(string text, string nickname)
	{
		SendJsonMessage (Message.MSG_SEND_NORMAL_PLAYER_MSG, w => {
			w.WritePropertyName ("name"); w.Write (nickname);
			w.WritePropertyName ("content"); w.Write (text);
		});
	}

	public void SendLeaderEnd()
	{
		SendJsonMessage (Message.MSG_SEND_LEADER_END, w => {
			w.WritePropertyName ("id"); w.Write ((long)GameController.manager.userInfo.id);
		});
	}

	public void SendCreateRoomReq(CreateRoomMsg msg, CreateRoomDialog dialog)
	{
		SendJsonMessage (Message.MSG_SEND_CREATE_ROOM_REQ, w => {
			w.WritePropertyName ("match"); w.Write (msg.match);
			w.WritePropertyName ("isPub"); w.Write (msg.isPub);
			w.WritePropertyName ("password"); w.Write (msg.password);
			w.WritePropertyName ("name"); w.Write (msg.name);
			w.WritePropertyName ("map"); w.Write (msg.map);
			w.WritePropertyName ("userLimit"); w.Write (msg.userLimit);
			w.WritePropertyName ("notice"); w.Write (msg.notice);
			w.WritePropertyName ("rstart"); w.Write (msg.rstart);
			w.WritePropertyName ("distance"); w.Write (msg.distance);
		});
	}

	// the fields CombatMan.ParseCircleMatchPlayerInfo reads from each rider's
	public void SendCircleMatchPlayerInfo()
	{
		// The stats object is read once, while AvgSpeed is computed when the lambda runs inside
		// SendJsonMessage, which happens before this method returns.
		RidingStatsData stats = BikeManager.manager.statsData;
		SendJsonMessage (Message.MSG_SEND_CIRCLE_MATCH_PLAYER_INFO, w => {
			w.WritePropertyName ("id"); w.Write ((long)GameController.manager.userInfo.id);
			w.WritePropertyName ("NP"); w.Write (BikeManager.manager.NP);
			w.WritePropertyName ("maxSpeed"); w.Write (stats.maxSpeed);
			w.WritePropertyName ("avgSpeed"); w.Write (stats.AvgSpeed ());
		});
	}

	public void SendCircleMatchFinishLoopMsg()
	{
		SendJsonMessage (Message.MSG_SEND_CIRCLE_MATCH_FINISH_LOOP_MSG, w => {
			w.WritePropertyName ("id"); w.Write ((long)GameController.manager.userInfo.id);
			// Sends the lap count CombatMan holds at the moment of the call.
			w.WritePropertyName ("lap"); w.Write ((long)GameController.manager.combatMan.finished_lap);
		});
	}

	public void SendChangeAvatar(int aid)
	{
		GameController.manager.loadingUI.ShowWithText("");
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		JsonWriter writer = new JsonWriter(stringBuilder);
		writer.WriteObjectStart();
		writer.WritePropertyName("avatar");
		writer.Write(aid);
		writer.WriteObjectEnd();
		byte[] bytes = Encoding.UTF8.GetBytes(stringBuilder.ToString());

		// The avatar string in userInfo is set only after the server accepts the change, and the
		// index page is refreshed; on failure the loading UI is hidden, and the local avatar is
		// left unchanged.
		StartCoroutine(SmartHTTP.SmartHTTP.POST(HttpReqUrl + RequestUrl.changeAvatarUrl, GameController.manager.serverToken, bytes, (data) =>  { 
			Debug.Log(data.ToJson()); 
			GameController.manager.loadingUI.Hide();
			ReduxStyleStatus.GameStatusManager.Inst().GetReducer<ReduxStyleStatus.IndexReducer>().Refresh();
			GameController.manager.userInfo.avatar = Utils.Util.GetAvatarString(aid);
		}, (code) => {
			GameController.manager.loadingUI.Hide();
			Debug.Log("code : " + code);
		}));
	}

	public void OnReceiveProfiles(int msgno, MemoryStream stream)
	{
		string msg = Encoding.UTF8.GetString(stream.ToArray());
		stream.Seek (0, SeekOrigin.Begin);
		// The stream is rewound before the protobuf read; this method has no try block, so a parse
		// error reaches the dispatcher.
		Lanvevia.proto.Profiles profiles = Serializer.Deserialize<Lanvevia.proto.Profiles> (stream);

		for( int i = 0 ; i < profiles.profiles.Count ; ++i )
		{
			Lanvevia.proto.Profile profile = profiles.profiles[i];
			UserInfo user;
			// An existing cached user is updated in place when found; otherwise a new UserInfo is
			// filled and then stored by UpdateUser.
			if (!GameController.manager.TryGetUser (profile.id, out user)) {
				user = new UserInfo ();
			}
			user.id = profile.id;
			user.nickname = profile.username;
			user.avatar = profile.GetAvatar();
			user.sex = profile.sex;
			user.device = profile.device;

			float weight = profile.GetWeight();
			// Weight is clamped to 20..200; for example, 0 becomes 20 and 250 becomes 200.
			if (weight < 20f) {
				weight = 20f;
			}
			if (weight > 200f) {
				weight = 200f;
			}
			user.weight = weight;
			user.height = profile.GetHeight();
			// Equipment and dress are reset on every profile update, so any outfit shown for this
			// user earlier is dropped here.
			user.equipmentDict = new Dictionary<string, UserEquipmentInfo>();
			user.dressInfo = null;
			GameController.manager.UpdateUser (user);
		}
	}

	//BikeManager 初始化或骑行状态改变，发送骑行状态。
	//其他客户端收到，更新相应骑行界面。
	public void OnReceiveSyncMsg(int msgno,MemoryStream stream)
	{
		switch (msgno) {
			case (int)Message.Type.MSG_RIDING_STATE_NOTIFICATION:
				try
				{
					stream.Seek(0, SeekOrigin.Begin);
					MsgRidingState msg = Serializer.Deserialize<MsgRidingState>(stream);
					if(BikeManager.manager != null)
					{
						BikeManager.manager.RespondAction(msg);
					}
				}
				catch(Exception e)
				{
					Debug.LogException(e);
					Debug.LogError(BitConverter.ToString(stream.ToArray()));
					// After logging the bytes, the stream is rewound and read again to log the id;
					// if that read also fails, the exception leaves this handler.
					stream.Seek(0, SeekOrigin.Begin);
					Debug.LogError(Serializer.Deserialize<MsgRidingState>(stream).id);
				}
				break;
			case (int)Message.Type.MSG_TURNAROUND_NOTIFICATION:
				try
				{
					stream.Seek(0, SeekOrigin.Begin);
					// Turnaround payloads are JSON read with JsonUtility, unlike riding state,
					// which is protobuf.
					string tunMsg = Encoding.UTF8.GetString(stream.ToArray());
					TurnAroundMsg tunAround = JsonUtility.FromJson<TurnAroundMsg> (tunMsg);
					if (BikeManager.manager != null)
					{
						BikeManager.manager.RespondTurnAround (tunAround);
					}
				}catch(Exception e)
				{
					Debug.LogError("ERRORRRR");
					Debug.LogException (e);
				}
				break;
		}
	}

	public void DisConnect(bool reset = true)
    {
		// With reset, the link is marked as not established and the status drops to OffLine, so no
		// reconnect follows. Without reset, used after a refused auth, both are kept. The tracker
		// always returns to ReconnectFinish.
		if (reset)
        {
			enetEstablish = false;
			status = ConnectionStatus.OffLine;
		}
		reconnectTracker.Status = ConnectTracker.ConnectTrackerStatus.ReconnectFinish;
		enetClient.Disconnect();
    }

    public void OnDestroy()
    {
        // Only the singleton tears down the link and ENet; duplicates removed in Awake skip this,
        // so the live instance's ENet stays initialized.
        if (manager == this)
        {
            Debug.Log("DESTROY ENET PLEASE");
            DisConnect();
            ENet.Library.Deinitialize();
        }
    }

    public void RequestUserProfile(List<uint> reqIds)
	{
		// Nothing is sent until the link is connected and time has been synced.
		if(!isConnected || status<ConnectionStatus.TimeSynced)
		{
			return;
		}
		
		StringBuilder stringBuilder = new StringBuilder ();
		JsonWriter writer = new JsonWriter (stringBuilder);
		writer.WriteObjectStart ();	
		writer.WritePropertyName ("uids");
		writer.WriteArrayStart ();

		for(int i=0;i<reqIds.Count;++i)
			writer.Write((long)reqIds[i]);

	   writer.WriteArrayEnd();
	   writer.WriteObjectEnd ();
	   MemoryStream stream = new MemoryStream (Encoding.UTF8.GetBytes (stringBuilder.ToString ()));

		// Unlike the SendJsonMessage callers, this request goes out with the third argument false;
		// an empty id list sends an empty "uids" array.
		enetClient.SendEnetMessage ((int)Message.Type.MSG_USER_PROFILE_NOTIFICATION, stream,false);
	}

	public void SendAttrInfo(UserAttrChange attr, Util.NoneParamFunction callback = null)
	{
		GameController.manager.loadingUI.ShowWithText("");
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		JsonWriter writer = new JsonWriter(stringBuilder);
		writer.WriteObjectStart();
		writer.WritePropertyName("height");
		writer.Write(attr.height);
		writer.WritePropertyName("weight");
		writer.Write(attr.weight);
		writer.WritePropertyName("birth");
		writer.Write(attr.birth);
		writer.WritePropertyName("MHR");
		writer.Write(attr.MHR);
		writer.WritePropertyName("LTHR");
		writer.Write(attr.LTHR);
		writer.WritePropertyName("mhr_mode");
		writer.Write(attr.mhrMode);
		writer.WritePropertyName("FTP");
		writer.Write(attr.FTP);
		writer.WriteObjectEnd();
		byte[] bytes = Encoding.UTF8.GetBytes(stringBuilder.ToString());

		// On success, the reply is logged and GameController gets attr as sent. In a ride,
		// BikeManager also gets attr and the result UI shows the FTP update; outside a ride, a
		// saved alert is shown. Then the callback runs.
		StartCoroutine(SmartHTTP.SmartHTTP.POST(HttpReqUrl + RequestUrl.updateProfileUrl, GameController.manager.serverToken, bytes, (data) =>  { 
			GameController.manager.loadingUI.Hide();
			Debug.Log(data.ToJson()); 
			UserAttrChange change = new UserAttrChange();
			change.weight = (float)data["weight"];
			change.height = (int)data["height"];
			try
			{
				change.FTP = (int)data["ftp"];
			}catch(Exception e)
			{
			}
			try
			{
				change.birth = (string)data["birth"];
			}catch(Exception e)
			{
				change.birth = "";
			}
			try
			{
				change.age = (int)data["age"];
			}catch(Exception e)
			{
				change.age = 0;
			}
			GameController.manager.UpdateAttr(attr);
			
			if (BikeManager.manager != null)
			{
				BikeManager.manager.UpdateUserAttr (attr);
				GameUIControl.instance.playerResultUI.ftpUpdateGo.SetActive (true);
			}
			else
			{
				GameController.manager.ShowWarningAlert(I18N.manager.GetText("SaveSuc"), 3);
			}

			if (callback != null)
			{
				callback ();
			}

		}, (code) => {
			GameController.manager.loadingUI.Hide();
			Debug.Log("code : " + code);
			// 423 shows the invalid-weight alert and 424 shows a second message; other codes only
			// hide the loading UI and log.
			if (code == 423)
		    {
				GameController.manager.ShowWarningAlert(I18N.manager.GetText("WeightInvalid"), 3);
			}else if (code == 424){
				GameController.manager.ShowWarningAlert (I18N.manager.GetText ("BLS_250"), 3);
			}
		}));
	}

	// the tutorial step the rider reached (TutorialControl: 10 asked ... 50 done or skipped), kept as tutorialPos
	public void PublishTutorialStatus(int step)
	{
		// The step is stored locally before sending, so tutorialPos reflects it even if the
		// message is not delivered.
		GameController.manager.tutorialPos = step;
		SendJsonMessage (Message.MSG_PUBLISH_TUTORIAL_STATUS, w => {
			w.WritePropertyName ("status");
			w.Write (step);
		});
	}

	public void PublishStatus(MsgRidingState msgSend)
	{
		// Riding state goes out only at PositionInit, the status SendEnterRoom sets; the message
		// is protobuf-serialized and sent with the third argument false.
		if (!isConnected || status != ConnectionStatus.PositionInit)
		{
			return;
		}

		var stream = new MemoryStream ();

		Serializer.Serialize (stream, msgSend);

		enetClient.SendEnetMessage((int)Message.Type.MSG_RIDING_STATE_NOTIFICATION, stream,false);
	}

	public void PublishTurnAround(uint id, long ts, float targetDistance)
	{
		if (!isConnected || status != ConnectionStatus.PositionInit)
		{
			return;
		}


		TurnAroundMsg msgSend = new TurnAroundMsg ();

		msgSend.id = id;
		msgSend.timestamp = ts;
		msgSend.targetDistance = targetDistance;
		// Same gate as PublishStatus, but the turnaround is encoded as JSON with JsonUtility,
		// matching what OnReceiveSyncMsg reads.
		var stream = new MemoryStream (Encoding.UTF8.GetBytes(JsonUtility.ToJson (msgSend)));
		enetClient.SendEnetMessage((int)Message.Type.MSG_TURNAROUND_NOTIFICATION, stream,false);
	}

	public void UseEquip(string type, string eid, bool visible = true, Util.NoneParamFunction callback = null)
	{
		StringBuilder stringBuilder = new StringBuilder ();
		JsonWriter writer = new JsonWriter (stringBuilder);
		writer.WriteObjectStart ();
		writer.WritePropertyName ("type");
		writer.Write (type);
		writer.WritePropertyName ("eid");
		writer.Write (eid);
		writer.WritePropertyName ("visible");
		writer.Write (visible);
		writer.WriteObjectEnd ();
		byte[] bytes = Encoding.UTF8.GetBytes (stringBuilder.ToString ());
		GameController.manager.loadingUI.ShowWithText("");
		StartCoroutine(SmartHTTP.SmartHTTP.POST(HttpReqUrl + RequestUrl.applyEquipUrl, GameController.manager.serverToken, bytes, (data) =>  { 
			Debug.Log(data.ToJson()); 
			GameController.manager.loadingUI.Hide();
			// "dress" replaces the single dress record; any other type replaces the entry for that
			// type in equipmentDict.
			if (type == "dress")
			{
				UserDressInfo dressInfo = new UserDressInfo ();
				dressInfo.rid = (string)data["rid"];
				dressInfo.eid = (string)data["eid"];
				dressInfo.visible = visible;
				GameController.manager.userInfo.dressInfo = dressInfo;
			}
			else
			{
				IDictionary dataInvert = (IDictionary)data;
				UserEquipmentInfo equipInfo = new UserEquipmentInfo ();
				equipInfo.rid = (string)data ["rid"];
				equipInfo.eid = (string)data["eid"];
				// Attribute values are optional; if one is missing or fails to cast, the
				// assignment stops there, and the fields not yet set keep their defaults.
				try
				{
					equipInfo.weight = (float)data ["attribute"] ["weight"];
					equipInfo.posture = (float)data ["attribute"] ["posture"];
					equipInfo.aerodynamic = (float)data ["attribute"] ["aerodynamic"];

				}catch
				{
				}
                // The raw JsonData is viewed as an IDictionary so that "addition" is read only
                // when the key exists.
                if (dataInvert.Contains("addition"))
                {
                    equipInfo.addition = (float)data["addition"];
                }
				GameController.manager.userInfo.equipmentDict [type] = equipInfo;	
			}
			if (callback != null)
			{
				callback();
			}

		}, (code) => {
		}));
	}

	public void SendMatchResult()
	{
		StringBuilder stringBuilder = new StringBuilder();
		JsonWriter writer = new JsonWriter(stringBuilder);
		writer.WriteObjectStart();
		writer.WritePropertyName("username");
		writer.Write(GameController.manager.userInfo.nickname);
		writer.WritePropertyName("NP");
		writer.Write(BikeManager.manager.NP);
		writer.WritePropertyName("WKG");
		// W/kg is NP divided by the player's Muser value; for example, NP 250 and Muser 70 give
		// about 3.57.
		writer.Write(BikeManager.manager.NP / BikeManager.manager.GetPlayer().Muser);
		writer.WritePropertyName ("heartrate");
		writer.Write (BikeManager.manager.statsData.AvgHeartRate (false));
		writer.WritePropertyName ("device");
		writer.Write ((int)BikeManager.manager.GetDeviceType ());
		writer.WritePropertyName ("limit");
		writer.Write ((int)BikeManager.manager.limitChecker.LockTimes);
		writer.WritePropertyName ("key");
	    writer.Write (BikeManager.manager.stMan.fileName);
		writer.WritePropertyName ("ability");
		writer.Write (GameController.manager.userInfo.ability);
		writer.WriteObjectEnd();
		byte[] bytes = Encoding.UTF8.GetBytes(stringBuilder.ToString());
		// The request runs on GameController's coroutine runner. The rank URL ends with the
		// selected event id, and on success the rank panel is filled and shown.
		GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.POST(manager.HttpReqUrl + RequestUrl.matchFinishUrl + GameController.manager.eventManager.selectedInfo.eid, GameController.manager.serverToken, bytes, (data) => {
			JsonData ranks = data["ranks"];
			GameController.manager.matchRankMan.SetRankContent(ranks);
			GameUIControl.instance.allButtonUI.ShowRankObj();
			return;
		}, (code) => {
			Debug.Log("code : " + code);
			// The retry choice calls SendMatchResult again, which rebuilds the body from the
			// current ride state rather than resending these bytes.
			GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText ("UploadMatchFailedAndRetry"), () =>
			  {
				  SendMatchResult();
			  }, () =>
			  {
			  });
			return;
		}));
        Debug.Log("END SENDED");
	}

	public void SendEnterRoom(MatchType type, uint map, int lid, bool direction, int rid, Util.NoneParamFunction sucCallback, Util.NoneParamFunction failCallback = null)
	{
		Debug.Log(type + " - " + map + " - " + lid + " - " + direction + " - " + rid);
		StringBuilder stringBuilder = new StringBuilder();
		JsonWriter writer = new JsonWriter(stringBuilder);
		writer.WriteObjectStart();
		writer.WritePropertyName("type");
		writer.Write((int)type);
		writer.WritePropertyName("map");
		writer.Write((long)map);
		writer.WritePropertyName("lid");
		writer.Write(lid);
		writer.WritePropertyName("direction");
		writer.Write(direction);
		writer.WritePropertyName("rid");
		writer.Write(rid);
		writer.WriteObjectEnd();
		byte[] bytes = Encoding.UTF8.GetBytes(stringBuilder.ToString());
		StartCoroutine(SmartHTTP.SmartHTTP.POST(HttpReqUrl + RequestUrl.enterRoomUrl, GameController.manager.serverToken, bytes, (data) =>  { 
			Debug.Log(data.ToJson());
			// On success, the room, grid row, spacing and start position are stored. The status is
			// set to PositionInit before the link connects, so publishes go through as soon as it
			// is up.
			GameController.manager.CurMatchType = type;
			JsonData roomData = data["room"]; 
			GameController.manager.roomMan.SetSelectedRoom((int)roomData["rid"]);
			status = ConnectionStatus.PositionInit;
			GameController.manager.enterRoomInfo.row = (int)roomData["row"];
			GameController.manager.enterRoomInfo.space = (float)roomData["space"];
			GameController.manager.enterRoomInfo.position = (int)data["position"];
			// Marking the link as established makes later connection-out messages start
			// reconnects.
			enetEstablish = true;
			enetClient.Connect(reconnectTracker.CreateConnectMsg ());
			
			if(sucCallback != null)
			{
				sucCallback();
			}
		}, (code) => {
			Debug.Log ("code : " + code);
			// failCallback runs before any alert; 424 shows room full and 425 shows not qualified.
			if(failCallback != null)
            {
				failCallback();
            }
			
			if (code == 424)
			{
				GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("RoomAlreadyFull"), () =>
				{
				}, null, I18N.manager.GetText("OK"));
			}
			if (code == 425 )
			{
				GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("NotQualifyForMatch"), () =>
				{
				}, null, I18N.manager.GetText("OK"));
			}
		}));
	}

	// The old lobby's requests on the ride link (circle rooms, rank matches, team starts).

	public void SendCircleRoomJoin(uint tid, int usergroup)
	{
		// Circle room ids are written as long so they go out as JSON integers.
		SendJsonMessage(Message.MSG_SEND_CIRCLE_ROOM_JOIN, w => { w.WritePropertyName("tid"); w.Write((long)tid); w.WritePropertyName("usergroup"); w.Write(usergroup); });
	}

	public void SendCircleRoomChangeInfo(uint tid, string name, int rule)
	{
		SendJsonMessage(Message.MSG_SEND_CIRCLE_ROOM_CHANGE_INFO, w => { w.WritePropertyName("tid"); w.Write((long)tid); w.WritePropertyName("name"); w.Write(name); w.WritePropertyName("rule"); w.Write(rule); });
	}

	public void SendCircleRoomChat(uint tid, string text)
	{
		SendJsonMessage(Message.MSG_SEND_CIRCLE_ROOM_CHAT, w => { w.WritePropertyName("tid"); w.Write((long)tid); w.WritePropertyName("text"); w.Write(text); });
	}

	public void SendCircleRoomStart(uint tid)
	{
		SendJsonMessage(Message.MSG_SEND_CIRCLE_ROOM_START, w => { w.WritePropertyName("tid"); w.Write((long)tid); });
	}

	public void SendCircleRoomDisolve(uint tid)
	{
		SendJsonMessage(Message.MSG_SEND_CIRCLE_ROOM_DISOLVE, w => { w.WritePropertyName("tid"); w.Write((long)tid); });
	}

	public void SendCircleRoomLeave(uint tid)
	{
		SendJsonMessage(Message.MSG_SEND_CIRCLE_ROOM_LEAVE, w => { w.WritePropertyName("tid"); w.Write((long)tid); });
	}

	public void SendCircleRoomRemovePlayer(uint tid, uint uid)
	{
		SendJsonMessage(Message.MSG_SEND_CIRCLE_ROOM_REMOVE_PLAYER, w => { w.WritePropertyName("tid"); w.Write((long)tid); w.WritePropertyName("uid"); w.Write((long)uid); });
	}

	public void SendCircleMatchRoomList()
	{
		// Sends an empty JSON object as the body.
		SendJsonMessage(Message.MSG_SEND_CIRCLE_MATCH_ROOM_LIST, w => { });
	}

	public void SendCreateCircleRoom(CreateRoomInfo info)
	{
		SendJsonMessage(Message.MSG_SEND_CREATE_CIRCLE_ROOM, w =>
		{
			w.WritePropertyName("name"); w.Write(info.name);
			w.WritePropertyName("type"); w.Write(info.type);
			w.WritePropertyName("elap"); w.Write(info.elap);
			w.WritePropertyName("map"); w.Write(info.map);
			w.WritePropertyName("passwd"); w.Write(info.passwd);
		});
	}

	public void SendCreateTeamMatch(int distance, int map, Action<JsonData> ok, Util.NoneParamFunction fail)
	{
		SendJsonMessage(Message.MSG_SEND_CREATE_TEAM_MATCH, w => { w.WritePropertyName("distance"); w.Write(distance); w.WritePropertyName("map"); w.Write(map); });
	}

	public void SendListRoomReq(Util.NoneParamFunction ok)
	{
		SendJsonMessage(Message.MSG_SEND_LIST_ROOM_REQ, w => { });
	}

	public void SendObserveRoomReq(int rid, int map, Util.NoneParamFunction ok, Action<string> fail)
	{
		SendJsonMessage(Message.MSG_SEND_OBSERVE_ROOM_REQ, w => { w.WritePropertyName("rid"); w.Write(rid); w.WritePropertyName("map"); w.Write(map); });
	}

	public void SendStartMatch(int type, bool rank)
	{
		SendJsonMessage(Message.MSG_SEND_START_MATCH, w => { w.WritePropertyName("type"); w.Write(type); w.WritePropertyName("rank"); w.Write(rank); });
	}

	public void SendExitMatch(int type, bool rank)
	{
		SendJsonMessage(Message.MSG_SEND_EXIT_MATCH, w => { w.WritePropertyName("type"); w.Write(type); w.WritePropertyName("rank"); w.Write(rank); });
	}

	public void SendTeamStartFreeRiding(uint teamId, uint uid, int rid, int map, Util.NoneParamFunction fail)
	{
		SendJsonMessage(Message.MSG_SEND_TEAM_START_FREE_RIDING, w => WriteTeamStart(w, teamId, uid, rid, map));
	}

	public void SendTeamStartRacing(int distance, int duration, long rstart, uint teamId, uint uid, int rid, int map, Util.NoneParamFunction fail)
	{
		SendJsonMessage(Message.MSG_SEND_TEAM_START_RACING, w =>
		{
			WriteTeamStart(w, teamId, uid, rid, map);
			w.WritePropertyName("distance"); w.Write(distance);
			w.WritePropertyName("duration"); w.Write(duration);
			w.WritePropertyName("rstart"); w.Write(rstart);
		});
	}

	public void SendTeamStartWorkout(long wid, uint teamId, uint uid, int rid, int map, bool startNow, Util.NoneParamFunction fail)
	{
		SendJsonMessage(Message.MSG_SEND_TEAM_START_WORKOUT, w =>
		{
			WriteTeamStart(w, teamId, uid, rid, map);
			w.WritePropertyName("wid"); w.Write(wid);
			w.WritePropertyName("startNow"); w.Write(startNow);
		});
	}

	/// <summary>
	/// Writes the team, user, room and map fields shared by the three team-start requests; racing
	/// and workout append their own fields after these.
	/// </summary>
	void WriteTeamStart(JsonWriter w, uint teamId, uint uid, int rid, int map)
	{
		w.WritePropertyName("teamId"); w.Write((long)teamId);
		w.WritePropertyName("uid"); w.Write((long)uid);
		w.WritePropertyName("rid"); w.Write(rid);
		w.WritePropertyName("map"); w.Write(map);
	}

	public void PublishAchievenmentChange(string tid)
	{
		SendJsonMessage(Message.MSG_PUBLISH_ACHIEVENMENT_CHANGE, w => { w.WritePropertyName("tid"); w.Write(tid); });
	}

	public void PublishTutorialValue(int value)
	{
		SendJsonMessage(Message.MSG_PUBLISH_TUTORIAL_VALUE, w => { w.WritePropertyName("value"); w.Write(value); });
	}

	/// <summary>
	/// Moves the ride link to the server ip (the domain of one of the listed servers, on its port)
	/// and reconnects, then ok; fail when ip is none of them. originIp is the server the rider
	/// comes from (the caller keeps it in GameController.originalIp for the walk back).
	/// </summary>
	public void WalkToIp(string ip, string originIp, Util.NoneParamFunction ok, Util.NoneParamFunction fail = null)
	{
		// The target must match the domain of a server in the login state's list; otherwise only
		// fail runs, and the link is left as it was.
		ServerStatus server = GameStatusManager.Inst().GetReducer<LoginReducer>().GetCurrentStatus().serverList.Find(s => s.domain == ip);
		if (server == null)
		{
			if (fail != null)
			{
				fail();
			}
			return;
		}
		host = server.domain;
		enetClient.Config(server.domain, server.port);
		enetEstablish = true;
		enetClient.Connect(reconnectTracker.CreateConnectMsg ());
		// ok runs right after Connect is called, before any auth reply has arrived.
		ok();
	}

	void OnRecvConnection(int msgno, MemoryStream stream)
	{
		try
		{
		// A reply outside a reconnect attempt is ignored; this includes the one that follows the
		// connect in SendEnterRoom or WalkToIp, since those do not mark Reconnecting.
		if (reconnectTracker.Status != ConnectTracker.ConnectTrackerStatus.Reconnecting)
			return;

			reconnectTracker.Status = ConnectTracker.ConnectTrackerStatus.ReconnectFinish;


			// statusCode 200 marks the link as usable and connected. Any other code drops the link
			// without reset, so enetEstablish stays true and a later connection-out can retry.
			int msg = (int)JsonMapper.ToObject(Encoding.UTF8.GetString(stream.ToArray()))["statusCode"];
			if ( msg == 200)
			{
				reconnectTracker.Status = ConnectTracker.ConnectTrackerStatus.ReconnectAvailiable;
				isConnected = true;
			}
			else
			{
				DisConnect(false);
			}
		}
		catch(Exception e)
		{
			// A reply that fails to parse ends the attempt as ReconnectFinish, and the link stays
			// as it was.
			Debug.LogError(e);
			reconnectTracker.Status = ConnectTracker.ConnectTrackerStatus.ReconnectFinish;
		}
	}
	void OnRecvConnectionOut(int msgno, MemoryStream stream)
	{
		Debug.Log("Handle Connection out " + reconnectTracker.Status);
		isConnected = false;
		// Reconnects only for a link opened by room entry or WalkToIp; a link closed by DisConnect
		// with reset stays down.
		if (enetEstablish)
		{
			StartCoroutine(ConnectEnet());
		}
	}

	IEnumerator ConnectEnet()
	{
		// Waits until ten seconds have passed since the tracker's last Start. The first attempt
		// does not wait, because startTime is 0. Each attempt then sends a fresh auth message and
		// restarts the timer.
		yield return new WaitUntil(()=>{return reconnectTracker.HasTimeout();});
		enetClient.Connect(reconnectTracker.CreateConnectMsg ());
		reconnectTracker.Status = ConnectTracker.ConnectTrackerStatus.Reconnecting;
		reconnectTracker.Start();
	}

	public float GetRoundTripTime ()
	{
		var rtt = enetClient.GetRoundTripTime ();

		// A new receive stamp means the link is alive: it is recorded together with the current
		// server time, and the round-trip time is returned as is.
		if (enetClient.GetLastReceiveTime () != lastReceiveTime) {
			lastReceiveTime = enetClient.GetLastReceiveTime ();
			lastServerTime = GetServerTime (Time.fixedTime);
			return rtt;
		} else {
			// With no packet for more than 3000 ms of estimated server time, 999 is returned in
			// place of the round-trip time.
			if ((GetServerTime (Time.fixedTime) - lastServerTime) > 3000) {
				return 999;
			} else {
				return rtt;
			}
		}

	}
}
