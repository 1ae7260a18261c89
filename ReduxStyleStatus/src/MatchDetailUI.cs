/*
 * Fills a detail page from shared game state for either an event or a standalone workout. OnEnable
 * reads the current info type from the index reducer and calls SetEventInfo for the selected event
 * or SetWorkoutInfo for the selected workout. SetEventInfo picks a match layout (route map,
 * elevation chart, distance and ascent) or a group-workout layout (difficulty and step list),
 * while SetWorkoutInfo shows TSS, IF and total time. Update runs every frame to recompute the join
 * button, its label, the cancel button and the sign-up bar from isOrdered, isRequesting and the
 * event manager's flags. The button handlers either enter through the join manager or post an
 * enroll or quit request, whose success updates eventInfo locally and redraws the page.
 */
using System;
using System.Text;
using SmartHTTP;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Utils;
using LitJson;
using ReduxStyleStatus;

/// <summary>
/// Detail page for either an event (race or group workout) or a standalone workout; infoType
/// decides which layout Update drives.
/// </summary>
public class MatchDetailUI : MonoBehaviour
{
	/// <summary>
	/// The route map is reset in OnDisable and painted by Util.PaintMap, but only for match events
	/// whose prefix is empty.
	/// </summary>
	public RouteMinMap mapController;
	[Header("Common")]
	public Text yearMonthText;
	public Text dayText;
	public Text weekText;
	public Text timeText;
	public SlideText nameText;
	public Text desTitleText;
	public Text desText;
	public Image typeOutLineImg;
	public Text typeNameText;
	public Text publisherText;
	public Button joinBtn;
	public Text joinText;
	public Button cancelBtn;
	public Image thumbImg;

	public Text middleText1;
	public Text middleText2;
	public Text middleText3;
	public Button orderTipBtn;
	public Text middleValueText1;
	public Text middleValueText2;
	public Text middleValueText3;
	public Text orderNumText;
    public Image orderImage;
    public Button backBtn;

    public GameObject normalDescriptionObject;
    public GameObject expShopJoinDescriptionObject;

    [Header("Workout")]
	public Image workoutStepChartImg;
	public Transform workoutStepParent;
	public IndexWorkoutStepItem prefab;
	public GameObject workoutRightGo;

	[Header("Match")]
    public Image imagePrefab;
    public Transform eleChartParent;
    public GameObject matchRightGo;
    public Image showMap;
    public GameObject defaultMap;
    public Sprite[] mapSprites;
    public Sprite[] surfaceSprite;

    
    /// <summary>
    /// The last event passed to SetEventInfo. The button handlers, Update, SetOrderStatus and the
    /// enroll request all read this field rather than the manager's selection.
    /// </summary>
    EventInfo eventInfo;
    /// <summary>
    /// Holds the running map-paint coroutine so that a later SetEventInfo can stop it before
    /// starting a new one.
    /// </summary>
    Coroutine paintCoroutine;
    /// <summary>
    /// Local copy of the enrollment state. SetEventInfo sets it from eventInfo.enrolled, and a
    /// successful enroll or quit post sets it to the requested action.
    /// </summary>
    bool isOrdered = false;
    /// <summary>
    /// True from a join press until the join or enroll callbacks run. While it is set, Update keeps
    /// joinBtn non-interactable.
    /// </summary>
    bool isRequesting = false;
    Coroutine joinCor;

	/// <summary>
	/// OnEnable sets this from the reducer, and SetEventInfo and SetWorkoutInfo overwrite it.
	/// Update and EnterGame branch on it.
	/// </summary>
	public EventInfoType infoType = EventInfoType.Normal;
	public PlanWorkoutInfo workoutInfo;

    #region 无数据长按显示ui相关
    /// <summary>
    /// These hover buttons are enabled only in the workout layout; SetEventInfo turns them off
    /// again.
    /// </summary>
    public hoverOperationUI TSSBtn;
    public hoverOperationUI IFBtn;
    #endregion
    public Transform sport;
    /// <summary>
    /// Index 0 positions the sport object for events and index 1 for workouts, so at least two
    /// entries are needed.
    /// </summary>
    public Transform[] sportPos;
    #region UnityFunction

