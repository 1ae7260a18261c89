/*
 * Owns the home screen's page switching and startup loading. Start gets the HomePageReducer, shows
 * the home page, starts team and free-riding loads, requests the boot config if it is not yet
 * loaded, and shows or hides the tutorial. Update retries free-riding info and failed config loads
 * on 5-second timers. While the status is dirty, it shows the page named by displayPage and
 * toggles the activity and device panels. SendGetConfigRequest writes the boot config into shared
 * limits and membership tables and reports the outcome through SetLoadedConfigStatus.
 */
using System.Collections;
using ReduxStyleStatus;
using UnityEngine;
using UnityThreading;
using Utils;
using LitJson;
using SmartHTTP;

public class HomePageControlComponent : UIComponent
{
	HomePageReducer homePageReducer;
	/// <summary>
	/// Parallel arrays: pageNames[i] names pages[i], so pageNames must be at least as long as
	/// pages.
	/// </summary>
	public GameObject[] pages;
	public string[] pageNames;
	public GameObject homePage;
    public GameObject LeaveMessagePage;
	public FreeRidingPageComponent freeComponent;
    public SelectDevicePanel devicePanel;
	public TeamContainer teamContainer;
	/// <summary>
	/// Seconds since the last free-riding info request while the map is not initialised.
	/// </summary>
	float timer = 0;
	float configRetryTimer = 0;
	/// <summary>
	/// Armed when a config error is seen, so the request waits out the interval instead of being
	/// resent on every dirty frame.
	/// </summary>
	bool configRetryPending = false;
    public GameObject activityPanel;
	// Use this for initialization
	void Start ()
	{
		homePageReducer = GameStatusManager.Inst ().GetReducer<HomePageReducer> ();
		WatchForStatus (homePageReducer.GetCurrentStatus ());
        
        homePageReducer.ShowHomePage ();

		homePageReducer.SetLoadedTeamInfoStatus (false, false);
		freeComponent.InitFreeRidingInfo ();
		teamContainer.GetDataFromNet ();

		// A config already loaded on an earlier visit is not requested again.
		if (!homePageReducer.GetCurrentStatus().hasLoadedConfig) {
			SendGetConfigRequest ();
		}
		Debug.Log (NetworkController.manager.status);
		// Any status beyond TimeSynced is reset to TimeSynced on entering this screen.
		if (NetworkController.manager.status > ConnectionStatus.TimeSynced) {
			NetworkController.manager.status = ConnectionStatus.TimeSynced;
		}

		foreach (GameObject page in pages) {
			page.transform.localScale = Vector3.one;
		}

		// The tutorial is considered on first login or when tutorialPos is not 50, but it is shown
		// only on the first entry; firstComeIn is cleared below, so later entries hide it.
		if (GameController.manager.userInfo.isFirstLogin || (!GameController.manager.userInfo.isFirstLogin && GameController.manager.tutorialPos != 50)) {

			if (GameController.manager.firstComeIn) {
				StartCoroutine(ShowTutorial());
			} else {
				StartCoroutine(HideTutorial());
			}
		} else {
            StartCoroutine(HideTutorial());
		}

		GameController.manager.firstComeIn = false;

       
		
	}

	/// <summary>
	/// Waits three frames before deactivating the tutorial object.
	/// </summary>
	IEnumerator HideTutorial() {
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		TutorialControl.instance.gameObject.SetActive (false);
	}

