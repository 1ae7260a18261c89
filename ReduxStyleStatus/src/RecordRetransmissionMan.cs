/*
 * Keeps finished rides on disk until the server has them. ConvertFromSTMani decodes a ride's ST
 * file, rebuilds its stats, closes and re-encodes the file, and builds a JSON summary. It passes
 * that summary to AddOneRecordToRetransmission, which writes a wrapper file into a per-user
 * folder. After Start, a coroutine calls TryToReTransmission every ten seconds; it starts at most
 * one worker thread, which walks the folder and calls SaveRidingInfoToServer for each record. That
 * method gets an upload token, uploads the ST file and posts the summary and optional rank,
 * deleting both files only after the posts succeed, so a failed record is retried on a later pass.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using System.IO;
using LitJson;
using SmartHTTP;
using System.Threading;

/// <summary>
/// A class that manages the content to retransmission
/// </summary>
public class RecordRetransmissionMan : MonoBehaviour {
    /// <summary>
    /// Name of the subfolder, under the per-user folder, that holds one JSON wrapper file per
    /// pending record.
    /// </summary>
    static string recordFolder = "record_mani";


    /// <summary>
    /// Builds persistentDataPath/&lt;user id&gt;/record_mani/&lt;name&gt;. It reads
    /// GameController.manager.userInfo, so a user must be loaded, and each user's records stay
    /// apart.
    /// </summary>
    static string GetFileFullName(string name) {
        return Path.Combine(Path.Combine(Path.Combine(Application.persistentDataPath,GameController.manager.userInfo.id.ToString()), recordFolder), name);
    }
    /// <summary>
    /// The same folder as GetFileFullName without the file name; TryToReTransmission lists it.
    /// </summary>
    static string GetDirFullName() {
        return Path.Combine(Path.Combine(Application.persistentDataPath, GameController.manager.userInfo.id.ToString()), recordFolder);
    }

    /// <summary>
    /// Creates the record folder when it is missing; it runs before writes and before listing,
    /// since Directory.GetFiles throws on a missing folder.
    /// </summary>
    static void CheckSelf() {
        string recordPath = Path.Combine(Path.Combine(Application.persistentDataPath, GameController.manager.userInfo.id.ToString()), recordFolder);
        if (!Directory.Exists(recordPath)) Directory.CreateDirectory(recordPath);
    }
    /// <summary>
    /// Deletes the wrapper file for key when it exists; IO errors are swallowed, so the caller gets
    /// no signal of failure.
    /// </summary>
    public static void RmOneRecordRetransmissiont(string key) {
        string fn = GetFileFullName(key);
        try {
            if (File.Exists(fn)) File.Delete(fn);
        } catch {

        }
    }

    /// <summary>
    /// Adds the one record to retransmission.
    /// </summary>
    /// <param name="key">Key, the name of the record file</param>
    /// <param name="value">Value,a string store the JSON string</param>
    public static void AddOneRecordToRetransmission(MatchType type, string key, string value,string stFilePath,string rankString) {
        // FileStream with FileMode.Create makes the file but not its directories, so the folder is
        // ensured first.
        CheckSelf();
        string fn = GetFileFullName(key);
        // FileMode.Create truncates an existing file, so writing the same key again replaces the
        // earlier record.
        using (FileStream fs = new FileStream(fn, FileMode.Create)) {
            StringBuilder tmp = new StringBuilder();
            JsonWriter writer = new JsonWriter(tmp);
            writer.WriteObjectStart();
            writer.WritePropertyName("mani");
            // value is written as one JSON string, so the summary is nested as escaped text and
            // TryToReTransmission reads it back as a string to post unchanged.
            writer.Write(value);
            writer.WritePropertyName("stFilePath");
            writer.Write(stFilePath);
            writer.WritePropertyName("rankString");
            writer.Write(rankString);
            writer.WritePropertyName("matchType");
            writer.Write((int)type);
            writer.WriteObjectEnd();
            byte[] dat = System.Text.Encoding.UTF8.GetBytes(tmp.ToString());
            fs.Write(dat, 0, dat.Length);

        }

    }
    /// <summary>
    /// Converts from st manifiest.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="stFilepath">St filepath.</param>
    public static void ConvertFromSTMani(MatchType type,string key,string stFilepath,string resultString) {
        // Starts from empty stats that the Record handlers below fill in decode order.
        RidingStatsData statsData = new RidingStatsData();
        statsData.EmptyData();

        // Decode-time state shared by the handlers: startTimemSec comes from the header;
        // timeOffset and coachRidingTime come from the latest LanveviaInstant; fileEnd is set by
        // ActEnd; and startDistance uses -1 to mean no instant seen yet.
        long startTimemSec = 0;
        int timeOffset = 0;
        bool fileEnd = false;
        float startDistance = -1;
        int coachRidingTime = 0;
        try {
            using (FileStream fs = new FileStream(stFilepath, FileMode.Open)) {
                LanveviaSTDecoder decoder = new LanveviaSTDecoder(fs,
                    (com.dalmenex.app.proto.Header header) => {
                        // Header timestamp is in seconds; it is scaled to milliseconds so record
                        // times can add the millisecond offset from LanveviaInstant.
                        startTimemSec = (long)header.Timestamp * 1000;
                        return false;
                    },
                    (com.dalmenex.app.proto.ActStart start) => {
                        return false;
                    },
                    (com.dalmenex.app.proto.ActEnd end) => {

                        // Records that the file already holds an ActEnd, so none is appended after
                        // re-encoding; this is the only handler that returns true.
                        fileEnd = true;                   
                        return true;
                    },
                    (com.dalmenex.app.proto.Record record) => {
                        // Each record is stamped with the header time plus the last instant's
                        // offset, so records before any LanveviaInstant use offset 0. Raw fields
                        // are scaled: Speed/1000, Distance/100, and altitude as raw/5 - 500 (raw
                        // 3000 gives 100).
                        statsData.AddOne(
                            record.Power,
                            record.Speed / 1000.0f,
                            record.Cadence,
                            record.Heart,
                            record.Distance/100.0f,
                            (record.Altitude / 5.0f - 500),
                            startTimemSec + timeOffset,false,
                            coachRidingTime
                            );

                        return false;
                    },
                    (com.dalmenex.app.proto.DeviceEvent Event) =>
                    {
                        return false;
                    },
                        (com.dalmenex.app.proto.ResetTimeStamp ts) => {
                        return false;
                    },
                    (com.dalmenex.app.proto.ChallengeStart s) => {
                        return false;
                    },
                    (com.dalmenex.app.proto.ChallengeEnd e) => {
                        return false;
                    },
                    (com.dalmenex.app.proto.LanveviaInstant i) => {
                        // Later records use this running offset and coach time; only the first
                        // instant's position distance is kept, as the ride's start distance.
                        timeOffset = i.mSecOffset;
                        coachRidingTime = i.coachRidingTime;
                        if (startDistance < 0) startDistance = i.Positiondistance / 100.0f;
                        return false;
                    },
                    (com.dalmenex.app.proto.LapStart s) => {
                        // Lap markers rebuild the lap list; LapEnd restores the totals stored in
                        // the file instead of recomputing them from records.
                        statsData.StartLap(s.Timestampoffset);
                        return false;
                    },
                   (com.dalmenex.app.proto.LapEnd e) => {
                       statsData.RestoreEndLap(e.Timestampoffset,
                           e.Totaldistance,
                           e.Totalascent,
                           e.Totaltime,
                           e.Totaldescent,
                           e.Totalcalories,
                           e.Maxcadence,
                           e.Maxheart,
                           e.Maxpower,
                           e.Maxspeed);
                        return false;
                   }
                    );
                // Decode drives all the handlers above in file order before the stats are read.
                long len = decoder.Decode();

                // Cuts the file to the length Decode reports, dropping any bytes past it before
                // the encoder is recreated on the same path.
                fs.SetLength(len);
            }
            // Rides with AccumulateDistance below 500 are deleted, not queued; 499.9, for example,
            // clears the ST file and returns without writing a record.
            if (statsData.AccumulateDistance < 500) {
                LanveviaSTManager.ClearSTFile(stFilepath);
                return;
            }
            long cur_time = NetworkController.manager.GetServerTime(Time.fixedTime);

            LanveviaSTManager sts = new LanveviaSTManager();
            // Recreates the encoder on the ST file with the original start time and writes the
            // current BLE device list. It adds an ActEnd built from the rebuilt stats only when
            // the file had none, then finalizes; the upload later sends this re-encoded file.
            sts.ReCreateEncoder(stFilepath, startTimemSec, NetManager.GetTime());
            BLEBridge.manager.DumpDevices(sts.encoder);
            if (!fileEnd)
                sts.encoder.WriteActEnd(statsData.totalElevation, statsData.AccumulateDistance, statsData.ridingTime, statsData.calerie, statsData.maxPower, statsData.maxSpeed, statsData.maxCadence, statsData.maxHeart, statsData.AvgPower(false), statsData.AvgSpeed(false), statsData.AvgCadence(false), statsData.AvgHeartRate(false), NetManager.GetTime());
            sts.EndEncoding(sts.encoder);
            float TSS = -1;


            // TSS stays -1 when FTP is 0 or less, which also keeps FTP out of the divisors.
            // Otherwise IF = NP/FTP and TSS = time * NP * IF / (FTP * 36), the same as dividing by
            // FTP*3600 and multiplying by 100. For example, 3600 s at NP 200 with FTP 250 gives IF
            // 0.8 and TSS 64.
            if (GameController.manager.userInfo.FTP >0) {
                float IF = statsData.NP / GameController.manager.userInfo.FTP;
                TSS = (((float)statsData.ridingTime) * statsData.NP * IF) / (GameController.manager.userInfo.FTP * 36.0f);
            } else {
                TSS = -1;
            }

            StringBuilder tmp = new StringBuilder();
            JsonWriter writer = new JsonWriter(tmp);

            writer.WriteObjectStart();
            writer.WritePropertyName("NP");
            writer.Write((double)statsData.NP);

            writer.WritePropertyName("TSS");
            writer.Write((double)TSS);

            writer.WritePropertyName("date");
            // startTimemSec is milliseconds since the Unix epoch; it becomes the device's local
            // calendar date as yyyy-MM-dd.
            DateTime d1 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            d1 = d1.AddMilliseconds(startTimemSec);
            d1 = d1.ToLocalTime();
            writer.Write(d1.ToString("yyyy-MM-dd"));

            writer.WritePropertyName("startRidingTime");
            // Adds the gap between server time and NetManager.GetTime() to the start, moving it
            // onto the server clock; server 1000500, local 1000000 and start 900000 give 900500.
            writer.Write(NetworkController.manager.GetServerTime(Time.fixedTime) - NetManager.GetTime() + startTimemSec);
            writer.WritePropertyName("time");
            writer.Write((double)statsData.ridingTime);
            writer.WritePropertyName("elevation");
            writer.Write((double)statsData.totalElevation);
            writer.WritePropertyName("cal");
            writer.Write((double)statsData.calerie);
            writer.WritePropertyName("fitUrl");
            // Only the file name is sent; it matches the key the ST file is uploaded under in
            // SaveRidingInfoToServer.
            writer.Write(Path.GetFileName(stFilepath));
            writer.WritePropertyName("maxPower");
            writer.Write((double)statsData.maxPower);
            writer.WritePropertyName("FTP");
            writer.Write((double)GameController.manager.userInfo.FTP);
            writer.WritePropertyName("weight");
            writer.Write((double)GameController.manager.userInfo.weight);
            writer.WritePropertyName("height");
            writer.Write(GameController.manager.userInfo.height);
            writer.WritePropertyName("FTHR");
            writer.Write(0);
            writer.WritePropertyName("MHR");
            writer.Write(0);


            writer.WritePropertyName("avgPower5sec");
            writer.Write((double)statsData.AvgPower5sec);
            writer.WritePropertyName("avgPower1min");
            writer.Write((double)statsData.AvgPower1min);
            writer.WritePropertyName("avgPower5min");
            writer.Write((double)statsData.AvgPower5min);
            writer.WritePropertyName("avgPower20min");
            writer.Write((double)statsData.AvgPower20min);
            writer.WritePropertyName("totalDistance");
            writer.Write((double)statsData.AccumulateDistance);
            writer.WritePropertyName("startDistance");
            // The -1 sentinel becomes 0 when the file held no LanveviaInstant.
            writer.Write(startDistance < 0 ? 0 : (double)startDistance);

            writer.WritePropertyName("avgPower");
            writer.Write((double)statsData.AvgPower(false));
            writer.WritePropertyName("avgHeart");
            writer.Write((double)statsData.AvgHeartRate(false));
            writer.WritePropertyName("map");
            writer.Write(4);

            writer.WritePropertyName("type");
            writer.Write(12);

            writer.WritePropertyName("bleInfo");
            writer.WriteArrayStart();
            // Five device slots are scanned; a slot's type is its index plus one, and empty slots
            // are left out of the array.
            for (int i = 0; i < 5; i++) {
                if (BLEBridge.manager.bleDevs[i] != null) {
                    DeviceStatus d = BLEBridge.manager.bleDevs[i];
                    writer.WriteObjectStart();
                    writer.WritePropertyName("type");
                    writer.Write(i + 1);
                    writer.WritePropertyName("manufacturerID");
                    writer.Write(d._DeducedManu);
                    writer.WritePropertyName("modelNo");
                    writer.Write(d.Model);
                    writer.WritePropertyName("SN");
                    writer.Write(d.serial_number_string);
                    writer.WritePropertyName("name");
                    writer.Write(d.Name);
                    writer.WritePropertyName("deviceNum");
                    writer.Write(d.deviceNum);
                    writer.WritePropertyName("transimissionType");
                    writer.Write(d.transimissionType);
                    writer.WritePropertyName("manufactuner_name_string");
                    writer.Write(d.manufactuner_name_string);
                    writer.WritePropertyName("model_number_string");
                    writer.Write(d.model_number_string);
                    writer.WritePropertyName("C_Info");
                    writer.Write(d.GetSupportBits());
                    writer.WriteObjectEnd();

                }
            }
            writer.WriteArrayEnd();

            writer.WriteObjectEnd();

            // The "N" prefix marks records built here; TryToReTransmission checks for it after
            // each upload.
            AddOneRecordToRetransmission(type,"N" + key, tmp.ToString(),stFilepath,resultString);

        } catch (Exception e) {
            // On any failure, the error is logged and LanveviaSTManager's last ST file and
            // manifest file are cleared.
            Debug.LogError(e);
            LanveviaSTManager.ClearSTFile(LanveviaSTManager.lastFilePath);
            LanveviaSTManager.ClearManiFile();
        }


    }
    /// <summary>
    /// Deletes the wrapper and the ST file in separate try blocks, so a failure on the first still
    /// lets the second be removed; errors are swallowed.
    /// </summary>
    void RmFile(string recordFileName, string stFilePath) {
        try {
            if (File.Exists(recordFileName)) {
                File.Delete(recordFileName);
            }
        } catch {

        }
        try {
            if (File.Exists(stFilePath)) {
                File.Delete(stFilePath);
            }
        } catch {
        }
    }

    /// <summary>
    /// Saves the riding info to server.
    /// </summary>
    /// <param name="recordFileName">Record file name.</param>
    /// <param name="stFilePath">St file path.</param>
    /// <param name="recordString">Record string.</param>
    public void SaveRidingInfoToServer(string recordFileName,string stFilePath,string recordString,string rankString) {
        // Runs on the worker thread from TryToReTransmission. Each network step is dispatched to
        // the Unity main thread, and this thread blocks on a ManualResetEvent until that step's
        // callback fires.
        try {
            // The ST file's name doubles as the storage key; the key, the file size and a signed
            // code go into the token request.
            string key = Path.GetFileName(stFilePath);
            string upToken = "";
            Debug.Log(stFilePath);
            FileInfo fi = new FileInfo(stFilePath);
            long fsize = fi.Length;
            StringBuilder tmp = new StringBuilder();
            JsonWriter writer = new JsonWriter(tmp);
            writer.WriteObjectStart();
            writer.WritePropertyName("key");
            writer.Write(key);
            writer.WritePropertyName("size");
            writer.Write(fsize);
            writer.WritePropertyName("code");
            // code is NetworkController's Md5Sum of the key placed between two fixed strings.
            writer.Write(NetworkController.manager.Md5Sum("SIGN_SALT_PREFIX." + key + ".SIGN_SALT_SUFFIX"));
            writer.WriteObjectEnd();
            // The lambda runs on the main thread, starts the POST coroutine there and returns its
            // event. Wait() hands that event back, and WaitOne blocks for up to 5000 ms. Both
            // callbacks set the event, so a failure or timeout leaves upToken empty.
            UnityThreadHelper.Dispatcher.Dispatch(() => {
                System.Threading.ManualResetEvent evt = new System.Threading.ManualResetEvent(false);
                GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/stuffs/record/uptoken", 
                    GameController.manager.serverToken,
                    System.Text.Encoding.UTF8.GetBytes(tmp.ToString()), delegate (LitJson.JsonData data) {
                        try {
                            // finally sets the event even if the cast to string throws.
                            upToken = (string)data;
                        } finally {
                            evt.Set();
                        }
                    },
                    delegate (long code) {
                        evt.Set();
                    }, null
                    ));
                return evt;
            }).Wait().WaitOne(5000);
            // An empty token aborts the upload; the catch logs it, and both files stay for the
            // next pass.
            if (upToken == "") throw new Exception("Get Up token Failed.. yeah,baby");
            Qiniu.IO.Resumable.Settings setting = new Qiniu.IO.Resumable.Settings(4096 * 1024, 3);
            Qiniu.IO.Resumable.ResumablePutExtra extra = new Qiniu.IO.Resumable.ResumablePutExtra();

            Qiniu.IO.Resumable.ResumablePut resumable = new Qiniu.IO.Resumable.ResumablePut(setting, extra);
            // The ST file is uploaded under key with the token; a result that is not OK throws and
            // leaves both files in place.
            var putRet = resumable.PutFile(upToken, stFilePath, key);

            if (!putRet.OK) throw new Exception("Upload to Qiniu Error!!!!.....XCXC....");

            // Unlike the token step, this WaitOne has no timeout, so the worker waits until one of
            // the callbacks below sets the event.
            UnityThreadHelper.Dispatcher.Dispatch(()=> {
                Debug.Log("upload riding fit file success ... Thanks.." + key);                                      

                System.Threading.ManualResetEvent evt = new System.Threading.ManualResetEvent(false);
                string serverUrl = NetworkController.manager.HttpReqUrl + "/api/v2/riding/record";
                byte[] datas = System.Text.Encoding.UTF8.GetBytes(recordString);
                GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.POST(serverUrl, GameController.manager.serverToken, datas, delegate (LitJson.JsonData data) {
                    // A successful record post updates the cached experience total and gold from
                    // the response.
                    LitJson.JsonData CurrentRidingInfo = data["experience"];
                    GameController.manager.memberShipInfo.experience = (int)CurrentRidingInfo["all"];
                    GameController.manager.userInfo.gold = (int)data["totalGold"];
                    // With no rank to send, both files are removed and the worker is released;
                    // otherwise removal waits until the rank post also succeeds.
                    if (rankString == "") {
                        RmFile(recordFileName, stFilePath);
                        evt.Set();
                        return;
                    }

                    byte[] rankDataS = System.Text.Encoding.UTF8.GetBytes(rankString);
                    Debug.Log("rankString" + rankString);
                    GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/match/line/rank", GameController.manager.serverToken, rankDataS, delegate (LitJson.JsonData data_inner) {
                        Debug.Log("data : " + data_inner.ToJson());
                            RmFile(recordFileName, stFilePath);
                            evt.Set();
                    }, delegate (long code) {
                            // A failed rank post releases the worker but keeps both files, so the
                            // whole record is posted again on a later pass.
                            evt.Set();
                            Debug.LogError("[Re Transimission Failed], return code from rank" + code);


                    }, null));
                }, delegate (long code) {
                    evt.Set();
                    Debug.LogError("[Re Transimission Failed], return code " + code);
                }, null));

                return evt;
            }).Wait().WaitOne();

        }
        catch (Exception ex) {

            // The log call is dispatched so it runs on the main thread.
            UnityThreadHelper.Dispatcher.Dispatch(() => {
                Debug.LogError("[Re Transmission failed]  ... OOPs.." + ex);
            });
        }



    }

    /// <summary>
    /// Called on the main thread by TryUpload.
    /// </summary>
    public void TryToReTransmission() {
        CheckSelf();

        // Only one pass runs at a time; while the earlier worker is alive, this call does nothing.
        if (thread != null && thread.IsAlive) return;

        string RecordDt = GetDirFullName();

        // The file list is taken before the thread starts, so records added later wait for the
        // next pass.
        string[] fs = Directory.GetFiles(RecordDt);
        
        thread = UnityThreadHelper.CreateThread(() => {

            foreach (string fileName in fs) {

                // A record that cannot be read is skipped, so the records after it are still sent.
                try {
                    JsonData currentFile = JsonMapper.ToObject(File.ReadAllText(fileName));
                    string recordFileName = Path.GetFileName(fileName);
                    string recordString = (string)currentFile["mani"];
                    string stFilePath = (string)currentFile["stFilePath"];
                    string rankString = (string)currentFile["rankString"];
                    // Records are sent one after another; each call returns only after its network
                    // steps finish or fail.
                    SaveRidingInfoToServer(fileName,stFilePath, recordString, rankString);

                    // For names without the "N" prefix, a report is dispatched to the main thread
                    // once the file is gone after the upload attempt.
                    if (!recordFileName.StartsWith("N") && !File.Exists(fileName)) {
                        UnityThreadHelper.Dispatcher.Dispatch(()=> { 
                            SmartHTTP.ErrorReporter.SendReport("/api/v2/riding/record", "Post", "Last Transmission Fail", "Last Transmission Fail", 4);
                        });
                    }
                } catch {

                }
            }
        });
    }

    void Start() {
        // The loop is started by name, so StopCoroutine("TryUpload") can stop it.
        StartCoroutine("TryUpload");
    }
    /// <summary>
    /// Static, so every instance shares the one-pass-at-a-time check.
    /// </summary>
    static UnityThreading.ActionThread thread = null;

    /// <summary>
    /// Waits one second, then starts a pass every ten seconds; if a pass is still running, that
    /// call simply returns.
    /// </summary>
    IEnumerator TryUpload() {
        yield return new WaitForSeconds(1.0f);
        while (true) {

            TryToReTransmission();

            yield return new WaitForSeconds(10.0f);
        }
    }
}
