/*
 * Uploads a finished ride. The fit file goes to Qiniu storage under a token fetched from the game
 * server, then a JSON ride summary is posted to the server. When a road challenge or competition
 * result was built, that result is posted for ranking as well. Each public Upload* method
 * registers the summary with RecordRetransmissionMan under a tick-based key and then runs
 * SaveRidingRecord; only after every step succeeds does it remove that entry, clear the ST file
 * and call the caller's continuation. SaveRidingInfoToServer does its blocking work on a worker
 * thread and dispatches Unity calls and callbacks back to the main thread. CheckFinish marks the
 * activity finished and builds the result JSON that the ranking step later sends.
 */
using System;
using System.IO;
using UnityEngine;
using LitJson;
using Utils;
using UnityThreading;
using Qiniu.RPC;
using Qiniu.IO;
using Qiniu.IO.Resumable;
using System.Text;

public class RecordUploadMan
{
    /// <summary>
    /// Set only in SaveRidingRecord's success path, after SaveRidingInfoToServer reports that both
    /// the fit file and the summary post succeeded; only Init clears it.
    /// </summary>
    private bool fitUploadSuc = false;
    /// <summary>
    /// Set by the first Upload* call. Later calls, including the retries started from the alerts,
    /// see it and reuse the existing key and retransmission entry instead of registering a second
    /// one.
    /// </summary>
    private bool recordUploaded = false;
    public bool HasEnterUploading { get { return recordUploaded; } }
    public int rank = 0;
    /// <summary>
    /// Retransmission key: the UTC tick count, as a string, from the first Upload* call. Empty
    /// means no entry was registered, so the success callbacks skip the removal.
    /// </summary>
    private string onUploadingKey = "";

    /// <summary>
    /// Stays -1 until a competition rank response with rank &lt;= 0 supplies the server's reason
    /// code.
    /// </summary>
    public int reason = -1;
    /// <summary>
    /// Cleared by CheckValidate; when false, the road challenge and competition result JSON leaves
    /// out the bleInfo device array.
    /// </summary>
    private bool recordValidate = true;
    /// <summary>
    /// Set by CheckFinish the first time the goal is reached. It keeps CheckFinish from firing
    /// twice and picks the loading text in the road challenge and competition uploads.
    /// </summary>
    public bool activityFinish = false;
    /// <summary>
    /// Copy of GameUIControl.instance.totalRidingTime, taken when a result JSON is generated.
    /// </summary>
    public double recordRidingTime;

    /// <summary>
    /// True when the limit checker had recorded at least one lock at finish time (LockTimes != 0).
    /// </summary>
    public bool ShowResultLimit = false;

    /// <summary>
    /// Resets all per-ride state and drops the riding record. InitRidingRecord must follow before
    /// any upload, since the summary builder dereferences ridingRecord.
    /// </summary>
    public void Init()
    {
        ridingRecord = null;
        ridingRecordString = "";
        onUploadingKey = "";
        fitUploadSuc = false;
        recordUploaded = false;
        rank = 0;
        reason = -1;
        activityFinish = false;
        recordValidate = true;
        ShowResultLimit = false;
    }

    /// <summary>
    /// Starts a fresh record and clears the cached summary string, because
    /// GenerateRidingRecordString returns early whenever that string is non-empty. The times
    /// argument is later read as milliseconds since the Unix epoch when the summary's date is
    /// formatted.
    /// </summary>
    public void InitRidingRecord(DateTime dt, long times, string fitname)
    {
        ridingRecord = null;
        ridingRecordString = "";

        ridingRecord = new RidingRecord();

        ridingRecord.date = dt;
        ridingRecord.startRidingTime = times;
        ridingRecord.localfitName = fitname;
    }

    /// <summary>
    /// Same flow as UploadCommonRecord, but with no retry prompt: any failure hides the loading UI
    /// and exits the game. Common rides register an empty string in the slot where the ranking
    /// uploads pass their result JSON.
    /// </summary>
    public void UploadCommonRecordForce(Util.NoneParamFunction func)
    {
        GameController.manager.loadingUI.ShowWithText("", 0f);

        // Only the first call builds the summary and registers it, so the entry and key carry
        // across retries. The entry is registered before any network work and removed only in
        // success callbacks, so a failed upload leaves it in RecordRetransmissionMan.
        if (!recordUploaded)
        {
            onUploadingKey = DateTime.UtcNow.Ticks.ToString();
            GenerateRidingRecordString();

            string filePath = "";

            RecordRetransmissionMan.AddOneRecordToRetransmission(GameController.manager.CurMatchType, onUploadingKey, ridingRecordString, BikeManager.manager.stMan.fullName, filePath);
        }

        recordUploaded = true;

        // On success the cleanup runs in this order: drop the retransmission entry, clear the ST
        // file, then hand control to func.
        SaveRidingRecord(() => {
            if (onUploadingKey != "")
            {
                RecordRetransmissionMan.RmOneRecordRetransmissiont(onUploadingKey);
            }

            LanveviaSTManager.ClearSTFile(BikeManager.manager.stMan.fullName);

            func();
        }, () => {

            GameController.manager.loadingUI.Hide();
            Util.ExitGame();
        });
    }

