/*
 * Gets riders into events, plan workouts, music workouts and step workouts. Each path first makes
 * sure the workout or event data is cached in the training or event manager, fetching it over HTTP
 * when the cached copy has no steps. It then sends an enter-room request through NetworkController
 * and, once that succeeds, loads the riding scene. All state is shared through
 * GameController.manager: eventManager.selectedInfo, the trainingMan workout dictionaries,
 * predefined_lines and the loading UI. GetEventInfo is expected to run before JoinEvent, because
 * OnEventJoined reads selectedInfo's lines and directions and, for team workouts, the cached
 * workout.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;
using SmartHTTP;
using UnityEngine.SceneManagement;
using Utils;
using System.IO;
using ReduxStyleStatus;
using BikeTrain;

/// <summary>
/// Not a MonoBehaviour, so every HTTP request and download runs as a coroutine started on
/// GameController.manager.
/// </summary>
public class JoinEventManager
{
    /// <summary>
    /// 加入事件
    /// </summary>
    public void JoinEvent(EventInfo eventInfo, Util.NoneParamFunction sucCallback = null, Util.NoneParamFunction failCallback = null)
    {
        // The match type comes from the event manager's flag, not from eventInfo. Audio is only
        // downloaded for team workouts.
        MatchType CurMatchType = MatchType.TeamWorkout;
        // For example, with IsMatch true, the type is Match even when eventInfo has audio, so no
        // download happens.
        if (GameController.manager.eventManager.IsMatch)
        {
            CurMatchType = MatchType.Match;
        }
        // The loading UI is hidden only on the success path and the audio-failure path; a failed
        // room enter leaves it to failCallback.
        GameController.manager.loadingUI.ShowWithText("", 0f);
        if (CurMatchType == MatchType.TeamWorkout && eventInfo.hasAudio)
        {
            // The local target is only the last segment of the URL, so a URL ending in
            // "/music/a.mp3" is saved as "a.mp3".
            string path = Path.GetFileName(eventInfo.audioUrl);
            Debug.Log("Start To Download AUDIO from " + eventInfo.audioUrl + "   to " + path);

            // Joining continues only from the download's success callback. Nothing after this call
            // in JoinEvent waits for the download.
            GameController.manager.StartCoroutine(WorkoutAudio.DownloadRoutine(eventInfo.audioUrl, path, eventInfo.audioHash,
                new Util.NoneParamFunction(() =>
                {
                    OnEventJoined(CurMatchType, eventInfo, sucCallback, failCallback);
                }),
                new Util.NoneParamFunction(() =>
                {
                    // On a failed download the room is never entered; the alert is shown, loading
                    // hidden and failCallback run.
                    GameController.manager.infoConfirmAlert.ShowWithText("下载音频文件失败");
                    GameController.manager.loadingUI.Hide();
                    failCallback?.Invoke();

                })));
        }
        else
        {
            // Matches and audio-less team workouts go straight to the room request, with the
            // loading UI still showing.
            OnEventJoined(CurMatchType, eventInfo, sucCallback, failCallback);
        }


    }

    /// <summary>
    /// SceneManager.LoadScene takes effect on the next frame, so sucCallback still runs while the
    /// current scene is loaded.
    /// </summary>
    void OnEventJoined(MatchType CurMatchType, EventInfo eventInfo, Util.NoneParamFunction sucCallback = null, Util.NoneParamFunction failCallback = null)
    {
        // Uses only the first line and direction of the selected event, so both lists must be
        // non-empty.
        NetworkController.manager.SendEnterRoom(CurMatchType, eventInfo.mapId,
            GameController.manager.eventManager.selectedInfo.lines[0],
            GameController.manager.eventManager.selectedInfo.directions[0],
            eventInfo.rid, () =>
            {
                if (!GameController.manager.eventManager.IsMatch)
                {
                    // Team workouts expect the workout to be cached already by GetEventInfo;
                    // otherwise the lookup throws.
                    GameController.manager.trainingMan.selectedWorkout = GameController.manager.trainingMan.workoutDict[eventInfo.regimentInfo.wid];
                }
                // Copies every selected line, although only the first one was sent in the room
                // request.
                GameController.manager.predefined_lines = GameController.manager.eventManager.selectedInfo.lines.ToArray();
                GameController.manager.loadingUI.Hide();
                // Scene index 2 is the riding scene, as used by every join path here.
                SceneManager.LoadScene(2);
                sucCallback?.Invoke();

            }, () =>
            {
                // The loading UI shown by JoinEvent is not hidden here; failCallback, if given,
                // must handle it.
                failCallback?.Invoke();
            });
    }

    /// <summary>
    /// Fetches one event, stores it through ParseOneEvent and makes it the selected event. On an
    /// HTTP failure the callback is never run; only the loading UI is hidden.
    /// </summary>
    public void GetEventInfo(int eid, Util.NoneParamFunction callback)
    {
        GameController.manager.loadingUI.ShowWithText("", 3f);
        string url = NetworkController.manager.HttpReqUrl + "/api/v2/match/event/" + eid;
        GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(url,
            GameController.manager.serverToken, (data) =>
       {
           UnityEngine.Debug.Log(data.ToJson());
           GameController.manager.eventManager.ParseOneEvent(data);
           // Assumes ParseOneEvent stored the event under the same eid; otherwise this lookup
           // throws and neither callback nor Hide runs.
           GameController.manager.eventManager.selectedInfo = GameController.manager.eventManager.eventDict[eid];
           EventInfo eventInfo = GameController.manager.eventManager.selectedInfo;

           // The event type is set to Normal before the workout check, so it stays set even if the
           // workout fetch below fails.
           GameStatusManager.Inst().GetReducer<IndexReducer>().SetEventType(EventInfoType.Normal);

           if (eventInfo.type == "regiment")
           {
               // Only a cached workout with steps is reused; an empty step list means only a
               // summary was cached, so the full workout is fetched.
               if (GameController.manager.trainingMan.workoutDict.ContainsKey(eventInfo.regimentInfo.wid) && GameController.manager.trainingMan.workoutDict[eventInfo.regimentInfo.wid].stepList.Count > 0)
               {
                   GameController.manager.loadingUI.Hide();
                   callback?.Invoke();
                   return;
               }
               else
               {
                   // Parsing fills workoutDict, which is what OnEventJoined later reads by the
                   // regiment's wid.
                   GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/workout/" + eventInfo.regimentInfo.wid
                   , GameController.manager.serverToken, (dt) =>
                   {
                       GameController.manager.trainingMan.ParseOneRidingWorkout(dt, default(WorkoutOriginIdx));
                       GameController.manager.loadingUI.Hide();
                       callback?.Invoke();
                   }, (code) =>
                      {
                          // A failed workout fetch leaves the event selected but skips the
                          // callback.
                          Debug.Log("code : " + code);
                          GameController.manager.loadingUI.Hide();
                      }));
               }
           }
           else
           {
               // Non-regiment events run the callback before hiding the loading UI, the reverse of
               // the regiment path.
               callback?.Invoke();
               GameController.manager.loadingUI.Hide();
           }
       }, (code) =>
       {
           Debug.Log("code : " + code);
           GameController.manager.loadingUI.Hide();
       }));
    }

    /// <summary>
    /// Sets the event type to Workout only once the workout has steps. A failed fetch sets no type
    /// and skips the callback. The loading UI is hidden on both paths but never shown here.
    /// </summary>
    public void GetPlanWorkoutInfo(int wid, Util.NoneParamFunction callback = null)
    {
        if (GameController.manager.trainingMan.workoutDict.ContainsKey(wid) && GameController.manager.trainingMan.workoutDict[wid].stepList.Count > 0)
        {
            GameStatusManager.Inst().GetReducer<IndexReducer>().SetEventType(EventInfoType.Workout);
            callback?.Invoke();
            GameController.manager.loadingUI.Hide();
        }
        else
        {
            GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/workout/" + wid
                , GameController.manager.serverToken, (dt) =>
                {
                    GameController.manager.trainingMan.ParseOneRidingWorkout(dt, default(WorkoutOriginIdx));
                    GameStatusManager.Inst().GetReducer<IndexReducer>().SetEventType(EventInfoType.Workout);
                    callback?.Invoke();
                    GameController.manager.loadingUI.Hide();
                }, (code) =>
                 {
                     Debug.Log("code : " + code);
                     GameController.manager.loadingUI.Hide();
                 }));
        }
    }

    /// <summary>
    /// 加入音乐骑行课程
    /// </summary>
    /// <param name="workout">课程数据</param>
    /// <param name="roomId">房间Id</param>
    /// <param name="callback"></param>
    public void JoinMusicWorkoutInfo(Workout workout, int roomId, Util.NoneParamFunction callback = null)
    {
        // Without a connected power or FEC device, the rider is offered a button to the device
        // page and the method returns without running callback.
        if (!BLEBridge.manager.ConnectPowerFecDevice())
        {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_787"),
                () => { GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Device); }, null, I18N.manager.GetText("BackToDevicePage"), "", -1, true);
            return;
        }

        // The same dictionary ParseOneMusicWorkout fills, so dic[mwid] on the fetch path reads the
        // entry just parsed.
        Dictionary<long, Workout> dic = GameController.manager.trainingMan.musicWorkoutDict;
        long mwid = workout.musicWorkout.mwid;
        string url = Utils.RequestUrl.getMusicWorkoutStepUrl;
        // Music workouts are never flagged as joined from the detail page.
        GameController.manager.trainingMan.isWorkoutInfoJoin = false;
        if (dic.ContainsKey(mwid) && dic[mwid].stepList.Count > 0)
        {
            // The callback runs before the music is downloaded, not after entering the room.
            callback?.Invoke();
            GameController.manager.loadingUI.ShowWithText("", 0f);
            GameController.manager.musicMan.DownloadMusic(dic[mwid], () =>
            {
                EnterMusicWorkout(workout, 0);
            }, () =>
            {
                GameController.manager.infoConfirmAlert.ShowWithText("音乐加载失败，请重试");
                GameController.manager.loadingUI.Hide();
            });
        }
        else
        {
            // On an HTTP failure the code only logs: the callback is not run and no alert is
            // shown.
            GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + url + mwid
               , GameController.manager.serverToken, (data) =>
               {
                   // Keeps the argument's originIdx on the parsed workout.
                   GameController.manager.trainingMan.ParseOneMusicWorkout(data, workout.originIdx);
                   callback?.Invoke();
                   GameController.manager.loadingUI.ShowWithText("", 0f);
                   // w and dic[mwid] are the same dictionary entry, so the download and the room
                   // request use the parsed workout with steps.
                   Workout w = GameController.manager.trainingMan.musicWorkoutDict[(long)workout.musicWorkout.mwid];

                   //进入房间并开始预加载音乐与音乐资源
                   GameController.manager.musicMan.DownloadMusic(dic[mwid], () =>
                   {
                       EnterMusicWorkout(w, 0);
                   }, () =>
                   {
                       GameController.manager.infoConfirmAlert.ShowWithText("音乐加载失败，请重试");
                       GameController.manager.loadingUI.Hide();
                   });
               }, (code) =>
                   {
                       Debug.Log("code : " + code);
                   }));
        }
    }

    /// <summary>
    /// 等待音乐或者MZO文件下载课程完毕接口
    /// </summary>
    /// <param name="workout"></param>
    /// <param name="roomId"></param>
    /// <param name="callback"></param>
    void EnterMusicWorkout(Workout workout, int roomId, Util.NoneParamFunction callback = null)
    {
        // Called only from the music-download success callbacks, without a callback argument.
        Debug.Log("下载完毕,进入房间");
        // Music workouts always use map 6, line 2 and the room id 0 passed in by both callers.
        NetworkController.manager.SendEnterRoom(MatchType.MusicWorkout, 6, 2, true, roomId, () =>
        {
            GameController.manager.trainingMan.selectedWorkout = workout;
            // Scoring is configured from the workout's musicWorkout data only after the room
            // request succeeds.
            GameController.manager.scoreMan.Config(GameController.manager.trainingMan.selectedWorkout.musicWorkout);
            Debug.Log(GameController.manager.trainingMan.selectedWorkout.stepList.Count + " !!!!!!!!!!!!! ");
            // Builds 60 lines by repeating the 6-line pattern, so index 6 is 2 again and index 59
            // is 40.
            GameController.manager.predefined_lines = new int[60];
            int[] linePattern = new int[] { 2, 31, 6, 26, 4, 40 };
            for (int i = 0; i < GameController.manager.predefined_lines.Length; i++)
            {
                GameController.manager.predefined_lines[i] = linePattern[i % linePattern.Length];
            }
            callback?.Invoke();
            SceneManager.LoadScene(2);
        });
    }

    /// <summary>
    /// 加入常规单车骑行课程（按照Step数据进行的课程）
    /// </summary>
    /// <param name="workout">课程数据</param>
    /// <param name="roomId">房间id</param>
    /// <param name="isWorkoutInfoJoin">是否从课程详情页进入</param>
    /// <param name="callback"></param>
    public void JoinWorkoutInfo(Workout workout, int roomId, bool isWorkoutInfoJoin, Util.NoneParamFunction callback = null)
    {

        // Same device check as the music path, but with the last alert argument false instead of
        // true.
        if (!BLEBridge.manager.ConnectPowerFecDevice())
        {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_787"),
                () => { GameStatusManager.Inst().GetReducer<IndexReducer>().SetShowPage(PageType.Device); }, null, I18N.manager.GetText("BackToDevicePage"), "", -1, false);
            // Here the callback also runs when no power device is connected, unlike the music
            // path.
            callback?.Invoke();
            return;
        }

        // The flag is set before any fetch, so it is already changed even if the fetch below
        // fails.
        GameController.manager.trainingMan.isWorkoutInfoJoin = isWorkoutInfoJoin;
        if (GameController.manager.trainingMan.workoutDict.ContainsKey(workout.id) && GameController.manager.trainingMan.workoutDict[workout.id].stepList.Count > 0)
        {
            // A cached workout with steps enters the room at once, with no HTTP request.
            EnterWorkout(GameController.manager.trainingMan.workoutDict[workout.id], roomId, callback);
        }
        else
        {
            GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.GET(NetworkController.manager.HttpReqUrl + "/api/v2/match/workout/" + workout.id,
                GameController.manager.serverToken, (data) =>
                {
                    GameController.manager.trainingMan.ParseOneRidingWorkout(data, workout.originIdx);
                    // Re-reads the workout from the dictionary, so the parsed version with steps
                    // is entered rather than the argument.
                    EnterWorkout(GameController.manager.trainingMan.workoutDict[workout.id], roomId, callback);
                }, (code) =>
                     {
                         // A failed fetch only logs; EnterWorkout and callback are not reached.
                         Debug.Log("code : " + code);
                     }));
        }

    }

    /// <summary>
    /// 等待确认进入课程接口
    /// </summary>
    /// <param name="workout"></param>
    /// <param name="roomId"></param>
    /// <param name="callback"></param>
    void EnterWorkout(Workout workout, int roomId, Util.NoneParamFunction callback = null)
    {
        // Step workouts use map 6 with the workout's own lid and direction. No failure handler is
        // passed, so a refused room request runs neither callback nor the scene load.
        NetworkController.manager.SendEnterRoom(MatchType.Workout, 6, workout.lid, workout.direction, roomId, () =>
        {
            GameController.manager.trainingMan.selectedWorkout = workout;
            // The ride gets a single predefined line, the workout's lid. For example, a workout
            // with lid 31 gives predefined_lines = {31}.
            GameController.manager.predefined_lines = new int[1];
            GameController.manager.predefined_lines[0] = GameController.manager.trainingMan.selectedWorkout.lid;
            callback?.Invoke();
            SceneManager.LoadScene(2);
        });
    }
}
