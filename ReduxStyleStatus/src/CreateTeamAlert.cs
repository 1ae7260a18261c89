/*
 * A form that creates a team from a name and an optional password. Update moves focus between the
 * two fields with Tab and enables confirm only while the name is non-empty. Confirm passes the
 * field values to CreateTeam, which posts a JSON body with the server token. On success it builds
 * a TeamInfo that is stored as the current team and added to the team manager. The close button
 * and confirm both clear the fields.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using System.Text;
using SmartHTTP;

public class CreateTeamAlert : MonoBehaviour {

    public InputField nameInput;
    public InputField passwordInput;
    public TeamContainer teamContainer;
    public Button confirmButton;
    public Button closeBtn;

    public CreateTeamAlert() {
     
    }

    /// <summary>
    /// The fields are cleared as soon as the request starts, before any reply comes back, because
    /// CreateTeam has already copied the strings.
    /// </summary>
    public void confirmButtonOnClick() {
        CreateTeam(nameInput.text, passwordInput.text);
        nameInput.text = string.Empty;
        passwordInput.text = string.Empty;
    }

    void Start() {
        // Listener is added once in Start, so closing also wipes both fields and a reopened form
        // starts empty.
        closeBtn.onClick.AddListener(() => {
            this.gameObject.SetActive(false);
            nameInput.text = string.Empty;
            passwordInput.text = string.Empty;
        });
    }

    void Update() {
        // Tab toggles between only these two fields; if neither has focus nothing happens.
        if (Input.GetKeyDown(KeyCode.Tab)) {
            if (nameInput.isFocused) {             
                passwordInput.ActivateInputField();
                nameInput.DeactivateInputField();                
            }
            else if (passwordInput.isFocused) {
                nameInput.ActivateInputField();
                passwordInput.DeactivateInputField();
            }
        }

        // Evaluated every frame, so the button follows the name field live; an empty password is
        // allowed because it makes the team public.
        if (nameInput.text == string.Empty)
        {
            confirmButton.interactable = false;
        }
        else {
            confirmButton.interactable = true;
        }
    }

    void CreateTeam(string name, string password)
    {
        string url = NetworkController.manager.HttpReqUrl + "/api/v1/team";
        StringBuilder stringBuilder = new StringBuilder();
        JsonWriter writer = new JsonWriter(stringBuilder);
        writer.WriteObjectStart();
        writer.WritePropertyName("name");
        writer.Write(name);
        // An empty password omits the key entirely, e.g. name "A" with no password gives
        // {"name":"A"} rather than an empty "passwd".
        if (password != string.Empty)
        {
            writer.WritePropertyName("passwd");
            writer.Write(password);
        }
        writer.WriteObjectEnd();
        byte[] data = Encoding.UTF8.GetBytes(stringBuilder.ToString());           
        StartCoroutine(SmartHTTP.SmartHTTP.POST(url, GameController.manager.serverToken, data, delegate(JsonData resultData)
            {
                JsonData d = resultData;
                TeamInfo t = new TeamInfo();

                t.name = (string)d["name"];

                // A missing or non-string "passwd" in the reply throws, and that case is taken to
                // mean the team is public.
                try
                {
                    string passwd = (string)d["passwd"];               
                    t.isPublic = false;
                    print("false");
                }
                catch 
                {              
                    t.isPublic = true;
                }
                // The creator is the local user, member count starts at 1 and isJoined is true,
                // since the creator is taken as already in the team.
                t.creater = GameController.manager.userInfo.nickname;
                t.createrID = GameController.manager.userInfo.id;
                t.number = 1;
                // JSON numbers are cast through long before narrowing to uint.
                t.teamID = (uint)(long)d["teamId"];
                t.isJoined = true;
                t.status = (uint)(long)d["status"];

                this.gameObject.SetActive(false);
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("CreateSuccessful"));
                GameController.manager.teamMan.currentTeam = t;
                GameController.manager.teamMan.AddTeam(t);
                // Flags the container so it picks up the newly added team.
                teamContainer.changeUI = true;
            }, delegate
            {
                GameController.manager.ShowWarningAlert(I18N.manager.GetText("CreateFailed"));
            }));
        return;
    }
}