    /// <summary>
    /// Uploads a ride without ranking. On failure the BLS_68 alert offers a retry, which re-enters
    /// this method with the same callbacks; recordUploaded keeps that retry from registering a
    /// second entry. Quitting either exits the game or, when exitCall is given, calls it instead.
    /// On success exitCall runs after func.
    /// </summary>
    public void UploadCommonRecord(Util.NoneParamFunction func, Util.NoneParamFunction exitCall = null)
    {
        GameController.manager.loadingUI.ShowWithText("", 0f);

        if (!recordUploaded)
        {
            onUploadingKey = DateTime.UtcNow.Ticks.ToString();
            GenerateRidingRecordString();

            string filePath = "";

            RecordRetransmissionMan.AddOneRecordToRetransmission(GameController.manager.CurMatchType, onUploadingKey, ridingRecordString, BikeManager.manager.stMan.fullName, filePath);
        }

        recordUploaded = true;

        SaveRidingRecord(() => {
            if (onUploadingKey != "")
            {
                RecordRetransmissionMan.RmOneRecordRetransmissiont(onUploadingKey);
            }

            LanveviaSTManager.ClearSTFile(BikeManager.manager.stMan.fullName);

            func();

            if (exitCall != null)
            {
                exitCall();
            }

        }, () => {

            GameController.manager.loadingUI.Hide();

            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_68"), () => {
                if (exitCall == null)
                {
                    UploadCommonRecord(func);
                }
                else
                {
                    UploadCommonRecord(func, exitCall);
                }
            }, () => {
                if (exitCall == null)
                {
                    Util.ExitGame();
                }
                else
                {
                    exitCall();
                }
            }, I18N.manager.GetText("BLS_69"), I18N.manager.GetText("Quit"));
        });
    }

    #region ROADCHALLENGE

    /// <summary>
    /// Uploads a road challenge, or a competition when CurMatchType is Competition, then posts the
    /// stored result for ranking. The registered entry carries RoadChallengeResult, which
    /// CheckFinish fills when the distance goal is passed.
    /// </summary>
    public void UploadRoadChallenge(Util.NoneParamFunction func)
    {
        if (!recordUploaded)
        {

            onUploadingKey = DateTime.UtcNow.Ticks.ToString();
            GenerateRidingRecordString();

            RecordRetransmissionMan.AddOneRecordToRetransmission(GameController.manager.CurMatchType, onUploadingKey, ridingRecordString, BikeManager.manager.stMan.fullName, GameController.manager.RoadChallengeResult);
        }

        recordUploaded = true;

        // While the ST recorder is running, an end marker is written whose last argument is
        // activityFinish, i.e. whether the distance goal was reached; the loading text differs the
        // same way. For competitions only the loading text is set.
        if (GameController.manager.CurMatchType == MatchType.RoadChallenge)
        {
            if (activityFinish)
            {
                GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_70"), 0f);

                if (BikeManager.manager.stMan.duringRecording)
                {
                    BikeManager.manager.stMan.encoder.WriteRoadChallengeEnd(NetManager.GetTime(), GameController.manager.exerInfo.lid, true);
                }
            }
            else
            {
                GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_71"), 0f);

                if (BikeManager.manager.stMan.duringRecording)
                {
                    BikeManager.manager.stMan.encoder.WriteRoadChallengeEnd(NetManager.GetTime(), GameController.manager.exerInfo.lid, false);
                }
            }
        }
        else if (GameController.manager.CurMatchType == MatchType.Competition)
        {
            GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_72"), 0f);
        }

        SaveRidingRecord(() => {

            // An empty result means there is nothing to rank, so the ride is complete once the
            // summary post succeeds.
            if (GameController.manager.RoadChallengeResult == "")
            {
                if (onUploadingKey != "")
                {
                    RecordRetransmissionMan.RmOneRecordRetransmissiont(onUploadingKey);
                }

                LanveviaSTManager.ClearSTFile(BikeManager.manager.stMan.fullName);

                func();
            }
            else
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(GameController.manager.RoadChallengeResult);

                // The cleanup calls run only in this success callback, so a ranking failure keeps
                // the retransmission entry. rank is read from the response's rank field before
                // func runs.
                GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/match/line/rank", GameController.manager.serverToken, bytes, (JsonData data) => {
                    Debug.LogError(data.ToJson());
                    if (onUploadingKey != "")
                    {
                        RecordRetransmissionMan.RmOneRecordRetransmissiont(onUploadingKey);
                    }

                    LanveviaSTManager.ClearSTFile(BikeManager.manager.stMan.fullName);

                    rank = (int)data["rank"];

                    func();
                }, (code) => {
                    Debug.LogError(code);

                    GameController.manager.loadingUI.Hide();

                    // A failed ranking call retries the whole method. Once the fit upload has
                    // succeeded, a retry skips the ride file and summary and goes straight to
                    // ranking.
                    GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_74"), () => {
                        UploadRoadChallenge(func);
                    }, () => {
                        Util.ExitGame();
                    }, I18N.manager.GetText("BLS_69"), I18N.manager.GetText("Quit"));
                }));
            }
        }, () => {

            GameController.manager.loadingUI.Hide();

            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_68"), () => {
                UploadRoadChallenge(func);
            }, () => {
                Util.ExitGame();
            }, I18N.manager.GetText("BLS_69"), I18N.manager.GetText("Quit"));
        });
    }

    #endregion

    #region COMPETITION

    /// <summary>
    /// Competition counterpart of UploadRoadChallenge: it posts CompetitionResult to the leg
    /// ranking endpoint, writes no end marker, and picks the loading text by activityFinish.
    /// </summary>
    public void UploadCompetition(Util.NoneParamFunction func)
    {
        if (!recordUploaded)
        {

            onUploadingKey = DateTime.UtcNow.Ticks.ToString();
            GenerateRidingRecordString();

            RecordRetransmissionMan.AddOneRecordToRetransmission(GameController.manager.CurMatchType, onUploadingKey, ridingRecordString, BikeManager.manager.stMan.fullName, GameController.manager.CompetitionResult);
        }

        recordUploaded = true;

        if (activityFinish)
        {
            GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_73"), 0f);
        }
        else
        {
            GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("CompetitionNotFinish"), 0f);
        }
        SaveRidingRecord(() => {

            if (GameController.manager.CompetitionResult == "")
            {
                if (onUploadingKey != "")
                {
                    RecordRetransmissionMan.RmOneRecordRetransmissiont(onUploadingKey);
                }

                LanveviaSTManager.ClearSTFile(BikeManager.manager.stMan.fullName);

                func();
            }
            else
            {
                Debug.Log(GameController.manager.CompetitionResult);
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(GameController.manager.CompetitionResult);

                GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/match/leg/rank", GameController.manager.serverToken, bytes, (JsonData data) => {
                    if (onUploadingKey != "")
                    {
                        RecordRetransmissionMan.RmOneRecordRetransmissiont(onUploadingKey);
                    }

                    LanveviaSTManager.ClearSTFile(BikeManager.manager.stMan.fullName);
                    Debug.Log(rank);
                    rank = (int)data["rank"];
                    // A rank of zero or below means the result was not ranked, and only then is
                    // the reason field read. For example, rank 0 sets reason from the response,
                    // while rank 3 leaves reason at its previous value.
                    if (rank <= 0)
                    {
                        reason = (int)data["reason"];
                        Debug.Log(reason);
                    }

                    func();
                }, (code) => {

                    Debug.Log(code);

                    GameController.manager.loadingUI.Hide();

                    GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_74"), () => {
                        UploadCompetition(func);
                    }, () => {
                        Util.ExitGame();
                    }, I18N.manager.GetText("BLS_69"), I18N.manager.GetText("Quit"));
                }));
            }
        }, () => {

            GameController.manager.loadingUI.Hide();

            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_68"), () => {
                UploadCompetition(func);
            }, () => {
                Util.ExitGame();
            }, I18N.manager.GetText("BLS_69"), I18N.manager.GetText("Quit"));
        });
    }

    #endregion

    #region Upload

    /// <summary>
    /// Gate in front of SaveRidingInfoToServer. FinishFitWritting is called on every call, ahead of
    /// the step that sizes and reads the fit file. Once fitUploadSuc is set, later calls go
    /// straight to func without any network work. Both callbacks may be null.
    /// </summary>
    public void SaveRidingRecord(Util.NoneParamFunction func = null, Util.NoneParamFunction failed = null)
    {
        BikeManager.manager.FinishFitWritting();
        if (fitUploadSuc)
        {
            if (func != null)
            {
                func();
            }
            return;
        }
        SaveRidingInfoToServer(() => {
            fitUploadSuc = true;

            if (func != null)
            {
                func();
            }
        }, () => {
            if (failed != null)
            {
                failed();
            }
        });
    }

    /// <summary>
    /// Polled during a ride; it fires func once when the current mode's goal is met. Road
    /// challenges and competitions need a distance strictly greater than the target, while workouts
    /// need PowerRidingTime at or above the workout duration. Because activityFinish is set first,
    /// later polls skip every branch until Init clears it.
    /// </summary>
    public void CheckFinish(Util.NoneParamFunction func)
    {
        if (GameController.manager.CurMatchType == MatchType.RoadChallenge && BikeManager.manager.GetPlayer().AccumulateDistance > GameController.manager.exerInfo.distance && !activityFinish)
        {
            activityFinish = true;
            // Elapsed time is the server time for Time.fixedTime minus startRidingTime, divided by
            // 1000, plus lastRacingTime; e.g. a difference of 125000 gives 125, and a
            // lastRacingTime of 30 makes 155. It must be set before the result is generated,
            // because the generator copies it into recordRidingTime.
            GameUIControl.instance.totalRidingTime = (NetworkController.manager.GetServerTime(Time.fixedTime) - BikeManager.manager.startRidingTime) / 1000f + BikeManager.manager.stMan.lastRacingTime;
            GameController.manager.RoadChallengeResult = GenerateRoadChallengeResult();
            ShowResultLimit = BikeManager.manager.limitChecker.LockTimes != 0;
            func();
        }

        if (GameController.manager.CurMatchType == MatchType.Competition && BikeManager.manager.GetPlayer().AccumulateDistance > GameController.manager.compLegInfo.distance && !activityFinish)
        {
            activityFinish = true;
            GameUIControl.instance.totalRidingTime = (NetworkController.manager.GetServerTime(Time.fixedTime) - BikeManager.manager.startRidingTime) / 1000f + BikeManager.manager.stMan.lastRacingTime;
            GameController.manager.CompetitionResult = GenerateCompetitionResult();
            ShowResultLimit = BikeManager.manager.limitChecker.LockTimes != 0;
            func();
        }

        // Workouts use the power riding time directly as the total time and build no result JSON.
        if (GameController.manager.CurMatchType == MatchType.Workout && !activityFinish && BikeManager.manager.GetPlayer().PowerRidingTime >= GameController.manager.trainingMan.selectedWorkout.duration)
        {
            activityFinish = true;
            GameUIControl.instance.totalRidingTime = BikeManager.manager.GetPlayer().PowerRidingTime;
            func();
        }
    }

    /// <summary>
    /// Runs the fit-file upload and the summary post on a worker thread that blocks on waits and
    /// polls between steps. The coroutine, the upload thread's creation, the summary post and every
    /// callback are dispatched to the main thread. The token and upload phases share one 60000 ms
    /// deadline, measured from NetManager.GetTime() at the start.
    /// </summary>
    private void SaveRidingInfoToServer(Util.NoneParamFunction succ, Util.NoneParamFunction fail)
    {

        UnityThreadHelper.CreateThread(() =>
        {
            try
            {
                long time = NetManager.GetTime();

                // No record means there is nothing to upload, which counts as success.
                if (ridingRecord == null)
                {
                    UnityThreadHelper.Dispatcher.Dispatch(() => { succ(); });
                    return;
                }

                // The storage key is the fit file's name without its directory; the same name goes
                // into fitUrl in the summary and in the result JSON.
                string key = Path.GetFileName(ridingRecord.localfitName);

                string upToken = "";

                Debug.Log(ridingRecord.localfitName);

                long length = new FileInfo(ridingRecord.localfitName).Length;

                // Token request body: the key, the file size in bytes, and an MD5 of the key
                // placed between a fixed prefix and suffix.
                StringBuilder maker = new StringBuilder();
                JsonWriter writer = new JsonWriter(maker);
                writer.WriteObjectStart();
                writer.WritePropertyName("key");
                writer.Write(key);
                writer.WritePropertyName("size");
                writer.Write(length);
                writer.WritePropertyName("code");
                writer.Write(NetworkController.manager.Md5Sum("lanvevia." + key + ".1230"));
                writer.WriteObjectEnd();
                var bytes = System.Text.Encoding.UTF8.GetBytes(maker.ToString());

                // The coroutine has to start on the main thread, so the dispatched action starts
                // it and returns a ManualResetEvent that either callback sets. The worker first
                // waits for the dispatch to hand back the event, then waits on the event for at
                // most 5000 ms.
                var waiter =
                UnityThreadHelper.Dispatcher.Dispatch(() =>
                {
                    System.Threading.ManualResetEvent e = new System.Threading.ManualResetEvent(false);
                    GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/stuffs/record/uptoken", GameController.manager.serverToken, bytes, (JsonData d) =>
                    {
                        try
                        {
                            upToken = (string)d;
                        }
                        finally
                        {
                            e.Set();
                        }
                    }, (code) =>
                    {
                        e.Set();
                    }));
                    return e;
                });

                waiter.Wait().WaitOne(5000);

                // A failed request, a response that cannot be cast to string, or a wait that timed
                // out all leave upToken empty; that throws into the outer catch, which reports
                // fail.
                if (upToken == "")
                {
                    throw new Exception("Get Up token Failed.. yeah,baby");
                }
                // The deadline is also checked after the token step, so a slow token response
                // alone can use up the 60 s budget.
                if (NetManager.GetTime() - time > 60000)
                {
                    UnityThreadHelper.Dispatcher.Dispatch(() =>
                    {
                        Debug.Log("Upload Time out");
                        fail();
                    });
                    return;
                }
                Settings setting = new Settings(4194304, 3);
                ResumablePutExtra extra = new ResumablePutExtra();
                ResumablePut client = new ResumablePut(setting, extra);
                bool success = false;

                bool finishUploadQiniu = false;
                UnityThreading.ActionThread qiniuThread = null;

                // The upload thread is created from the main thread, so qiniuThread stays null
                // until that dispatch runs; the timeout below checks for null before aborting.
                UnityThreadHelper.Dispatcher.Dispatch(() =>
                {

                    qiniuThread = UnityThreadHelper.CreateThread(() =>
                    {
                        CallRet ret = client.PutFile(upToken, ridingRecord.localfitName, key);
                        finishUploadQiniu = true;
                        success = ret.OK;
                    });
                });

                // Polls once per second. For example, if the token arrives after 3 s and the
                // upload is still running once more than 60 s have passed since the start, the
                // upload thread is aborted and fail is dispatched instead of succ.
                while (!finishUploadQiniu)
                {
                    System.Threading.Thread.Sleep(1000);
                    if (NetManager.GetTime() - time > 60000)
                    {
                        if (qiniuThread != null && qiniuThread.IsAlive)
                        {
                            qiniuThread.AbortWaitForSeconds(0.1f);
                        }
                        UnityThreadHelper.Dispatcher.Dispatch(() =>
                        {
                            Debug.Log("Upload Time out");
                            fail();
                        });
                        return;
                    }
                }
                // A result whose OK is false becomes an exception, so the outer catch reports
                // fail.
                if (!success)
                {
                    throw new Exception("Upload to Qiniu Error!!!!.....XCXC....");
                }
                // On the main thread this builds the summary if no Upload* method has built it
                // yet, then posts it; succ runs only when that post succeeds. Wait() blocks the
                // worker until this action has run, not until the HTTP post completes.
                UnityThreadHelper.Dispatcher.Dispatch(() =>
                {
                    Debug.Log("upload riding fit file success ... Thanks.." + key);

                    try
                    {
                        if (ridingRecordString == "")
                        {
                            GenerateRidingRecordString();
                        }
                        UploadRidingRecord(ridingRecord, () =>
                        {
                            succ();
                        }, fail);
                    }
                    catch
                    {
                        Debug.Log("UPLOADING to SERVER failed!!");
                        fail();
                    }

                })
                .Wait();
            }
            catch (Exception ex)
            {
                // Any exception on the worker, including the token and storage failures thrown
                // above, is reported as fail on the main thread.
                UnityThreadHelper.Dispatcher.Dispatch(() =>
                {
                    Debug.Log("upload workout file FAILED ... OOPs.." + ex.ToString());
                    fail();
                });
            }
        });
    }

    public RidingRecord ridingRecord;
    public string ridingRecordString = "";

    /// <summary>
    /// Posts the cached ridingRecordString, not a serialisation of r. On success it copies the
    /// server's total experience, experience gain, experience code and total gold into the shared
    /// managers before calling succ; any HTTP error calls fail.
    /// </summary>
    private void UploadRidingRecord(RidingRecord r, Util.NoneParamFunction succ, Util.NoneParamFunction fail)
    {
        string url = NetworkController.manager.HttpReqUrl + "/api/v2/riding/record";

        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(ridingRecordString);

        GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.POST(url,
                                              GameController.manager.serverToken,
                                              bytes,
            (JsonData data) =>
            {
                Debug.Log("data : " + data.ToJson());
                JsonData exp = data["experience"];
                GameController.manager.memberShipInfo.experience = (int)exp["all"];
                BikeManager.manager.deltaExp = (int)exp["rise"];
                BikeManager.manager.expReturnCode = (int)exp["code"];

                GameController.manager.userInfo.gold = (int)data["totalGold"];

                succ();
            },
            (code) =>
            {
                fail();
            }));
    }

    /// <summary>
    /// Clears recordValidate for competitions and road challenges when the default power device
    /// setting is 2. It must run before CheckFinish generates the result for the flag to have any
    /// effect.
    /// </summary>
    public void CheckValidate()
    {
        if (BLEBridge.manager.defaultPowerDevice == 2)
        {
            if (GameController.manager.CurMatchType == MatchType.Competition || GameController.manager.CurMatchType == MatchType.RoadChallenge)
            {
                recordValidate = false;
            }
        }
    }

    /// <summary>
    /// Builds the summary JSON once per ride from the player's stats and stores it in
    /// ridingRecordString. A non-empty string short-circuits, so Init or InitRidingRecord must
    /// clear it before another ride; ridingRecord must already be set.
    /// </summary>
    public void GenerateRidingRecordString()
    {
        if (ridingRecordString != "")
        {
            return;
        }

        MBike player = BikeManager.manager.GetPlayer();
        RidingStatsData statsData = BikeManager.manager.statsData;

        ridingRecord.fitUrl = Path.GetFileName(ridingRecord.localfitName);

        ridingRecord.NP = BikeManager.manager.NP;
        ridingRecord.time = player.RidingTime;

        float avgPower = statsData.AvgPower();
        // Calories are average power times riding time divided by 990, e.g. 200 × 3600 / 990 ≈
        // 727.3.
        ridingRecord.cal = (avgPower * ridingRecord.time) / 990;

        ridingRecord.elevation = statsData.totalElevation;
        ridingRecord.avgPower1min = statsData.AvgPower1min;
        ridingRecord.avgPower5sec = statsData.AvgPower5sec;
        ridingRecord.avgPower5min = statsData.AvgPower5min;
        ridingRecord.avgPower20min = statsData.AvgPower20min;
        ridingRecord.totalDistance = player.AccumulateDistance;
        ridingRecord.maxPower = statsData.maxPower;

        ridingRecord.height = player.userInfo.height;
        ridingRecord.weight = player.userInfo.weight;
        ridingRecord.FTP = GameController.manager.userInfo.FTP;
        ridingRecord.FTHR = 0;
        ridingRecord.MHR = 0;
        ridingRecord.avgPower = statsData.AvgPower();
        ridingRecord.avgHeart = statsData.AvgHeartRate();

        if (GameController.manager.CurMatchType == MatchType.Workout)
        {
            ridingRecord.wid = GameController.manager.trainingMan.selectedWorkout.id;
        }

        Debug.Log(GameController.manager.userInfo.FTP);
        // Training stress needs a positive FTP; otherwise TSS is -1, which also avoids dividing by
        // zero.
        if (GameController.manager.userInfo.FTP > 0)
        {
            float intensityFactor = BikeManager.manager.NP / GameController.manager.userInfo.FTP;

            // TSS = time × NP × IF / (FTP × 36), with IF = NP / FTP. For example, time 3600, NP
            // 250 and FTP 250 give IF 1 and 3600 × 250 / 9000 = 100.
            ridingRecord.TSS = ((ridingRecord.time * BikeManager.manager.NP) * intensityFactor) / (GameController.manager.userInfo.FTP * 36);
        }
        else
        {
            ridingRecord.TSS = -1;
        }

        var d = ridingRecord;
        StringBuilder maker = new StringBuilder();
        JsonWriter writer = new JsonWriter(maker);
        writer.WriteObjectStart();
        writer.WritePropertyName("rid");
        writer.Write(GameController.manager.roomMan.roomId);
        writer.WritePropertyName("NP");
        writer.Write(d.NP);
        writer.WritePropertyName("TSS");
        writer.Write(d.TSS);
        writer.WritePropertyName("date");
        // startRidingTime is milliseconds since the Unix epoch, and the date field is that
        // instant's local calendar date. For example, 0 yields 1970-01-01 at UTC or east of it,
        // and 1969-12-31 west of it.
        System.DateTime dt = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        dt = dt.AddMilliseconds(d.startRidingTime).ToLocalTime();
        writer.Write(dt.ToString("yyyy-MM-dd"));
        writer.WritePropertyName("startRidingTime");
        writer.Write(d.startRidingTime);
        writer.WritePropertyName("time");
        writer.Write(d.time);
        writer.WritePropertyName("elevation");
        writer.Write(d.elevation);
        writer.WritePropertyName("cal");
        writer.Write(d.cal);
        writer.WritePropertyName("fitUrl");
        writer.Write(d.fitUrl);
        writer.WritePropertyName("maxPower");
        writer.Write(d.maxPower);
        writer.WritePropertyName("FTP");
        writer.Write(d.FTP);
        writer.WritePropertyName("weight");
        writer.Write(d.weight);
        writer.WritePropertyName("height");
        writer.Write(d.height);
        writer.WritePropertyName("FTHR");
        writer.Write(d.FTHR);
        writer.WritePropertyName("MHR");
        writer.Write(d.MHR);
        writer.WritePropertyName("avgPower5sec");
        writer.Write(d.avgPower5sec);
        writer.WritePropertyName("avgPower1min");
        writer.Write(d.avgPower1min);
        writer.WritePropertyName("avgPower5min");
        writer.Write(d.avgPower5min);
        writer.WritePropertyName("avgPower20min");
        writer.Write(d.avgPower20min);
        writer.WritePropertyName("totalDistance");
        writer.Write(d.totalDistance);
        writer.WritePropertyName("startDistance");
        writer.Write(GameController.manager.startDistance);
        writer.WritePropertyName("avgPower");
        writer.Write(d.avgPower);
        writer.WritePropertyName("avgHeart");
        writer.Write(d.avgHeart);
        if (GameController.manager.CurMatchType == MatchType.Workout)
        {
            writer.WritePropertyName("wid");
            writer.Write(GameController.manager.trainingMan.selectedWorkout.id);
        }
        writer.WritePropertyName("map");
        writer.Write(4);
        writer.WritePropertyName("type");
        writer.Write(Util.GetPlayType(BLEBridge.manager.ConnectMode == ConnectMode.SpinningBike));
        writer.WritePropertyName("bleInfo");
        writer.WriteArrayStart();
        // Scans the first six device slots and skips empty ones; type is the slot index plus one,
        // so slot 0 is written as 1.
        for (int i = 0; i < 6; ++i)
        {
            DeviceStatus s = BLEBridge.manager.bleDevs[i];
            if (s == null) continue;
            writer.WriteObjectStart();
            writer.WritePropertyName("type");
            writer.Write(i + 1);
            writer.WritePropertyName("manufacturerID");
            writer.Write(s._DeducedManu);
            writer.WritePropertyName("modelNo");
            writer.Write(s.Model);
            writer.WritePropertyName("SN");
            writer.Write(s.serial_number_string);
            writer.WritePropertyName("name");
            writer.Write(s.Name);
            writer.WritePropertyName("deviceNum");
            writer.Write(s.deviceNum);
            writer.WritePropertyName("transimissionType");
            writer.Write(s.transimissionType);
            writer.WritePropertyName("manufactuner_name_string");
            writer.Write(s.manufactuner_name_string);
            writer.WritePropertyName("model_number_string");
            writer.Write(s.model_number_string);
            writer.WritePropertyName("C_Info");
            writer.Write(s.GetSupportBits());

            writer.WriteObjectEnd();
        }
        writer.WriteArrayEnd();
        writer.WriteObjectEnd();
        ridingRecordString = maker.ToString();
    }

    #endregion

    #region ROADCHALLENGE
    /// <summary>
    /// Road challenge result for the line ranking endpoint, called from CheckFinish after
    /// totalRidingTime is set. Its NP comes from statsData, whereas the summary uses
    /// BikeManager.NP.
    /// </summary>
    private string GenerateRoadChallengeResult()
    {
        recordRidingTime = GameUIControl.instance.totalRidingTime;
        StringBuilder maker = new StringBuilder();
        JsonWriter writer = new JsonWriter(maker);

        writer.WriteObjectStart();

        writer.WritePropertyName("totalDistance");
        writer.Write((double)BikeManager.manager.GetPlayer().AccumulateDistance);
        writer.WritePropertyName("lid");
        writer.Write(GameController.manager.exerInfo.lid);
        writer.WritePropertyName("time");
        writer.Write(recordRidingTime);
        writer.WritePropertyName("limit");
        writer.Write(BikeManager.manager.limitChecker.LockTimes);
        writer.WritePropertyName("fitUrl");
        writer.Write(Path.GetFileName(ridingRecord.localfitName));
        // bleInfo is included only while recordValidate holds; the device entries use the same
        // format as in the summary.
        if (recordValidate)
        {
            writer.WritePropertyName("bleInfo");
            writer.WriteArrayStart();
            for (int i = 0; i < 6; ++i)
            {
                DeviceStatus s = BLEBridge.manager.bleDevs[i];
                if (s == null) continue;
                writer.WriteObjectStart();
                writer.WritePropertyName("type");
                writer.Write(i + 1);
                writer.WritePropertyName("manufacturerID");
                writer.Write(s._DeducedManu);
                writer.WritePropertyName("modelNo");
                writer.Write(s.Model);
                writer.WritePropertyName("SN");
                writer.Write(s.serial_number_string);
                writer.WritePropertyName("name");
                writer.Write(s.Name);
                writer.WritePropertyName("deviceNum");
                writer.Write(s.deviceNum);
                writer.WritePropertyName("transimissionType");
                writer.Write(s.transimissionType);
                writer.WritePropertyName("manufactuner_name_string");
                writer.Write(s.manufactuner_name_string);
                writer.WritePropertyName("model_number_string");
                writer.Write(s.model_number_string);
                writer.WritePropertyName("C_Info");
                writer.Write(s.GetSupportBits());
                writer.WriteObjectEnd();
            }
            writer.WriteArrayEnd();
        }
        writer.WritePropertyName("NP");
        writer.Write((double)BikeManager.manager.statsData.NP);
        writer.WritePropertyName("startRidingTime");
        writer.Write(BikeManager.manager.startRidingTime);
        writer.WriteObjectEnd();

        Debug.Log(maker.ToString());
        return maker.ToString();
    }

    #endregion

    #region COMPETITION
    /// <summary>
    /// Competition result for the leg ranking endpoint. It has the road challenge fields, uses the
    /// leg's lid, and adds checkpoint times.
    /// </summary>
    private string GenerateCompetitionResult()
    {
        recordRidingTime = GameUIControl.instance.totalRidingTime;
        Debug.Log(GameUIControl.instance.totalRidingTime);
        Debug.Log(recordRidingTime);

        StringBuilder maker = new StringBuilder();
        JsonWriter writer = new JsonWriter(maker);

        writer.WriteObjectStart();
        writer.WritePropertyName("totalDistance");
        writer.Write((double)BikeManager.manager.GetPlayer().AccumulateDistance);
        writer.WritePropertyName("lid");
        writer.Write(GameController.manager.compLegInfo.lid);
        writer.WritePropertyName("limit");
        writer.Write(BikeManager.manager.limitChecker.LockTimes);
        Debug.LogWarning("LimitChecker" + BikeManager.manager.limitChecker.LimitWKG);
        writer.WritePropertyName("time");
        writer.Write(recordRidingTime);
        writer.WritePropertyName("fitUrl");
        writer.Write(Path.GetFileName(ridingRecord.localfitName));
        if (recordValidate)
        {
            writer.WritePropertyName("bleInfo");
            writer.WriteArrayStart();
            for (int i = 0; i < 6; ++i)
            {
                DeviceStatus s = BLEBridge.manager.bleDevs[i];
                if (s == null) continue;
                writer.WriteObjectStart();
                writer.WritePropertyName("type");
                writer.Write(i + 1);
                writer.WritePropertyName("manufacturerID");
                writer.Write(s._DeducedManu);
                writer.WritePropertyName("modelNo");
                writer.Write(s.Model);
                writer.WritePropertyName("SN");
                writer.Write(s.serial_number_string);
                writer.WritePropertyName("name");
                writer.Write(s.Name);
                writer.WritePropertyName("deviceNum");
                writer.Write(s.deviceNum);
                writer.WritePropertyName("transimissionType");
                writer.Write(s.transimissionType);
                writer.WritePropertyName("manufactuner_name_string");
                writer.Write(s.manufactuner_name_string);
                writer.WritePropertyName("model_number_string");
                writer.Write(s.model_number_string);
                writer.WritePropertyName("C_Info");
                writer.Write(s.GetSupportBits());
                writer.WriteObjectEnd();
            }
            writer.WriteArrayEnd();
        }
        writer.WritePropertyName("NP");
        writer.Write((double)BikeManager.manager.statsData.NP);
        writer.WritePropertyName("startRidingTime");
        writer.Write(BikeManager.manager.startRidingTime);
        writer.WritePropertyName("points");
        writer.WriteArrayStart();
        // Writes one object per checkpoint, in list order, with its idx and time; an empty list
        // yields an empty points array.
        for (int i = 0; i < GameController.manager.compMan.routeDataMan.checkPointDatas.Count; i++)
        {
            writer.WriteObjectStart();
            writer.WritePropertyName("idx");
            writer.Write(GameController.manager.compMan.routeDataMan.checkPointDatas[i].idx);
            writer.WritePropertyName("time");
            writer.Write(GameController.manager.compMan.routeDataMan.checkPointDatas[i].time);
            writer.WriteObjectEnd();
        }
        writer.WriteArrayEnd();
        writer.WriteObjectEnd();

        return maker.ToString();
    }

    #endregion
}
