/*
 * Clicking subscribeBtn activates GameController's subscribe UI object and sets GameUIControl's
 * showSubscribeUI flag to true; the listener is attached once, in Start.
 */
using UnityEngine;
using Utils;
using UnityEngine.SceneManagement;

using Utils.Models;

using LitJson;
using MqttModel;
using LiteNetLib.Utils;
using UnityEngine.UI;
using BikeSimulator;

public class SubscribeTipUI : MonoBehaviour {

	public Button subscribeBtn;
	// Use this for initialization
	void Start () {
		subscribeBtn.onClick.AddListener(()=>{
			GameController.manager.subscribeUI.gameObject.SetActive(true);
			GameUIControl.instance.showSubscribeUI = true;
		});
	}
	

}
