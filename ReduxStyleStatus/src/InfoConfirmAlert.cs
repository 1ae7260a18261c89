using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// The shared confirmation dialog (GameController.infoConfirmAlert). Like InfoConfirmASAlert,
/// plus an optional title, icon, close button, warning mark and a hint under the buttons.
/// Each ShowWithText returns an id for that dialog; Close(id) hides it only while it is still the
/// one shown.
/// </summary>
public class InfoConfirmAlert : MonoBehaviour {

    public Text showText;
    public Text titleText;
    Util.NoneParamFunction success;
    Util.NoneParamFunction fail;

    public Button cancelBt;
    public Button confirmBt;
    public Button closeBt;
    public Text confirmText;
    public Text cancelText;
    // hint under the buttons
    public Text buttonTipText;
    public GameObject warningIcon;
    // icons picked by iconIdx
    public GameObject[] icons = new GameObject[0];

    private int dialogId;

	void Start () {
        cancelBt.onClick.AddListener(() =>
        {
            // Hidden before the callback runs, so a callback can open the dialog again.
            this.gameObject.SetActive(false);
            if (fail != null) {
                fail();
            }
        });
        confirmBt.onClick.AddListener(() =>
        {
            this.gameObject.SetActive(false);
            if (success != null) {
                success();
            }
        });
        closeBt.onClick.AddListener(() =>
        {
            this.gameObject.SetActive(false);
        });
	}

    /// <summary>
    /// Each call replaces both callbacks. The cancel button shows only with a fail callback.
    /// Empty button texts fall back to the localized OK and Cancel. iconIdx picks an icon (-1:
    /// none), showCloseBtn adds a close button, an empty title hides the title.
    /// </summary>
    public int ShowWithText(string text, Util.NoneParamFunction sf = null, Util.NoneParamFunction fail = null, string confirm_text = "", string cancel_text = "",
        int iconIdx = -1, bool showCloseBtn = false, string title = "", bool isWarning = false, string buttonText = "")
    {
        showText.text = text;
        this.gameObject.SetActive(true);

        success = sf;
        this.fail = fail;
        cancelBt.gameObject.SetActive(fail != null);

        confirmText.text = !string.IsNullOrEmpty(confirm_text) ? confirm_text : I18N.manager.GetText("OK");
        cancelText.text = !string.IsNullOrEmpty(cancel_text) ? cancel_text : I18N.manager.GetText("Cancel");

        titleText.text = title ?? "";
        titleText.gameObject.SetActive(!string.IsNullOrEmpty(title));
        closeBt.gameObject.SetActive(showCloseBtn);
        warningIcon.SetActive(isWarning);
        for (int i = 0; i < icons.Length; i++) {
            if (icons[i] != null)
                icons[i].SetActive(i == iconIdx);
        }
        buttonTipText.text = buttonText ?? "";
        buttonTipText.gameObject.SetActive(!string.IsNullOrEmpty(buttonText));

        dialogId++;
        return dialogId;
    }

    /// <summary>
    /// Hides the dialog if the one with this id is still shown; ids of 0 or less close nothing.
    /// </summary>
    public void Close(int id)
    {
        if (id > 0 && id == dialogId && this.gameObject.activeSelf) {
            this.gameObject.SetActive(false);
        }
    }
}
