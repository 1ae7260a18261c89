/*
 * Popup that lets the player join or watch the room passed to ShowWithRoom. Each button records
 * its choice in type, then either runs the operation at once or first switches the connection to a
 * contest server for walking rooms. In that case WalkToOperation waits for time sync and runs the
 * recorded operation. Success loads the Match scene, and a failure while on the other server walks
 * back to the address saved in originalIp.
 */
using DarkTonic.MasterAudio;
using ReduxStyleStatus;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ModeChooseAlert : MonoBehaviour
{
    public ActivityRoom room;

    /// <summary>
    /// Remembered across the server switch so WalkToOperation knows which operation to run.
    /// </summary>
    OperationType type;

    public void ShowWithRoom(ActivityRoom r)
    {
        room = r;
        gameObject.SetActive(true);
    }

    public void closeButtonOnClick()
    {
        gameObject.SetActive(false);
    }

    public void JoinButtonOnClick()
    {
        type = OperationType.Join;
        // Match rooms cannot be joined once server time has reached rstart, and walking matches
        // refuse players who are in a team.
        if (room.type == "match" && NetworkController.manager.GetServerTime(Time.fixedTime) >= room.rstart)
        {
            GameController.manager.ShowWarningAlert(I18N.manager.GetText("CantEnterMatch"));
            return;
        }
        if (room.type == "match" && room.isWalk == 1 && GameController.manager.teamMan.currentTeam != null)
        {
            GameController.manager.ShowWarningAlert(I18N.manager.GetText("TeamNotAllowIntoWalkingMatch"));
            return;
        }
        // When a switch starts, only the loading screen is shown here; the join continues from
        // WalkNextOperation once the walk succeeds.
        if (CheckIfWalkToAnotherServer())
        {
            GameController.manager.loadingUI.ShowWithText("");
        }
        else
        {
            JoinOperation();
        }
    }

    void JoinOperation()
    {
        long time = NetworkController.manager.GetServerTime(Time.fixedTime);
        // In a team, the team start request is sent and a failure is only logged. Alone, the
        // player enters the room, and on success the selection is stored with observe set to false
        // before the Match scene loads.
        if (GameController.manager.teamMan.currentTeam != null)
            NetworkController.manager.SendTeamStartRacing(room.distance, room.duration, room.rstart, GameController.manager.teamMan.currentTeam.teamID, GameController.manager.userInfo.id, room.rid, room.mapId, delegate ()
            {
                Debug.Log("Enter fail, retry");
            });
        else
            NetworkController.manager.SendEnterRoom(MatchType.Match, (uint)room.info.id, 0, true, room.rid, delegate ()
            {
                GameController.manager.roomMan.SetSelectedRoom(room.info.id, room.rid, room.type, room.rstart, room.distance, room.createrId, false, room.duration);
                SceneManager.LoadScene((int)GameScene.Match);
            },
              delegate ()
              {
                  GameController.manager.ShowWarningAlert(I18N.manager.GetText("EnterRoomFailed"));
                  // isInOtherServer is only set after a successful walk, so failures on the
                  // original server leave the connection where it is.
                  if (GameController.manager.isInOtherServer)
                  {
                      NetworkController.manager.WalkToIp(GameController.manager.originalIp, string.Empty, () => { GameController.manager.isInOtherServer = false; });
                  }
              });
    }

    public void ObserveButtonOnClick()
    {
        type = OperationType.Observe;
        if (CheckIfWalkToAnotherServer())
        {
            GameController.manager.loadingUI.ShowWithText("");
        }
        else
        {
            ObserveOperation();
        }
    }

    void ObserveOperation()
    {
        NetworkController.manager.SendObserveRoomReq(room.rid, room.info.id, delegate ()
        {
            GameController.manager.roomMan.SetSelectedRoom(room.info.id, room.rid, room.type, room.rstart, room.distance, room.createrId, true, 0);
            SceneManager.LoadScene((int)GameScene.Match);
        },

            delegate (string msg)
            {
                GameController.manager.ShowWarningAlert(msg);
                if (GameController.manager.isInOtherServer)
                {
                    NetworkController.manager.WalkToIp(GameController.manager.originalIp, string.Empty, () => { GameController.manager.isInOtherServer = false; });
                }
            });
        // The popup closes as soon as the request is sent, before any reply arrives.
        gameObject.SetActive(false);
    }

    public bool CheckIfWalkToAnotherServer()
    {
        // Only walking rooms switch servers. The first listed contest server that is not the
        // selected one is used, and the current host is saved first so failures can return to it.
        // True means the operation runs later from the walk's success callback; false means no
        // switch started.
        if (room.isWalk == 1)
        {
            var login = GameStatusManager.Inst().GetReducer<LoginReducer>().GetCurrentStatus();
            for (int i = 0; i < login.serverList.Count; i++)
            {
                if (login.serverList[i].isContest && login.serverList[i] != login.selectedServer)
                {
                    GameController.manager.originalIp = NetworkController.manager.host;
                    NetworkController.manager.WalkToIp(login.serverList[i].domain, GameController.manager.originalIp, WalkNextOperation, delegate ()
                    {
                        GameController.manager.isInOtherServer = false;
                        GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("EnterWalkingMatchFailed"), null, null, string.Empty, string.Empty, -1, false, string.Empty, true);
                        GameController.manager.loadingUI.Hide();
                    });
                    return true;
                }
            }
        }
        return false;
    }

    public void WalkNextOperation()
    {
        StartCoroutine(WalkToOperation());
    }

    IEnumerator WalkToOperation()
    {
        // Polls every 0.1 seconds, with no time limit, until the new connection reports
        // TimeSynced.
        while (NetworkController.manager.status != ConnectionStatus.TimeSynced)
        {
            yield return new WaitForSeconds(0.1f);
        }
        GameController.manager.loadingUI.Hide();
        // Set only after sync, so the join and observe failure handlers walk back to originalIp.
        GameController.manager.isInOtherServer = true;
        if (type == OperationType.Join)
        {
            JoinOperation();
        }
        else
        {
            ObserveOperation();
        }
    }

}
