/*
 * Drives a device settings screen with connect and release buttons for five sensor types: FEC,
 * power, speed, heart and cadence. A connect click that DeviceButton allows stores the type on the
 * device-choice window, then opens that window and the device controller. A release click frees
 * the device on a worker thread and re-enables its button back on Unity's main thread. The buy
 * button draws two QR codes for shop links, chosen by the device type in the open choice window or
 * generic otherwise, and then shows the QR panel.
 */
using UnityEngine;
using UnityEngine.UI;
using SyvovioAPI;
using ZXing;
using ZXing.QrCode;
using ANT_Managed_Library;
using UnityThreading;


public class SettingDevice : MonoBehaviour {
	public static string DeviceSearchType;

	public SelectDeviceAlert deviceChooseWin;

	public SYVOVIO.DeviceController deviceControl;

	public Text traditionStationLevelText;

	public Image signalImage;

	public DeviceButton fecButton;
	public DeviceButton powerButton;
	public DeviceButton speedButton;
	public DeviceButton heartButton;
	public DeviceButton cadenceButton;

	public Button fecReleaseButton;
	public Button powerReleaseButton;
	public Button speedReleaseButton;
	public Button heartReleaseButton;
	public Button cadenceReleaseButton;

	public Button buyButton;

	public GameObject deviceBtnBG;
	public GameObject ercodeGo;
	public Image taobaoErImage;
	public Image youzanErImage;
	public Button erCloseBtn;

	void Start () {
		buyButton.onClick.AddListener (buyButtonOnClick);
		// Clicks are ignored while CanBeConnect returns false, so the choice dialog opens only for
		// a connectable type.
		fecButton.onClick.AddListener (() => {
			if (!fecButton.CanBeConnect()) {
				return;
			}
			DeviceClick (ProvideStatus.ProvideFEC);
		});
		fecReleaseButton.onClick.AddListener (() => {
			DeviceRelease (fecReleaseButton, ProvideStatus.ProvideFEC);
		});

		powerButton.onClick.AddListener (() => {
			if (!powerButton.CanBeConnect()) {
				return;
			}
			DeviceClick (ProvideStatus.ProvidePower);
		});
		powerReleaseButton.onClick.AddListener (() => {
			DeviceRelease (powerReleaseButton, ProvideStatus.ProvidePower);
		});

		speedButton.onClick.AddListener (() => {
			if (!speedButton.CanBeConnect()) {
				return;
			}
			DeviceClick (ProvideStatus.ProvideSpeed);
		});
		speedReleaseButton.onClick.AddListener (() => {
			DeviceRelease (speedReleaseButton, ProvideStatus.ProvideSpeed);
		});

		heartButton.onClick.AddListener (() => {
			if (!heartButton.CanBeConnect()) {
				return;
			}
			DeviceClick (ProvideStatus.ProvideHeart);
		});
		heartReleaseButton.onClick.AddListener (() => {
			DeviceRelease (heartReleaseButton, ProvideStatus.ProvideHeart);
		});

		cadenceButton.onClick.AddListener (() => {
			if (!cadenceButton.CanBeConnect()) {
				return;
			}
			DeviceClick (ProvideStatus.ProvideCadence);
		});
		cadenceReleaseButton.onClick.AddListener (() => {
			DeviceRelease (cadenceReleaseButton, ProvideStatus.ProvideCadence);
		});

		erCloseBtn.onClick.AddListener (() => {
			ercodeGo.gameObject.SetActive(false);
		});
	}

	void Update () {
		DeviceManager dm = BLEBridge.deviceMan;
	}

	public void showDeviceSelect () {
		deviceControl.gameObject.SetActive(true);
		deviceChooseWin.ShowDialog ();
	}

	/// <summary>
	/// targetProvide is set before the dialog opens, so the dialog and buyButtonOnClick both see
	/// the type that was clicked.
	/// </summary>
	void DeviceClick(ProvideStatus s) {
		deviceChooseWin.targetProvide = s;
		showDeviceSelect ();
	}

