/*
 * Exit calls KilledDueToNetWorkBad on the bike manager's UI controller, when both exist, and then
 * quits the application. Continue only hides the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class ErrorDialogH : MonoBehaviour
{
    public Button exitButton;
    public Button continueButton;

    // Use this for initialization
    void Start()
    {
        exitButton.onClick.AddListener(this.OnQuit);
        continueButton.onClick.AddListener(this.OnContinue);

    }

    private void OnQuit()
    {
        if (BikeManager.manager != null && BikeManager.manager.uiCtrl != null)
        {
            BikeManager.manager.uiCtrl.KilledDueToNetWorkBad();
        }
        Application.Quit();

    }
    private void OnContinue()
    {
        this.gameObject.SetActive(false);
    }
}
