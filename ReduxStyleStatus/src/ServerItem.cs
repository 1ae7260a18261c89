/*
 * Shows one entry in the server list and turns a tap on it into a server choice. SetContent stores
 * the ServerStatus and picks a dot sprite and label by comparing its delay with Util.DelayList.
 * Pointer down shows the pressed sprite. Pointer up writes the selection into LoginReducer's state
 * and returns to the page named by whatPageToServer. A full server blocks both pointer actions.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ReduxStyleStatus;
using Utils;

public class ServerItem : MonoBehaviour, IPointerUpHandler, IPointerDownHandler {

    public Image dotImage;
    public Text nameText;
    public Text dotText;
    public Sprite[] dotSprites;
    public Image background;
    public Sprite clickSp;

    LoginReducer loginReducer;
    ServerStatus status = default(ServerStatus);

    void Start() {
        loginReducer = GameStatusManager.Inst().GetReducer<LoginReducer>();
    }

    public void SetContent(ServerStatus ss) {
        status = ss;
        nameText.text = ss.name;

        // Delay below DelayList[0] uses sprite 0, delay from DelayList[0] up to DelayList[1] uses
        // sprite 1, and delay at or above DelayList[1] uses sprite 2. A negative delay matches no
        // branch and keeps the previous sprite and text. Disabled servers use sprite 3.
        if (status.enable) {
            if (status.delay >= 0 && status.delay < Util.DelayList[0]) {
                dotImage.sprite = dotSprites[0];
                dotText.text =I18N.manager.GetText("BLS_789");
            } else if (status.delay >= Util.DelayList[0] && status.delay < Util.DelayList[1]) {
                dotImage.sprite = dotSprites[1];
                dotText.text = I18N.manager.GetText("BLS_790");
            } else if (status.delay >= Util.DelayList[1] ) {
                dotImage.sprite = dotSprites[2];
                dotText.text = I18N.manager.GetText("BLS_791");
            }
        } else {
            dotImage.sprite = dotSprites[3];
            dotText.text = I18N.manager.GetText("BLS_792");
        }
	}

    public void OnPointerUp(PointerEventData eventData) {
        if (status.IsServerFull()) {
            return;
        }
        // The selection is stored before navigating. A whatPageToServer value other than the two
        // names still stores it but opens no page.
        loginReducer.GetCurrentStatus().selectedServer = status;
        if (loginReducer.GetCurrentStatus().whatPageToServer == "Login") {
            loginReducer.ShowLoginPage();
        } else if(loginReducer.GetCurrentStatus().whatPageToServer == "StartGame") {
            loginReducer.ShowStartGamePage();
        }
    }

    public void OnPointerDown(PointerEventData eventData) {
        if (status.IsServerFull())
        {
            // Shows a warning for 3 seconds and skips the pressed sprite.
            GameController.manager.ShowWarningAlert("服务器已满", 3f);
            return;
        }
        background.sprite = clickSp;
    }
}
