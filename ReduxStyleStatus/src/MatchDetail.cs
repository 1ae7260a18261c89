/*
 * Shows one activity room's details and a single button whose role changes between sign up, cancel
 * sign-up and join. ShowInfo fills the texts and, if the start is under 30 minutes away by server
 * time, switches the button to join; otherwise a coroutine rechecks every second. Sign-up and
 * cancel both POST the room id to the same endpoint and, on success, copy the new applied flag
 * into the matching room-manager entry. Once canStart is set, the applied and unapplied setters
 * return early, so the join label stays.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Text;
using LitJson;
using SmartHTTP;

public class MatchDetail : MonoBehaviour {

	public Image ercode;
	public Text nameText;
	public Text timeText;
	public Text distanceText;
	public Text personText;
	public Text wkgText;
	/// <summary>
	/// Set only by SetStatusCanEnter and cleared by ShowInfo. While it is true, the button means
	/// join.
	/// </summary>
	bool canStart = false;
	public Button commonButton;

	ActivityRoom room;

	bool act_applied = false;

	/// <summary>
	/// Kept so that ShowInfo and OnEnable can stop a running check before another one starts.
	/// </summary>
	Coroutine checkRoutine;

    void OnEnable()
    {
        commonButton.interactable = true;
        // Deactivating the GameObject stops its coroutines, so re-enabling restarts the check
        // while a room is set and joining is not yet open.
        if (room != null && !canStart)
        {
            if (checkRoutine != null) StopCoroutine(checkRoutine);
            checkRoutine = StartCoroutine(CheckStatus());
        }
    }

    public void ShowInfo(ActivityRoom r , Sprite sp)
    {
        if (checkRoutine != null) StopCoroutine(checkRoutine);
        canStart = false;
        room = r;
        nameText.text = r.name;
        long ticks = room.rstart;        
        DateTime dt1970 = new DateTime(1970,1,1,0,0,0,0);      
        // rstart is in milliseconds since the Unix epoch. Integer division drops the remainder, so
        // 1000500 becomes 1000 seconds.
        DateTime dt = dt1970.AddSeconds(ticks/1000);
        // The UTC time is converted to local time using the offset in effect at that instant.
        dt = dt.ToLocalTime();
        timeText.text = dt.ToString("yyyy/M/d HH:mm");
        distanceText.text = r.distance.ToString() + "km";
        personText.text = r.enrolled+"/"+r.userLimit;
        wkgText.text = r.wkg.ToString();
        ercode.sprite = sp;
        print("room.applied : " + room.applied);
        if (room.applied)
        {
           SetStatusApplied();
        }
        else
        {
            SetStatusUnApplied();
        }

        long currentTime = NetworkController.manager.GetServerTime(Time.fixedTime);

        // Both times are in milliseconds, so 30 * 60 * 1000 is 30 minutes. A start already in the
        // past gives a negative difference and also opens joining.
        if ((room.rstart - currentTime) < 30 * 60 * 1000)
        {

            SetStatusCanEnter();
        }
        else
        {
            checkRoutine = StartCoroutine(CheckStatus());
        }


    }

    public void SignButtonOnClick()
    {
        print("SignButtonOnClick room.applied : " + room.applied);
        // While joining is open, a click does nothing here. Otherwise the button is disabled
        // during the request. On success SetStatusApplied or SetStatusUnApplied re-enables it, and
        // on error the error callback does.
        if(canStart)
        {
        }
        else if (!room.applied)
        {
			commonButton.interactable = false;
            StartCoroutine(SendSignUpReq());
        }
        else
        {
			commonButton.interactable = false;
			StartCoroutine(SendUnSignUpReq());
        }
    }

    IEnumerator CheckStatus()
    {
		
        while(true)
        {
            long time_now = NetworkController.manager.GetServerTime(Time.fixedTime);
            // Polls once per second until the start is within 30 minutes, then switches the button
            // and exits.
            if ((room.rstart - time_now) < 30 * 60 * 1000)
            {
                SetStatusCanEnter();
                break;
            }

            yield return new WaitForSeconds(1f);
        }
    }

    void SetStatusCanEnter()
    {
		if(canStart)
		{
			return;
		}
		
		canStart = true;
        commonButton.GetComponentInChildren<Text>().text = I18N.manager.GetText("Join");
        commonButton.interactable = true;
    }

    public void BackButtonOnClick()
    {
        gameObject.SetActive(false);
    }

    IEnumerator SendSignUpReq()
    {
        string url = NetworkController.manager.HttpReqUrl  + "/api/v1/room/activity/join";
        StringBuilder sb = new StringBuilder();
        JsonWriter w = new JsonWriter(sb);
        w.WriteObjectStart();
            w.WritePropertyName("rid");
            w.Write(room.rid);
        w.WriteObjectEnd();
        byte[] toSend = Encoding.UTF8.GetBytes(sb.ToString());
        yield return StartCoroutine(SmartHTTP.SmartHTTP.POST(url, GameController.manager.serverToken, toSend, (JsonData data) =>
        {
            SetStatusApplied();
            // The flag is also copied to the first list entry with the same rid, so that entry
            // matches this room even when it is a different object.
            room.applied = true;
            //Change the Join Statue of same Room in Order to Keep Sync
			for(int i=0;i<GameController.manager.roomMan.actRooms.Count;i++)
			{
                if (room.rid == GameController.manager.roomMan.actRooms[i].rid)
				{
					GameController.manager.roomMan.actRooms[i].applied = room.applied;
					break;
				}
			}
        },
        (long code) =>
        {
            commonButton.interactable = true;
        }, null));
    }

    IEnumerator SendUnSignUpReq()
    {
        string url = NetworkController.manager.HttpReqUrl + "/api/v1/room/activity/join";
        StringBuilder sb = new StringBuilder();
        JsonWriter w = new JsonWriter(sb);
        w.WriteObjectStart();
        w.WritePropertyName("rid");
        w.Write(room.rid);
        // Same endpoint as sign-up; only this added join field, set to false, distinguishes the
        // cancel request.
        w.WritePropertyName("join");
        w.Write(false);
        w.WriteObjectEnd();
        byte[] toSend = Encoding.UTF8.GetBytes(sb.ToString());
        yield return StartCoroutine(SmartHTTP.SmartHTTP.POST(url, GameController.manager.serverToken, toSend, (JsonData data) =>
        {
            SetStatusUnApplied();
			room.applied = false;
			
			for(int i=0;i<GameController.manager.roomMan.actRooms.Count;i++)
			{
                if (room.rid == GameController.manager.roomMan.actRooms[i].rid)
				{
					GameController.manager.roomMan.actRooms[i].applied = room.applied;

					break;
				}
			}
        },
        (long code) =>
        {
            commonButton.interactable = true;
        }, null)); 
	}

    void SetStatusApplied()
    {
		if(canStart)
		{
			return;
		}
        commonButton.interactable = true;
        commonButton.GetComponentInChildren<Text>().text = I18N.manager.GetText("CancelSignMatch");
    }

    void SetStatusUnApplied()
    {
		if(canStart)
		{
			return;
		}
        commonButton.interactable = true;
          
        commonButton.GetComponentInChildren<Text>().text = I18N.manager.GetText("SignMeUp");
    }
}