	/// <summary>
	/// After 0.25 s, maps tutorialPos to a step: -1 and 10 give Enquire, 20 ClickANT, 30 ClickFTP
	/// and 40 ClickFreeRiding. Any other value leaves tutorial mode off. In tutorial mode, five
	/// UnityThreadHelper threads are created whose actions call FreeDevice for cadence, FEC, power,
	/// speed and heart.
	/// </summary>
	IEnumerator ShowTutorial() {
		yield return new WaitForSeconds (0.25f);

		bool inTutorialMode = true;
		switch (GameController.manager.tutorialPos) {
		case -1:
		case 10://Enquire
			TutorialControl.instance.ShowTutorialStep (TutorialID.Enquire);
			break;
		case 20:
			TutorialControl.instance.ShowTutorialStep (TutorialID.ClickANT);
			break;
		case 30:
        	TutorialControl.instance.ShowTutorialStep (TutorialID.ClickFTP);
			break;
		case 40://自由骑行
			TutorialControl.instance.ShowTutorialStep (TutorialID.ClickFreeRiding);
			break;
		default:
			inTutorialMode = false;
			break;
		}

		

		if (inTutorialMode) {
			TutorialControl.instance.gameObject.SetActive (true);

			UnityThreading.ActionThread threadCadence = UnityThreadHelper.CreateThread (() => {
            	GameController.manager.FreeDevice(ProvideStatus.ProvideCadence);
			});

			UnityThreading.ActionThread threadFEC = UnityThreadHelper.CreateThread (() => {
				GameController.manager.FreeDevice(ProvideStatus.ProvideFEC);
			});

			UnityThreading.ActionThread threadPower = UnityThreadHelper.CreateThread (() => {
				GameController.manager.FreeDevice(ProvideStatus.ProvidePower);
			});

			UnityThreading.ActionThread threadSpeed = UnityThreadHelper.CreateThread (() => {
				GameController.manager.FreeDevice(ProvideStatus.ProvideSpeed);
			});

			UnityThreading.ActionThread threadHeart = UnityThreadHelper.CreateThread (() => {
				GameController.manager.FreeDevice(ProvideStatus.ProvideHeart);
			});
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		var currentStatus = homePageReducer.GetCurrentStatus ();
        
		// Requests free-riding info again every 5 seconds until has_inited is set.
		if (!currentStatus.mapInfo.has_inited) {
			timer += Time.deltaTime;
			if (timer > 5f) {
				freeComponent.InitFreeRidingInfo ();
				timer = 0;
			}
		}
		// A failed config load is requested again after the same 5 second interval.
		if (configRetryPending) {
			configRetryTimer += Time.deltaTime;
			if (configRetryTimer > 5f) {
				configRetryPending = false;
				SendGetConfigRequest ();
			}
		}
		if (!isDirty) {
			return;
		} 
        activityPanel.SetActiveFast(currentStatus.showActivityAlert);

		// A team-info error resets its flags and refetches at once, unlike the delayed config
		// retry.
		if (currentStatus.fetchingTeamInfoError) {
			homePageReducer.SetLoadedTeamInfoStatus (false, false);
			teamContainer.GetDataFromNet ();
		}

		// Clearing the error flags stops this branch from firing on every dirty frame while the
		// retry is pending.
		if (currentStatus.fetchingConfigError) {
			homePageReducer.SetLoadedConfigStatus (false, false);
			configRetryTimer = 0;
			configRetryPending = true;
		}

		// Exactly one page, the one whose name equals displayPage, ends up active.
		for (int i = 0; i < pages.Length; i++) {
			if (pageNames [i] == currentStatus.displayPage) {
				pages [i].SetActiveFast (true);
			} else {
				pages [i].SetActiveFast (false);
			}
		}
        
        if (currentStatus.showDeviceSelect)
        {
            devicePanel.gameObject.SetActiveFast(true);
        }
        else
        {
            devicePanel.gameObject.SetActiveFast(false);
        }

	}


	/// <summary>
	/// Marks the config as neither loaded nor failed, then fetches the boot config. Any missing
	/// field or bad cast in the success handler is caught and reported as a failure, the same as an
	/// HTTP error, and Update then retries.
	/// </summary>
	void SendGetConfigRequest() {
		homePageReducer.SetLoadedConfigStatus (false, false);
        StartCoroutine (SmartHTTP.SmartHTTP.GET (NetworkController.manager.HttpReqUrl + "/api/v2/boot/config", GameController.manager.serverToken, (data) => {
			Debug.Log (data.ToJson ());
			try {
				// speedWkgLimit values are copied in order, so power_limit_stand must be at least
				// as long as the JSON list.
				int count = (int)data ["speedWkgLimit"].Count;
				for (int i = 0; i < count; i++) {
					Util.power_limit_stand [i] = (float)(double)data ["speedWkgLimit"] [i];
				}

				JsonData winData = data ["breakWind"];
				count = (int)winData.Count;
				// Exactly 15 breakWind values are read into winds_para.
				for (int i = 0; i < 15; i++) {
					Util.winds_para [i] = (float)(double)winData [i];
				}
				GameController.manager.SetWeightChangeLimit ((int)data ["limit"] ["weight"]);
				LimitChecker.setWKGLimit (data ["wkgLimit"]);

				JsonData vipLevels = data ["level"];
				count = (int)vipLevels.Count;
				// Example: end_EXP values 100 and 300 give experience_levels [0, 100, 300].
				GameController.manager.memberShipInfo.experience_levels.Clear ();
				GameController.manager.memberShipInfo.experience_levels.Add (0);
				for (int i = 0; i < count; i++) {
					GameController.manager.memberShipInfo.experience_levels.Add ((int)vipLevels [i] ["end_EXP"]);
				}


				JsonData vipData = data ["vip"];
				count = (int)vipData.Count;
				GameController.manager.memberShipInfo.vip_levels.Clear ();
				for (int i = 0; i < count; i++)
				{
					GameController.manager.memberShipInfo.vip_levels.Add ((int)vipData [i] ["vid"], new System.Collections.Generic.KeyValuePair<string, string> ((string)vipData [i] ["name"], (string)vipData [i] ["icon"]));
				}

				string traditionalStation = (string)data ["traditionalStation"];
				GameController.manager.bikeStationMan.ParseResource (traditionalStation);

				// The first three league rank entries are read as long and cast to uint.
				GameController.manager.leagueWinners [0] = (uint)(long)data ["league"] ["rank"] [0];
				GameController.manager.leagueWinners [1] = (uint)(long)data ["league"] ["rank"] [1];
				GameController.manager.leagueWinners [2] = (uint)(long)data ["league"] ["rank"] [2];

				// Missing track times fall back to 19:00–23:00 without failing the whole config.
				try {
					GameController.manager.circleTimeLimit [0] = (string)data ["track"] ["start_at"];
					GameController.manager.circleTimeLimit [1] = (string)data ["track"] ["end_at"];
				} catch (System.Exception) {
					GameController.manager.circleTimeLimit [0] = "19:00";
					GameController.manager.circleTimeLimit [1] = "23:00";
				}

				// Success is reported only after every field above has parsed.
				homePageReducer.SetLoadedConfigStatus (true, false);
			} catch (System.Exception e) {
				Debug.LogError (e);
				homePageReducer.SetLoadedConfigStatus (false, true);
			}


		}, (code) => {
			homePageReducer.SetLoadedConfigStatus (false, true);
		}, null));
	}
  


}
