/*
 * Shows a dialog for a map line. One button opens the line's activity URL in the browser. The
 * other destroys the tutorial object, leaves the current room and loads the GameIndex scene.
 */
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class JHRiverDialog : MonoBehaviour
{
    public Button checkBtn;
    public Button confirmBtn;

    public void Show(RealMapLine line)
    {
        gameObject.SetActive(true);
        checkBtn.onClick.AddListener(() => 
        {
            Application.OpenURL(line.activity_url);
        });
        confirmBtn.onClick.AddListener(() => 
        {
            Object.Destroy(TutorialControl.instance.gameObject);
            GameController.manager.roomMan.LeaveRoom();
            SceneManager.LoadScene("GameIndex");
        });

    }
}
