/*
 * Keeps a binary ride record on disk through an encoder, with a JSON manifest beside it, so a ride
 * that stops without EndEncoding can later be resumed or handed over for upload. On the index
 * screen TryToRestoreRecordInIndex calls ParseManiFest and ShouldRestoreToLast. If the user
 * chooses to continue, it sets the match state and the static restoreLastUnfinish, enters the room
 * and loads the ride scene. In the ride scene TryToRestoreRecordInGame either replays the saved
 * file into the stats data and bike and reopens it for appending through ReCreateEncoder, or calls
 * Init to start a new file, whose header and manifest CreateEncoder writes. During the ride
 * WriteRoadChallengeResultToMain and WriteTrainingData rewrite the manifest from GameController
 * state. EndEncoding finishes the file and deletes the manifest, while EnSureFileClosed only
 * closes the stream.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;

/// <summary>
/// Instance fields hold the open encoder and the state parsed from the manifest. The static fields
/// lastFilePath and restoreLastUnfinish are shared by every instance, so the choice made on the
/// index screen is still visible when the ride scene asks TryToRestoreRecordInGame to act on it.
/// </summary>
public class LanveviaSTManager
{

    //def
    public bool duringRecording = false;
    /// <summary>
    /// Bare file name of the record created by CreateEncoder, without the directory;
    /// ReCreateEncoder does not change it.
    /// </summary>
    public string fileName;
    /// <summary>
    /// Full path of the record being written, set by both CreateEncoder and ReCreateEncoder.
    /// StoreManiFest receives it from the two public rewrite methods, so the manifest keeps naming
    /// the file that is actually open, including after a resume.
    /// </summary>
    public string fullName;

    /// <summary>
    /// Null after a failed Init. ReCreateEncoder replaces it with an encoder that appends to the
    /// restored file, and EndEncoding does not reset it.
    /// </summary>
    public LanveviaSTEncoder encoder;

    /// <summary>
    /// Racing time in seconds recovered from the replayed record, for example 60,000 ms stored as
    /// 60.0. It is set in the resume path of TryToRestoreRecordInGame.
    /// </summary>
    public float lastRacingTime;

    //private
    private SelfExerInfo roadInfo;      // for restore, keeping same code as main manager

    /// <summary>
    /// Null unless the manifest holds a complete RouteListInfo object. On resume, a non-null value
    /// makes the road challenge load the mirror FIT data before entering the room.
    /// </summary>
    private RouteListInfo mirrorInfo;     // for restore, keeping same code as main manager

    /// <summary>
    /// Filled by ParseManiFest only for Competition manifests and read by the Competition branch of
    /// the resume callback.
    /// </summary>
    private BasicLegInfo compInfo;      // for restore, keepic same code as main manager

    /// <summary>
    /// Filled for Workout and TeamWorkout manifests; its lid and direction choose the room entered
    /// on resume.
    /// </summary>
    private Workout workout;

    /// <summary>
    /// Built by ParseEventInfo for Match and TeamWorkout manifests. Its start time and duration
    /// decide whether the event can still be rejoined.
    /// </summary>
    private EventInfo eventInfo;

    /// <summary>
    /// Match type read from the manifest, with FreeRiding as the fallback when the key is missing
    /// or the file is absent.
    /// </summary>
    private MatchType matchType;

    /// <summary>
    /// Device mode recorded in the manifest. For a team workout it must equal the currently
    /// connected mode for a resume to be offered.
    /// </summary>
    private ConnectMode curConnectMode = ConnectMode.Bicycle;

    /// <summary>
    /// The manifest lives beside the records directory in the per-user folder, not inside it.
    /// </summary>
    private static string manifestFileName = "MATCH_MANI";


    // date: 2019-11-27 增加资料上传
    private string lastRoadChallengeResult = "";

    /// <summary>
    /// Records directory for the user who was current at construction. CreateEncoder creates it on
    /// first use.
    /// </summary>
    private string baseDir = null;
    /// <summary>
    /// The records directory is fixed when the manager is built, but the manifest path is resolved
    /// again on every GetFileFullName call. The two only stay in the same user folder while the
    /// current user id is unchanged.
    /// </summary>
    public LanveviaSTManager(){
        // The base directory is per user, so the user info must be loaded before construction.
        baseDir = GetFileFullName("records");
    }

    /// <summary>
    /// Path of the unfinished record taken from the manifest. An empty string means there is
    /// nothing to resume, and it is cleared again after upload or deletion.
    /// </summary>
    public static string lastFilePath = "";

    /// <summary>
    /// Set by the confirm callback on the index screen; TryToRestoreRecordInGame reads it once and
    /// clears it.
    /// </summary>
    public static bool restoreLastUnfinish = false;

    /// <summary>
    /// Builds persistentDataPath/&lt;user id&gt;/&lt;name&gt;. For user id 42 and name "records",
    /// the result is the records folder inside the "42" folder.
    /// </summary>
    private static string GetFileFullName(string name)
    {
        return Path.Combine(Path.Combine(UnityEngine.Application.persistentDataPath, GameController.manager.userInfo.id.ToString()), name);
    }

    /// <summary>
    /// Returns false instead of throwing. The caller decides what to do when no record file can be
    /// created, and encoder is null afterwards.
    /// </summary>
    public bool Init(uint uid)
    {
        try
        {
            // CreateEncoder creates the directory, the file and the header, then stores the
            // manifest. An exception in any of these steps lands in the catch below.
            encoder = CreateEncoder(uid);
            return true;
        }
        catch(Exception e)
        {
            Debug.LogError("Fatal Error Init Record File: " + e);
            // CreateEncoder sets duringRecording to true before writing the header and manifest,
            // so a later failure has to switch it off again here.
            duringRecording = false;
            encoder = null;
            return false;
        }
    }

    /// <summary>
    /// Called when the ride scene starts. With restoreLastUnfinish set, it replays the last record
    /// into the stats data and bike position and keeps appending to the same file; otherwise it
    /// starts a new file with an activity start for the current match type.
    /// </summary>
    public void TryToRestoreRecordInGame(long current_time_stamp)
    {
        // The player bike and the shared stats data are both rebuilt from the record in the resume
        // path and written to in both paths.
        MBike bike = BikeManager.manager.GetPlayer();
        RidingStatsData data = BikeManager.manager.statsData;
        if (restoreLastUnfinish)
        {
            // The flag is cleared before any work, so a later call in the same session starts a
            // fresh file instead of replaying the old one again.
            restoreLastUnfinish = false;
            //get coord dis for restore
            float coord_dis = bike.CurrentDistance;
            bool coord_dir = bike.Direction;
            uint routeId = (uint)bike.Tracker.route.id;
            bool challengeEnd = false;
            int coachRidingTime = 0;

            // Stays 0 if the file has no header, so the restored timestamps are then bare offsets.
            long startTimemSec = 0;
            // Running offset in milliseconds taken from the latest instant message; each replayed
            // record is stamped with the header start plus this value.
            int timeOffset = 0;
            int raceStart = 0;
            int racingTime = 0;
            // True once a moving record has been seen; a ChallengeStart sets it back to false so
            // the racing clock starts again.
            bool shouldCountRacingTime = false;

            // These flags record whether the file already contains an activity start or a
            // challenge start, so the resume code does not write either one a second time.
            bool hasActStart = false;
            bool hasChallengeStart = false;
            try
            {
                // FileMode.Open throws when the file is gone, which sends control to the catch
                // that deletes the files and quits. The using block closes this read stream before
                // the file is reopened for appending.
                using (FileStream file = new FileStream(lastFilePath, FileMode.Open))
                {
                    // The decoder takes one callback per message type. Each callback returns a
                    // bool, and true stops decoding after that message.
                    LanveviaSTDecoder decoder = new LanveviaSTDecoder(file, (com.dalmenex.app.proto.Header h) =>
                    {
                        // The header timestamp is in seconds; it is scaled to milliseconds to
                        // match the offsets and NetManager.GetTime.
                        startTimemSec = (long)h.Timestamp * 1000;
                        return false;
                    }, (com.dalmenex.app.proto.ActStart s) =>
                    {
                        // Only the presence of an activity start matters here; its contents are
                        // not replayed.
                        hasActStart = true;
                        return false;
                    }, (com.dalmenex.app.proto.ActEnd e) =>
                    {
                        // Returning true stops decoding at the activity end, so nothing after
                        // ActEnd is replayed.
                        return true;
                    }, (com.dalmenex.app.proto.Record r) =>
                    {
                        // The racing clock starts at the first record with non-zero speed;
                        // raceStart holds the offset of that record and is taken again after a
                        // ChallengeStart resets the flag.
                        if (r.Speed > 0 && !shouldCountRacingTime)
                        {
                            shouldCountRacingTime = true;
                            raceStart = timeOffset;
                        }
                        // Stored values are scaled integers: speed /1000, distance /100, and
                        // altitude as value/5 - 500. Example: altitude 3000 gives 100 m. The false
                        // argument marks replayed points as real samples rather than padding.
                        data.AddOne((int)r.Power, r.Speed / 1000f, (int)r.Cadence, (int)r.Heart, (float)r.Distance / 100, r.Altitude / 5f - 500, startTimemSec + timeOffset, false, coachRidingTime);
                        if (shouldCountRacingTime)
                        {
                            // Example: raceStart 5,000 and a record at offset 45,000 give a
                            // racingTime of 40,000 ms, which the wall-clock comparison below can
                            // only raise.
                            racingTime = timeOffset - raceStart;
                        }
                        return false;
                    }, (com.dalmenex.app.proto.DeviceEvent Event) =>
                    {
                        // Device events and reset stamps do not change the time base during
                        // replay, because records are stamped from the header start plus instant
                        // offsets only.
                        return false;
                    }, (com.dalmenex.app.proto.ResetTimeStamp ts) =>
                    {
                        return false;
                    }, (com.dalmenex.app.proto.ChallengeStart s) =>
                    {
                        // Marks that the file already started a challenge, so resuming a road
                        // challenge does not write a second ChallengeStart.
                        hasChallengeStart = true;
                        shouldCountRacingTime = false;
                        return false;
                    }, (com.dalmenex.app.proto.ChallengeEnd e) =>
                    {
                        // A finished challenge is detected even if messages follow it; the
                        // decision it drives is made after decoding.
                        challengeEnd = true;
                        return false;
                    }, (com.dalmenex.app.proto.LanveviaInstant i) =>
                    {
                        // Instant messages carry the running offset used as the timestamp for the
                        // records that follow, plus the route position to restore the bike to;
                        // only the last one seen survives the replay.
                        timeOffset = (int)i.mSecOffset;
                        routeId = i.Routeid;
                        coord_dir = i.Direction;
                        coord_dis = (float)i.Positiondistance / 100;
                        coachRidingTime = (int)i.coachRidingTime;
                        return false;
                    }, (com.dalmenex.app.proto.LapStart s) =>
                    {
                        // Lap offsets are in seconds, unlike record offsets, so they are scaled by
                        // 1000 before adding to the start.
                        long start_stamp = startTimemSec + (long)s.Timestampoffset * 1000;
                        // Each replayed lap start opens a lap in the stats data. The matching
                        // LapEnd then closes it with the stored totals instead of values computed
                        // again.
                        data.StartLap(start_stamp);
                        return false;
                    }, (com.dalmenex.app.proto.LapEnd e) =>
                    {
                        long stop_stamp = startTimemSec + (long)e.Timestampoffset * 1000;
                        // Lap totals use the same scaling as records: distance /100, time /1000,
                        // max speed /1000.
                        data.RestoreEndLap(stop_stamp, (float)e.Totaldistance / 100, (float)e.Totalascent, (float)e.Totaltime / 1000, (float)e.Totaldescent, (float)e.Totalcalories, (float)e.Maxcadence, (float)e.Maxheart, (float)e.Maxpower, (float)e.Maxspeed / 1000);
                        return false;
                    });
                    // Decode returns the byte offset up to which the file parsed cleanly;
                    // truncating there drops a half-written tail left by a crash, so the encoder
                    // reopened in append mode writes after the last whole message.
                    long upper_bound = decoder.Decode();
                    file.SetLength(upper_bound);
                }
                
                // Racing time is the larger of the wall-clock time since the first moving record
                // and the time covered by the replayed records. Example: start 1,000,000 ms,
                // raceStart 5,000, now 1,065,000 gives 60,000 ms even if the last record was at
                // offset 40,000.
                racingTime = Math.Max((int)(NetManager.GetTime() - (startTimemSec + raceStart)), racingTime);
                // Example: 60,000 ms becomes 60.0 seconds.
                lastRacingTime = racingTime / 1000f;
                var serverTime = NetworkController.manager.GetServerTime(Time.fixedTime);

                // A finished challenge resumes as free riding with the stored result, so the
                // challenge is not restarted.
                if (challengeEnd)
                {
                    GameController.manager.SetCurMatchTypeDirectly(MatchType.FreeRiding);
                    GameController.manager.RoadChallengeResult = this.lastRoadChallengeResult;
                    GameController.manager.onlineMatchMan.isChallengeMirror = false;
                }
                else if(racingTime > 0)
                {
                    // Racing mode is resumed with the elapsed milliseconds, so the race clock
                    // continues from where it stopped. A racing time of zero leaves racing mode
                    // untouched.
                    BikeManager.manager.SetRacingModeStart(racingTime) ;
                }
                
                //recreate fstream and encoder
                ReCreateEncoder(lastFilePath, startTimemSec, current_time_stamp);
                // With no replayed samples there is no last timestamp to bridge from, so no
                // padding is written.
                if (data.powerlst.Count > 0)
                {
                    //add instant for cov
                    //add for cov
                    long lastTime = data.timelst[data.timelst.Count - 1];
                    // A gap of more than 3 s since the last sample is bridged by two zero-power
                    // samples, one second after the last sample and one second before now, so the
                    // gap shows as a stop instead of being interpolated. Each sample is written to
                    // both the stats data and the file so the two stay in step.
                    if (current_time_stamp - lastTime > 3000)
                    {
                        // Example: last sample at 100,000 ms and now 110,000 ms give padding
                        // samples at 101,000 and 109,000 ms. A gap of exactly 3,000 ms gets none.
                        data.AddOne(0, 0, 0, 0, data.AccumulateDistance, data.latestElevation, lastTime + 1000, true, coachRidingTime);
                        // The instant message is written before its record, mirroring the replay,
                        // where each record takes the offset of the instant message before it.
                        encoder.WriteLanveviaInstantMsg(lastTime + 1000, (uint)bike.Tracker.route.id, bike.Direction, bike.CurrentDistance, coachRidingTime);
                        encoder.WriteRecord(0, 0f, 0, 0, data.AccumulateDistance, data.latestElevation, bike.CurrentSlope, lastTime + 1000, bike.bikeController.target_pos.x, bike.bikeController.target_pos.z);
                        data.AddOne(0, 0, 0, 0, data.AccumulateDistance, data.latestElevation, current_time_stamp - 1000, true,coachRidingTime);
                        encoder.WriteLanveviaInstantMsg(current_time_stamp - 1000, (uint)bike.Tracker.route.id, bike.Direction, bike.CurrentDistance, coachRidingTime);
                        encoder.WriteRecord(0, 0f, 0, 0, data.AccumulateDistance, data.latestElevation, bike.CurrentSlope, current_time_stamp - 1000, bike.bikeController.target_pos.x, bike.bikeController.target_pos.z);
                    }
                }

                // The saved riding direction is restored before the offset sign is checked against
                // it.
                bike.bikeController.direction = coord_dir;
                // The lateral offset sign must match the riding direction: positive when riding
                // forward, negative when backward.
                if (coord_dir && bike.Offset < 0)
                {
                    // Example: riding forward with an offset of -1.5 sets 1.5, so the bike stays
                    // at the same lateral distance on the correct side.
                    bike.bikeStatus.SetOffset(-bike.Offset);
                    bike.bikeController.SetStartOffset(bike.Offset);
                }
                else if (!coord_dir && bike.Offset > 0)
                {
                    bike.bikeStatus.SetOffset(-bike.Offset);
                    bike.bikeController.SetStartOffset(bike.Offset);
                }
                // The restored route distance is given both to the bike controller and to
                // GameController as the starting distance.
                bike.bikeController.startDistance = coord_dis;
                GameController.manager.startDistance = coord_dis;
                // A coach in a team workout keeps the current route position; everyone else is
                // placed back on the saved route and direction.
                if (GameController.manager.CurMatchType != MatchType.TeamWorkout || !GameController.manager.eventManager.IsCoach)
                {
                    // The bike is moved onto the saved route first, and then the route guider is
                    // pointed at the same route and direction.
                    bike.bikeController.ResetPosition(true, (int)routeId);
                    bike.routeGuider.ResetToRoute((int)routeId, coord_dir);
                }
                // Distance and riding time come from the replayed stats data, so counters shown
                // after the resume continue from the saved totals.
                bike.bikeController.accumulateDistance = data.AccumulateDistance;
                bike.bikeController.ridingTime = data.ridingTime;
                // This reads the last element of coachTimelst and throws if it is empty; the catch
                // below then deletes the record and quits.
                bike.PowerRidingTime = BikeManager.manager.statsData.coachTimelst[BikeManager.manager.statsData.coachTimelst.Count - 1];
                // The same coach riding time is copied into three places, so each one resumes from
                // the same value.
                bike.GetComponent<FixRouteControl>().powerAddTime = bike.PowerRidingTime;
                BikeManager.manager.lastRidingTime = bike.PowerRidingTime;
                // The current position index in the route data is recalculated from the restored
                // distance, so route progress lines up with where the bike now is.
                GameController.manager.compMan.routeDataMan.ReCalCurPosIdx(data.AccumulateDistance);

                // If the interrupted file never got an activity start, one is written now for the
                // current match type so the resumed file is complete. A challenge start is added
                // only if none was recorded and the challenge had not ended.
                if (!hasActStart)
                {
                    // A road challenge writes the segment exercise activity type, followed by a
                    // challenge start unless the file already had one or the challenge had already
                    // ended.
                    if (GameController.manager.CurMatchType == MatchType.RoadChallenge)
                    {
                        encoder.WriteActStart(current_time_stamp, (uint)Utils.Util.activity_type.ACTIVITY_TYPE_SEG_EXERCISE);
                        if (!hasChallengeStart && !challengeEnd)
                            encoder.WriteRoadChallengeStart(current_time_stamp, GameController.manager.exerInfo.lid);
                    }
                    else if (GameController.manager.CurMatchType == MatchType.Competition)
                    {
                        // Competitions write an activity start only for the Official and Basic
                        // types; any other curType writes none.
                        if (GameController.manager.compMan.curType == CompetitionType.Official)
                        {
                            encoder.WriteActStart(current_time_stamp, (uint)Utils.Util.activity_type.ACTIVITY_TYPE_COMPETITION);
                        }
                        else if (GameController.manager.compMan.curType == CompetitionType.Basic)
                        {
                            encoder.WriteActStart(current_time_stamp, (uint)Utils.Util.activity_type.ACTIVITY_TYPE_BASIC_COMPETITION);
                        }
                    }
                    else if (GameController.manager.CurMatchType == MatchType.Workout)
                    {
                        encoder.WriteActStart(current_time_stamp, (uint)Utils.Util.activity_type.ACTIVITY_TYPE_WORKOUT);
                    }
                    else if (GameController.manager.CurMatchType == MatchType.TeamWorkout)
                    {
                        encoder.WriteActStart(current_time_stamp, (uint)Utils.Util.activity_type.ACTIVITY_TYPE_COORDINATE_WORKOUT);
                    }
                    else if (GameController.manager.CurMatchType == MatchType.Match)
                    {
                        encoder.WriteActStart(current_time_stamp, (uint)Utils.Util.activity_type.ACTIVITY_TYPE_ONLINE_MATCH);
                    }
                    else if (GameController.manager.CurMatchType == MatchType.FreeRiding)
                    {
                        encoder.WriteActStart(current_time_stamp, (uint)Utils.Util.activity_type.ACTIVITY_TYPE_FREERIDE);
                    }
                }
                
            }
            catch(Exception e)
            {
                // Any failure during the resume deletes both the record and the manifest before
                // quitting, so the next launch does not offer the same record again.
                Debug.LogError(e);
                ClearSTFile(lastFilePath);
                ClearManiFile();
                Application.Quit();
            }
        }
        else
        {
            // When the file cannot be created, the user is told and the app quits on confirm. The
            // writes below still run against a null encoder.
            if (!Init(GameController.manager.userInfo.id))
            {
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_89"), delegate ()
                {
                    Application.Quit();
                });
            }
            // Same mapping from match type to activity type as the resume path. A new road
            // challenge also always writes its challenge start right away.
            if (GameController.manager.CurMatchType == MatchType.RoadChallenge)
            {
                encoder.WriteActStart(current_time_stamp, (uint)Utils.Util.activity_type.ACTIVITY_TYPE_SEG_EXERCISE);
                encoder.WriteRoadChallengeStart(current_time_stamp, GameController.manager.exerInfo.lid);
            }
            else if (GameController.manager.CurMatchType == MatchType.Competition)
            {
                if (GameController.manager.compMan.curType == CompetitionType.Official)
                {
                    encoder.WriteActStart(current_time_stamp, (uint)Utils.Util.activity_type.ACTIVITY_TYPE_COMPETITION);
                }
                else if (GameController.manager.compMan.curType == CompetitionType.Basic)
                {
                    encoder.WriteActStart(current_time_stamp, (uint)Utils.Util.activity_type.ACTIVITY_TYPE_BASIC_COMPETITION);
                }
            }
            else if (GameController.manager.CurMatchType == MatchType.Workout)
            {
                encoder.WriteActStart(current_time_stamp, (uint)Utils.Util.activity_type.ACTIVITY_TYPE_WORKOUT);
            }
            else if (GameController.manager.CurMatchType == MatchType.Match)
            {
                encoder.WriteActStart(current_time_stamp, (uint)Utils.Util.activity_type.ACTIVITY_TYPE_ONLINE_MATCH);
            }
            else if (GameController.manager.CurMatchType == MatchType.FreeRiding)
            {
                encoder.WriteActStart(current_time_stamp, (uint)Utils.Util.activity_type.ACTIVITY_TYPE_FREERIDE);
            }
            else if (GameController.manager.CurMatchType == MatchType.TeamWorkout)
            {
                encoder.WriteActStart(current_time_stamp, (uint)Utils.Util.activity_type.ACTIVITY_TYPE_COORDINATE_WORKOUT);
            }
        }

    }

    /// <summary>
    /// Called from the index screen. Reads the manifest and, if an unfinished non-empty record
    /// exists, offers to resume it or hands it over for upload and clears it.
    /// </summary>
    public void TryToRestoreRecordInIndex()
    {
        // ParseManiFest can throw on a malformed manifest or a missing required key, and that
        // exception leaves this method.
        ParseManiFest();
        // ShouldRestoreToLast has a side effect: an empty record is deleted and lastFilePath
        // cleared on the first call, so the call in this log line already does that cleanup.
        Debug.Log(" ShouldRestoreToLast() : " + ShouldRestoreToLast());
        if (ShouldRestoreToLast())
        {
            Debug.Log("Last ... Record ... is ... Not ... Completed");
            // _mt is the effective type used for the resume check and for the upload; the confirm
            // callback applies the same FreeRiding mapping to CurMatchType.
            MatchType _mt;
            bool ifRestore = true;
            // Free riding is resumed as a road challenge, on the road info the manifest holds for
            // it; a plain free ride holds none.
            if(matchType == MatchType.FreeRiding)
            {
                _mt = MatchType.RoadChallenge;
            }
            else
            {
                _mt = matchType;
            }
            // Example: startTime 1,000 s and time 600 s end at 1,600,000 ms. A server time of
            // 1,600,000 or later means the event is over.
            if (_mt == MatchType.Match)
            {
                // Event start and duration are in seconds and server time is in milliseconds; an
                // event that has already ended cannot be rejoined and is only uploaded.
                ifRestore = (eventInfo.startTime + eventInfo.time) * 1000 > NetworkController.manager.GetServerTime(Time.fixedTime);
            }
            else if (_mt == MatchType.TeamWorkout)
            {
                // A team workout is also not resumed when the connected device mode differs from
                // the one recorded.
                ifRestore = (eventInfo.startTime + eventInfo.time) * 1000 > NetworkController.manager.GetServerTime(Time.fixedTime) && curConnectMode == BLEBridge.manager.ConnectMode;
            }
            else if (_mt == MatchType.RoadChallenge && roadInfo == null)
            {
                // A plain free ride has no road to resume on, so it is only uploaded.
                ifRestore = false;
            }
            if (ifRestore)
            {
                // The message text depends on the type; match and team workout events use their
                // own text.
                string matchStr = I18N.manager.GetText("BLS_76");
                if (_mt == MatchType.Match || _mt == MatchType.TeamWorkout)
                {
                    matchStr = I18N.manager.GetText("BLS_246");
                }

                // The first delegate runs when the user chooses to continue and the second when
                // the user declines. The last two arguments are the labels of those two buttons.
                GameController.manager.infoConfirmAlert.ShowWithText(string.Format(I18N.manager.GetText("BLS_839"), matchStr), delegate ()
                {
                    GameController.manager.isLimitRecreate = true;
                    // CurMatchType is set before entering the room, so the resumed ride scene and
                    // TryToRestoreRecordInGame see the restored type.
                    if (matchType == MatchType.FreeRiding)
                    {
                        GameController.manager.CurMatchType = MatchType.RoadChallenge;
                    }
                    else
                    {
                        GameController.manager.CurMatchType = matchType;
                    }
                    
                    // Read by TryToRestoreRecordInGame once the ride scene starts; that is where
                    // the record is actually replayed.
                    restoreLastUnfinish = true;
                    Debug.Log(restoreLastUnfinish + " --- ");
                    if (GameController.manager.CurMatchType == MatchType.RoadChallenge)
                    {
                        // The mirror flag is cleared first and set again only when the manifest
                        // held mirror info.
                        GameController.manager.onlineMatchMan.isChallengeMirror = false;
                        // roadInfo is not null here, because a road challenge without road info
                        // was already excluded by ifRestore.
                        GameController.manager.predefined_lines = roadInfo.lines.ToArray();
                        GameController.manager.exerInfo = roadInfo;
                        if (mirrorInfo != null)
                        {
                            GameController.manager.mirrorInfo = mirrorInfo;
                            // The mirror FIT data is read from a fixed file name in the user's
                            // folder, next to the manifest.
                            string fitpath = Path.Combine(Application.persistentDataPath, GameController.manager.userInfo.id.ToString());
                            fitpath = Path.Combine(fitpath, Utils.Util.mirrorFitName);
                            GameController.manager.loadingUI.ShowWithText(I18N.manager.GetText("BLS_63"));
                            GameController.manager.onlineMatchMan.isChallengeMirror = true;
                            // The list is cleared before reading, so mirror data from an earlier
                            // ride is not mixed with the new read.
                            GameController.manager.fitDataList.Clear();
                            // Mirror time is in seconds and is passed in milliseconds. If the
                            // mirror FIT data fails to load, the challenge continues without the
                            // mirror.
                            GameController.manager.fitReader.ReadFitSource(fitpath, (long)(GameController.manager.mirrorInfo.time * 1000), GameController.manager.exerInfo.distance, delegate ()
                            {

                                // The room is entered with the first saved line and direction and
                                // room id 0. The ride scene loads only from the success callback,
                                // after the loading UI is hidden.
                                NetworkController.manager.SendEnterRoom(GameController.manager.CurMatchType, (uint)Utils.ChallengeMode.DIFFICULTY, roadInfo.lines[0], roadInfo.directions[0], 0, delegate ()
                                {
                                    GameController.manager.loadingUI.Hide();
                                    UnityEngine.SceneManagement.SceneManager.LoadScene((int)Utils.Scenes.ROAD);
                                }, null);
                            }, delegate ()
                            {
                                // When reading the mirror fails, mirror state is cleared and the
                                // same room entry runs as for a challenge with no mirror.
                                GameController.manager.mirrorInfo = null;
                                GameController.manager.onlineMatchMan.isChallengeMirror = false;

                                NetworkController.manager.SendEnterRoom(GameController.manager.CurMatchType, (uint)Utils.ChallengeMode.DIFFICULTY, roadInfo.lines[0], roadInfo.directions[0], 0, delegate ()
                                {
                                    GameController.manager.loadingUI.Hide();
                                    UnityEngine.SceneManagement.SceneManager.LoadScene((int)Utils.Scenes.ROAD);
                                }, null);
                            }

                            );
                        }
                        else
                        {
                            // Without mirror info the room is entered directly; no loading UI was
                            // shown in this branch.
                            NetworkController.manager.SendEnterRoom(GameController.manager.CurMatchType, (uint)Utils.ChallengeMode.DIFFICULTY, roadInfo.lines[0], roadInfo.directions[0], 0, delegate ()
                            {
                                GameController.manager.loadingUI.Hide();
                                UnityEngine.SceneManagement.SceneManager.LoadScene((int)Utils.Scenes.ROAD);
                            }, null);
                        }

                    }
                    else if (GameController.manager.CurMatchType == MatchType.Competition)
                    {

                        // The saved leg ids become the predefined lines, and the first id and
                        // direction choose the room.
                        GameController.manager.predefined_lines = compInfo.ids.ToArray();
                        GameController.manager.compLegInfo = compInfo;

                        GameController.manager.compeCid = compInfo.cid;
                        // The leg data is fetched first. Its bytes are parsed into the route data
                        // only after the room is entered and just before the scene loads.
                        Utils.Util.GetCompLegData(compInfo, delegate (byte[] bytes)
                        {
                            NetworkController.manager.SendEnterRoom(GameController.manager.CurMatchType, (uint)Utils.ChallengeMode.DIFFICULTY, compInfo.ids[0], compInfo.directions[0], 0, delegate ()
                            {
                                GameController.manager.compMan.routeDataMan.ParseData(bytes, false);
                                UnityEngine.SceneManagement.SceneManager.LoadScene((int)Utils.Scenes.ROAD);

                            }, null);

                        }, delegate ()
                        {
                            // On failure only an error is logged; no room is entered and no scene
                            // is loaded.
                            Debug.LogError("Get Route Error");
                        });
                    }
                    else if (GameController.manager.CurMatchType == MatchType.Workout)
                    {
                        // A workout enters the room on the workout's own line and direction with
                        // room id 0, and selects the workout just before loading the scene.
                        NetworkController.manager.SendEnterRoom(GameController.manager.CurMatchType, (uint)Utils.ChallengeMode.DIFFICULTY, (int)workout.lid, workout.direction, 0, delegate ()
                        {
                            GameController.manager.trainingMan.selectedWorkout = workout;
                            UnityEngine.SceneManagement.SceneManager.LoadScene((int)Utils.Scenes.ROAD);
                        }, null);
                    }
                    else if (GameController.manager.CurMatchType == MatchType.TeamWorkout)
                    {
                        // A team workout enters the event's room id on the workout's line, and
                        // restores the event lines, the workout and the selected event before
                        // loading the scene.
                        NetworkController.manager.SendEnterRoom(GameController.manager.CurMatchType, (uint)Utils.ChallengeMode.DIFFICULTY, (int)workout.lid, workout.direction, eventInfo.rid, delegate ()
                        {
                            GameController.manager.predefined_lines = eventInfo.lines.ToArray();
                            GameController.manager.trainingMan.selectedWorkout = workout;
                            GameController.manager.eventManager.selectedInfo = eventInfo;
                            UnityEngine.SceneManagement.SceneManager.LoadScene((int)Utils.Scenes.ROAD);
                        }, null);
                    }
                    else if (GameController.manager.CurMatchType == MatchType.Match)
                    {

                        // A match uses the event's first line and direction together with the
                        // event room id.
                        NetworkController.manager.SendEnterRoom(GameController.manager.CurMatchType, (uint)Utils.ChallengeMode.DIFFICULTY, eventInfo.lines[0], eventInfo.directions[0], eventInfo.rid, delegate ()
                        {
                            GameController.manager.eventManager.selectedInfo = eventInfo;
                            GameController.manager.predefined_lines = eventInfo.lines.ToArray();

                            UnityEngine.SceneManagement.SceneManager.LoadScene((int)Utils.Scenes.ROAD);
                        }, null);
                    }

                }, delegate ()
                {
                    // Declining uploads the record under a tick-based world id and clears the
                    // manifest, except for a coach with a selected team workout event.
                    Utils.Util.NoneParamFunction fn = delegate ()
                    {
                        // The current UTC tick count is used as a world id for the upload, so each
                        // upload call gets its own value.
                        string worldID = DateTime.UtcNow.Ticks.ToString();
                        RecordRetransmissionMan.ConvertFromSTMani(_mt, worldID, lastFilePath, lastRoadChallengeResult);

                        // Only the manifest is deleted here; the record file is left at
                        // lastFilePath for the upload handover.
                        ClearManiFile();
                        lastFilePath = "";
                    };

                    // This checks the live CurMatchType and event selection at the time of the
                    // click, not _mt parsed from the manifest.
                    if(!(GameController.manager.CurMatchType == MatchType.TeamWorkout && GameController.manager.eventManager.selectedInfo != null && GameController.manager.eventManager.IsCoach))
                    {
                        fn();
                    }
                }, I18N.manager.GetText("ContinueGame"), I18N.manager.GetText("BLS_247"));
            }
            else
            {
                // When resuming is not possible, a single-button alert is shown, and confirming
                // uploads the record and clears the manifest as in the decline path.
                GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_248"), delegate ()
                {
                    string worldID = DateTime.UtcNow.Ticks.ToString();
                    RecordRetransmissionMan.ConvertFromSTMani(_mt, worldID, lastFilePath, lastRoadChallengeResult);

                    ClearManiFile();
                    lastFilePath = "";
                }, null, I18N.manager.GetText("OK"));
            }
        }
        else
        {
            // Reached when there is no manifest, the record file is missing, or the record was
            // empty and has just been deleted.
            Debug.Log("Last ... Record ... is ... Completed");
        }

    }


    //private
    private LanveviaSTEncoder CreateEncoder(uint uid)
    {
        // The per-user records folder may not exist yet on the first recording.
        if (!Directory.Exists(baseDir))
        {
            Directory.CreateDirectory(baseDir);
        }
        // ts is passed both to the encoder as its time base and to the header. A resume later
        // recovers it from the header as startTimemSec.
        long ts = NetManager.GetTime();
        DateTime dt = DateTime.Now;
        // The name has the form MATCH_<uid>-<yyyy-MM-dd-HH-mm-ss>-log.st in local time.
        // FileMode.Create below replaces any existing file of the same name.
        string filename = "MATCH_" + uid.ToString() + "-" + dt.ToString("yyyy-MM-dd-HH-mm-ss") + "-log.st";
        fileName = filename;
        string fn = Path.Combine(baseDir, filename);
        fullName = fn;
        Debug.Log(fn);
        var _f = new FileStream(fn, FileMode.Create);
        // Set once the file exists, before the header write, so a later failure in Init has to
        // reset it.
        duringRecording = true;
        var _encoder = new LanveviaSTEncoder(_f, ts);
        _encoder.WriteHeader(1, ts);
        // The manifest is written after the header, so it names a file that already starts with a
        // header.
        StoreManiFest(fn);
        return _encoder;
    }
    /// <summary>
    /// Rewrites the manifest as JSON with the record path, match type, device mode and the info
    /// needed to re-enter the session; it is called again whenever results change, so its latest
    /// state wins.
    /// </summary>
    private static void StoreManiFest(string fn)
    {

        // FileMode.Create truncates the old manifest, so each call replaces it completely instead
        // of adding to it.
        using (FileStream stream = new FileStream(GetFileFullName(manifestFileName), FileMode.Create))
        {
            // Generate text to store
            StringBuilder s = new StringBuilder();
            LitJson.JsonWriter w = new LitJson.JsonWriter(s);
            w.WriteObjectStart();
            w.WritePropertyName("lastSTFile");
            w.Write(fn);
            w.WritePropertyName("matchType");
            // Stored as an int and cast back to MatchType by ParseManiFest.
            w.Write((int)GameController.manager.CurMatchType);
            w.WritePropertyName("deviceType");
            w.Write((int)BLEBridge.manager.ConnectMode);
            // Free riding and any type not listed here store only the three common keys.
            if(GameController.manager.CurMatchType == MatchType.RoadChallenge)
            {
                w.WritePropertyName("SelfExerInfo");
                WriteSelfExerInfo(w);
                // Mirror info is stored only while a mirror ride is active; on read, its absence
                // makes the parse fail and mirrorInfo becomes null.
                if (GameController.manager.mirrorInfo != null && GameController.manager.onlineMatchMan.isChallengeMirror)
                {
                    w.WritePropertyName("RouteListInfo");
                    WriteMirrorInfo(w);
                }
                // The current challenge result is stored with the road info; ParseManiFest reads
                // it back into lastRoadChallengeResult for the upload.
                w.WritePropertyName("RoadChallengeResult");
                w.Write(GameController.manager.RoadChallengeResult);

            }
            else if(GameController.manager.CurMatchType == MatchType.Competition)
            {
                // The leg info includes the checkpoint progress from routeDataMan, so a resumed
                // competition continues from the last checkpoint.
                w.WritePropertyName("compLegInfo");
                WriteCompLegInfo(w);
                w.WritePropertyName("CompetitionResult");
                w.Write(GameController.manager.CompetitionResult);
            }
            else if (GameController.manager.CurMatchType == MatchType.Workout)
            {
                w.WritePropertyName("workoutInfo");
                WriteWorkoutInfo(w);
            }
            else if(GameController.manager.CurMatchType == MatchType.Match)
            {
                w.WritePropertyName("eventInfo");
                WriteEventInfo(w);
            }
            else if (GameController.manager.CurMatchType == MatchType.TeamWorkout)
            {
                w.WritePropertyName("workoutInfo");
                WriteWorkoutInfo(w);
                w.WritePropertyName("eventInfo");
                WriteEventInfo(w);
            }
            w.WriteObjectEnd();

            // Write data to File
            byte[] writeData = System.Text.Encoding.UTF8.GetBytes(s.ToString());
            stream.Write(writeData, 0, writeData.Length);
        }
        
    }

    //对战 相关 eventInfo
    public static void WriteEventInfo(LitJson.JsonWriter w)
    {
        // selectedInfo must be set for Match and TeamWorkout; its regimentInfo or matchInfo must
        // be set to match its type.
        EventInfo info = GameController.manager.eventManager.selectedInfo;
        w.WriteObjectStart();
        w.WritePropertyName("eid");
        w.Write(info.eid);
        w.WritePropertyName("rid");
        w.Write(info.rid);
        w.WritePropertyName("name");
        w.Write(info.name);
        w.WritePropertyName("intro");
        w.Write(info.intro);
        w.WritePropertyName("thumb");
        w.Write(info.thumb);
        w.WritePropertyName("type");
        w.Write(info.type);
        w.WritePropertyName("time");
        w.Write(info.time);
        w.WritePropertyName("startTime");
        w.Write(info.startTime);
        w.WritePropertyName("creator");
        w.Write(info.creator);
        w.WritePropertyName("relay");
        w.Write(info.relay);
        w.WritePropertyName("enrolled");
        w.Write(info.enrolled);
        w.WritePropertyName("enrolledNum");
        w.Write(info.enrolledNum);
        w.WritePropertyName("ADUrl");
        w.Write(info.ADUrl);
        w.WritePropertyName("mapId");
        w.Write(info.mapId);

        // Match events store match distances; all other event types store the regiment fields.
        // ParseEventInfo reads them back flat under eventInfo using the same type check.
        if (info.type == "match")
        {
            w.WritePropertyName("distance");
            w.Write(info.matchInfo.distance);
            w.WritePropertyName("overDistance");
            w.Write(info.matchInfo.overDistance);
            w.WritePropertyName("elevation");
            w.Write(info.matchInfo.elevation);
            w.WritePropertyName("leastTime");
            w.Write(info.matchInfo.leastTime);
            w.WritePropertyName("start_distance");
            w.Write(info.matchInfo.startDistance);
        }
        else
        {

            // Regiment fields are written flat into the same object; ParseEventInfo reads them
            // back from the same level.
            w.WritePropertyName("coachId");
            w.Write(info.regimentInfo.coachId);
            w.WritePropertyName("narraters");
            w.WriteArrayStart();
            for (int i = 0; i < info.regimentInfo.narraters.Length; i++)
            {
                w.Write(info.regimentInfo.narraters[i]);
            }
            w.WriteArrayEnd();
            w.WritePropertyName("virtualCoachID");
            w.Write(info.regimentInfo.virtualCoachID);
            w.WritePropertyName("wid");
            w.Write(info.regimentInfo.wid);
            // This second "type" key sits in the same object as the event type above. Parsing
            // reads "type" into both fields, and only this value is kept.
            w.WritePropertyName("type");
            w.Write(info.regimentInfo.type);
            w.WritePropertyName("difficulty");
            w.Write(info.regimentInfo.difficulty);
            w.WritePropertyName("chartUrl");
            w.Write(info.regimentInfo.chartUrl);
        }

        // Resuming enters the room with lines[0] and directions[0], so the two arrays are kept in
        // the same order.
        w.WritePropertyName("lines");
        w.WriteArrayStart();
        foreach (var line in info.lines)
        {
            w.Write(line);
        }
        w.WriteArrayEnd();

        w.WritePropertyName("directions");
        w.WriteArrayStart();
        foreach (var direction in info.directions)
        {
            w.Write(direction);
        }
        w.WriteArrayEnd();
        w.WriteObjectEnd();
    }

    //训练数据
    public static void WriteWorkoutInfo(LitJson.JsonWriter w)
    {
        // Some keys differ from field names: "dir" holds direction and "fitUrl" holds chartUrl.
        // ParseManiFest reads them under the same keys.
        w.WriteObjectStart();
        w.WritePropertyName("wid");
        w.Write(GameController.manager.trainingMan.selectedWorkout.id);
        w.WritePropertyName("name");
        w.Write(GameController.manager.trainingMan.selectedWorkout.name);
        w.WritePropertyName("duration");
        w.Write(GameController.manager.trainingMan.selectedWorkout.duration);
        w.WritePropertyName("IF");
        w.Write(GameController.manager.trainingMan.selectedWorkout.IF);
        w.WritePropertyName("available");
        w.Write(GameController.manager.trainingMan.selectedWorkout.available);
        w.WritePropertyName("TSS");
        w.Write(GameController.manager.trainingMan.selectedWorkout.TSS);
        w.WritePropertyName("intro");
        w.Write(GameController.manager.trainingMan.selectedWorkout.intro);
        w.WritePropertyName("dir");
        w.Write(GameController.manager.trainingMan.selectedWorkout.direction);
        w.WritePropertyName("lid");
        w.Write(GameController.manager.trainingMan.selectedWorkout.lid);
        w.WritePropertyName("fitUrl");
        w.Write(GameController.manager.trainingMan.selectedWorkout.chartUrl);
        w.WritePropertyName("cont");
        w.Write(GameController.manager.trainingMan.selectedWorkout.cont);
        w.WritePropertyName("rest");
        w.Write(GameController.manager.trainingMan.selectedWorkout.rest);
        w.WritePropertyName("isFTP");
        w.Write(GameController.manager.trainingMan.selectedWorkout.isFTP);
        w.WritePropertyName("isRTT");
        w.Write(GameController.manager.trainingMan.selectedWorkout.isRTT);
        w.WritePropertyName("creater");
        w.Write(GameController.manager.trainingMan.selectedWorkout.creater);
        w.WritePropertyName("isMyTeamWork");
        w.Write(GameController.manager.trainingMan.selectedWorkout.originIdx.isMyTeamWork);
        w.WritePropertyName("catIdx");
        w.Write(GameController.manager.trainingMan.selectedWorkout.originIdx.catIdx);
        w.WritePropertyName("preWorkOutId");
        w.Write(GameController.manager.trainingMan.selectedWorkout.originIdx.preWorkOutId);
        w.WritePropertyName("listIdx");
        w.Write(GameController.manager.trainingMan.selectedWorkout.originIdx.listIdx);
        w.WritePropertyName("workoutId");
        w.Write(GameController.manager.trainingMan.selectedWorkout.originIdx.workoutId);
        w.WritePropertyName("tipList");
        // Each tip is written as an object with step, offset, tip, duration and beginTime, the
        // same keys ParseManiFest reads.
        w.WriteArrayStart();
        for (int i = 0; i < GameController.manager.trainingMan.selectedWorkout.tipList.Count; i++)
        {
            w.WriteObjectStart();
            w.WritePropertyName("step");
            w.Write(GameController.manager.trainingMan.selectedWorkout.tipList[i].step);
            w.WritePropertyName("offset");
            w.Write(GameController.manager.trainingMan.selectedWorkout.tipList[i].offset);
            w.WritePropertyName("tip");
            w.Write(GameController.manager.trainingMan.selectedWorkout.tipList[i].tip);
            w.WritePropertyName("duration");
            w.Write(GameController.manager.trainingMan.selectedWorkout.tipList[i].duration);
            w.WritePropertyName("beginTime");
            w.Write(GameController.manager.trainingMan.selectedWorkout.tipList[i].beginTime);
            w.WriteObjectEnd();
        }
        w.WriteArrayEnd();
        // Steps keep their index and end time, so a resumed workout rebuilds the step list exactly
        // as written.
        w.WritePropertyName("stepList");
        w.WriteArrayStart();
        for (int i = 0; i < GameController.manager.trainingMan.selectedWorkout.stepList.Count; i++)
        {
            w.WriteObjectStart();
            w.WritePropertyName("idx");
            w.Write(GameController.manager.trainingMan.selectedWorkout.stepList[i].idx);
            w.WritePropertyName("duration");
            w.Write(GameController.manager.trainingMan.selectedWorkout.stepList[i].duration);
            w.WritePropertyName("targetPower");
            w.Write(GameController.manager.trainingMan.selectedWorkout.stepList[i].targetPower);
            w.WritePropertyName("targetCadence");
            w.Write(GameController.manager.trainingMan.selectedWorkout.stepList[i].targetCadence);
            w.WritePropertyName("unit");
            w.Write(GameController.manager.trainingMan.selectedWorkout.stepList[i].unit);
            w.WritePropertyName("intensity");
            w.Write(GameController.manager.trainingMan.selectedWorkout.stepList[i].intensity);
            w.WritePropertyName("zhName");
            w.Write(GameController.manager.trainingMan.selectedWorkout.stepList[i].zhName);
            w.WritePropertyName("enName");
            w.Write(GameController.manager.trainingMan.selectedWorkout.stepList[i].enName);
            w.WritePropertyName("endTime");
            w.Write(GameController.manager.trainingMan.selectedWorkout.stepList[i].endTime);
            w.WriteObjectEnd();
        }
        w.WriteArrayEnd();
        // isWorkoutInfoJoin belongs to trainingMan, not to the workout; it is stored here and
        // written back to trainingMan by ParseManiFest.
        w.WritePropertyName("isWorkoutInfoJoin");
        w.Write(GameController.manager.trainingMan.isWorkoutInfoJoin);
        w.WriteObjectEnd();
    }

    //CompLegInfo
    public static void WriteCompLegInfo(LitJson.JsonWriter w)
    {
        // curType is taken from compMan, not from the leg info; on parse it is written straight
        // back to compMan.
        w.WriteObjectStart();
        w.WritePropertyName("curType");
        w.Write((int)GameController.manager.compMan.curType);
        // "lid" is written twice in this object, here and below, with the same value each time.
        w.WritePropertyName("lid");
        w.Write(GameController.manager.compLegInfo.lid);
        w.WritePropertyName("rid");
        w.Write(GameController.manager.compLegInfo.rid);
        w.WritePropertyName("name");
        w.Write(GameController.manager.compLegInfo.name);
        w.WritePropertyName("compeName");
        w.Write(GameController.manager.compLegInfo.compeName);
        w.WritePropertyName("difficulty");
        w.Write(GameController.manager.compLegInfo.difficulty);
        // The key is spelled "introl" and must match the read in ParseManiFest.
        w.WritePropertyName("introl");
        w.Write(GameController.manager.compLegInfo.intro);
        w.WritePropertyName("distance");
        w.Write(GameController.manager.compLegInfo.distance);
        w.WritePropertyName("elevation");
        w.Write(GameController.manager.compLegInfo.elevation);
        w.WritePropertyName("avgSlope");
        w.Write(GameController.manager.compLegInfo.avgSlope);
        w.WritePropertyName("leastTime");
        w.Write(GameController.manager.compLegInfo.leastTime);
        w.WritePropertyName("fileUrl");
        w.Write(GameController.manager.compLegInfo.fileUrl);
        w.WritePropertyName("fileHash");
        w.Write(GameController.manager.compLegInfo.fileHash);
        w.WritePropertyName("type");
        w.Write(GameController.manager.compLegInfo.type);
        w.WritePropertyName("routeType");
        w.Write((int)GameController.manager.compLegInfo.routeType);
        w.WritePropertyName("cid");
        w.Write(GameController.manager.compLegInfo.cid);
        w.WritePropertyName("lid");
        w.Write(GameController.manager.compLegInfo.lid);
        w.WritePropertyName("message");
        w.Write(GameController.manager.compLegInfo.message);
        w.WritePropertyName("fetchRank");
        w.Write(GameController.manager.compLegInfo.fetchRank);
        w.WritePropertyName("end_at");
        // The field endTime is stored under "end_at" and read back as a long.
        w.Write(GameController.manager.compLegInfo.endTime);
        w.WritePropertyName("mapId");
        w.Write(GameController.manager.compLegInfo.mapId);


        // ids and directions are parallel lists; the resume uses the first entry of each to enter
        // the room.
        w.WritePropertyName("ids");
        w.WriteArrayStart();
        for (int i = 0; i < GameController.manager.compLegInfo.ids.Count; i++)
        {
            w.Write(GameController.manager.compLegInfo.ids[i]);
        }
        w.WriteArrayEnd();
        w.WritePropertyName("directions");
        w.WriteArrayStart();
        for (int i = 0; i < GameController.manager.compLegInfo.directions.Count; i++)
        {
            w.Write(GameController.manager.compLegInfo.directions[i]);
        }
        w.WriteArrayEnd();
        // Threshold values are stored as a plain array and parsed back as floats.
        w.WritePropertyName("threshold");
        w.WriteArrayStart();
        for (int i = 0; i < GameController.manager.compLegInfo.threshold.Count; i++)
        {
            w.Write(GameController.manager.compLegInfo.threshold[i]);
        }
        w.WriteArrayEnd();
        // Each ranking entry becomes its own object with the same keys that ParseManiFest reads
        // for rankInfos.
        w.WritePropertyName("rankInfos");
        w.WriteArrayStart();
        for (int i = 0; i < GameController.manager.compLegInfo.rankInfos.Count; i++)
        {
            RankInfo rankinfo = GameController.manager.compLegInfo.rankInfos[i];
            w.WriteObjectStart();
            w.WritePropertyName("rank");
            w.Write(rankinfo.rank);
            w.WritePropertyName("time");
            w.Write(rankinfo.time);
            w.WritePropertyName("weight");
            w.Write(rankinfo.weight);
            w.WritePropertyName("wkg");
            w.Write(rankinfo.wkg);
            w.WritePropertyName("medal");
            w.Write(rankinfo.medal);
            w.WritePropertyName("uid");
            w.Write(rankinfo.uid);
            w.WritePropertyName("nickName");
            w.Write(rankinfo.nickName);
            w.WriteObjectEnd();
        }
        w.WriteArrayEnd();
        // The single rankInfo is stored as a nested object with the same keys as each rankInfos
        // entry.
        w.WritePropertyName("rankInfo");
        w.WriteObjectStart();
        w.WritePropertyName("rank");
        w.Write(GameController.manager.compLegInfo.rankInfo.rank);
        w.WritePropertyName("time");
        w.Write(GameController.manager.compLegInfo.rankInfo.time);
        w.WritePropertyName("weight");
        w.Write(GameController.manager.compLegInfo.rankInfo.weight);
        w.WritePropertyName("wkg");
        w.Write(GameController.manager.compLegInfo.rankInfo.wkg);
        w.WritePropertyName("medal");
        w.Write(GameController.manager.compLegInfo.rankInfo.medal);
        w.WritePropertyName("uid");
        w.Write(GameController.manager.compLegInfo.rankInfo.uid);
        w.WritePropertyName("nickName");
        w.Write(GameController.manager.compLegInfo.rankInfo.nickName);
        w.WriteObjectEnd();
        w.WritePropertyName("symbol");
        w.Write(GameController.manager.compLegInfo.symbol);

        // Checkpoint progress comes from routeDataMan rather than from the leg info, so the
        // resumed race knows which checkpoints were already passed.
        w.WritePropertyName("curCheckPointIdx");
        w.Write(GameController.manager.compMan.routeDataMan.curCheckPointIdx);
        w.WritePropertyName("lastCheckPointIdx");
        w.Write(GameController.manager.compMan.routeDataMan.lastCheckPointIdx);
        w.WritePropertyName("checkPointDatas");
        w.WriteArrayStart();
        for (int i = 0; i < GameController.manager.compMan.routeDataMan.checkPointDatas.Count; i++)
        {
            w.WriteObjectStart();
            w.WritePropertyName("idx");
            w.Write(GameController.manager.compMan.routeDataMan.checkPointDatas[i].idx);
            w.WritePropertyName("time");
            w.Write(GameController.manager.compMan.routeDataMan.checkPointDatas[i].time);
            w.WriteObjectEnd();
        }
        w.WriteArrayEnd();
        // The point field offSet is stored under the key "offset".
        w.WritePropertyName("points");

        w.WriteArrayStart();
        for (int i = 0; i < GameController.manager.compLegInfo.points.Count; i++)
        {
            w.WriteObjectStart();
            w.WritePropertyName("idx");
            w.Write(GameController.manager.compLegInfo.points[i].idx);
            w.WritePropertyName("name");
            w.Write(GameController.manager.compLegInfo.points[i].name);
            w.WritePropertyName("offset");
            w.Write(GameController.manager.compLegInfo.points[i].offSet);
            w.WritePropertyName("time");
            w.Write(GameController.manager.compLegInfo.points[i].time);
            w.WriteObjectEnd();
        }
        w.WriteArrayEnd();
        w.WriteObjectEnd();
    }

    //SelfExerInfo
    public static void WriteSelfExerInfo(LitJson.JsonWriter w)
    {
        // Road info for a road challenge; ParseManiFest rebuilds lid, name, type, distance,
        // elevation, difficulty, lines and directions from it.
        w.WriteObjectStart();
        w.WritePropertyName("lid");
        w.Write(GameController.manager.exerInfo.lid);
        w.WritePropertyName("name");
        w.Write(GameController.manager.exerInfo.name);
        w.WritePropertyName("type");
        w.Write(GameController.manager.exerInfo.type);
        w.WritePropertyName("distance");
        w.Write(GameController.manager.exerInfo.distance);
        w.WritePropertyName("elevation");
        w.Write(GameController.manager.exerInfo.elevation);
        w.WritePropertyName("difficulty");
        w.Write(GameController.manager.exerInfo.difficulty);
        w.WritePropertyName("selfRank");
        w.Write(GameController.manager.exerInfo.selfRank);
        w.WritePropertyName("selfTime");
        w.Write(GameController.manager.exerInfo.selfTime);



        // Lines and directions are parallel; the resume enters the room with lines[0] and
        // directions[0].
        w.WritePropertyName("lines");
        w.WriteArrayStart();
        foreach (var line in GameController.manager.exerInfo.lines)
        {
            w.Write(line);
        }
        w.WriteArrayEnd();

        w.WritePropertyName("directions");
        w.WriteArrayStart();
        foreach (var direction in GameController.manager.exerInfo.directions)
        {
            w.Write(direction);
        }
        w.WriteArrayEnd();
        w.WriteObjectEnd();
    }

    /// <summary>
    /// mirrorInfo must not be null here; StoreManiFest checks it before calling. time is in seconds
    /// and is scaled to milliseconds when the mirror FIT data is read on resume.
    /// </summary>
    public static void WriteMirrorInfo(LitJson.JsonWriter w)
    {
        w.WriteObjectStart();
        w.WritePropertyName("rank");
        w.Write(GameController.manager.mirrorInfo.rank);
        w.WritePropertyName("time");
        w.Write(GameController.manager.mirrorInfo.time);
        w.WritePropertyName("height");
        w.Write(GameController.manager.mirrorInfo.height);
        w.WritePropertyName("weight");
        w.Write(GameController.manager.mirrorInfo.weight);

        w.WritePropertyName("wkg");
        w.Write(GameController.manager.mirrorInfo.wkg);
        w.WritePropertyName("device");
        w.Write(GameController.manager.mirrorInfo.device);
        w.WritePropertyName("fitUrl");
        w.Write(GameController.manager.mirrorInfo.fitUrl);
        // The user info of the mirror rider is nested under its own key and parsed back as
        // OnlineMatchUserInfo.
        w.WritePropertyName("OnlineMatchUserInfo");
        w.WriteObjectStart();
        w.WritePropertyName("uid");
        w.Write(GameController.manager.mirrorInfo.userInfo.uid);
        w.WritePropertyName("nickname");
        w.Write(GameController.manager.mirrorInfo.userInfo.nickname);
        w.WritePropertyName("avatar");
        w.Write(GameController.manager.mirrorInfo.userInfo.avatar);
        w.WritePropertyName("experience");
        w.Write(GameController.manager.mirrorInfo.userInfo.experience);
        w.WriteObjectEnd();
        w.WriteObjectEnd();
    }
    /// <summary>
    /// Loads the manifest into fields. With no manifest, all fields are reset and lastFilePath is
    /// empty, so ShouldRestoreToLast returns false. Missing match type or device mode fall back to
    /// free riding and bicycle. Other missing keys throw to the caller.
    /// </summary>
    public void ParseManiFest()
    {
        // With no manifest every parsed field is reset, except curConnectMode.
        if (!File.Exists(GetFileFullName(manifestFileName)))
        {
            lastFilePath = "";
            roadInfo = null;
            mirrorInfo = null;
            compInfo = null;
            eventInfo = null;
            workout = null;
            matchType = MatchType.FreeRiding;
            return;
        }
        // A manifest that is not valid JSON throws here and leaves the method.
        LitJson.JsonData jobj = LitJson.JsonMapper.ToObject(File.ReadAllText(GetFileFullName(manifestFileName)));
        // lastSTFile has no fallback; a missing key throws to the caller.
        lastFilePath = (string)jobj["lastSTFile"];
        try
        {
            // Casting a missing key throws, and the catch falls back to FreeRiding.
            matchType = (MatchType)((int)jobj["matchType"]);
        }
        catch
        {
            matchType = MatchType.FreeRiding;
        }
        try
        {
            curConnectMode = (ConnectMode)((int)jobj["deviceType"]);
        }
        catch
        {
            curConnectMode = ConnectMode.Bicycle;
        }

        // A plain free ride stores no road info, so it is parsed only when present.
        if (matchType == MatchType.FreeRiding && jobj.Keys.Contains("SelfExerInfo") || matchType == MatchType.RoadChallenge)
        {
            roadInfo = new SelfExerInfo();
            roadInfo.lid = (string)jobj["SelfExerInfo"]["lid"];
            roadInfo.name = (string)jobj["SelfExerInfo"]["name"];
            roadInfo.type = (string)jobj["SelfExerInfo"]["type"];
            roadInfo.distance = (float)jobj["SelfExerInfo"]["distance"];
            roadInfo.elevation = (float)jobj["SelfExerInfo"]["elevation"];
            roadInfo.difficulty = (int)jobj["SelfExerInfo"]["difficulty"];

            // The list is sized to the array count before filling; an empty array gives an empty
            // list.
            roadInfo.lines = new System.Collections.Generic.List<int>(jobj["SelfExerInfo"]["lines"].Count);
            for (int i = 0; i < jobj["SelfExerInfo"]["lines"].Count; i++)
            {
                roadInfo.lines.Add((int)jobj["SelfExerInfo"]["lines"][i]);
            }

            roadInfo.directions = new System.Collections.Generic.List<bool>(jobj["SelfExerInfo"]["directions"].Count);
            for (int i = 0; i < jobj["SelfExerInfo"]["directions"].Count; i++)
            {
                roadInfo.directions.Add((bool)jobj["SelfExerInfo"]["directions"][i]);
            }
            try
            {
                // The object is created before reading, so any missing key in the mirror section
                // makes the catch set it to null, as a partly filled mirror is not used.
                mirrorInfo = new RouteListInfo();
                mirrorInfo.rank = (int)jobj["RouteListInfo"]["rank"];
                mirrorInfo.time = (double)jobj["RouteListInfo"]["time"];
                mirrorInfo.height = (float)jobj["RouteListInfo"]["height"];
                mirrorInfo.weight = (float)jobj["RouteListInfo"]["weight"];
                mirrorInfo.wkg = (double)jobj["RouteListInfo"]["wkg"];
                mirrorInfo.device = (string)jobj["RouteListInfo"]["device"];
                mirrorInfo.fitUrl = (string)jobj["RouteListInfo"]["fitUrl"];
                mirrorInfo.userInfo = new OnlineMatchUserInfo();
                // LitJson parses large integers as long, so ids are cast through long to uint.
                mirrorInfo.userInfo.uid = (uint)(long)jobj["RouteListInfo"]["OnlineMatchUserInfo"]["uid"];
                mirrorInfo.userInfo.nickname = (string)jobj["RouteListInfo"]["OnlineMatchUserInfo"]["nickname"];
                mirrorInfo.userInfo.avatar = (string)jobj["RouteListInfo"]["OnlineMatchUserInfo"]["avatar"];
                mirrorInfo.userInfo.experience = (int)jobj["RouteListInfo"]["OnlineMatchUserInfo"]["experience"];
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                mirrorInfo = null;
            }

            // date: 2019-11-27 增加资料上传
            try
            {
                // Older manifests have no result key; an empty string is used then.
                this.lastRoadChallengeResult = (string)jobj["RoadChallengeResult"];
            }
            catch (Exception _err)
            {
                this.lastRoadChallengeResult = "";
            }
        }
        else if (matchType == MatchType.Competition)
        {
            compInfo = new BasicLegInfo();
            // This writes straight into compMan during parsing, so the competition type changes
            // even if the user later declines to resume.
            GameController.manager.compMan.curType = (CompetitionType)((int)jobj["compLegInfo"]["curType"]);
            compInfo.lid = (string)jobj["compLegInfo"]["lid"];
            compInfo.rid = (int)jobj["compLegInfo"]["rid"];
            compInfo.compeName = (string)jobj["compLegInfo"]["compeName"];
            compInfo.name = (string)jobj["compLegInfo"]["name"];
            compInfo.type = (string)jobj["compLegInfo"]["type"];
            compInfo.routeType = (RouteType)((int)jobj["compLegInfo"]["routeType"]);
            compInfo.cid = (string)jobj["compLegInfo"]["cid"];
            compInfo.distance = (float)jobj["compLegInfo"]["distance"];
            compInfo.elevation = (float)jobj["compLegInfo"]["elevation"];
            compInfo.difficulty = (int)jobj["compLegInfo"]["difficulty"];
            compInfo.intro = (string)jobj["compLegInfo"]["introl"];
            compInfo.distance = (float)jobj["compLegInfo"]["distance"];
            compInfo.elevation = (float)jobj["compLegInfo"]["elevation"];
            compInfo.avgSlope = (float)jobj["compLegInfo"]["avgSlope"];
            compInfo.leastTime = (float)jobj["compLegInfo"]["leastTime"];
            compInfo.fileUrl = (string)jobj["compLegInfo"]["fileUrl"];
            compInfo.fileHash = (string)jobj["compLegInfo"]["fileHash"];

            compInfo.message = (string)jobj["compLegInfo"]["message"];
            compInfo.fetchRank = (bool)jobj["compLegInfo"]["fetchRank"];
            // Unsigned ids are read as long and then narrowed to uint.
            compInfo.mapId = (uint)(long)jobj["compLegInfo"]["mapId"];
            compInfo.endTime = (long)jobj["compLegInfo"]["end_at"];

            // These lists are built fresh on every parse, so nothing from an earlier parse
            // remains.
            compInfo.ids = new System.Collections.Generic.List<int>();
            for (int i = 0; i < jobj["compLegInfo"]["ids"].Count; i++)
            {
                compInfo.ids.Add((int)jobj["compLegInfo"]["ids"][i]);
            }

            compInfo.directions = new System.Collections.Generic.List<bool>();
            for (int i = 0; i < jobj["compLegInfo"]["directions"].Count; i++)
            {
                compInfo.directions.Add((bool)jobj["compLegInfo"]["directions"][i]);
            }

            compInfo.threshold = new System.Collections.Generic.List<float>();
            for (int i = 0; i < jobj["compLegInfo"]["threshold"].Count; i++)
            {
                compInfo.threshold.Add((float)jobj["compLegInfo"]["threshold"][i]);
            }
            compInfo.rankInfos = new System.Collections.Generic.List<RankInfo>();
            for (int i = 0; i < jobj["compLegInfo"]["rankInfos"].Count; i++)
            {
                LitJson.JsonData ith = jobj["compLegInfo"]["rankInfos"][i];
                RankInfo rinfo = new RankInfo();
                rinfo.rank = (int)ith["rank"];
                rinfo.time = (double)ith["time"];
                rinfo.weight = (float)ith["weight"];
                rinfo.wkg = (float)ith["wkg"];
                rinfo.medal = (string)ith["medal"];
                rinfo.uid = (uint)(long)ith["uid"];
                rinfo.nickName = (string)ith["nickName"];
                compInfo.rankInfos.Add(rinfo);
            }
            // The player's own rank info is rebuilt separately from the rankInfos list.
            compInfo.rankInfo = new RankInfo();
            LitJson.JsonData rankInfo = jobj["compLegInfo"]["rankInfo"];
            compInfo.rankInfo.rank = (int)rankInfo["rank"];
            compInfo.rankInfo.time = (float)rankInfo["time"];

            compInfo.rankInfo.wkg = (float)rankInfo["wkg"];
            compInfo.rankInfo.medal = (string)rankInfo["medal"];
            Debug.Log(rankInfo.ToJson());
            compInfo.rankInfo.uid = (uint)(long)rankInfo["uid"];
            compInfo.rankInfo.nickName = (string)rankInfo["nickName"];
            compInfo.symbol = (string)jobj["compLegInfo"]["symbol"];
            // Points are read by index, with "offset" going into offSet.
            List<Point> points = new List<Point>();
            LitJson.JsonData pointsInfo = jobj["compLegInfo"]["points"];
            for (int i = 0; i < pointsInfo.Count; i++)
            {

                Point poinit = new Point();
                poinit.idx = (int)pointsInfo[i]["idx"];
                poinit.offSet = (float)pointsInfo[i]["offset"];
                poinit.time = (float)pointsInfo[i]["time"];
                poinit.name = (string)pointsInfo[i]["name"];
                points.Add(poinit);
            }
            compInfo.points = points;

            // Checkpoint indices and data are written into routeDataMan at parse time, before the
            // user decides whether to resume.
            GameController.manager.compMan.routeDataMan.curCheckPointIdx = (int)jobj["compLegInfo"]["curCheckPointIdx"];
            GameController.manager.compMan.routeDataMan.lastCheckPointIdx = (int)jobj["compLegInfo"]["lastCheckPointIdx"];
            Debug.Log(GameController.manager.compMan.routeDataMan.curCheckPointIdx);
            Debug.Log(GameController.manager.compMan.routeDataMan.lastCheckPointIdx);
            GameController.manager.compMan.routeDataMan.checkPointDatas = new List<CheckPointData>();
            for (int i = 0; i < jobj["compLegInfo"]["checkPointDatas"].Count; i++)
            {

                CheckPointData checkdatas = new CheckPointData();
                checkdatas.idx = (int)jobj["compLegInfo"]["checkPointDatas"][i]["idx"];
                checkdatas.time = (float)jobj["compLegInfo"]["checkPointDatas"][i]["time"];

                GameController.manager.compMan.routeDataMan.checkPointDatas.Add(checkdatas);
            }
        }
        else if (matchType == MatchType.Workout || matchType == MatchType.TeamWorkout)
        {
            // originIdx is created first because the nested index fields are assigned straight
            // into it.
            workout = new Workout();
            workout.originIdx = new WorkoutOriginIdx();
            workout.originIdx.isMyTeamWork = (bool)jobj["workoutInfo"]["isMyTeamWork"];
            workout.originIdx.catIdx = (int)jobj["workoutInfo"]["catIdx"];
            workout.originIdx.preWorkOutId = (long)jobj["workoutInfo"]["preWorkOutId"];
            workout.originIdx.listIdx = (int)jobj["workoutInfo"]["listIdx"];
            workout.originIdx.workoutId = (string)jobj["workoutInfo"]["workoutId"];
            // Workout ids are read as long.
            workout.id = (long)jobj["workoutInfo"]["wid"];
            workout.available = (int)jobj["workoutInfo"]["available"];
            workout.name = (string)jobj["workoutInfo"]["name"];
            workout.duration = (int)jobj["workoutInfo"]["duration"];
            workout.IF = (float)jobj["workoutInfo"]["IF"];
            workout.TSS = (float)jobj["workoutInfo"]["TSS"];
            workout.intro = (string)jobj["workoutInfo"]["intro"];
            // The stored "fitUrl" key goes back into chartUrl, mirroring WriteWorkoutInfo.
            workout.chartUrl = (string)jobj["workoutInfo"]["fitUrl"];
            workout.cont = (int)jobj["workoutInfo"]["cont"];
            workout.rest = (int)jobj["workoutInfo"]["rest"];
            workout.isFTP = (bool)jobj["workoutInfo"]["isFTP"];
            workout.lid = (int)jobj["workoutInfo"]["lid"];
            // The stored "dir" key becomes direction, used with lid to choose the room on resume.
            workout.direction = (bool)jobj["workoutInfo"]["dir"];
            workout.isRTT = (bool)jobj["workoutInfo"]["isRTT"];
            List<WorkoutStep> stepList = new List<WorkoutStep>();
            workout.creater = (string)jobj["workoutInfo"]["creater"];
            for (int i = 0; i < jobj["workoutInfo"]["stepList"].Count; i++)
            {
                WorkoutStep _w = new WorkoutStep();
                _w.idx = (int)jobj["workoutInfo"]["stepList"][i]["idx"];
                _w.duration = (int)jobj["workoutInfo"]["stepList"][i]["duration"];
                _w.targetPower = (float)jobj["workoutInfo"]["stepList"][i]["targetPower"];
                _w.targetCadence = (float)jobj["workoutInfo"]["stepList"][i]["targetCadence"];
                _w.unit = (string)jobj["workoutInfo"]["stepList"][i]["unit"];
                _w.intensity = (int)jobj["workoutInfo"]["stepList"][i]["intensity"];
                _w.zhName = (string)jobj["workoutInfo"]["stepList"][i]["zhName"];
                _w.enName = (string)jobj["workoutInfo"]["stepList"][i]["enName"];
                _w.endTime = (int)jobj["workoutInfo"]["stepList"][i]["endTime"];

                stepList.Add(_w);
            }

            workout.stepList = stepList;
            List<TipOffset> tipList = new List<TipOffset>();
            for (int i = 0; i < jobj["workoutInfo"]["tipList"].Count; i++)
            {
                TipOffset t = new TipOffset();
                t.step = (int)jobj["workoutInfo"]["tipList"][i]["step"];
                t.offset = (float)jobj["workoutInfo"]["tipList"][i]["offset"];
                t.tip = (string)jobj["workoutInfo"]["tipList"][i]["tip"];
                t.duration = (float)jobj["workoutInfo"]["tipList"][i]["duration"];
                t.beginTime = (float)jobj["workoutInfo"]["tipList"][i]["beginTime"];
                tipList.Add(t);
            }
            workout.tipList = tipList;
            // Like compMan.curType, this writes into shared state during parsing.
            GameController.manager.trainingMan.isWorkoutInfoJoin = (bool)jobj["workoutInfo"]["isWorkoutInfoJoin"];
            // A team workout needs both the workout and its event, so the event info is also
            // parsed.
            if (matchType == MatchType.TeamWorkout)
            {
                ParseEventInfo(jobj);
            }
        }
        else if (matchType == MatchType.Match)
        {
            ParseEventInfo(jobj);
        }

        
    }

    /// <summary>
    /// Rebuilds eventInfo from the flat "eventInfo" object. Any missing required key throws to
    /// ParseManiFest's caller.
    /// </summary>
    void ParseEventInfo(LitJson.JsonData obj)
    {
        Debug.Log(obj.ToJson());
        EventInfo info = new EventInfo();
        info.eid = (int)obj["eventInfo"]["eid"];
        info.rid = (int)obj["eventInfo"]["rid"];
        info.name = (string)obj["eventInfo"]["name"];
        info.intro = (string)obj["eventInfo"]["intro"];
        info.thumb = (string)obj["eventInfo"]["thumb"];
        info.type = (string)obj["eventInfo"]["type"];
        // time and startTime are in seconds; the resume check multiplies their sum by 1000 to
        // compare with server time.
        info.time = (long)obj["eventInfo"]["time"];
        info.startTime = (long)obj["eventInfo"]["startTime"];
        info.creator = (string)obj["eventInfo"]["creator"];
        info.relay = (string)obj["eventInfo"]["relay"];
        info.enrolled = (bool)obj["eventInfo"]["enrolled"];
        info.enrolledNum = (int)obj["eventInfo"]["enrolledNum"];
        // userLimit is not written by WriteEventInfo, so this read may fail and the field keeps
        // its default.
        try
        {
            info.userLimitNum = (int)obj["eventInfo"]["userLimit"];
        }
        catch (Exception e)
        {

        }

        info.ADUrl = (string)obj["eventInfo"]["ADUrl"];
        // mapId is read as long and narrowed to uint.
        info.mapId = (uint)(long)obj["eventInfo"]["mapId"];
        info.lines = new System.Collections.Generic.List<int>();
        for (int i = 0; i < obj["eventInfo"]["lines"].Count; i++)
        {
            info.lines.Add((int)obj["eventInfo"]["lines"][i]);
        }

        info.directions = new System.Collections.Generic.List<bool>();
        for (int i = 0; i < obj["eventInfo"]["directions"].Count; i++)
        {
            info.directions.Add((bool)obj["eventInfo"]["directions"][i]);
        }
        // The same type check as in WriteEventInfo decides whether match fields or regiment fields
        // are read.
        if (info.type == "match")
        {
            info.matchInfo = new MatchEventInfo();
            info.matchInfo.distance = (float)obj["eventInfo"]["distance"];
            info.matchInfo.overDistance = (float)obj["eventInfo"]["overDistance"];
            info.matchInfo.elevation = (float)obj["eventInfo"]["elevation"];
            info.matchInfo.leastTime = (float)obj["eventInfo"]["leastTime"];
            info.matchInfo.startDistance = (float)obj["eventInfo"]["start_distance"];
        }
        else
        {
            info.regimentInfo = new RegimentEventInfo();
            info.regimentInfo.coachId = (uint)(long)obj["eventInfo"]["coachId"];
            info.regimentInfo.virtualCoachID = (uint)(long)obj["eventInfo"]["virtualCoachID"];
            // The array is sized to the stored count, so an empty narrator list gives an empty
            // array.
            info.regimentInfo.narraters = new uint[obj["eventInfo"]["narraters"].Count];
            for (int i = 0; i < obj["eventInfo"]["narraters"].Count; i++)
            {
                info.regimentInfo.narraters[i] = (uint)(long)obj["eventInfo"]["narraters"][i];
            }
            info.regimentInfo.wid = (uint)(long)obj["eventInfo"]["wid"];
            info.regimentInfo.type = (string)obj["eventInfo"]["type"];
            info.regimentInfo.difficulty = (int)obj["eventInfo"]["difficulty"];
        }
        // Events rebuilt from the manifest are flagged as reconnects.
        info.reConnect = true;
        // eventInfo is assigned only after the whole object parses, so an exception above leaves
        // the previous value in place.
        eventInfo = info;

    }
    /// <summary>
    /// A missing file means nothing to resume. An empty file is treated as unusable: it and the
    /// manifest are deleted.
    /// </summary>
    public bool ShouldRestoreToLast()
    {
        // The empty-string check comes first, so File.Exists is not called with an empty path.
        if (lastFilePath == "" || !File.Exists(lastFilePath))
        {
            return false;
        }
        FileInfo info = new FileInfo(lastFilePath);
        // An empty file has no header to replay, so the record and its manifest are both deleted.
        if (info == null || info.Length == 0)
        {
            ClearManiFile();
            ClearSTFile(lastFilePath);
            lastFilePath = "";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Errors are logged and swallowed, so callers continue even when the manifest cannot be
    /// deleted.
    /// </summary>
    public static void ClearManiFile()
    {
        try
        {
            if (File.Exists(GetFileFullName(manifestFileName)))
            {
                File.Delete(GetFileFullName(manifestFileName));
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }
    /// <summary>
    /// Same pattern as ClearManiFile: a missing file is skipped and a failed delete is only logged.
    /// </summary>
    public static void ClearSTFile(string fn)
    {
        try
        {
            if (File.Exists(fn))
            {
                File.Delete(fn);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }
    /// <summary>
    /// Rewrites the manifest for the file that is open now, which stores the current
    /// GameController.RoadChallengeResult along with the other state for the current match type.
    /// </summary>
    public void WriteRoadChallengeResultToMain()
    {
        StoreManiFest(this.fullName);
    }
    /// <summary>
    /// Rewrites the manifest with the current workout selection and, for a team workout, the
    /// selected event; other match types store their own sections instead.
    /// </summary>
    public void WriteTrainingData()
    {
        StoreManiFest(this.fullName);
    }

    /// <summary>
    /// Opens the existing file for appending, uses the original start stamp as the time base, and
    /// writes a reset stamp with the resume time so later offsets can be related to it.
    /// </summary>
    public void ReCreateEncoder(string fn, long startStamp, long resetStamp)
    {
        // Append places writes after the last whole message, since the resume path truncated the
        // file to the decoder's bound before this call.
        FileStream fs = new FileStream(fn, FileMode.Append);
        fullName = fn;
        Debug.Log(fullName);
        duringRecording = true;
        // The original start stamp is reused as the base, so offsets written after a resume
        // continue the timeline of the replayed records.
        LanveviaSTEncoder _e = new LanveviaSTEncoder(fs, startStamp);
        com.dalmenex.app.proto.ResetTimeStamp ts = new com.dalmenex.app.proto.ResetTimeStamp();
        // The reset stamp is the resume time in milliseconds, which is current_time_stamp in
        // TryToRestoreRecordInGame.
        ts.Timestamp = (ulong)resetStamp;
        _e.WriteReStamp(ts);
        encoder = _e;
    }

    /// <summary>
    /// Two zero bytes are appended before closing as the end of the stream. Deleting the manifest
    /// marks the ride as finished, so it is not offered for resume. Assigning null only clears the
    /// parameter; the field stays set.
    /// </summary>
    public void EndEncoding(LanveviaSTEncoder encoder)
    {
        try
        {
            encoder.file.Write(new byte[2], 0, 2);
            encoder.file.Flush();
            encoder.file.Close();
            encoder = null;
            duringRecording = false;
            // The manifest is cleared last, so an exception while writing or closing skips it and
            // the record stays resumable.
            ClearManiFile();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }

    }

    /// <summary>
    /// Closes the current file without the end marker or clearing the manifest, so the record stays
    /// resumable.
    /// </summary>
    public void EnSureFileClosed()
    {
        try
        {
            // duringRecording and the encoder field are left as they are; only the stream is
            // closed, and a null encoder is skipped.
            if (encoder != null)
                encoder.file.Close();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }

}
