/*
 * Renders one card in the event list: a match, another event type, a planned workout, or an empty
 * placeholder. SetContent and SetPlanWorkoutContent each set itemType, and Update and ClickSelf
 * branch on it. When filled, and every frame for matches, the card checks the event's end against
 * server time. If the event has ended, it removes the event from eventManager.eventDict and asks
 * the reducer to refresh the cards. A click fetches details and then switches to the match page.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils;
using UnityEngine.EventSystems;
using ReduxStyleStatus;
using System;

public class EventItem : MonoBehaviour, IPointerClickHandler {

	EventInfo eventInfo;

	public PlanWorkoutInfo workoutInfo;

	public Image orderStatusImgRegiment;

	public Text orderStatusText;

	public Text weekText;

	public Text timeText;

	public Text nameText;

	public Text commonText;

	public Text orderNumText;

	/// <summary>
	/// Match cards use sprites 0 to 3 and other cards use 4 to 7, chosen by name length mod 4; a
	/// six-letter name gives 2 or 6.
	/// </summary>
	public Sprite[] sps;

	public Text enrollNumText;

	public Image infoImg;

	public Image noInfoImg;

	public GameObject noActiveIcon;

	public EventInfoType itemType;

	public void SetPlanWorkoutContent(PlanWorkoutInfo info)
	{
		itemType = EventInfoType.Workout;
		workoutInfo = info;
		orderNumText.text = I18N.manager.GetText("TrainingToday");
		weekText.gameObject.SetActiveFast(false);
		timeText.gameObject.SetActiveFast(false);
		nameText.text = info.name;
		// Duration is read as seconds; 125 shows as 2 minutes 5 seconds.
		TimeSpan ts = new TimeSpan(0, 0, Convert.ToInt32(info.duration)); 
		commonText.text = I18N.manager.GetText("TotalTime") + ":" + (int)ts.TotalMinutes + I18N.manager.GetText("BLS_377") + ts.Seconds + I18N.manager.GetText("BLS_378");
		infoImg.sprite = sps[4 + info.name.Length % 4];
	}

	public void SetContent(EventInfo _eventInfo, int index)
	{
		itemType = _eventInfo == null ? EventInfoType.Empty : EventInfoType.Match;
		if(_eventInfo == null)
		{
			eventInfo = null;
			// The no-activity icon appears only on the first empty slot.
			noActiveIcon.gameObject.SetActiveFast(index == 0);
			noInfoImg.gameObject.SetActiveFast(true);
			infoImg.gameObject.SetActiveFast(false);
		}
		else
		{
			
			eventInfo = _eventInfo;

			noInfoImg.gameObject.SetActiveFast(false);
			infoImg.gameObject.SetActiveFast(true);
			// startTime and time are in seconds, while server time is in milliseconds; startTime
			// 1000 and time 600 end at 1,600,000 ms.
			if((eventInfo.time + eventInfo.startTime) * 1000 < NetworkController.manager.GetServerTime(Time.fixedTime))
			{
				GameController.manager.eventManager.eventDict.Remove(eventInfo.eid);
				GameStatusManager.Inst().GetReducer<IndexReducer>().FreshCardStatus();
			}
			SetOrderStatus();
			if(eventInfo.type == "match")
			{
				infoImg.sprite = sps[_eventInfo.name.Length % 4];
				// 2500 shows as "2.5km"; 800 shows as "800.0m".
				commonText.text = eventInfo.matchInfo.distance >= 1000 ? I18N.manager.GetText("TotalDistance") + ":" + (eventInfo.matchInfo.distance / 1000).ToString("0.0") + "km"
					: I18N.manager.GetText("TotalDistance") + ":" + eventInfo.matchInfo.distance.ToString("0.0") + "m";
			}
			else
			{
				infoImg.sprite = sps[4 + _eventInfo.name.Length % 4];
				commonText.text = I18N.manager.GetText("TotalTime") + ":" + Util.GetI18NTimeStr(eventInfo.time);
				// The coach badge appears only when the current user is the event's coach.
				if(eventInfo.regimentInfo.coachId == GameController.manager.userInfo.id)
				{
					orderStatusImgRegiment.gameObject.SetActiveFast(true);
				}
				else
				{
					orderStatusImgRegiment.gameObject.SetActiveFast(false);
				}
			}
			enrollNumText.text = eventInfo.enrolledNum.ToString();
			nameText.text = eventInfo.name;

			// startTime is in epoch seconds, converted to local hours and minutes for display.
			DateTime thisTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(eventInfo.startTime * 1000));
			timeText.text = (thisTime.Hour).ToString("00") + ":" + (thisTime.Minute).ToString("00");
			StartCoroutine(Util.DownloadImage(eventInfo.thumb, infoImg, null));
			
		}
	}

	void Update()
	{
		if(eventInfo == null)
			return;
		// Empty and Workout cards skip the badge and expiry checks.
		if(itemType != EventInfoType.Match)
			return;
		if(eventInfo.type == "regiment" && GameController.manager.userInfo.id == eventInfo.regimentInfo.coachId)
		{
			orderStatusImgRegiment.gameObject.SetActiveFast(true);
		}
		else
		{
			orderStatusImgRegiment.gameObject.SetActiveFast(false);
		}
		if((eventInfo.time + eventInfo.startTime) * 1000 < NetworkController.manager.GetServerTime(Time.fixedTime))
		{
			Debug.Log(itemType);
			GameController.manager.eventManager.eventDict.Remove(eventInfo.eid);
			GameStatusManager.Inst().GetReducer<IndexReducer>().FreshCardStatus();
		}
	}

	/// <summary>
	/// Sets the current  order status.
	/// </summary>
	void SetOrderStatus()
	{
		// For example, 8 of 10 enrolled gives 0.8.
		float percent = eventInfo.enrolledNum / (float)eventInfo.userLimitNum;
		// True from ten minutes (600000 ms) before the start onward; before that point, an
		// enrolled user gets the colour for value 2 instead of the fill ratio.
		bool noShowOrder = eventInfo.startTime * 1000 - 600000 <= NetworkController.manager.GetServerTime(Time.fixedTime);

		string t = Util.GetEventOrderShowText(eventInfo);
		if(noShowOrder)
		{
			orderNumText.color = Util.GetColorForOrder(percent);
		}
		else
		{
			orderNumText.color = eventInfo.enrolled ? Util.GetColorForOrder(2) : Util.GetColorForOrder(percent);
		}
		orderNumText.text = t + "(" + eventInfo.enrolledNum + "/" + eventInfo.userLimitNum + ")";
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		ClickSelf();
	}

	/// <summary>
	/// Empty cards do nothing; a workout card selects its workout in trainingMan only after the
	/// info fetch returns.
	/// </summary>
	public void ClickSelf()
	{
		if(itemType == EventInfoType.Match)
		{
			GameController.manager.joinEventManager.GetEventInfo(eventInfo.eid, ()=>
				{
					GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.MatchAndTeamWorkout);
				});
		}
		else if(itemType == EventInfoType.Workout)
		{
			if(workoutInfo == null)
				return;
			GameController.manager.joinEventManager.GetPlanWorkoutInfo(workoutInfo.wid, ()=>
				{
					GameController.manager.trainingMan.selectedWorkout = GameController.manager.trainingMan.workoutDict[workoutInfo.wid];
					GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.MatchAndTeamWorkout);
				});
		}
	}
		


}
