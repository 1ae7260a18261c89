/*
 * Builds a popup that lists station categories from the bike station manager as SpeedTypeItem
 * tiles, picks one as selected and has SpeedDes show its levels. The header icon and label depend
 * on the status field, so status must be set before Start runs. Each tile gets references back to
 * this alert and to SpeedDes, which is how tile clicks change the selection. Update keeps the
 * advised-level text in step with the current station, and closing hides both this popup and the
 * device controller.
 */
using System.Collections.Generic;
using I18NManagerNamespace;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class SelectSpeedLevelAlert : MonoBehaviour {
	public SpeedTypeItem selected;
	public Text gearText;
	public SpeedTypeItem speedTypeItem;
	public SpeedDes speedDes;
	public GameObject content;
	public Button noFindButton;
	public SYVOVIO.DeviceController deviceControl;
	public ProvideStatus status;
	public Text deviceText;
	public Image[] deviceImageArr;
	List<string> lists = new List<string>();

	void Start () {
		for (int i = 0; i < deviceImageArr.Length; i++) {
			deviceImageArr[i].gameObject.SetActive(false);
		}
		

		// Index map for deviceImageArr: 0 FEC, 1 power, 2 speed, 3 heart, 4 cadence, so cadence
		// needs at least five images; any other status leaves every icon hidden and the label
		// unchanged.
		switch (status) {
		case ProvideStatus.ProvideCadence:
			deviceImageArr[4].gameObject.SetActive(true);
			deviceText.text = I18N.manager.GetText("CadenceDevice");
			break;
		case ProvideStatus.ProvideHeart:
			deviceImageArr[3].gameObject.SetActive(true);
			deviceText.text = I18N.manager.GetText("HeartRateDevice");
			break;
		case ProvideStatus.ProvideSpeed:
			deviceImageArr[2].gameObject.SetActive(true);
			deviceText.text = I18N.manager.GetText("SpeedSensor");
			break;
		case ProvideStatus.ProvidePower:
			deviceImageArr[1].gameObject.SetActive(true);
			deviceText.text = I18N.manager.GetText("PowerDevice");
			break;
		case ProvideStatus.ProvideFEC:
			deviceImageArr[0].gameObject.SetActive(true);
			deviceText.text = I18N.manager.GetText("FECEquipment");
			break;
		}
		
		lists = GameController.manager.bikeStationMan.allStations.Keys.ToList ();
		for (int i = 0; i < lists.Count; i++) {
			var sti = Instantiate (speedTypeItem);
			sti.SetName (lists [i]);
			sti.transform.SetParent (content.transform);
			sti.transform.localPosition = Vector3.zero;
			sti.transform.localScale = Vector3.one;
			sti.speedDes = speedDes;
			sti.selectSpeedLevelAlert = this;
			// With no current station the first category is selected. Otherwise the category
			// matching the current station's _catName is selected, and if none matches, nothing is
			// selected.
			if (GameController.manager.bikeStationMan.currentTraditionStation == null && i == 0) {
				selected = sti;
				speedDes.Show (lists [i]);
			}
			if (GameController.manager.bikeStationMan.currentTraditionStation != null &&
				lists [i] == GameController.manager.bikeStationMan.currentTraditionStation._catName) {
				selected = sti;
				speedDes.Show (lists [i]);
			}
		}
		noFindButton.onClick.AddListener (noFindButtonOnClick);
	}

	void Update () {
		if (GameController.manager.bikeStationMan.currentTraditionStation != null) {
			// A level of 0 or below clears the hint. When no station is current, the text keeps
			// whatever it last showed.
			if (GameController.manager.bikeStationMan.currentTraditionStation.level > 0) {
				gearText.text = "(" + I18N.manager.GetText ("AdviseStationLevel") + GameController.manager.bikeStationMan.currentTraditionStation.level.ToString () + ")";
			} else {
				gearText.text = string.Empty;
			}
		}
	}

	/// <summary>
	/// The device controller is hidden too, matching SettingDevice.showDeviceSelect, which
	/// activates it alongside the selection dialog.
	/// </summary>
	public void closeButtonOnClick () {
		gameObject.SetActive (false);
		deviceControl.gameObject.SetActive (false);
	}

	public void noFindButtonOnClick () {
		GameController.manager.ShowSpeedDevicePop ();
	}
}
