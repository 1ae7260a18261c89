/*
 * A password prompt for joining a team. AlertWithTeam shows the team name and opens the prompt,
 * and confirm passes the typed password to teamDes.JoinTeamWithPwd. Confirm stays disabled while
 * the password is empty, and closing clears the field.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class EnterTeamAlert : MonoBehaviour {

    public InputField passwordInput;
    public Text nameText;
    public TeamDes teamDes;
    public Button confirmButton;
    public Button backBtn;

    public EnterTeamAlert() {
 
    }

    void Start() {
        // The back button is routed to the same close handler, so both exits clear the password.
        backBtn.onClick.AddListener(closeButtonOnClick);
    }

    public void AlertWithTeam(TeamInfo t) {
        nameText.text = t.name;
        this.gameObject.SetActive(true);
    }

    public void confirmButtonOnClick()
    {
        // The join itself is left to teamDes; this prompt does not hide itself here.
        teamDes.JoinTeamWithPwd(passwordInput.text);        
        passwordInput.text = string.Empty;
    }

    void Update() {
        if (passwordInput.text == string.Empty)
        {
            confirmButton.interactable = false;
        }
        else {
            confirmButton.interactable = true;
        }
    }

    public void closeButtonOnClick() {
        passwordInput.text = string.Empty;
        this.gameObject.SetActive(false);
    }
}
