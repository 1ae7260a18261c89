/*
 * Drives a verification dialog for the power channel of the BLE device manager. Every frame Update
 * checks that channel. A non-zero manufacturer ID that the UI controller accepts closes the dialog
 * with a pass alert. A rejected ID shows the limit text. An ID of zero counts as still searching,
 * which runs a 60-second countdown before offering the retry button. Retry and OnEnable both
 * restart the countdown, and the change-device button hands off to the pause menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class JHIdentify : MonoBehaviour {

	public Image topBg;
	public Text timeText;
	public Text mainText;
	public Button cancelBtn;
	public Button getBtn;
	public Button changeDeviceBtn;


	float timer = 60f;




	void OnEnable(){
		timer = 60f;
		mainText.text = I18N.manager.GetText ("DeviceLimit");
	}

	void Start(){
		cancelBtn.onClick.AddListener (delegate(){
			this.gameObject.SetActive(false);
		});
		getBtn.onClick.AddListener (delegate() {
			timer=60f;
			topBg.gameObject.SetActive(true);
		});

		changeDeviceBtn.onClick.AddListener (delegate() {
			if(UIGroup.instance != null)
			{
				UIGroup.instance.uiCrtl.ShowPauseMenuDevice();
				this.gameObject.SetActive(false);
			}
		});


	}

	void Update(){
		if (this.deviceAvailable (ProvideStatus.ProvidePower)) {

			Debug.Log("Top : "+ timer);

			if(UIGroup.instance != null)
			{
				if(UIGroup.instance.uiCrtl.manufacturerIDavailable(BLEBridge.deviceMan.GetChannel(ProvideStatus.ProvidePower).GetChannel().manufacturerID))
				{
					GameController.manager.ShowWarningAlert(I18N.manager.GetText("DevicePass"));
					this.gameObject.SetActive(false);
				}
				else
				{
					mainText.text = I18N.manager.GetText ("DeviceLimit");
					topBg.gameObject.SetActive(false);
					getBtn.gameObject.SetActive(false);
				}
			}
		} else if (this.deviceSearching (ProvideStatus.ProvidePower)) {
			// The countdown is clamped to exactly 0 below, so this equality holds once it runs
			// out. For example, 0.3 s left minus a 0.5 s frame gives -0.2, which is stored as 0.
			if (timer == 0f) {
				topBg.gameObject.SetActive(false);
				getBtn.gameObject.SetActive (true);
				mainText.text = "<color=#768EBC>"+I18N.manager.GetText ("ReGetDeviceInfo")+"</color>"+'\n'+I18N.manager.GetText ("DeviceLimit");
			} else {
				topBg.gameObject.SetActive(true);
				getBtn.gameObject.SetActive(false);
				timer -= Time.deltaTime;
				if(timer >= 0f){
					timeText.text = timer.ToString("0")+"s";
				}else{
					timer = 0f;
				}
			}
		} else {
			topBg.gameObject.SetActive(false);
			getBtn.gameObject.SetActive(false);
		}
	}


	/// <summary>
	/// A null channel makes both this and deviceSearching false, so Update hides the countdown and
	/// the retry button.
	/// </summary>
	private bool deviceAvailable(ProvideStatus status){
		if (BLEBridge.deviceMan.GetChannel (status) != null &&
			BLEBridge.deviceMan.GetChannel (status).GetChannel ().manufacturerID != 0) {
			return true;
		}else{
			return false;
		}
	}


	private bool deviceSearching(ProvideStatus status){
		if (BLEBridge.deviceMan.GetChannel (status) != null &&
			BLEBridge.deviceMan.GetChannel(status).GetChannel().manufacturerID == 0) {
			return true;
		} else {
			return false;
		}
	}
}
