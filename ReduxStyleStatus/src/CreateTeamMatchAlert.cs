/*
 * Lets the user pick a map and a distance and create a team match. Start fills the dropdown from
 * roomMan.rooms, so dropdown index i picks rooms[i] on confirm. InputValueChanged keeps the
 * distance a whole number from 1 to 100, or clears it. confirmButtonOnClick sends the create
 * request, then starts team racing for the current team and user with the reply's distance,
 * duration, rid, map and rstart. Every failure path shows the same CreateFailed alert.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CreateTeamMatchAlert : MonoBehaviour
{
    public Dropdown mapDropdown;
    public InputField distanceInput;
    public Button confirmButton;
    public Button closeBtn;

    /// <summary>
    /// Set again every frame in Update: false while the distance input is empty, true otherwise.
    /// </summary>
    public bool canEnter = true;

    void Start()
    {
        mapDropdown.ClearOptions();
        List<string> names = new List<string>();
        for (int i = 0; i < GameController.manager.roomMan.rooms.Count; i++)
        {
            names.Add(GameController.manager.roomMan.rooms[i].info.name);
        }
        mapDropdown.AddOptions(names);
        closeBtn.onClick.AddListener(closeButtonOnClick);
        distanceInput.onValueChange.AddListener(InputValueChanged);
        confirmButton.onClick.AddListener(confirmButtonOnClick);
    }

    void Update()
    {
        if (distanceInput.text == string.Empty)
        {
            canEnter = false;
        }
        else
        {
            canEnter = true;
        }
    }

    public void InputValueChanged(string value)
    {
        int distance = 0;
        try
        {
            // Text that is not an integer clears the field. Integers are clamped, so 0 or -5
            // becomes 1 and 250 becomes 100.
            distance = int.Parse(distanceInput.text);
        }
        catch (System.Exception)
        {
            Debug.Log(distanceInput.text);
            distanceInput.text = string.Empty;
            return;
        }
        if (distance <= 0)
        {
            distance = 1;
        }
        if (distance > 100)
        {
            distance = 100;
        }
        distanceInput.text = distance.ToString();
    }

    public void confirmButtonOnClick()
    {
        // Relies on the dropdown order matching roomMan.rooms as built in Start.
        MapRoom map = GameController.manager.roomMan.rooms[mapDropdown.value];
        int distance = 0;
        try
        {
            distance = int.Parse(distanceInput.text);
        }
        catch
        {
            return;
        }
        if (distance <= 0)
        {
            return;
        }

        NetworkController.manager.SendCreateTeamMatch(distance, map.info.id, (data) =>
        {
            // A missing field or a failed cast in the reply is caught below and shown as a failed
            // creation.
            try
            {
                int d = (int)data["distance"];
                int t = (int)data["duration"];
                int r = (int)data["rid"];
                int m = (int)data["map"];
                long s = (long)data["rstart"];

                NetworkController.manager.SendTeamStartRacing(d,
                    t,
                    s,
                    GameController.manager.teamMan.currentTeam.teamID,
                    GameController.manager.userInfo.id,
                    r,
                    m,
                    () =>
                {
                    GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("CreateFailed"), null, null, string.Empty, string.Empty, -1, false, string.Empty, true);
                });
            }
            catch (System.Exception e)
            {
                Debug.LogError("enter team racing failed: " + e.Message);
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("CreateFailed"), null, null, string.Empty, string.Empty, -1, false, string.Empty, true);
            }
        }, () =>
        {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("CreateFailed"), null, null, string.Empty, string.Empty, -1, false, string.Empty, true);
        });

        // The alert closes as soon as the request is sent, before the server replies.
        gameObject.SetActive(false);
    }

    public void closeButtonOnClick()
    {
        this.gameObject.SetActive(false);
    }
}