	/// <summary>
	/// The button stays disabled until FreeDevice returns, which blocks a second release of the
	/// same type while one runs. FreeDevice runs off the main thread, and re-enabling goes through
	/// the dispatcher because Unity UI objects are touched on the main thread.
	/// </summary>
	void DeviceRelease (Button btn, ProvideStatus s) {
		btn.interactable = false;
		UnityThreading.ActionThread thread = UnityThreadHelper.CreateThread (() => {
			GameController.manager.FreeDevice (s);
			UnityThreadHelper.Dispatcher.Dispatch (() => {
				btn.interactable = true;
			});
		}); 
	}

	public void buyButtonOnClick () {
		string urlYouZan = string.Empty;
		string urlTaobao = string.Empty;

		// Links are specific to a product only while the choice window is visible. A targetProvide
		// outside the five cases leaves both URLs empty, and they are still encoded.
		if (deviceChooseWin.gameObject.activeInHierarchy) {
			switch (deviceChooseWin.targetProvide) {
				case ProvideStatus.ProvideFEC:
					urlYouZan = "http://www.shop.example/jump.php?pl=youzan&to=trainer";
					urlTaobao = "http://www.shop.example/jump.php?pl=taobao&to=trainer";
					break;
				case ProvideStatus.ProvidePower:
					urlYouZan = "http://www.shop.example/jump.php?pl=youzan&to=power";
					urlTaobao = "http://www.shop.example/jump.php?pl=taobao&to=power";
					break;
				case ProvideStatus.ProvideSpeed:
					urlYouZan = "http://www.shop.example/jump.php?pl=youzan&to=speed";
					urlTaobao = "http://www.shop.example/jump.php?pl=taobao&to=speed";
					break;
				case ProvideStatus.ProvideHeart:
					urlYouZan = "http://www.shop.example/jump.php?pl=youzan&to=heart";
					urlTaobao = "http://www.shop.example/jump.php?pl=taobao&to=heart";
					break;
				case ProvideStatus.ProvideCadence:
					urlYouZan = "http://www.shop.example/jump.php?pl=youzan&to=cadence";
					urlTaobao = "http://www.shop.example/jump.php?pl=taobao&to=cadence";
					break;
			}
		} else {
			urlYouZan = "http://www.shop.example/jump.php?pl=youzan";
			urlTaobao = "http://www.shop.example/jump.php?pl=taobao";
		}
		
		SetErCode (urlYouZan, youzanErImage);
		SetErCode (urlTaobao, taobaoErImage);

		ercodeGo.SetActive (true);
	}

	/// <summary>
	/// Encodes url as a 256x256 QR code with low error correction and no margin, then shows it on
	/// img as a centred sprite. Any failure inside the try leaves img without a sprite instead of
	/// throwing.
	/// </summary>
	void SetErCode (string url, Image img) {
		int width = 256;
        try
		{
			BarcodeWriter _barCodeReader = new BarcodeWriter
                {
                    Format = BarcodeFormat.QR_CODE,
                    Options = new QrCodeEncodingOptions
                        {
                            Height = width, Width = width,
                            ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.L,
                            Margin = 0
                        }
                };

			Texture2D texture = new Texture2D(width, width, TextureFormat.ARGB32, false);
			Color32[] colors = _barCodeReader.Write(url);
			// SetPixels32 needs exactly width*width colours, 256*256 = 65536 here, so the writer's
			// Height and Width must stay equal to the texture size.
			texture.SetPixels32(colors);
			texture.Apply();
			Sprite sprite = Sprite.Create(texture, new Rect(0, 0, width, width), new Vector2(0.5f, 0.5f));
			img.sprite = sprite;

		}
		catch
		{
			img.sprite = null;
		}
	}

	public void backButtonOnClick () {
		this.gameObject.SetActive (false);
	}
}
