/*
 * Switches the riding screen between the real map and the riding scene. The button asks
 * BikeManager to switch, then updates its label key and flips inRealMap, which starts true.
 * OpenMap and CloseMap are a mirrored pair that show or hide the map camera, map redrawing and sky
 * domes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class RealMapMan : MonoBehaviour
{
	public Camera theCamera;
	public RealMapCtrl ctrl;
	public Button switchBtn;
	private I18NText swithBtnText;
	public bool inRealMap;
	public GameObject theSkyDome;

	public GameObject sceneSkyDome;

	void Start ()
	{
		swithBtnText = switchBtn.GetComponentInChildren<I18NText>();
		swithBtnText.key = "RidingScene";
		swithBtnText.Refresh();
		inRealMap = true;
		switchBtn.onClick.AddListener(
			delegate
			{
				// The label names the view the button will switch to.
				if(inRealMap)
				{
					BikeManager.manager.SwitchFromRealMap();
					swithBtnText.key = "SatScene";
				}
				else
				{
					BikeManager.manager.SwitchToRealMap();
					swithBtnText.key = "RidingScene";
				}
				swithBtnText.Refresh();

				inRealMap = !inRealMap;
			});
	}

	void Update () {
	
	}

	public void OpenMap()
	{
		theCamera.gameObject.SetActive(true);
		ctrl.map.allowRedraw = true;
		if(sceneSkyDome != null)
			sceneSkyDome.gameObject.SetActive(false);
		theSkyDome.gameObject.SetActive(true);
	}
	public void CloseMap()
	{
		theCamera.gameObject.SetActive(false);
		ctrl.map.allowRedraw = false;
		theSkyDome.gameObject.SetActive(false);
		if (sceneSkyDome != null)
			sceneSkyDome.gameObject.SetActive(true);
	}
}
