/*
 * Shows the end-of-ride summary for a finished session and saves it to the server. SetContent
 * fills the texts and charts from a TrainingGoingMan, copies the session figures once into
 * histEntry, then calls SaveRecord. SaveRecord runs on a worker thread: it gets an upload token
 * through the main-thread dispatcher, uploads the file at man.fitPath in chunks, then starts
 * SavingToServer on the main thread. SavingToServer posts histEntry plus mode, map and device data
 * as JSON, adds the entry to local history and applies the returned experience. Failures go to
 * OnSaveRecordFailed, which offers a retry or a return to GameIndex.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.IO;
using System.Text;
using System.Threading;
using Qiniu.IO.Resumable;
using Qiniu.IO;
using SmartHTTP;
using LitJson;
using Utils;

public class TrainingSummary : MonoBehaviour
{
	public Text userNameText;
	public Text userTitleText;
	public Text completionText;
	public Text TimeText;
	public Text CalText;
	public Text IFText;
	public Text NPText;
	public Text TSSText;
	public Image vipIcon;
	public LevelStatusUI levelStatusUI;

	public ChartSetter powerChart;
	public ChartSetter cadenceChart;
	public ChartSetter heartChart;
	public ChartSetter powerTrendChart;

	public Button quitBtn;
	public GameObject realTimeChart;
	public Text power5sec;
	public Text power1min;
	public Text power5min;
	public Text power20min;

	public Button[] chartBtns;
	public GameObject[] charts;
	public Text[] btnTexts;

	/// <summary>
	/// Kept so the retry in OnSaveRecordFailed can call SaveRecord again with the same session.
	/// </summary>
	TrainingGoingMan curMan;

	/// <summary>
	/// Built once by SetContent; a later SetContent call keeps the first snapshot, and SaveRecord
	/// does nothing while this is null.
	/// </summary>
	HistoryEntry histEntry = null;

	/// <summary>
	/// Stays -1 until SetContent runs; in FTP test mode it is sent as nFTP and offered to the user
	/// as the new FTP.
	/// </summary>
	float manFTP = -1;

	public void OnEnable()
	{
		BikeManager.manager.uiCtrl.HideCanvasGroupForUI();
	}

	public void SetContent (TrainingGoingMan man) {
		curMan = man;

		manFTP = man.CalculatedFTP;

		completionText.text = man.completion.ToString ("0");

		// Casting to uint drops fractional seconds. Example: 3725 s gives hour 1, remainder 125,
		// minute 2, seconds 5, shown as "01:02:05".
		uint totDuration = (uint)(man.totalDuration);
		uint hour = totDuration / 3600;
		totDuration = totDuration % 3600;
		uint minute = totDuration / 60;
		totDuration = totDuration % 60;
		TimeText.text = hour.ToString ("00") + ":" + minute.ToString ("00") + ":" + totDuration.ToString("00");

		CalText.text = man.cal.ToString ("0.0");

		NPText.text = man.NP.ToString ("0");

		// A TSS of zero or below shows "--" instead of a number; IF below is handled the same way.
		if (man.TSS > 0) {
			TSSText.text = man.TSS.ToString ("0.0");
		} else {
			TSSText.text = "--";
		}

		if (man.IF > 0) {
			IFText.text = man.IF.ToString ("0.0");
		} else {
			IFText.text = "--";
		}

		powerChart.SetData3 (man.powerlst);
		// The last argument scales FTP to a hundredth, so an FTP of 250 is passed as 2.5.
		powerTrendChart.SetData2 (man.powerlst, man.workout, man.timelst, 4, GameController.manager.userInfo.FTP / 100.0f);
		cadenceChart.SetData3 (man.cadencelst);
		heartChart.SetData3 (man.heartlst);

		// Clearing first keeps repeated SetContent calls from stacking several quit handlers.
		quitBtn.onClick.RemoveAllListeners ();
		quitBtn.onClick.AddListener (() => {
			Destroy(TutorialControl.instance.gameObject);
			GameController.manager.roomMan.LeaveRoom ();
			SceneManager.LoadScene ("GameIndex");
		});
		// Quitting stays disabled until SavingToServer's success callback enables it.
		quitBtn.interactable = false;
		realTimeChart.SetActive (false);

		//create a histEntry here
		if (histEntry == null) {
			histEntry = new HistoryEntry ();

			histEntry.cal = man.cal;
			histEntry.workoutId = man.workout.id;
			histEntry.completion = man.completion;
			histEntry.NP = man.NP;
			histEntry.TSS = man.TSS;
			histEntry.IF = man.IF;
			histEntry.localfitName = man.fitPath;
			histEntry.classId = GameController.manager.trainingClsId;
			histEntry.date = System.DateTime.Now;
			histEntry.FTP = GameController.manager.userInfo.FTP;
			// Left empty here; SavingToServer sets it to the upload key before posting.
			histEntry.fitUrl = string.Empty; 

			histEntry.maxPower = BikeManager.manager.statsData.maxPower; 
			histEntry.avgPower1min = BikeManager.manager.statsData.avgPower1min;
			histEntry.avgPower20min = BikeManager.manager.statsData.avgPower20min;
			histEntry.avgPower5min = BikeManager.manager.statsData.avgPower5min;
			histEntry.avgPower5sec = BikeManager.manager.statsData.avgPower5sec;
			histEntry.weight = BikeManager.manager.GetPlayer ().userInfo.weight;
			histEntry.height = BikeManager.manager.GetPlayer ().userInfo.height;
			histEntry.FTHR = 0.0f;
			histEntry.MHR = 0.0f;
			histEntry.elevation = BikeManager.manager.statsData.totalElevation;
			histEntry.totalDistance = BikeManager.manager.statsData.AccumulateDistance;

			histEntry.time = BikeManager.manager.statsData.ridingTime;
			histEntry.startRidingTime = man.startRidingTime;
		}

		// Each peak-power field shows "--" unless its statistic is above zero.
		power5sec.text = "--";
		power1min.text = "--";
		power5min.text = "--";
		power20min.text = "--";

		if (BikeManager.manager.statsData.avgPower5sec > 0) {
			power5sec.text = BikeManager.manager.statsData.avgPower5sec.ToString ("0");
		} 

		if (BikeManager.manager.statsData.avgPower1min > 0) {
			power1min.text = BikeManager.manager.statsData.avgPower1min.ToString ("0");
		} 

		if (BikeManager.manager.statsData.avgPower5min > 0) {
			power5min.text = BikeManager.manager.statsData.avgPower5min.ToString ("0");
		} 

		if (BikeManager.manager.statsData.avgPower20min > 0) {
			power20min.text = BikeManager.manager.statsData.avgPower20min.ToString ("0");
		} 

		userNameText.text = GameController.manager.userInfo.nickname;
		userTitleText.text = GameController.manager.userInfo.achievementInfo.name;

		// Resets the level bar with no gain; the real gain is applied after the server replies.
		levelStatusUI.setExp (0, false, 0);

		// A vid of zero or less hides the icon. Otherwise the membership icon is looked up, and
		// any exception still shows the icon, but with no sprite.
		if (GameController.manager.memberShipInfo.vid <= 0) {
			vipIcon.gameObject.SetActiveFast (false);
		} else {
			
			try {
				EquipResource res = GameController.manager.equipMan.GetResourceByIdDirect (GameController.manager.memberShipInfo.icon);
				EquipMan.MakeSureResourceExist(res);

				vipIcon.sprite = res.theIcon;
				vipIcon.gameObject.SetActiveFast (true);
			} catch {
				vipIcon.sprite = null;
				vipIcon.gameObject.SetActive (true);
			}
		}

		// The upload starts as soon as the summary is filled.
		SaveRecord (man);
	}

	void SaveRecord(TrainingGoingMan man)
	{
		if (histEntry == null) {
			return;
		}

		quitBtn.interactable = false;
		// The loading overlay is hidden again by either the success callback or
		// OnSaveRecordFailed.
		GameController.manager.loadingUI.ShowWithText("");

		// FileInfo and the synchronous PutFile run on this worker thread; anything that needs the
		// Unity main thread, such as StartCoroutine, goes through UnityThreadHelper.Dispatcher.
		UnityThreadHelper.CreateThread (() => {
			try {
				// Example: a fitPath ending in "ride.fit" gives the key "Workouts_ride.fit".
				string keyName= "Workouts_" + Path.GetFileName(man.fitPath);

				string upToken = string.Empty;

				long fileSize = (new FileInfo(man.fitPath)).Length;

				StringBuilder sb = new StringBuilder ();
				JsonWriter writer = new JsonWriter (sb);
				writer.WriteObjectStart ();
				writer.WritePropertyName ("key");
				writer.Write (keyName);
				writer.WritePropertyName ("size");
				writer.Write (fileSize);
				writer.WritePropertyName ("code");
				// The code field is an MD5 of the key wrapped in a fixed prefix and suffix.
				writer.Write (NetworkController.manager.Md5Sum ("SALT_PREFIX." + keyName + ".SALT_SUFFIX"));
				writer.WriteObjectEnd ();

				byte[] postBytes = Encoding.UTF8.GetBytes (sb.ToString());

				// The lambda runs on the main thread and returns the event; t.Wait blocks this
				// worker until it is returned, then WaitOne waits up to 5000 ms for either HTTP
				// callback to set it.
				var t = UnityThreadHelper.Dispatcher.Dispatch(() => {
					ManualResetEvent tokenEvent = new ManualResetEvent(false);

					StartCoroutine (SmartHTTP.SmartHTTP.POST (
						NetworkController.manager.HttpReqUrl + "/api/v2/stuffs/record/uptoken",
						GameController.manager.serverToken,
						postBytes,
						(JsonData data) => {
							// The finally block sets the event even if casting the response to
							// string throws.
							try {
								upToken = (string)data;
							} finally {
								tokenEvent.Set ();
							}
						},
						(long code) =>{
							tokenEvent.Set ();
						},
						null));

					return tokenEvent;
				});

				var tokenWait = t.Wait();
				tokenWait.WaitOne (5000);

				// An empty token here means a timeout, an HTTP error or a failed cast; the throw
				// sends control to the catch below.
				if (upToken == string.Empty) {
					throw new Exception("Get Up token Failed.. yeah,baby");
				}

				// Chunk size is 1024*4*1024 = 4,194,304 bytes.
				Settings setting = new Settings (
                    1024 * 4 * 1024, 
                    3
                );
				ResumablePutExtra extra = new ResumablePutExtra ();
                ResumablePut pp = new ResumablePut (setting, extra);
				Qiniu.RPC.CallRet ret = pp.PutFile (upToken, man.fitPath, keyName);
				if (!ret.OK) {
					throw new Exception("Upload to Qiniu Error!!!!.....WKOUT....");
				}

				// Back on the main thread, because StartCoroutine must be called there.
				UnityThreadHelper.Dispatcher.Dispatch (() => {
					Debug.Log("upload workout file success ... Thanks.." + keyName);
					StartCoroutine(SavingToServer(keyName));
				});
			}  catch (Exception ex) {
                // Any failure above, whether a missing file, no token or a failed upload, ends
                // here and reaches OnSaveRecordFailed on the main thread.
                UnityThreadHelper.Dispatcher.Dispatch(() => {
					Debug.Log("upload workout file FAILED ... OOPs.." + ex.ToString());
					OnSaveRecordFailed ();
				});
			}
		});
	}

	/// <summary>
	/// Retry runs the whole SaveRecord again, including a new token request. Cancel leaves the room
	/// and loads GameIndex without saving the record.
	/// </summary>
	public void OnSaveRecordFailed()
	{
		GameController.manager.infoConfirmAlert.ShowWithText (
			I18N.manager.GetText("ShouldResetRecord"),
			() => {
				SaveRecord(curMan);
			},
			() => {
				//exit from here...
				GameController.manager.roomMan.LeaveRoom ();
				SceneManager.LoadScene ("GameIndex");
			},
			I18N.manager.GetText("OK"),
			I18N.manager.GetText("Cancel")
		);

		// The overlay is hidden and quitting stays disabled, so the user must choose in the alert.
		quitBtn.interactable = false;
		GameController.manager.loadingUI.Hide();
	}

	IEnumerator SavingToServer(string qiniuKey)
	{
		string url = NetworkController.manager.HttpReqUrl + "/api/v2/workout/record";

		if (histEntry != null) {
			// req refers to the same object as histEntry, so setting fitUrl also changes the entry
			// later added to history.
			HistoryEntry req = histEntry;
			req.fitUrl = qiniuKey;
			StringBuilder sb = new StringBuilder ();
			JsonWriter writer = new JsonWriter (sb);
			writer.WriteObjectStart ();
			writer.WritePropertyName ("wid");
			writer.Write (req.workoutId);

			writer.WritePropertyName ("cid");
			writer.Write (req.classId);

			writer.WritePropertyName ("date"); 
			// startRidingTime is milliseconds since the Unix epoch in UTC, turned into a local
			// date. A value of 0 gives 1970-01-01 UTC, shown in local time.
			System.DateTime tmpDT = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
			tmpDT = tmpDT.AddMilliseconds (req.startRidingTime).ToLocalTime();
			writer.Write (tmpDT.ToString("yyyy-MM-dd"));
			writer.WritePropertyName ("startRidingTime");
			writer.Write (req.startRidingTime);

			writer.WritePropertyName ("completion");
			writer.Write (req.completion);

			writer.WritePropertyName ("NP");
			writer.Write (req.NP);

			writer.WritePropertyName ("TSS");
			writer.Write (req.TSS);

			writer.WritePropertyName ("IF");
			writer.Write (req.IF);

			writer.WritePropertyName ("time");
			writer.Write (req.time);

			writer.WritePropertyName ("cal");
			writer.Write (req.cal);

			writer.WritePropertyName ("fitUrl");
			writer.Write (req.fitUrl);

			writer.WritePropertyName ("FTP");
			writer.Write (req.FTP);

			writer.WritePropertyName ("maxPower");
			writer.Write (req.maxPower);

			writer.WritePropertyName ("avgPower1min");
			writer.Write (req.avgPower1min);

			writer.WritePropertyName ("avgPower20min");
			writer.Write (req.avgPower20min);

			writer.WritePropertyName ("avgPower5min");
			writer.Write (req.avgPower5min);

			writer.WritePropertyName ("avgPower5sec");
			writer.Write (req.avgPower5sec);

			writer.WritePropertyName ("weight");
			writer.Write (req.weight);

			writer.WritePropertyName ("height");
			writer.Write (req.height);

			writer.WritePropertyName ("FTHR");
			writer.Write (req.FTHR);

			writer.WritePropertyName ("FTHR");
			writer.Write (req.FTHR);

			writer.WritePropertyName ("totalDistance");
			writer.Write (req.totalDistance);

			writer.WritePropertyName ("elevation");
			writer.Write (req.elevation);

			writer.WritePropertyName ("startDistance");
			writer.Write (GameController.manager.startDistance);

			// The map is sent as 0 when no room info is selected.
			var m_info = GameController.manager.roomMan.selectedInfo;

			writer.WritePropertyName ("map");
			if (m_info == null) {
				writer.Write (0);
			} else {
				writer.Write (m_info.id);
			}

			// The first matching mode wins, so the order matters: FTP test 8 (also adds nFTP),
			// observe 7, team racing 5, racing 6, in a team 4 when training or 2 otherwise,
			// training 3, and 1 for anything else. If both team racing and racing are set, the
			// result is 5.
			writer.WritePropertyName ("type");
			if (GameController.manager.inFTPTestMode) {
				writer.Write (8);
				writer.WritePropertyName ("nFTP");
				writer.Write (manFTP);
			} else if (GameController.manager.isInObserveMode) {
				writer.Write (7);
			} else if (GameController.manager.isTeamRacing) {
				writer.Write (5);
			} else if (GameController.manager.isInRacingMode) {
				writer.Write (6);
			} else if (GameController.manager.teamMan.currentTeam != null) {
				if (GameController.manager.inTrainingMode) {
					writer.Write (4);
				} else {
					writer.Write (2);
				}
			} else if (GameController.manager.inTrainingMode) {
				writer.Write (3);
			} else {
				writer.Write (1);
			}

			// The power channel is preferred and the speed channel is the fallback; if neither
			// exists, deviceInfo is written as an empty object.
			DeviceWrapper dw = BLEBridge.deviceMan.GetChannel (ProvideStatus.ProvidePower);
			if (dw == null) {
				dw = BLEBridge.deviceMan.GetChannel (ProvideStatus.ProvideSpeed);	
			}

			writer.WritePropertyName ("deviceInfo");
			writer.WriteObjectStart ();
			if (dw != null) {
				writer.WritePropertyName ("deviceNumber");
				writer.Write ((int)dw.deviceNum);
				writer.WritePropertyName ("deviceType");
				writer.Write ((int)dw.GetChannel ().DeviceTypeID);
				writer.WritePropertyName ("transmitType");
				writer.Write ((int)(dw.transmitType));
				writer.WritePropertyName ("manufacturerID");
				writer.Write ((int)(dw.GetChannel ().manufacturerID));
			}
			writer.WriteObjectEnd ();

			writer.WriteObjectEnd ();

			byte[] postBytes = Encoding.UTF8.GetBytes (sb.ToString());

			yield return StartCoroutine(SmartHTTP.SmartHTTP.POST(
				url,
				GameController.manager.serverToken,
				postBytes,
				(JsonData data) => {
					GameController.manager.loadingUI.Hide();
					GameController.manager.trainingMan.AddOneHistory(histEntry);

					// In FTP test mode the user is asked to adopt manFTP. Accepting stores it only
					// when it is positive; declining calls TrainModeToNormalMode.
					if (GameController.manager.inFTPTestMode) {
						//询问是否需要更新FTP
						GameController.manager.infoConfirmAlert.ShowWithText (
							I18N.manager.GetText ("UpdateFTPDesc00") + manFTP.ToString ("0") + I18N.manager.GetText ("UpdateFTPDesc01"),
							() => {
								if(manFTP > 0){
									GameController.manager.userInfo.FTP = manFTP;
								}
							},
							() => {
								BikeManager.manager.TrainModeToNormalMode();
							},
							I18N.manager.GetText("UpdateUpdate"),
							I18N.manager.GetText("NoUpdateUpdate")
						);
					}

					//update experience info
					BikeManager.manager.deltaExp = (int)data ["experience"]["rise"];

					// experience.rise is the gain, experience.all the new total, and
					// experience.code is passed to setExp as the level-up value.
					GameController.manager.memberShipInfo.experience = (int)data ["experience"]["all"];
					int newLevelImproved = (int)data ["experience"]["code"];
					levelStatusUI.setExp (BikeManager.manager.deltaExp, true, newLevelImproved);

					// This is the only place that enables quitting.
					quitBtn.interactable = true;
				},
				(long code) =>{
					// An HTTP error here leads to the same retry or leave prompt as a failed
					// upload.
					GameController.manager.loadingUI.Hide();
					OnSaveRecordFailed();
				},
				null)
			);
		}
	}

	// Use this for initialization
	void Start () {
		for (int i = 0; i < chartBtns.Length; ++i) {
			// The copy gives each listener its own index; capturing i itself would give every
			// button the loop's final value.
			int temp = i;
			chartBtns [i].onClick.AddListener (() => {
				showChart (temp);
			});
		}
	}

	void showChart(int idx)
	{
		// Indexes btnTexts alongside charts. Only the chart at idx is shown and highlighted; an
		// idx outside the range hides every chart.
		for (int i = 0; i < charts.Length; ++i) {
			if (idx == i) {
				charts [i].SetActive (true);
				btnTexts [i].color = Util.actYellowColor;
			} else {
				charts [i].SetActive (false);
				btnTexts [i].color = Util.inactGrayColor;
			}
		}
	}

	// Update is called once per frame
	void Update () {
	
	}
}
