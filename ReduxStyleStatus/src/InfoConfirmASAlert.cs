/*
 * A confirm dialog with optional callbacks. ShowWithText sets the message and stores the success
 * and fail callbacks for this showing. Cancel shows only when a fail callback exists, and empty
 * labels fall back to the localized "OK" and "Cancel". Each button hides the dialog first and then
 * runs its stored callback if one was given.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoConfirmASAlert : MonoBehaviour {

    public Text showText;
    /// <summary>
    /// Replaced on every ShowWithText, so the callbacks always belong to the latest showing.
    /// </summary>
    OpFunction success;
    OpFunction fail;

    public Button cancelBt;
    public Button confirmBt;
    public Text confirmText;
    public Text cancelText;

	public InfoConfirmASAlert() {
 
	}
	// Use this for initialization
	void Start () {
        cancelBt.onClick.AddListener(() =>
        {
            this.gameObject.SetActive(false);
            // Hiding happens before the callback, so a callback that opens the dialog again is not
            // hidden afterwards.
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
	}

    public void ShowWithText(string text, OpFunction sf=null, OpFunction fail=null, string confirm_text="", string cancel_text="")
    {
        showText.text = text;
        this.gameObject.SetActive(true);

        success = sf;
        this.fail = fail;

        // With no fail callback the dialog becomes a single-button notice.
        if (fail == null) {
            cancelBt.gameObject.SetActive(false);
        }
        else
        {
            cancelBt.gameObject.SetActive(true);
        }

        // An empty string selects the localized default, e.g. ShowWithText("msg") shows the
        // localized OK text.
        confirmText.text = confirm_text != string.Empty ? confirm_text : I18N.manager.GetText("OK");
        cancelText.text = cancel_text != string.Empty ? cancel_text : I18N.manager.GetText("Cancel");
    }

    public delegate void OpFunction();
}
