/*
 * Back button handling for the device screen. It hides the speed alert, hides the device alert
 * through HideDialog(true), deactivates this object, then shows the settings device button
 * background again.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace SYVOVIO
{
    public class DeviceController : MonoBehaviour
    {
    	public SelectDeviceAlert deviceAlert;
    	public SelectSpeedLevelAlert speedAlert;
    	public SettingDevice settingDevice;
    	public Button backButton;
    
    	// Use this for initialization
    	void Start()
    	{
    		backButton.onClick.AddListener(backButtonOnClick);
    	}
    
    	public void backButtonOnClick()
    	{
    		speedAlert.gameObject.SetActive(false);
    		deviceAlert.HideDialog(true);
    		gameObject.SetActive(false);
    
    		settingDevice.deviceBtnBG.gameObject.SetActiveFast(true);
    	}
    }
}
