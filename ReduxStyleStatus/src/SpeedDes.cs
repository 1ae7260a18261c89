/*
 * Rebuilds the level list for one station category, clearing old rows and creating a
 * SpeedLevelItem for each station stored under that category name in allStations.
 */
using UnityEngine;

public class SpeedDes : MonoBehaviour {

	public SpeedLevelItem[] levelArr;

	public GameObject content;

	public SpeedLevelItem speedLevelItem;

	public SelectSpeedLevelAlert levelAlert;

	public void Show (string tn) {
		var arr = GameController.manager.bikeStationMan.allStations [tn];
		// Destroy takes effect at the end of the frame, so childCount stays stable while this loop
		// runs.
		for (int i = 0; i < content.transform.childCount; i++) {
			var childGo = content.transform.GetChild (i).gameObject;
			Destroy (childGo);
		}
		int len = arr.Count;
		levelArr = new SpeedLevelItem[len];
		for (int i = 0; i < len; i++) {
			var sli = Instantiate (speedLevelItem);
			sli.SetContent (arr [i]);
			levelArr [i] = sli;
			sli.transform.SetParent (content.transform);
			sli.transform.localPosition = Vector3.zero;
			sli.transform.localScale = Vector3.one;
			sli.speedDes = this;
		}
	}
}
