/*
 * Shows one activity room's details and drives an action button through three states: sign up,
 * cancel sign-up and enter. Show fills the texts and picks the applied or unapplied look from
 * room.applied. Update later switches to the enter state when the start is near, and the canStart
 * latch stops the status methods from undoing that. Clicks go through SignButtonOnClick, which
 * either opens modeChooseAlert or posts a join or leave request. On success it updates the shared
 * roomMan.actRooms entry and redraws with Show.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Text;
using LitJson;
using System;
using SmartHTTP;
using Utils;
public class MatchDes : MonoBehaviour
{
    /// <summary>
    /// Room currently shown; Clear sets it to null, which makes Update skip the start-time check.
    /// </summary>
    public ActivityRoom room;
    public Text nameText;
    public Text timeText;
    public Text personText;
    public Text wkgText;
    public Text distanceText;
    public Text mapText;
    public Image ercodeImage;
    public Text matchDescription;
    public Button commonButton;
    public Button enterButton;
    /// <summary>
    /// Latched true by SetStatusCanEnter. While it is true, the applied and unapplied status
    /// methods return at once and a click opens the mode chooser; only Show resets it.
    /// </summary>
    bool canStart = false;
    /// <summary>
    /// Kept so the redraw after a sign-up or cancel can pass the same sprite back into Show.
    /// </summary>
    private Sprite ercode;
    public ModeChooseAlert modeChooseAlert;
    /// <summary>
    /// Button backgrounds: index 0 for the signed-up look, index 1 for the not-signed-up look.
    /// </summary>
    public Sprite[] sps;

    void Start()
    {
        enterButton.onClick.AddListener(SignButtonOnClick);
    }

    /// <summary>
    /// Only the texts and room are reset; canStart, the sprite and the buttons keep their last
    /// state.
    /// </summary>
    public void Clear()
    {
        nameText.text = string.Empty;
        timeText.text = string.Empty;
        personText.text = string.Empty;
        wkgText.text = string.Empty;
        distanceText.text = string.Empty;
        mapText.text = string.Empty;
        matchDescription.text = string.Empty;
        room = null;
    }

    public void Show(ActivityRoom r,Sprite sp)
    {

        // Reset first so the status call below is not skipped by a latch left from an earlier
        // room.
        canStart = false;
        room = r;
        ercode = sp;
        ercodeImage.sprite = sp;
        nameText.text = room.name;
        long serverStart = room.rstart;
        long serverTime = NetworkInfo.server_time;
        long localtime =  NetworkInfo.local_time;
        // Moves the server's start time onto the local clock by adding the local-minus-server
        // offset. Example: rstart 1,000,000, server_time 400,000 and local_time 500,000 give
        // 1,100,000, which the next steps turn into 1100 seconds past the epoch.
        long matchStart = serverStart - serverTime + localtime;
        //时间
        System.DateTime time = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        // The value is treated as milliseconds; integer division drops the sub-second part before
        // it is added to the UTC epoch and converted to local time.
        time = time.AddSeconds(matchStart / 1000);
        System.DateTime localTime = time.ToLocalTime();
        timeText.text = localTime.ToString("M-d HH:mm");

        personText.text = r.enrolled.ToString();
        wkgText.text = r.wkg.ToString() + "w/kg";
        distanceText.text = r.distance.ToString() + "km";
        string s = room.info.name;
        mapText.text = s;
        matchDescription.text = room.notice;
        if (room.applied) //已经报名
        {
            SetStatusApplied();
        }
        else //未报名
        {
            SetStatusUnApplied();
        }
    }

    void SetStatusCanEnter()
    {
        if (canStart)
        {
            return;
        }
        // Set before the buttons change, so later frames hit the early return and the switch
        // happens once.
        canStart = true;
        enterButton.gameObject.SetActiveFast(true);
        commonButton.interactable = false;
        commonButton.gameObject.SetActiveFast(false);
    }

    void SetStatusApplied()
    {
        if (canStart)
        {
            return;
        }
        enterButton.gameObject.SetActiveFast(false);
        commonButton.gameObject.SetActiveFast(true);
        commonButton.GetComponentInChildren<Text>().text = I18N.manager.GetText("CancelSignUp");
        commonButton.GetComponentInChildren<Text>().color = Utils.Util.ColorFromString("979797FF");
        commonButton.image.sprite = sps[0];
        commonButton.image.color = Color.white;
        commonButton.SetInteractable(false);
    }

    void SetStatusUnApplied()
    {
        if (canStart)
        {
            return;
        }
        enterButton.gameObject.SetActiveFast(false);
        commonButton.gameObject.SetActiveFast(true);
        commonButton.GetComponentInChildren<Text>().text = I18N.manager.GetText("SignMeUp");
        commonButton.GetComponentInChildren<Text>().color = Color.black;
        commonButton.image.sprite = sps[1];
        commonButton.image.color = Utils.Util.ColorFromString("#ffd843ff");
        commonButton.SetInteractable(true);
    }

    public void SignButtonOnClick()
    {
        if (canStart)
		{
			modeChooseAlert.ShowWithRoom(room);
		}
		else
		{
			if (!room.applied)
			{
				// Disabled before the request so a second click cannot send it again; only the
				// failure callback enables it, and on success Show redraws the button.
				commonButton.interactable = false;
				StartCoroutine(SendSignUpReq());
			}
			else
			{
				commonButton.interactable = false;
				StartCoroutine(SendUnSignUpReq());
			}
		}
    }

    void Update()
    {
        // A team member who is not the team's creator gets the enter button hidden and the common
        // button disabled every frame, ahead of any start-time check.
        if (GameController.manager.teamMan.currentTeam != null && GameController.manager.teamMan.currentTeam.createrID != GameController.manager.userInfo.id)
        {
            enterButton.gameObject.SetActiveFast(false);
            commonButton.interactable = false;
        }
        else if(room!=null)
        {
            long time = NetworkController.manager.GetServerTime(Time.fixedTime);
            // Enters the enter state when less than 1,800,000 remains before rstart, which is 30
            // minutes in the milliseconds Show assumes. A start already passed gives a negative
            // difference and also qualifies.
            if (room.rstart - time<1800000)
            {
                SetStatusCanEnter();
            }
        }
    }

    /// <summary>
    /// Only the local room list is updated on success, with enrolled increased by one and the panel
    /// redrawn. The room is the one signed up for, even if another is shown by then. A failure is
    /// said and the button enabled again.
    /// </summary>
    IEnumerator SendSignUpReq()
    {
        int rid = room.rid;
        string url = NetworkController.manager.HttpReqUrl+"/api/v1/room/activity/join";
        // The body is {"rid": n}; the cancel request posts to the same URL with join set to false.
        StringBuilder sb = new StringBuilder();
        JsonWriter w = new JsonWriter(sb);
        w.WriteObjectStart();
        w.WritePropertyName("rid");
        w.Write(room.rid);
        w.WriteObjectEnd();
        yield return StartCoroutine(SmartHTTP.SmartHTTP.POST(url, GameController.manager.serverToken, System.Text.Encoding.UTF8.GetBytes(sb.ToString()), delegate (LitJson.JsonData data)
        {
            for (int i = 0; i < GameController.manager.roomMan.actRooms.Count; i++)
            {
                if (rid == GameController.manager.roomMan.actRooms[i].rid)
                {
                    GameController.manager.roomMan.actRooms[i].applied = true;
                    GameController.manager.roomMan.actRooms[i].enrolled = GameController.manager.roomMan.actRooms[i].enrolled + 1;
                    Show(GameController.manager.roomMan.actRooms[i], this.ercode);
                    break;
                }
            }

            GameController.manager.ShowWarningAlert(I18N.manager.GetText("SignUpSuccess"));
        }, delegate (long code)
        {
            // The error code is not inspected; every failure shows the same message.
            commonButton.interactable = true;
            GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_90"));
        }));
    }

    IEnumerator SendUnSignUpReq()
    {
        // The rid is captured before the request, so the success callback updates the room that
        // was left even if another room is shown by then.
        int rid = room.rid;
        string url = NetworkController.manager.HttpReqUrl + "/api/v1/room/activity/join";
        StringBuilder sb = new StringBuilder();
        JsonWriter w = new JsonWriter(sb);
        w.WriteObjectStart();
        w.WritePropertyName("rid");
        w.Write(room.rid);
        w.WritePropertyName("join");
        w.Write(false);
        w.WriteObjectEnd();
        yield return StartCoroutine(SmartHTTP.SmartHTTP.POST(url, GameController.manager.serverToken, System.Text.Encoding.UTF8.GetBytes(sb.ToString()), delegate (LitJson.JsonData data)
        {
            for (int i = 0; i < GameController.manager.roomMan.actRooms.Count; i++)
            {
                if (rid == GameController.manager.roomMan.actRooms[i].rid)
                {
                    GameController.manager.roomMan.actRooms[i].applied = false;
                    // Only the local copy goes down by one. If no entry in actRooms has the rid,
                    // nothing is changed or redrawn, but the success message still shows.
                    GameController.manager.roomMan.actRooms[i].enrolled = GameController.manager.roomMan.actRooms[i].enrolled - 1;
                    Show(GameController.manager.roomMan.actRooms[i], this.ercode);
                    break;
                }
            }
            GameController.manager.ShowWarningAlert(I18N.manager.GetText("CancelSignUpSuccess"));
        }, delegate (long code)
        {
            commonButton.interactable = true;
            GameController.manager.ShowWarningAlert(I18N.manager.GetText("BLS_90"));
        }));
    }
}
