/*
 * Shows one station row whose name comes from the station's localisation key. Its button makes the
 * station current through the bike station manager. The label reads Connected or Connect and is
 * set in SetContent, then refreshed every frame so a selection made in another row shows here too.
 */
using UnityEngine;
using UnityEngine.UI;
using I18NManagerNamespace;

public class SpeedLevelItem : MonoBehaviour {

	public Text nameText;

	public Button selectBtn;
	public Text selectBtnText;

	public SpeedDes speedDes;

	public TraditionalStation station;

	void Start () {
		selectBtn.onClick.AddListener (() => {
			// SetSelectStation is skipped when this station is already current, so repeat clicks
			// do nothing.
			if (GameController.manager.bikeStationMan.currentTraditionStation != station) {
				GameController.manager.bikeStationMan.SetSelectStation (station);
			}
		});
	}

	public void SetContent (TraditionalStation s) {
		station = s;
		nameText.GetComponent<I18NText> ().key = station.nameKey;
		if (GameController.manager.bikeStationMan.currentTraditionStation == station) {
			selectBtnText.text = I18N.manager.GetText ("Connected");
		} else {
			selectBtnText.text = I18N.manager.GetText ("Connect");
		}
	}

	void Update () {
		if (GameController.manager.bikeStationMan.currentTraditionStation == station) {
			selectBtnText.text = I18N.manager.GetText ("Connected");
		} else {
			selectBtnText.text = I18N.manager.GetText ("Connect");
		}
	}
}
