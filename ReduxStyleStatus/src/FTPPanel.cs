/*
 * Lets the user view and set their FTP: button labels and warning dots reflect
 * GameController.manager.userInfo.FTP, any FTP button opens a panel for typing a whole number, and
 * a test button starts an FTP test workout in the first room. Start wires every listener once. The
 * input's value-changed handler validates and clamps the text, and it is the only place that
 * enables the confirm button; OnEnable, close, confirm and test all turn it back off. A confirmed
 * value is written to the shared user info, and the labels and dots are redrawn.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Utils;

public class FTPPanel : MonoBehaviour {

	[Header("FTP")]
	public Button[] ftpButtons;
	public Text[] ftpButtonTexts;
	public Image[] dots;
	public GameObject ftpPanel;
	public Button ftpConfirmButton;
	public Button ftpTestButton;
	public Button ftpCloseButton;
	public InputField ftpInput;
	public CanvasGroup cg;

	void OnEnable()
	{
		// Starts disabled each time the panel is enabled, so confirming needs fresh input that
		// passes the value-changed check.
		ftpConfirmButton.interactable = false;
	}

	// Use this for initialization
	void Start () {
		// FTP
		foreach (Text btnText in ftpButtonTexts) {
			// Button labels show the user info's FTP rounded to a whole number, e.g. 212.6
			// shows as "FTP  213".
			btnText.text = "FTP  " + GameController.manager.userInfo.FTP.ToString("0");
		}
		foreach (Button ftpButton in ftpButtons) {
			// Each FTP button only shows the panel through its canvas group; the input listeners
			// below do the rest.
			ftpButton.onClick.AddListener(delegate() {Util.SetCanvasGroupState(true, cg);});
		}
		foreach (Image dot in dots) {
			// The dots appear only while the user info FTP, the value shown, is below 0.01.
			if (GameController.manager.userInfo.FTP < 0.01f) {
				dot.gameObject.SetActiveFast(true);
			} else {
				dot.gameObject.SetActiveFast(false);
			}
		}
		ftpCloseButton.onClick.AddListener(delegate() {
			ftpInput.text = string.Empty;
			Util.SetCanvasGroupState(false, cg);
			ftpConfirmButton.interactable = false;
		});
		ftpConfirmButton.onClick.AddListener (delegate {
			int ftpFromInput = -1;
			try
			{
				// int.Parse throws on empty, non-numeric or out-of-range text, and the catch then
				// disables confirm and leaves the stored FTP unchanged. A zero or negative number
				// is replaced by 150.
				ftpFromInput = int.Parse(ftpInput.text);
                if (ftpFromInput <= 0)
                {
                    ftpFromInput = 150;
                }
                ftpInput.text = "150";
			}
			catch
			{
				ftpConfirmButton.interactable = false;
				return;
			}
			// Only whole numbers reach userInfo.FTP, so the "0" format in the labels shows it
			// exactly, e.g. 230 shows as "FTP  230".
			float ftp = (float)ftpFromInput;
			GameController.manager.userInfo.FTP = ftp;
			Util.SetCanvasGroupState(false, cg);
			ftpConfirmButton.interactable = false;
			foreach (Text btnText in ftpButtonTexts) {
				btnText.text = "FTP  " + GameController.manager.userInfo.FTP.ToString ("0");
			}
			foreach (Image dot in dots) {
				if (GameController.manager.userInfo.FTP < 0.01f) {
					dot.gameObject.SetActiveFast(true);
				} else {
					dot.gameObject.SetActiveFast(false);
				}
			}
			ftpInput.text = string.Empty;
		});
		ftpTestButton.onClick.AddListener (delegate () {
			DeviceWrapper powerDevice = BLEBridge.deviceMan.GetChannel(ProvideStatus.ProvidePower);
			// The test needs a power channel whose signal is OK; without one an alert is shown and
			// the panel stays open.
			if(powerDevice == null || !powerDevice.sigOk)
			{
				GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("ConnectYourPowerDeviceFirst"));
				return;
			}

			Util.SetCanvasGroupState(false, cg);
			ftpConfirmButton.interactable = false;
			// The test uses the first room in the room list, entered as a Workout match. The scene
			// loads only after both the room entry and the FTP workout lookup call back.
			MapRoom nowRoom = GameController.manager.roomMan.rooms[0];
			NetworkController.manager.SendEnterRoom(MatchType.Workout, (uint)nowRoom.info.id, 0, true, nowRoom.id, delegate() {
				GameController.manager.roomMan.SetSelectedRoom(nowRoom.info.id, nowRoom.id, nowRoom.type, nowRoom.rstart, 
					nowRoom.distance, 0, false, 0, false);
                // 训练
                GameController.manager.MakeSureWorkoutExist(GameController.manager.FTPWid, delegate (Workout w)
                {
                    GameController.manager.trainingMan.selectedWorkout = w;
                    GameController.manager.inTrainingMode = true;
                    GameController.manager.inFTPTestMode = true;
                    GameController.manager.trainingClsId = 0;
                    SceneManager.LoadScene((int)Utils.Scenes.ROAD);
                });
			},
			delegate () {
				GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("EnterRoomFailed"));
				return;
			});
		});
		ftpInput.onValueChanged.AddListener (delegate(string value) {
			int ftpFromInput = -1;
			try
			{
				ftpFromInput = int.Parse(ftpInput.text);
			}
			catch
			{
				ftpConfirmButton.interactable = false;
				return;
			}
			// Non-positive entries are rewritten to 150, and confirm is not enabled on this pass.
			// Entries of 2000 or more are rewritten to 2000 and confirm is enabled, e.g. 2500
			// becomes "2000".
			if (ftpFromInput <= 0) {
				ftpInput.text = "150";
				return;
			}
			if (ftpFromInput >= 2000) {
				ftpInput.text = "2000";
			}
			ftpConfirmButton.interactable = true;
		});
	}
	
	// Update is called once per frame
	void Update () {

	}
}
