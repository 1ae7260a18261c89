/*
 * Polls the FEC and power channels every five seconds and, for devices with manufacturer ID 107,
 * asks the server once per hardware, model and software version whether an update exists. A
 * successful reply marks that version true in upgradeMatrix and sets shouldPopUI. On the next pass
 * the loop fills one item row per matching device and shows the inner panel. The confirm button,
 * wired in Start, hides the panel again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using LitJson;
using Utils;

public class DeviceUpgradePropmt : MonoBehaviour {

	public Button confirm;

	public GameObject inner;
	public GameObject[] items;
	bool shouldPopUI = false;

	/// <summary>
	/// Keyed "hdVersion-modelNumber-softVersion". False means a request was sent with no success
	/// reply yet; true means the success callback ran.
	/// </summary>
	Dictionary<string,bool> upgradeMatrix = new Dictionary<string, bool> ();

	IEnumerator CheckDevice(){
		while (true) {
			if (shouldPopUI == true) {
				List<DeviceWrapper> needRecords = new List<DeviceWrapper> ();
				DeviceWrapper checkFEC = BLEBridge.deviceMan.GetChannel (ProvideStatus.ProvideFEC);
				DeviceWrapper checkPower = BLEBridge.deviceMan.GetChannel (ProvideStatus.ProvidePower);
				if (checkFEC != null && checkFEC.GetChannel().manufacturerID == 107) {
					ANTPlusChannel devInfo = checkFEC.GetChannel();
					string key = devInfo.hdVersion + "-" + devInfo.modelNumber + "-" + devInfo.softVersion;
					if (upgradeMatrix.ContainsKey(key) && upgradeMatrix[key] == true) {
						needRecords.Add (checkFEC);
					}
				}

				// The reference comparison skips the power channel when the same wrapper already
				// provides FEC, so one device is never listed twice.
				if (checkPower != null && (object)checkPower != (object)checkFEC && checkPower.GetChannel().manufacturerID == 107) {
					ANTPlusChannel devInfo = checkPower.GetChannel();
					string key = devInfo.hdVersion + "-" + devInfo.modelNumber + "-" + devInfo.softVersion;
					if (upgradeMatrix.ContainsKey(key) && upgradeMatrix[key] == true) {
						needRecords.Add (checkPower);
					}
				}
				// Rows are filled in list order, so items needs at least as many entries as
				// needRecords, which is two at most. Text[0] gets the type name and Text[2] gets
				// "deviceNum-transmitType"; Text[1] is left alone.
				for (int i = 0; i < needRecords.Count; i++) {
					DeviceWrapper wrapper = needRecords [i];
					Text[] fields = items [i].GetComponentsInChildren<Text> ();
					fields [0].text = GameController.manager.GetTypeName (wrapper.type) + ":";
					fields [2].text = wrapper.deviceNum + "-" + wrapper.transmitType;
					items [i].gameObject.SetActiveFast (true);
				}

				for (int i = needRecords.Count; i < items.Length; i++) {
					items [i].gameObject.SetActiveFast (false);
				}

				inner.SetActiveFast (true);
				shouldPopUI = false;
			}
			// The popup check above runs before this request step. A reply arriving during the
			// wait is therefore shown on the following pass, up to five seconds later.
			DeviceWrapper checkFEC2 = BLEBridge.deviceMan.GetChannel (ProvideStatus.ProvideFEC);
			if (checkFEC2 != null && checkFEC2.GetChannel().manufacturerID == 107) {
				ANTPlusChannel devInfo = checkFEC2.GetChannel();
				string key = devInfo.hdVersion + "-" + devInfo.modelNumber + "-" + devInfo.softVersion;
				if (!upgradeMatrix.ContainsKey(key)) {
					// Storing false before the request means each key is requested only once. The
					// failure delegate is empty, so a failed key stays false and is never asked
					// again.
					upgradeMatrix[key] = false;
					string reqUrl = NetworkController.manager.HttpReqUrl + "/api/v1/fireware?mdl=" + devInfo.modelNumber + "&hd=" + devInfo.hdVersion + "&sw=" + System.Uri.EscapeUriString(devInfo.softVersion);
					StartCoroutine (SmartHTTP.SmartHTTP.GET (reqUrl, string.Empty, (JsonData data) => {
						upgradeMatrix[key] = true;
						shouldPopUI = true;
					}, delegate(long obj) {
					}, null));
				}
			}

			DeviceWrapper checkPower2 = BLEBridge.deviceMan.GetChannel (ProvideStatus.ProvidePower);
			if (checkPower2 != null && checkPower2.GetChannel().manufacturerID == 107) {
				ANTPlusChannel devInfo = checkPower2.GetChannel();
				string key = devInfo.hdVersion + "-" + devInfo.modelNumber + "-" + devInfo.softVersion;
				if (!upgradeMatrix.ContainsKey(key)) {
					upgradeMatrix[key] = false;
					string reqUrl = NetworkController.manager.HttpReqUrl + "/api/v1/fireware?mdl=" + devInfo.modelNumber + "&hd=" + devInfo.hdVersion + "&sw=" + System.Uri.EscapeUriString(devInfo.softVersion);
					StartCoroutine (SmartHTTP.SmartHTTP.GET (reqUrl, string.Empty, (JsonData data) => {
						upgradeMatrix[key] = true;
						shouldPopUI = true;
					}, delegate(long obj) {
					}, null));
				}
			}
			yield return new WaitForSeconds(5);
		}
	}

	// Use this for initialization
	void Start () {
		StartCoroutine (CheckDevice ());
		confirm.onClick.AddListener (delegate() {
			inner.SetActive(false);
		});
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
