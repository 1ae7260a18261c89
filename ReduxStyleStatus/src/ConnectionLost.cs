/*
 * Handles the dialog's two buttons: continue only hides the dialog, and quit hides it and then
 * calls Application.Quit.
 */
using UnityEngine;

public class ConnectionLost : MonoBehaviour {

    public ConnectionLost() {
 
    }

    public void continueButtonOnClick() {
        this.gameObject.SetActive(false);
    }

    public void quitButtonOnClick() {
        this.gameObject.SetActive(false);
        Application.Quit();
    }
}