    /// <summary>
    /// The page rebuilds from shared state every time it opens; with no selected event it keeps the
    /// previous content.
    /// </summary>
    private void OnEnable() {
        // Every value other than Normal falls through to the workout branch below.
        infoType = GameStatusManager.Inst().GetReducer<IndexReducer>().GetCurrentStatus().eventInfoType;
        if (infoType == EventInfoType.Normal)
        {
            if (GameController.manager.eventManager.selectedInfo == null)
            {
                return;
            }

            SetEventInfo(GameController.manager.eventManager.selectedInfo);
        }
        else
        {
            SetWorkoutInfo(GameController.manager.trainingMan.selectedWorkout);
        }
    }

    /// <summary>
    /// The null check lets the page run without a map controller assigned.
    /// </summary>
    private void OnDisable() {
        if(mapController != null) {
            mapController.Reset();
        }
    }

    /// <summary>
    /// The listeners are registered once. They read eventInfo when clicked, so they act on
    /// whichever event was last shown.
    /// </summary>
    void Start () {
        // The full-house tip appears only when the limit is reached and the player is not
        // enrolled.
        orderTipBtn.onClick.AddListener(() => {
            string tip;
            if (eventInfo.enrolledNum == eventInfo.userLimitNum && !eventInfo.enrolled) {
                tip = I18N.manager.GetText("OrderFullTip");
            } else {
                tip = I18N.manager.GetText("OrderTip");
            }
            GameController.manager.infoConfirmAlert.ShowWithText(tip);
        });

        joinBtn.onClick.AddListener (() => {
            // isRequesting also keeps Update from re-enabling the button until the request
            // finishes.
            joinBtn.interactable = false;
            isRequesting = true;
            EnterGame();
        });
		cancelBtn.onClick.AddListener (() => {
            // The cancel button stays disabled until the enroll post answers; both the success and
            // the failure handlers turn it back on.
            cancelBtn.interactable = false;
            OrderAndQuitOperation(false);
		});
        // Clearing the selected event here matters, because OnEnable returns early when it is
        // null.
        backBtn.onClick.AddListener(() => {
            GameController.manager.enterEid = -1;
            GameController.manager.backAnchorInfo = null;
            GameController.manager.eventManager.selectedInfo = null;
            GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Index);
        });
	}

    /// <summary>
    /// Dispatches on infoType, which the last SetEventInfo or SetWorkoutInfo call fixed.
    /// </summary>
    void EnterGame() {
        if (infoType == EventInfoType.Normal) {
            EnterEvent();
        } else {
            EnterWorkout();
        }
    }
    #endregion
    void EnterEvent() {
        // Before entry opens, a non-coach who has not signed up is enrolled instead of joined.
        if (!GameController.manager.eventManager.EventCanEnter && !isOrdered && !GameController.manager.eventManager.IsCoach) {
            OrderAndQuitOperation(true);
            return;
        }
        // The eid is captured before the refresh, so the callbacks below look up this event by id
        // in eventDict.
        var eid = GameController.manager.eventManager.selectedInfo.eid;
        //先刷新eventDict
        IndexPageCtrl.Instance.indexUI.GetEvents(() => {
            // The try covers the GetEventInfo call, and any exception it catches is only logged.
            try {
                GameController.manager.joinEventManager.GetEventInfo(eid, () => {
                    // Redraws from the refreshed eventDict entry before joining, so JoinEvent
                    // receives the updated eventInfo that SetEventInfo just stored.
                    SetEventInfo(GameController.manager.eventManager.eventDict[eid]);
                    // The success and failure callbacks both clear isRequesting and hide the
                    // loading UI, which lets Update enable the join button again.
                    GameController.manager.joinEventManager.JoinEvent(eventInfo, () => {
                        isRequesting = false;
                        GameController.manager.loadingUI.Hide();
                    }, () => {
                        isRequesting = false;
                        GameController.manager.loadingUI.Hide();
                    });
                });
            } catch (Exception e) {
                Debug.Log(e);
            }
        });
    }

    void EnterWorkout() {
        var workout = GameController.manager.trainingMan.selectedWorkout;
        // The callback turns the join button back on itself, because Update does not manage that
        // button in workout mode.
        GameController.manager.joinEventManager.JoinWorkoutInfo(workout, 0, false, () => {
            joinBtn.interactable = true;
            isRequesting = false;
        });
    }

    /// <summary>
    /// Posts {"eid":..,"action":"join"|"quit"}; on success the local enrolled flag and count change
    /// without a new fetch.
    /// </summary>
    void OrderAndQuitOperation(bool _isOrdered, Util.NoneParamFunction callback = null)
    {
        // Builds the JSON body with LitJson; for example eid 42 with a sign-up gives
        // {"eid":42,"action":"join"}.
        StringBuilder sb = new StringBuilder();
        JsonWriter writer = new JsonWriter(sb);
        writer.WriteObjectStart();
        writer.WritePropertyName("eid");
        writer.Write(eventInfo.eid);
        writer.WritePropertyName("action");
        writer.Write(_isOrdered ? "join" : "quit");
        writer.WriteObjectEnd();
        byte[] postBytes = Encoding.UTF8.GetBytes(sb.ToString());
        // The first lambda handles a successful response as JsonData; the second receives the
        // failure status code.
        StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/match/event/enroll", GameController.manager.serverToken, postBytes, (JsonData data) => {
            cancelBtn.interactable = true;
            isRequesting = false;
            isOrdered = _isOrdered;
            eventInfo.enrolled = isOrdered;
            // Adjusts the count locally: 19 enrolled becomes 20 after a join and 18 after a quit.
            eventInfo.enrolledNum += isOrdered ? 1 : -1;
            // Running SetEventInfo again redraws the counts and re-derives isOrdered from the
            // updated enrolled flag.
            SetEventInfo(eventInfo);
            //刷新card数据
            GameStatusManager.Inst().GetReducer<IndexReducer>().FreshCardStatus(true);
            if (callback != null) {
                callback();
            }
        }, (long code) => {
            // Both response paths re-enable cancel and clear isRequesting, whatever the status
            // code.
            cancelBtn.interactable = true;
            isRequesting = false;
            Debug.Log(code);
            // 406 on a sign-up means the event is full; the list is reloaded so the shown count
            // matches the server.
            if (code == 406)
            {
                if (_isOrdered)
                {
                    GameController.manager.ShowWarningAlert(I18N.manager.GetText("OrderFullTip"), 3f);
                    // The reload uses the selected event's eid and then redraws from the refreshed
                    // eventDict entry.
                    var eid = GameController.manager.eventManager.selectedInfo.eid;
                    IndexPageCtrl.Instance.indexUI.GetEvents(() => {
                        try
                        {
                            GameController.manager.joinEventManager.GetEventInfo(eid, () =>
                            {
                                SetEventInfo(GameController.manager.eventManager.eventDict[eid]);
                            });
                        }
                        catch (Exception e)
                        {
                            Debug.Log(e);
                        }
                    });
                }
                    
            }
            else if (code == 407)
            {
                // On a 407 the only action is an alert for a sign-up, shown with just an OK label;
                // any code other than 406 or 407 is only logged.
                if (_isOrdered)
                    GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("NotQualifyForMatch"), () => { }, null, I18N.manager.GetText("OK"));
            }
        }));
    }


    /// <summary>
    /// Only used in the match layout. When the experience shop is both a shop and in shop mode, the
    /// normal description is swapped for a panel that shows the event's eid.
    /// </summary>
    private void SetMatchExperienceShopStyle() {
        if (GameController.manager.expShopMan.isShop && GameController.manager.expShopMan.isShopMode) {
            desTitleText.text = I18N.manager.GetText("Exchange");
            normalDescriptionObject.SetActiveFast(false);
            expShopJoinDescriptionObject.SetActiveFast(true);
            expShopJoinDescriptionObject.GetComponentInChildren<Text>().text = eventInfo.eid.ToString();
        }
        else {
            normalDescriptionObject.SetActiveFast(true);
            expShopJoinDescriptionObject.SetActiveFast(false);
        }
    }

    /// <summary>
    /// eventInfo must be assigned first, because SetOrderStatus and every later step read the field
    /// rather than the parameter.
    /// </summary>
    public void SetEventInfo(EventInfo _eventInfo)
    {
        Debug.Log("SetEventInfo");
		infoType = EventInfoType.Normal;
        eventInfo = _eventInfo;
        sport.position = sportPos[0].position;

        //无数据显示按钮关闭
        TSSBtn.enabled = false;
        IFBtn.enabled = false;
        orderImage.gameObject.SetActiveFast(true);

        // startTime is Unix seconds; the UTC instant is converted to local time.
        DateTime dt = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(eventInfo.startTime * 1000));
        // The month is not zero-padded, while hour and minute are, so 9:05 shows as "09:05".
        yearMonthText.text = dt.Year + "/" + dt.Month;
        dayText.text = dt.Day.ToString();
        timeText.text = dt.Hour.ToString("00") + ":" + dt.Minute.ToString("00");
        nameText.Text = eventInfo.name;
        //根据活动类型显示ui
        workoutRightGo.gameObject.SetActiveFast(eventInfo.type == "regiment");
        matchRightGo.gameObject.SetActiveFast(eventInfo.type == "match");
        if (eventInfo.type == "match") {
            publisherText.text = eventInfo.creator;
        }
        else {
            publisherText.text = I18N.manager.GetText("BLS_795") + eventInfo.creator;
        }
        // This runs after the publisher text is set, so in shop mode the shop name replaces the
        // creator.
        if (GameController.manager.expShopMan.isShop && GameController.manager.expShopMan.isShopMode) {
            publisherText.text = GameController.manager.expShopMan.name;
        }
        SetOrderStatus();
        desText.text = eventInfo.intro;
        // isOrdered must follow the data passed in, since Update and EnterEvent read it for a
        // different event.
        isOrdered = eventInfo.enrolled;
        typeOutLineImg.gameObject.SetActiveFast(true);
        //取线路信息
        if (GameController.manager.eventManager.IsMatch)
        {
			Debug.Log ("mapId" + eventInfo.mapId);
			var sceneNo = Util.GetTargetSence(eventInfo.mapId);
			// Scene 4 uses the default map object; only scenes above 6 pick a sprite, using
			// sceneNo % 7, so scene 7 uses slot 0.
			var useDefaultMap = sceneNo == 4;
            defaultMap.SetActiveFast(useDefaultMap);
            showMap.gameObject.SetActiveFast(!useDefaultMap);
            // For example, scene 10 uses mapSprites[3]. Scenes 5 and 6 show showMap without
            // assigning a new sprite, so it keeps whichever sprite it already had.
            if (sceneNo > 6 ) {
                showMap.sprite = mapSprites[sceneNo % 7];
            }

			// Matches use surfaceSprite[0], while group workouts and standalone workouts use
			// surfaceSprite[1].
			thumbImg.sprite = surfaceSprite [0];
			typeNameText.text = I18N.manager.GetText("Tournament");//赛事
			desTitleText.text = I18N.manager.GetText("BLS_296");
			typeOutLineImg.color = Util.ColorFromString ("#4A88D3");
			typeNameText.color = Util.ColorFromString ("#4A88D3");
			middleText1.text = I18N.manager.GetText("BLS_188");
			middleText2.text = I18N.manager.GetText("TotalAscend");
			middleText3.text = I18N.manager.GetText("ClosingTime");
			// Values of 1000 m or more show in km with one decimal, e.g. 12500 gives "12.5" km.
			middleValueText1.text = eventInfo.matchInfo.distance >= 1000 ? (eventInfo.matchInfo.distance / 1000).ToString("0.0")  + Util.GetUnit("km")  : eventInfo.matchInfo.distance.ToString ("0.0")  + Util.GetUnit("m");
			// The ascent uses the same rule as distance, so 850 gives "850.0" m.
			middleValueText2.text = eventInfo.matchInfo.elevation >= 1000 ? (eventInfo.matchInfo.elevation / 1000).ToString ("0.0")  + Util.GetUnit("km")  : eventInfo.matchInfo.elevation.ToString ("0.0")  + Util.GetUnit("m");
			middleValueText3.text = Util.GetI18NTimeStr(eventInfo.time);
            SetMatchExperienceShopStyle();
		}
		else
		{
			thumbImg.sprite = surfaceSprite [1];
			typeNameText.text = I18N.manager.GetText("BLS_297");
			desTitleText.text = I18N.manager.GetText("BLS_298");
			typeOutLineImg.color = Util.ColorFromString ("#CC4592");
			typeNameText.color = Util.ColorFromString ("#CC4592");
			middleText3.text = I18N.manager.GetText("BLS_300");
			middleValueText3.text = Util.GetI18NTimeStr(eventInfo.time);
			middleText1.text = I18N.manager.GetText("Difficulty");//难度
			middleText2.text = I18N.manager.GetText("BLS_299");
			middleValueText1.text = Util.GetDifficulty(eventInfo.regimentInfo.difficulty);
			middleValueText2.text = eventInfo.regimentInfo.type;
			// This throws when the regiment's workout is not already in workoutDict.
			Workout workout = GameController.manager.trainingMan.workoutDict[eventInfo.regimentInfo.wid];
			// Old step rows are removed before new ones are created, so reopening the page does
			// not duplicate them.
			Util.DeleteChildren(workoutStepParent, 0);
			for (int i = 0; i < workout.stepList.Count; i++) {
				IndexWorkoutStepItem info = Instantiate(prefab);
				// Steps are numbered from 1 for display.
				info.SetContent(workout.stepList[i], i + 1);
				info.transform.SetParent(workoutStepParent, false);
			}
		}
        StartCoroutine(Util.DownloadImage(eventInfo.thumbDetail, thumbImg));

		if (!GameController.manager.eventManager.IsMatch) {
			// Group workouts load the step chart from the regiment's chartUrl; matches draw an
			// elevation chart instead.
			StartCoroutine (Util.DownloadImage (eventInfo.regimentInfo.chartUrl, workoutStepChartImg));
		} else {
            //绘制动态高度折线图
            if (paintCoroutine != null) {
                // Stops any earlier drawing so two routes never paint into the same map.
                StopCoroutine(paintCoroutine);
            }
            string prefix = eventInfo.GetPrefix();
            // The map is only painted when the event has no prefix; the chart is always drawn.
            if (prefix == "")
            {
                paintCoroutine = StartCoroutine(Util.PaintMap(mapController, eventInfo.lines,
                                 eventInfo.directions, eventInfo.matchInfo.distance));
            }
            //绘制图表
            Util.DrawAndSetChartValue(eleChartParent, imagePrefab, mapController, eventInfo.lines,
                                        eventInfo.directions, prefix);
        }


    }

	/// <summary>
	/// Clears the event-only texts and the sign-up bar, because the same page object may have shown
	/// an event before.
	/// </summary>
	public void SetWorkoutInfo(Workout workout)
	{
        Debug.Log ("SetWorkoutInfo");
		infoType = EventInfoType.Workout;
		workoutRightGo.SetActiveFast(true);
		matchRightGo.SetActiveFast(false);
        sport.position = sportPos[1].position;

        //打开无数据时长按ui
        TSSBtn.enabled = true;
        IFBtn.enabled = true;

        //隐藏订单信息
        orderImage.gameObject.SetActiveFast(false);
        orderNumText.text = "";
        joinText.text = I18N.manager.GetText("StartTraining");
        desTitleText.text = "";
        desText.text = "";
        publisherText.text = "";
        typeOutLineImg.gameObject.SetActiveFast(false);
        // TSS and IF are fixed labels, and their values use default number formatting.
        middleText1.text = "TSS®";
		middleValueText1.text = workout.TSS.ToString();
        middleText2.text = "IF®";
        middleValueText2.text = workout.IF.ToString();
        middleText3.text = I18N.manager.GetText("TotalTime");
		thumbImg.sprite = surfaceSprite [1];
        // Duration is in seconds, e.g. 3725 shows as 01:02:05; a total of 24 hours or more drops
        // the day part.
        TimeSpan ts = new TimeSpan(0, 0, Convert.ToInt32(workout.duration));
        middleValueText3.text = ts.Hours.ToString("D2") + ":" + ts.Minutes.ToString("D2") + ":" + ts.Seconds.ToString("D2");

        // The date shown is the device's current local date, not a value taken from the workout.
        DateTime today = DateTime.Now;
        yearMonthText.text = today.Year + "/" + today.Month;
        dayText.text = today.Day.ToString();
		timeText.text = I18N.manager.GetText("TrainToday");
		nameText.Text = workout.name;

        Util.DeleteChildren(workoutStepParent, 0);
        for (int i = 0; i < workout.stepList.Count; i++)
        {
            IndexWorkoutStepItem info = Instantiate(prefab);
            info.SetContent(workout.stepList[i], i + 1);
            info.transform.SetParent(workoutStepParent, false);
        }
		PlanWorkoutInfo planInfo = null;
		// The scan compares each plan entry's wid with the workout id cast to int.
		for (int i = 0; i < GameController.manager.trainingMan.planWorkoutInfos.Count; i++) {
			// The last matching plan entry wins; with no match planInfo stays null and no chart
			// image is loaded.
			if (GameController.manager.trainingMan.planWorkoutInfos [i].wid == (int)workout.id) {
				planInfo = GameController.manager.trainingMan.planWorkoutInfos [i];
			}
		}

		if (planInfo != null) {
			StartCoroutine (Util.DownloadImage (planInfo.thumb, workoutStepChartImg));
		}

    }

    /// <summary>
    /// Runs every frame, so the labels and button states track time-dependent flags such as
    /// EventCanEnter and EventStart without needing an event.
    /// </summary>
    private void Update() {
        //以下为进入活动字样和按钮状态
        if (infoType == EventInfoType.Normal)
        {
            // Coaches can join only once entry opens; other players can also press it earlier to
            // sign up when not yet enrolled.
            joinBtn.interactable = !isRequesting && (!GameController.manager.eventManager.IsCoach && (GameController.manager.eventManager.EventCanEnter || !isOrdered) || GameController.manager.eventManager.IsCoach && GameController.manager.eventManager.EventCanEnter);
            if (!GameController.manager.eventManager.EventCanEnter)
            {
                if (!isOrdered && !GameController.manager.eventManager.IsCoach)
                {
                    // The sign-up label differs between matches and group workouts.
                    joinText.text = GameController.manager.eventManager.IsMatch ? I18N.manager.GetText("BLS_301") : I18N.manager.GetText("BLS_302");
                }
                else
                {
                    // Entry opens 30 minutes before the start, and the label shows that time.
                    joinText.text = Util.TimeStampToTimeStr(eventInfo.startTime - 30 * 60, "HH:mm") + I18N.manager.GetText("BLS_305");
                }
            }
            else
            {
                // Once entry is open, the label depends on whether the event has started.
                if (GameController.manager.eventManager.EventStart)
                    joinText.text = GameController.manager.eventManager.IsMatch ? I18N.manager.GetText("BLS_303") : I18N.manager.GetText("BLS_304");
                else
                {
                    joinText.text = I18N.manager.GetText("BLS_305");
                }
            }
            //活动中不可以退出活动
            cancelBtn.gameObject.SetActiveFast(!GameController.manager.eventManager.EventCanEnter
                                               && isOrdered && !GameController.manager.eventManager.IsCoach);
            // Called every frame so the color switch at sign-up close follows the server clock.
            SetOrderStatus();
        }
        else if (infoType == EventInfoType.Workout)
        {
            // Workouts have no enrollment, so cancel stays hidden.
            cancelBtn.gameObject.SetActiveFast(false);
        }
    }

    /// <summary>
    /// Writes the sign-up bar text and color from eventInfo's enrolled count and limit.
    /// </summary>
    void SetOrderStatus()
    {
        // A zero userLimitNum gives a ratio of infinity or NaN.
        float ratio = (float)eventInfo.enrolledNum / eventInfo.userLimitNum;
        // Sign-up closes 10 minutes before the start; server time is compared in milliseconds.
        bool endOrder = eventInfo.startTime * 1000 - 600000 <= NetworkController.manager.GetServerTime(Time.fixedTime);
        //报名条填充数据
        orderImage.color = orderNumText.color;
        string tipStr = Util.GetEventOrderShowText(eventInfo);
        if (endOrder)
            orderNumText.color = Util.GetColorForOrder(ratio);
        else
            orderNumText.color = eventInfo.enrolled ? Util.GetColorForOrder(2) : Util.GetColorForOrder(ratio);
        // For example, 12 enrolled out of 30 shows the tip text followed by "(12/30)".
        orderNumText.text = tipStr + "(" + eventInfo.enrolledNum + "/" + eventInfo.userLimitNum + ")";
    }
}
