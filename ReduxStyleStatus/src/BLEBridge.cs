/*
 * Links fitness sensors to the game over two transports: ANT, through a static DeviceManager and
 * worker threads, and BLE, through a plugin singleton that reports back via callbacks. Devices
 * live in six type-indexed slots of bleDevs, where one DeviceStatus may fill several slots and a
 * refCount tracks how many. A scan fills ScanDeviceDic and notifies a listener. Connect then
 * copies the chosen entry into a slot and starts the link, after which callbacks set connectStatus
 * and capability flags and the notify handlers decode hex frames into power, speed, cadence and
 * heart values. GetPower and its siblings read and smooth those values, slots persist to a JSON
 * file, and worker threads hand results to the main thread by dispatching while holding the device
 * manager's operation mutex around channel work.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Linq;
using UnityEngine;

using LitJson;
using UnityThreading;
using UniRx;
using com.dalmenex.app.proto;

/// <summary>
/// SetMode stores these values as integer strings under a per-user key, so renumbering a member
/// makes the saved mode differ from the new one and disconnects every slot on the next SetMode.
/// </summary>
public enum ConnectMode {
    None = 0,
    Island = 1,
    Side = 2,
    Race = 3,
    F3Trail = 4,
    RealTrail = 5,
    Course3D = 6,
    SpinningBike = 7,
    FreeMode = 8,
    FreeVideoMode = 9,
    Bicycle = 10,
}

public enum DeviceFlywheelType {
    LiveFly = 1,
    Other = 0,
    DeadFly = 2,
    Empty = -1
}

/// <summary>
/// Meant to exist once: Awake keeps the first instance in the static manager field and destroys
/// later copies, and much of the class, including static helpers and listener lambdas, reaches
/// state through manager rather than this.
/// </summary>
public sealed class BLEBridge : MonoBehaviour {
    public ConnectMode ConnectMode { get; set; }
    /// <summary>
    /// Scan results keyed by UUID; a repeat discovery replaces its entry, and StartScan clears the
    /// whole dictionary half a second after stopping the previous scan.
    /// </summary>
    public Dictionary<string, ScanDeviceBean> ScanDeviceDic { get; set; } = new Dictionary<string, ScanDeviceBean>();
    /// <summary>
    /// OnDiscoverDeviceListener runs on the main thread with the entire ScanDeviceDic after each
    /// discovery batch. OnDiscoverDevice invokes it without a null check, so it must be assigned
    /// before any scan starts.
    /// </summary>
    public Action<Dictionary<string, ScanDeviceBean>> OnDiscoverDeviceListener { get; set; }
    public DeviceFlywheelType DeviceFlywheelType { get; set; } = DeviceFlywheelType.LiveFly;
    /// <summary>
    /// Saved to and loaded from PlayerPrefs together with defaultPowerDevice; GetPower finds its
    /// power source by this UUID and ConnectPowerFecDevice requires it to be non-empty.
    /// </summary>
    public string defaulPowerDeviceUUID = "";
    public int defaultPowerDevice = 0;

    

    /// <summary>
    /// Six slots indexed by casting a DeviceType to int. The same DeviceStatus may sit in several
    /// slots, with refCount counting them, and UnlinkDevice disconnects only when that count
    /// reaches zero or when slot 0 or the Power slot is unlinked.
    /// </summary>
    public DeviceStatus[] bleDevs = new DeviceStatus[6];
    /// <summary>
    /// Maps a model number, as decimal text, to a display name and is filled from the server by
    /// queryDeviceProfile. Until that request answers, every name and brand lookup that checks it
    /// falls back to its plain result.
    /// </summary>
    public Dictionary<string, string> deviceProfiles = new Dictionary<string, string> ();

    /// <summary>
    /// Per-UUID "hardware,software" version text built in OnDeviceDiscover and split apart again by
    /// UpdateVersionBLE.
    /// </summary>
    Dictionary<string, string> bleVersion = new Dictionary<string, string>();
    Dictionary<int, List<string>> bleDeviceUUIDS = new Dictionary<int, List<string>>();

    /// <summary>
    /// Separator for the "uuid,hexpayload" strings the notify handlers receive; any extra comma
    /// yields more than two parts, which those handlers reject.
    /// </summary>
    static char[] spliter = { ',' };

    //多台踏频记录的数据有前后是因为无线模式下有数值丢失的现象先缓存三帧数据
    CircularBuffer<float> powers = new CircularBuffer<float>(3);
    CircularBuffer<float> speeds = new CircularBuffer<float>(3);
    CircularBuffer<float> hearts = new CircularBuffer<float>(3);
    CircularBuffer<float> cadences = new CircularBuffer<float>(3);
    /// <summary>
    /// Indexed by GetDeviceSubTypeName with a value clamped to 0..3.
    /// </summary>
    public string[] DeviceLRSuffix = { "L", "R", "", "Lite" };

    /// <summary>
    /// Assigned only while null and never reset in this class, so SetMode and SearchOperation start
    /// TryConnectedUnConfirmedDevice at most once per component.
    /// </summary>
    private Coroutine reconnectRoutine = null;
    public bool pause_re_connect = false;
    public bool searchEnable = false;

    /// <summary>
    /// Singleton set in Awake. Static methods and background callbacks go through it, so it must be
    /// set before BLETBInit runs, which Start ensures by returning early on any other instance.
    /// </summary>
    public static BLEBridge manager;
    public bool ANTStatus;
    public bool bleScanningStatus = false;
    public string devicesString;
    private Coroutine lightModeCor = null;
    private Coroutine setFtpCor = null;

    /// <summary>
    /// Created by BLETBInit and shared by the USB check thread, the ANT search thread and the
    /// connect and disconnect threads, which bracket channel work with AcquireDeviceOpMutex and
    /// ReleaseDeviceOpMutex.
    /// </summary>
    public static DeviceManager deviceMan = null;
    public static ActionThread USBCheckThread;
    public static Coroutine devCheckRoutine;
    public static ActionThread searchThread;
    /// <summary>
    /// The latest ANT searcher's device dictionary, reassigned every second on the main thread
    /// while a search runs; ConnectANTDevice ignores any UUID not present here.
    /// </summary>
    public static Dictionary<string, ANTChannel> availiableDevices = null;

    /// <summary>
    /// Raised on the main thread while an ANT search owns the device mutex, so devCheck skips
    /// UpdateSig; the search thread's finally block clears it again.
    /// </summary>
    public static bool pauseUpdadeDevice = false;

    /// <summary>
    /// Writes slots 0 to 4 to the encoder, skipping empty ones, so a device shared between slots is
    /// written once per slot. It reads through manager, so it reflects the singleton's slots even
    /// when called on another instance.
    /// </summary>
    public void DumpDevices(LanveviaSTEncoder encoder) {
        for (int index = 0; index < 5; index++)
        {
            var dev = manager.bleDevs[index];
            if (dev == null) continue;
            LogDeviceFull(dev, index, encoder);
        }
    }
    /// <summary>
    /// Slot indices are written one-based as Type, so slot 0 is recorded as type 1. CopyDeviceTo
    /// emits the same record when a device gains a slot during recording.
    /// </summary>
    private void LogDeviceFull(DeviceStatus dev, int type, LanveviaSTEncoder encoder)
    {
        var evt = new DeviceEvent
        {
            Uuid = dev.UUID,
            Type = type + 1,
            Name = dev.Name,
            Devicenumber = dev.deviceNum,
            Transmissiontype = dev.transimissionType,
            Manufactureid = dev._DeducedManu,
            Modelnumber = dev.Model,
            ManufactunerNameString = dev.manufactuner_name_string,
            ModelNumberString = dev.model_number_string,
            Sn = dev.serial_number_string,
            Cinfo = (uint)dev.GetSupportBits(),
        };
        encoder.WriteDevice(evt);
    }
    /// <summary>
    /// The mode is applied and stored first, and the previous stored value ("--" when this user has
    /// none) decides whether all slots are disconnected. Example: stored "3" and new mode
    /// SpinningBike (7) differ, so each occupied slot is disconnected and set to status 4; calling
    /// again with 7 leaves the connections alone.
    /// </summary>
    public void SetMode(ConnectMode mode) {
        ConnectMode = mode;
        var lastMode = PlayerPrefs.GetString("SportTypeMode" + GameController.manager.userInfo.id, "--");
        PlayerPrefs.SetString("SportTypeMode" + GameController.manager.userInfo.id, ((int)mode).ToString());
        if (lastMode != ((int)mode).ToString()) {
            // Slots are only disconnected, not cleared, so a device held in two slots gets two
            // disconnect calls and both slots keep the same DeviceStatus.
            for (int i = 0; i < bleDevs.Length; i++) {
                var dev = bleDevs[i];
                if (dev == null)
                    continue;

                    DisconnectDevice(dev.UUID, dev.DeviceMode);
                    dev.connectStatus = 4;
            }
        }

        if (reconnectRoutine == null) {
            Debug.Log("[AUTO-CONNECT-BLE]: Start Reconnect routine");

            reconnectRoutine = StartCoroutine(TryConnectedUnConfirmedDevice());
        }
    }

    /// <summary>
    /// Rebuilds bleDevs from device2.dog, an array holding one object per occupied slot as written
    /// by StoreConnectedDevice, then reconnects. ANT entries connect directly through deviceMan;
    /// BLE entries start a scan after 0.5 s and request connection after 1 s. A missing file leaves
    /// the slots untouched.
    /// </summary>
    public void RestoreLastConnectedDevice() {
        Debug.Log("RestoreLastConnectedDevice +++++++++++++++++++++++++++++++++++++");
        defaultPowerDevice = PlayerPrefs.GetInt("DefaultPowerDevice", 0);
        defaulPowerDeviceUUID = PlayerPrefs.GetString("DefaultPowerDeviceUUID", "");

        string filename = System.IO.Path.Combine(Application.persistentDataPath, "device2.dog");
        Debug.Log(filename);

        if (!System.IO.File.Exists(filename))
            return;

        try {
            JsonData jsonData = JsonMapper.ToObject(System.IO.File.ReadAllText(filename));

            var count = jsonData.Count;

            for (int i = 0; i < count; ++i) {
                JsonData deviceStr = jsonData[i];
                // These six keys are required: a missing one throws out of the loop, and the catch
                // logs it and replaces bleDevs with six empty slots, discarding entries already
                // restored.
                var index = (int)deviceStr["index"];
                var deviceMode = (DeviceMode)(int)deviceStr["deviceMode"];
                var name = (string)deviceStr["name"];
                var uuid = (string)deviceStr["uuid"];
                var refCount = (int)deviceStr["refCount"];
                var deviceTypeID = (byte)(int)deviceStr["deviceTypeID"];

                // Each later key is read in its own try block, so its absence leaves 0 or an empty
                // string instead of failing the whole entry.
                var model = 0;
                var subModel = 0;
                try
                {
                    model = (int)deviceStr["model"];
                }
                catch {
                }
                try
                {
                    subModel = (int)deviceStr["subModel"];
                }
                catch {
                }

                var deviceNum = 0;
                try
                {
                    deviceNum = (int)deviceStr["deviceNum"];
                }
                catch{
                }

                var transimissionType = 0;
                try
                {
                    transimissionType = (int)deviceStr["transimissionType"];
                }
                catch{
                }

                var serial_number_string = "";
                try
                {
                    serial_number_string = (string)deviceStr["serial_number_string"];
                }
                catch{
                }
                var manufactuner_name_string = "";
                try
                {
                    manufactuner_name_string = (string)deviceStr["manufactuner_name_string"];
                }
                catch{
                }
                var model_number_string = "";
                try
                {
                    model_number_string = (string)deviceStr["model_number_string"];
                }
                catch{
                }

                // A shared device appears once per slot in the file with refCount above 1. The
                // first such entry creates the DeviceStatus and later ones find it by UUID and
                // reuse it. Example: a trainer saved in slots 0 and 1 with refCount 2 yields one
                // object placed in both slots. Entries with refCount 1 get a new object every
                // time.
                var contains = false;
                if (refCount != 1) {
                    for (int j = 0; j < bleDevs.Length; j++) {
                        if (bleDevs[j] != null && bleDevs[j].UUID == uuid) {
                            bleDevs[index] = bleDevs[j];
                            contains = true;
                            break;
                        }
                    }
                }

                if (!contains) {
                    // Restored devices start at connectStatus 4; DeviceTypeID is kept for ANT
                    // entries and set to 0 for BLE ones.
                    var status = new DeviceStatus {
                        DeviceMode = deviceMode,
                        Name = name,
                        UUID = uuid,
                        refCount = refCount,
                        connectStatus = 4,
                        Model = model,
                        subModel = subModel,
                        deviceNum = deviceNum,
                        transimissionType = transimissionType,
                        serial_number_string = serial_number_string,
                        manufactuner_name_string = manufactuner_name_string,
                        model_number_string = model_number_string,
                        DeviceTypeID = deviceMode == DeviceMode.ANT ? deviceTypeID : (byte)0
                    };
                    bleDevs[index] = status;
                }
            }

            // A device filling several slots appears once per slot in this list, so ConnectOne can
            // be called more than once with the same UUID.
            var antDevs = bleDevs.Where(v => v != null && v.DeviceMode == DeviceMode.ANT).ToList();
            if (antDevs != null && antDevs.Count > 0) {
                antDevs.ForEach(status => {
                    deviceMan.ConnectOne((ushort)status.deviceNum, (byte)status.transimissionType, status.UUID, status.DeviceTypeID);
                });
            }
            var bles = bleDevs.Where(v => v != null && v.DeviceMode == DeviceMode.BLE).ToList();
            if (bles != null && bles.Count > 0) {
                // Type -1 starts BLE scanning only. The one-second timer then requests each BLE
                // entry's connection, again once per slot it occupies.
                Observable.Timer(TimeSpan.FromSeconds(0.5)).Subscribe(_ => {
                    manager.StartScan(-1);
                });
                Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ => {
                    bles.ForEach(status => {
                        ANT.BLEPlus.Instance.OnDeviceConnectByStartGame(status.UUID);
                    });
                });
            }
        } catch (Exception e) {
            UnityEngine.Debug.LogError(e);
            // On any failure, including one thrown by a connect call above, restore leaves six
            // empty slots.
            bleDevs = new DeviceStatus[6];
        }
    }
    /// <summary>
    /// Serializes each occupied slot with its index and identifying fields so
    /// RestoreLastConnectedDevice can rebuild slot sharing from refCount. The default power choice
    /// goes to PlayerPrefs first; errors are only logged.
    /// </summary>
    public void StoreConnectedDevice() {
        try {
            PlayerPrefs.SetInt("DefaultPowerDevice", defaultPowerDevice);
            PlayerPrefs.SetString("DefaultPowerDeviceUUID", defaulPowerDeviceUUID);

            string filename = System.IO.Path.Combine(Application.persistentDataPath, "device2.dog");
            var sb = new StringBuilder();
            JsonWriter jsonWriter = new JsonWriter(sb);

            jsonWriter.WriteArrayStart();

            // Slots are written in ascending order, and the reader depends on this: it creates a
            // shared device at its lowest slot and links later slots to that object.
            for (int i = 0; i < bleDevs.Length; ++i) {
                if (bleDevs[i] != null) {
                    jsonWriter.WriteObjectStart();

                    jsonWriter.WritePropertyName("index");
                    jsonWriter.Write(i);

                    jsonWriter.WritePropertyName("deviceMode");
                    jsonWriter.Write((int)bleDevs[i].DeviceMode);

                    jsonWriter.WritePropertyName("name");
                    jsonWriter.Write(bleDevs[i].Name);

                    jsonWriter.WritePropertyName("uuid");
                    jsonWriter.Write(bleDevs[i].UUID);

                    jsonWriter.WritePropertyName("refCount");
                    jsonWriter.Write(bleDevs[i].refCount);

                    jsonWriter.WritePropertyName("model");
                    jsonWriter.Write(bleDevs[i].Model);

                    jsonWriter.WritePropertyName("subModel");
                    jsonWriter.Write(bleDevs[i].subModel);

                    jsonWriter.WritePropertyName("deviceTypeID");
                    jsonWriter.Write((int)bleDevs[i].DeviceTypeID);

                    jsonWriter.WritePropertyName("deviceNum");
                    jsonWriter.Write(bleDevs[i].deviceNum);

                    jsonWriter.WritePropertyName("transimissionType");
                    jsonWriter.Write(bleDevs[i].transimissionType);

                    jsonWriter.WritePropertyName("serial_number_string");
                    jsonWriter.Write(bleDevs[i].serial_number_string);

                    jsonWriter.WritePropertyName("manufactuner_name_string");
                    jsonWriter.Write(bleDevs[i].manufactuner_name_string);

                    jsonWriter.WritePropertyName("model_number_string");
                    jsonWriter.Write(bleDevs[i].model_number_string);
                    jsonWriter.WriteObjectEnd();
                }
            }

            jsonWriter.WriteArrayEnd();

            System.IO.File.WriteAllText(filename, sb.ToString());
        } catch (Exception e) {
            UnityEngine.Debug.LogError(e);
        }
    }

    public void ScanAndConnect() {
        Debug.Log("[AUTO-CONNECT-BLE]: Loop Start Scanning Routine");
        // Type -1 tells StartScan to skip the ANT search and scan BLE only.
        StartScan(-1);
    }

    public void StopScanAndConnect() {
        Debug.Log("[AUTO-CONNECT-BLE]: Loop Stop Scanning Routine");
        StopScan();
    }

    /// <summary>
    /// Records whether searching is wanted. Turning it on starts the reconnect coroutine if it was
    /// never started; turning it off changes only the flag.
    /// </summary>
    public void SearchOperation(bool start) {
        searchEnable = start;
        if (start) {
            if (reconnectRoutine == null) {
                reconnectRoutine = StartCoroutine(TryConnectedUnConfirmedDevice());
            }
        }
    }

    /// <summary>
    /// Waits for one frame end and finishes; reconnectRoutine stays non-null afterwards.
    /// </summary>
    IEnumerator TryConnectedUnConfirmedDevice() {
        yield return new WaitForEndOfFrame();
    }

    public bool ContainsDevice(string uuid) {
        foreach (var v in bleDevs) {
            if (v != null && v.UUID == uuid) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Direct slot lookup by the enum's integer value; it returns null for an empty slot and throws
    /// for a value outside 0..5.
    /// </summary>
    public DeviceStatus GetDeviceInfoByType(DeviceType type) {
        return bleDevs[(int)type];
    }

    /// <summary>
    /// Picks one slot and a localized label from a capability bit mask, testing bits in the order
    /// 1, 2, 16, 8. Example: mask 17 gives slot 0 with the FEC label, while getTrueDeviceType gives
    /// 5 for the same mask. With none of these bits set it returns -1 and an empty name.
    /// </summary>
    public int getSearchType(BLEBriefInfo info, out string searchName) {
        int type = -1;
        searchName = "";
        if ((info.deviceType & 1) != 0) {
            type = 0;
            searchName = I18N.manager.GetText("FECEquipment");
        }
        else if ((info.deviceType & 2) != 0) {
            type = 1;
            searchName = I18N.manager.GetText("PowerDeviceDropDown");
        }
        else if ((info.deviceType & 16) != 0) {
            type = 5;
            searchName = I18N.manager.GetText("BLS_139");
        }
        else if ((info.deviceType & 8) != 0) {
            type = 4;
            searchName = I18N.manager.GetText("BLS_140");
        }

        return type;
    }

    /// <summary>
    /// True only when a default power UUID was saved, the slot numbered defaultPowerDevice is
    /// occupied, and that number is not 2. It does not compare the slot's UUID with the saved one.
    /// </summary>
    public bool ConnectPowerFecDevice() {
        if (string.IsNullOrEmpty(defaulPowerDeviceUUID))
            return false;

        var dev = GetDeviceInfoByType((DeviceType)defaultPowerDevice);
        if (dev == null || defaultPowerDevice == 2) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Counts occupied Fec, Power and Speed slots. type reports the last of Power or Speed found,
    /// otherwise it stays at the enum's zero value. Example: Fec and Power occupied gives 2 and
    /// Power; Fec alone gives 1 and zero.
    /// </summary>
    public int GetDefaultDeviceCountAndType(out DeviceType type) {
        int count = 0;
        type = 0;
        if (GetDeviceInfoByType(DeviceType.Fec) != null) {
            count++;
        }
        if (GetDeviceInfoByType(DeviceType.Power) != null) {
            count++;
            type = DeviceType.Power;
        }
        if (GetDeviceInfoByType(DeviceType.Speed) != null) {
            count++;
            type = DeviceType.Speed;
        }
        return count;
    }

    public DeviceStatus GetDeviceStatusByUUID(string uuid) {
        var size = bleDevs.Length;
        for (int i = 0; i < size; i++) {
            if (bleDevs[i] != null && bleDevs[i].UUID == uuid) {
                return bleDevs[i];
            }
        }
        return null;
    }

    public string GetUUIDByType(DeviceType type) {
        var dev = bleDevs[(int)type];
        if (dev != null) {
            return dev.UUID;
        }
        return "";
    }

    public int GetConnectionStatusByType(DeviceType type) {
        var dev = bleDevs[(int)type];
        if (dev != null) {
            return dev.connectStatus;
        }
        return -1;
    }

    public void SetConnectionStatusById(string uuid, int s) {
        var dev = GetDeviceStatusByUUID(uuid);
        if (dev != null) {
            dev.connectStatus = s;
        }
    }

    public void SetConnectionStatusByType(DeviceType type, int s) {
        var dev = bleDevs[(int)type];
        if (dev != null) {
            dev.connectStatus = s;
        }
    }

    /// <summary>
    /// Places a device already in some slot into another slot and increments its refCount, so
    /// unlinking either slot later keeps the connection. The slot's previous occupant is
    /// overwritten without adjusting its count. During an active recording the new slot is also
    /// logged.
    /// </summary>
    public void CopyDeviceTo(DeviceType type, string uuid) {
        var dev = GetDeviceStatusByUUID(uuid);
        if (dev != null) {
            bleDevs[(int)type] = dev;
            dev.refCount++;
            if (BikeManager.manager != null && BikeManager.manager.stMan != null && BikeManager.manager.stMan.duringRecording) {
                LogDeviceFull(dev, (int)type, BikeManager.manager.stMan.encoder);
            }
        }
    }
    /// <summary>
    /// Frees one slot and decrements the device's refCount; at zero or below the device is
    /// disconnected. Otherwise, unlinking slot 0 or the Power slot also clears every other slot
    /// holding that device and disconnects it, while other slots just drop their share. Example: a
    /// trainer in slots 0, 1 and 3 with refCount 3: unlinking 3 leaves 2 and the link alive;
    /// unlinking 0 next also clears slot 1 and disconnects.
    /// </summary>
    public void UnlinkDevice(DeviceType type) {
        var dev = bleDevs[(int)type];
        string uuid = "";
        DeviceMode deviceMode = DeviceMode.ANT;
        if (dev != null) {
            uuid = dev.UUID;
            deviceMode = dev.DeviceMode;
        }
        bleDevs[(int)type] = null;

        if (dev == null)
            return;
        dev.refCount--;

        if (dev.refCount <= 0) {
            DisconnectDevice(uuid, deviceMode);
            return;
        }
        if ((int)type == 0 || type == DeviceType.Power) {
            //断开fec时 去掉其他占用该fec的设备
            for (int i = 0; i < bleDevs.Length; i++) {
                if (bleDevs[i] != null && bleDevs[i].UUID == dev.UUID) {
                    bleDevs[i] = null;
                }
            }
            DisconnectDevice(uuid, deviceMode);
        }
    }

    /// <summary>
    /// Walks all six slots; slots emptied as a side effect of unlinking slot 0 or Power are skipped
    /// by the null check.
    /// </summary>
    public void UnlinkAllDevice() {
        for (int i = 0; i < 6; i++) {
            if (bleDevs[i] != null) {
                UnlinkDevice((DeviceType)i);
            }
        }
    }

    /// <summary>
    /// Unlinks every slot holding the UUID, in index order. Example: a device in slots 3 and 4 with
    /// refCount 2 drops to 1 at slot 3 and is disconnected at slot 4. Once an unlink of slot 0 or
    /// Power clears the other slots, later iterations find null.
    /// </summary>
    public void DisconnectByUUID(string uuid)
    {
        for (int i = 0; i < 6; i++) {
            if (bleDevs[i] != null && bleDevs[i].UUID == uuid) {
                UnlinkDevice((DeviceType)i);
            }
        }
    }

    /// <summary>
    /// Lists occupied slots 0 to 4 whose device can serve the requested role, each device at most
    /// once, keyed by the first slot it was found in. ANT devices qualify only with DeviceTypeID
    /// 11, for Cadence or Power. BLE devices qualify by flags: CSC for Cadence or Speed, power
    /// without FEC for Power, FEC for Fec. Heart and any other request return an empty list.
    /// </summary>
    public List<KeyValuePair<DeviceType, DeviceStatus>> FilterConnectedDevice(DeviceType type) {
        var ctypes = new List<KeyValuePair<DeviceType, DeviceStatus>>();
        for (int i = 0; i < bleDevs.Length; i++) {
            var dev = bleDevs[i];
            if (dev == null)
                continue;

            // Slot 5 is excluded from every request.
            if (i == 5) {
                continue;
            }

            if (dev.DeviceMode == DeviceMode.ANT) {
                if (dev.DeviceTypeID == 11 && type == DeviceType.Cadence) {
                    var binded = false;
                    // These loops only detect whether the same device object was already added
                    // from an earlier slot, which keeps a shared device from appearing twice.
                    foreach (var pair in ctypes.Where(ld => ld.Value == dev)) {
                        binded = true;
                    }
                    if (!binded) {
                        var st = new KeyValuePair<DeviceType, DeviceStatus>((DeviceType)i, dev);
                        ctypes.Add(st);
                    }
                }
                if (dev.DeviceTypeID == 11 && type == DeviceType.Power) {
                    var binded = false;
                    foreach (var pair in ctypes.Where(ld => ld.Value == dev)) {
                        binded = true;
                    }
                    if (!binded) {
                        var st = new KeyValuePair<DeviceType, DeviceStatus>((DeviceType)i, dev);
                        ctypes.Add(st);
                    }
                }
            }
            if (dev.DeviceMode == DeviceMode.BLE) {
                if (dev.supportCSC) {
                    if (type == DeviceType.Cadence || type == DeviceType.Speed) {
                        var binded = false;
                        foreach (var pair in ctypes.Where(ld => ld.Value == dev)) {
                            binded = true;
                        }
                        if (!binded) {
                            var st = new KeyValuePair<DeviceType, DeviceStatus>((DeviceType)i, dev);
                            ctypes.Add(st);
                        }
                    }
                }

                if (dev.supportPower && !dev.supportFEC && type == DeviceType.Power) {
                    var binded = false;
                    foreach (var pair in ctypes.Where(ld => ld.Value == dev)) {
                        binded = true;
                    }
                    if (!binded) {
                        var st = new KeyValuePair<DeviceType, DeviceStatus>((DeviceType)i, dev);
                        ctypes.Add(st);
                    }
                }

                if (dev.supportFEC && type == DeviceType.Fec) {
                    var binded = false;
                    foreach (var pair in ctypes.Where(ld => ld.Value == dev)) {
                        binded = true;
                    }
                    if (!binded) {
                        var st = new KeyValuePair<DeviceType, DeviceStatus>((DeviceType)i, dev);
                        ctypes.Add(st);
                    }
                }
            }
        }
        return ctypes;
    }

    /// <summary>
    /// Singleton guard; the kept instance survives scene loads.
    /// </summary>
    private void Awake() {
        if (manager == null) {
            manager = this;
            DontDestroyOnLoad(gameObject);
        } else {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// On the singleton, Start creates the ANT manager and its threads and wires every plugin
    /// callback to the slot-updating methods. After one second it restores saved devices and
    /// reconnects all ANT channels. The profile request is sent before the singleton check.
    /// </summary>
    private void Start() {
        queryDeviceProfile();
        if (name != "__BLEBridge") {
            name = "__BLEBridge";
        }

        if (this != manager) {
            return;
        }

        BLETBInit();

        // When the plugin reports true, every BLE device not at status 1 is set to 4 and
        // reconnected, each UUID once even if it fills several slots.
        ANT.BLEPlus.Instance.SetBLEStatusListener(b =>
        {
            if (b) {
                var handleDevices = new List<string>();
                foreach (var dev in bleDevs.Where(t => t != null && t.connectStatus != 1 && t.DeviceMode == DeviceMode.BLE))
                {
                    dev.connectStatus = 4;
                    if (!handleDevices.Contains(dev.UUID)) {
                        handleDevices.Add(dev.UUID);
                    }
                }
                handleDevices.ForEach(uuid => {
                    ANT.BLEPlus.Instance.OnDeviceConnect(uuid);
                });    
            }
        });
        
        // Each advertised BLE device becomes a one-item discovery batch, so the listener fires
        // once per advertisement.
        ANT.BLEPlus.Instance.SetBLEScanListener(beans =>
        {
            ScanDeviceBean scanDeviceBean = new ScanDeviceBean() {
                DeviceMode = DeviceMode.BLE,
                UUID = beans.UUID,
                DeviceBleBean = beans
            };
            manager.OnDeviceDiscover(new List<ScanDeviceBean>()
            {
                scanDeviceBean
            });
        });
        
        // A device reported as needing activation is shown on the activation panel and then
        // disconnected.
        ANT.BLEPlus.Instance.SetActiveDeviceListener((needAvtive, bean) =>
        {
            if (needAvtive)
            {
                DeviceUICtrl.instance.ShowActivePanel(bean.Model, bean.Name);
                DisconnectDevice(bean.UUID, DeviceMode.BLE);
            }
        });

        // Slot updates run after hopping to the main thread through an empty WhenAll observed
        // there. On success status becomes 1 and capability flags are raised. On failure status
        // becomes 2 unless it is 4, and a true disStatus also unlinks the device from every slot.
        ANT.BLEPlus.Instance.SetConnectedDeviceListener((connectStatus, bean, disStatus) => {
            Debug.Log("BLE Device : " + bean.Name + "  ConnectAction");
            Observable.WhenAll().ObserveOnMainThread().Subscribe(_ =>
            {
                if (connectStatus)
                {
                    OnDeviceConnectionStatusSuccess(bean.UUID);
                    if (bean.SupportFec)
                    {
                        manager.OnDeviceSupportFEC(bean.UUID);
                    }

                    if (bean.SupportPower)
                    {
                        manager.OnDeviceSupportPower(bean.UUID);
                    }

                    if (bean.SupportHeart)
                    {
                        manager.OnDeviceSupportHeart(bean.UUID);
                    }

                    if (bean.SupportSpeedCadence)
                    {
                        manager.OnDeviceSupportCSC(bean.UUID);
                    }
                }
                else
                {
                    manager.OnDeviceConnectionStatusFail(bean.UUID);
                    if (disStatus)
                    {
                        manager.DisconnectByUUID(bean.UUID);
                    }
                }
            });
        });

        // Forwards each notification to its handler as "uuid,hex", which the handlers split again
        // with SplitData; unknown type names are ignored.
        ANT.BLEPlus.Instance.SetCharacteristicChangedListener((type, uuid, data) => {
            switch (type) {
                case "FecNotifyUUID":
                    manager.OnFec(uuid + "," + data);
                    break;
                case "PowerNotifyUUID":
                    manager.OnPower(uuid + "," + data);
                    break;
                case "HeartNotifyUUID":
                    manager.OnHeart(uuid + "," + data);
                    break;
                case "SpeedCadenceNotifyUUID":
                    manager.OnCsc(uuid + "," + data);
                    break;
                case "ActiveNotifyUUID":
                    Debug.Log("111111111111111111111111111111111111111111111111111111111111111111");
                    Observable.WhenAll().ObserveOnMainThread().Subscribe(_ => {
                        var keys = StringToByteArrayFastest(data);
                        // The decoded reply needs at least five bytes with 02 00 01 at bytes 2 to
                        // 4 to trigger the panel and disconnect. The device must still be in a
                        // slot, since its status is used without a null check.
                        if (keys.Length > 4 && keys[2] == 0x02 && keys[3] == 0x00 && keys[4] == 0x01) {
                            var dev = GetDeviceStatusByUUID(uuid);
                            DeviceUICtrl.instance.ShowActivePanel(dev.Model, dev.Name);
                            DisconnectDevice(uuid, DeviceMode.BLE);
                        }
                    });
                    break;
            }
        });
        
        // Delayed one second and disposed along with this component. Exceptions from the restore
        // or from ConnectAll are swallowed, and the finally block releases the mutex in every
        // case.
        Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ => {
            RestoreLastConnectedDevice();
            try
            {
                deviceMan.AcquireDeviceOpMutex();
                deviceMan.ConnectAll();
            }
            catch
            {
            }
            finally
            {
                deviceMan.ReleaseDeviceOpMutex();
            }
        }).AddTo(this);
    }

    /// <summary>
    /// Only the singleton tears down the shared threads and channels.
    /// </summary>
    void OnDestroy() {
        if (this != manager) {
            return;
        }

        BLETBRelease();
    }

    /// <summary>
    /// Fills deviceProfiles from the server's device list, one string value per key; on failure the
    /// dictionary is left as it was.
    /// </summary>
    void queryDeviceProfile() {
        var url = NetworkController.manager.HttpReqUrl + "/service/v1/device/list";
        StartCoroutine(SmartHTTP.SmartHTTP.GET(url, "", (data) => {
            Debug.Log(data.ToJson());
            foreach(string k in data.Keys) {
                deviceProfiles[k] = (string)data[k];
            }
        }, (code) => {

        }));
    }

    /// <summary>
    /// Prefixes the name with a localized label chosen by ANT device type ID: 11, 17 and 120 to 123
    /// get labels, and any other ID returns the name unchanged.
    /// </summary>
    public string GetCommonName(int deviceType, string name) {
        switch (deviceType) {
            case 11:
                return I18N.manager.GetText("PowerDevice") + name;
            case 121:
                return I18N.manager.GetText("BLS_739") + name;
            case 122:
                return I18N.manager.GetText("CadenceDevice") + name;
            case 120:
                return I18N.manager.GetText("HeartRateDevice") + name;
            case 123:
                return I18N.manager.GetText("BLS_738") + name;
            case 17:
                return I18N.manager.GetText("FECEquipment") + name;
            default:
                return name;
        }
    }

    /// <summary>
    /// Builds a display name from cached manufacturer data, keyed by the UUID without its last "-"
    /// part. Manufacturer 107 with a nonzero model known to deviceProfiles gets a fixed prefix per
    /// model. Other manufacturers use deviceManuNameDict when it lists them. With no prefix,
    /// GetCommonName's localized type label is used instead.
    /// </summary>
    public string GetNameByUUID(string uuid, string name, int deviceType = 0) {
        string prefix = "";
        // The UUID must contain '-', because LastIndexOf returns -1 otherwise and Substring
        // throws. Example: "a-b-c" becomes "a-b".
        uuid = uuid.Substring(0, uuid.LastIndexOf('-'));
        if (DeviceManager.manuModeCache.ContainsKey(uuid)) {
            var manu = DeviceManager.manuModeCache[uuid];
            if (manu.manufacturerID == 107 && manu.modelNumber != 0 && manager.deviceProfiles.ContainsKey(((int)manu.modelNumber).ToString())) {
                if (manu.modelNumber == 19) {
                    prefix = "GIANT ";
                }
                else if (manu.modelNumber == 81) {
                    prefix = "Lanvevia Bike ";
                } else
                prefix = "Lorratia ";
            }
            else {
                if (DeviceManager.deviceManuNameDict != null && DeviceManager.deviceManuNameDict.ContainsKey(manu.manufacturerID)) {
                    prefix = DeviceManager.deviceManuNameDict[manu.manufacturerID] + " ";    
                }
            }
        }
        if (prefix == "") {
            return GetCommonName(deviceType, name);
        }
        return prefix + name;
    }

    /// <summary>
    /// Prepends a localized role label and a space for the five roles; any other role returns the
    /// name unchanged.
    /// </summary>
    public string GetNameByDeviceType(string deviceName, DeviceType deviceType) {
        string prefix = "";
        switch (deviceType) {
            case DeviceType.Fec:
                prefix = I18N.manager.GetText("FECEquipment") + " "; break;
            case DeviceType.Power:
                prefix = I18N.manager.GetText("PowerDevice") + " "; break;
            case DeviceType.Speed:
                prefix = I18N.manager.GetText("SpeedSensor") + " "; break;
            case DeviceType.Heart:
                prefix = I18N.manager.GetText("HeartRateDevice") + " "; break;
            case DeviceType.Cadence:
                prefix = I18N.manager.GetText("CadenceDevice") + " "; break;
            default:
                return deviceName;
        }
        return prefix + deviceName;
    }

    /// <summary>
    /// Returns the profile name for a known model, followed by the sub-type suffix when subModel is
    /// zero or more; unknown models give an empty string.
    /// </summary>
    public string GetDeviceTypeName(int model, int subModel) {
        string subModeStr = "";
        var modelStr = model.ToString();
        if (deviceProfiles.ContainsKey(modelStr)) {
            if (subModel < 0) {
                subModeStr = deviceProfiles[modelStr];
            }
            else {
                subModeStr = deviceProfiles[modelStr] + GetDeviceSubTypeName(model, subModel);
            }
        }
        return subModeStr;
    }


    /// <summary>
    /// Only model 42 has suffixes: the low four bits of subMode, clamped to 0..3, index
    /// DeviceLRSuffix. Example: 0x11 gives 1, the "R" entry; 0x1F gives 15, clamped to 3.
    /// </summary>
    public string GetDeviceSubTypeName(int model, int subMode) {
        if (model == 42) {
            subMode = subMode & 0xF;
            return DeviceLRSuffix[Mathf.Clamp(subMode, 0, 3)];
        }
        else {
            return "";
        }
    }

    /// <summary>
    /// Returns a brand only for models listed in deviceProfiles: one for 19, one shared by 81 and
    /// 83, and a default for every other listed model. Unlisted models give "".
    /// </summary>
    public string GetBrandByModelNum(int model) {
        string prefix = "";
        var modelStr = model.ToString();
        if (!deviceProfiles.ContainsKey(modelStr)) {
            return prefix;
        }
        if (model == 19) {
            prefix = "GIANT";
        }
        else if (model == 81 || model == 83) {
            prefix = "Lanvevia";
        }
        else {
            prefix = "Lorratia";
        }

        return prefix;
    }

    /// <summary>
    /// Same rules as GetBrandByModelNum but prefixed to the name, with 81 and 83 given different
    /// prefixes; unlisted models return the name unchanged.
    /// </summary>
    public string GetNameByModelNum(int model, string name) {
        string prefix = "";
        var modelStr = model.ToString();
        if (deviceProfiles.ContainsKey(modelStr)) {
            if (model == 19) {
                prefix = "GIANT " + name;
            }
            else if (model == 81) {
                prefix = "Lanvevia Bike " + name;
            }else if (model == 83) {
                prefix = "Lanvevia " + name;
            }
            else {
                prefix = "Lorratia " + name;
            }
        }
        if (prefix == "") {
            return name;
        }
        return prefix;
    }

// 假设 data 缓冲区中的数据开始于 offset，长度为 length
    byte computeChecksum(byte[] data, int offset, int length)
    {
    // XOR of every byte in the range; seeding with the first byte gives the same result as
    // starting from zero. Example: A4 XOR 09 is AD. Zero length returns 0.
    byte checksum = 0;
    for (int i = offset; i < offset + length; ++i) {
        if (i == offset) {
            checksum = data[i];
        } else {
            checksum ^= data[i];
        }
    }
    return checksum;
    }

    /// <summary>
    /// Sends opcode 0x43 followed by three fixed 16-bit values, each low byte first, through the
    /// write path that passes true to the plugin. Example: 6000 is 0x1770, written as 70 17.
    /// </summary>
    public void WahooSetSimMode(string uuid) {

        UInt16 wheelDiameter = 6000;
        UInt16 crc = 40;
        UInt16 rollRelationship = 600;

        byte[] data = new byte[7];
        data[0] = (byte)(0x43);
        data[1] = (byte)(wheelDiameter & 0xFF);
        data[2] = (byte)((wheelDiameter >> 8) & 0xFF);
        data[3] = (byte)(crc & 0xFF);
        data[4] = (byte)((crc >> 8) & 0xFF);
        data[5] = (byte)(rollRelationship & 0xFF);
        data[6] = (byte)((rollRelationship >> 8) & 0xFF);

        BLETBWriteCharaterictisWahoo(uuid, data);
    }

    /// <summary>
    /// Sends opcode 0x42 and then the watt value as 16 bits, low byte first; negative targets
    /// become 0. Example: 250 W is 0x00FA, sent as 42 FA 00.
    /// </summary>
    public void WahooSetTargetPower(string uuid, int targetPower) {
        if (targetPower < 0) 
            targetPower = 0;
        byte[] data = new byte[3];
        data[0] = (byte)0x42;
        data[1] = (byte)(targetPower & 0xFF);
        data[2] = (byte)((targetPower >> 8) & 0xFF);

        BLETBWriteCharaterictisWahoo(uuid, data);
    }

    /// <summary>
    /// Clamps grade to -1..1, shifts it to 0..2 and scales it by 32768. Example: 0 maps to 32768
    /// (0x8000, sent 00 80); -0.5 maps to 16384 (0x4000, sent 00 40).
    /// </summary>
    public void WahooSetGrade(string uuid, float grade) {
        if (grade > 1.0f)
            grade = 1.0f;
        if (grade < -1.0f)
            grade = -1.0f;

        grade += 1;
        UInt16 gradeValue = (UInt16)(grade * 65536f / 2.0f);

        byte[] data = new byte[3];
        data[0] = (byte)0x46;
        data[1] = (byte)(gradeValue & 0xFF);
        data[2] = (byte)((gradeValue >> 8) & 0xFF);

        BLETBWriteCharaterictisWahoo(uuid, data);
    }
    /// <summary>
    /// Builds a 13-byte frame with a fixed header. Bytes 9 and 10 hold the slope offset by 200 and
    /// counted in 0.01 steps, low byte first. Byte 11 holds a constant from fixed literals, and
    /// byte 12 the XOR checksum of bytes 0 to 11. Example: slope 0 gives 200 / 0.01 = 20000 =
    /// 0x4E20, so bytes 9 and 10 are 20 4E.
    /// </summary>
    public void SendSlope(string uuid, float slope) {
        int intslope = (int)((slope + 200.0) / 0.01);
        byte rollrisis = (byte)(0.004 / (5 * Math.Pow(10, -5)));
        var data = new byte[] { 0xA4, 0x09, 0x4F, 0x05, 0x33, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x00, 0x00, 0x00000000 };
        data[9] = (byte)(0xFF & intslope);
        data[10] = (byte)(0xFF & (intslope >> 8));
        data[11] = rollrisis;
        data[12] = computeChecksum(data, 0, 12);

        BLETBWriteCharaterictis(uuid, data);
    }

    /// <summary>
    /// Example: 200 W becomes 800 = 0x0320, placed as bytes 10 and 11 (20 03) ahead of the
    /// checksum; bytes 5 to 9 stay FF.
    /// </summary>
    public void SendTargetPower(string uuid, int power) {
        int targetPower = power * 4; // fec 1 for 0.25 watt

        var data = new byte[] { 0xA4, 0x09, 0x4F, 0x05, 0x31, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x00, 0x00 };
        data[10] = (byte)(targetPower & 0xFF);
        data[11] = (byte)(0xFF & (targetPower >> 8));
        data[12] = computeChecksum(data, 0, 12);

        BLETBWriteCharaterictis(uuid, data);
    }

    /// <summary>
    /// The drafting factor times 100 is truncated into byte 11, so 0.5 becomes 50 and 1.0 becomes
    /// 100; bytes 5 to 10 stay FF.
    /// </summary>
    public void SendWindResistance(string uuid, float drafting) {
        var data = new byte[] { 0xA4, 0x09, 0x4F, 0x05, 0x32, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x00 };
        data[11] = (byte)(drafting * 100.0f);
        data[12] = computeChecksum(data, 0, 12);

        BLETBWriteCharaterictis(uuid, data);
    }

    /// <summary>
    /// Called every few seconds from the USB check thread. With the adapter present, ANT slots at 5
    /// go back to 4; without it, every ANT slot not at 4 is set to 5. Example: a connected ANT
    /// device (1) becomes 5 when the adapter is pulled and 4 once it returns.
    /// </summary>
    public void OnANTStatus(bool enable) {
        ANTStatus = enable;
        if (enable) {
            // the USB is reinserted
            // continue ant connection if any
            for (int i = 0; i < bleDevs.Length; i++) {
                if (bleDevs[i] != null && bleDevs[i].connectStatus == 5 && bleDevs[i].DeviceMode == DeviceMode.ANT) {
                    bleDevs[i].connectStatus = 4;
                }
            }
        } else {
            // stop trying to connect continuously the device when the usb removed
            for (int i = 0; i < bleDevs.Length; i++) {
                if (bleDevs[i] != null && bleDevs[i].connectStatus != 4 && bleDevs[i].DeviceMode == DeviceMode.ANT) {
                    // failed due to usb invalid
                    bleDevs[i].connectStatus = 5;
                }
            }
        }
    }

    /// <summary>
    /// Scan-state flag setter; the string argument is ignored, as it is in OnBleScanOff.
    /// </summary>
    public void OnBleScanning(string dummy) {
        bleScanningStatus = true;
    }

    public void OnBleScanOff(string dummy) {
        bleScanningStatus = false;
    }

    public string GetBleVersion(string uuid) {
        if (bleVersion.ContainsKey(uuid)) {
            return bleVersion[uuid];
        }
        return "";
    }

    public void AddBleVersion(string uuid, string version) {
        bleVersion[uuid] = version;
    }

    /// <summary>
    /// Expands a capability mask into every slot it can fill, in bit order. Example: 3 gives [0, 1]
    /// and 17 gives [0, 5]. Bit 4 maps to slot 2, and slot 3 is never produced.
    /// </summary>
    public List<int> getDeviceTypes(int deviceType) {
        var types = new List<int>();
        if ((deviceType & 1) != 0) {
            types.Add(0);
        }
        if ((deviceType & 2) != 0) {
            types.Add(1);
        }
        if ((deviceType & 4) != 0) {
            types.Add(2);
        }
        if ((deviceType & 8) != 0) {
            types.Add(4);
        }
        if ((deviceType & 16) != 0) {
            types.Add(5);
        }
        return types;
    }
    /// <summary>
    /// Example: mask 17 gives 5 here but 0 from getSearchType; mask 4 gives 2; a mask with none of
    /// the five bits gives -1.
    /// </summary>
    public int getTrueDeviceType(int deviceType) {
        //风火轮优先级最高
        if ((deviceType & 16) != 0) {
            return 5;
        }
        if ((deviceType & 1) != 0) {
            return 0;
        }
        if ((deviceType & 2) != 0) {
            return 1;
        }
        if ((deviceType & 4) != 0) {
            return 2;
        }
        if ((deviceType & 8) != 0) {
            return 4;
        }
        return -1;
    }

    /// <summary>
    /// Answers from the current scan results only, counting BLE entries with the matching
    /// capability. Scanned ANT entries never count, Speed and Cadence share the same test, and
    /// other types return false.
    /// </summary>
    public bool ContainAvailableDevice(int type) {
        switch ((DeviceType)type) {
            case DeviceType.Fec:
                return ScanDeviceDic.Values.Count(v => v.DeviceMode == DeviceMode.BLE  && v.DeviceBleBean.SupportFec) > 0;
            case DeviceType.Power:
                return ScanDeviceDic.Values.Count(v => v.DeviceMode == DeviceMode.BLE  && v.DeviceBleBean.SupportPower) > 0;
            case DeviceType.Heart:
                return ScanDeviceDic.Values.Count(v => v.DeviceMode == DeviceMode.BLE  && v.DeviceBleBean.SupportHeart) > 0;
            case DeviceType.Speed:
                return ScanDeviceDic.Values.Count(v => v.DeviceMode == DeviceMode.BLE  && v.DeviceBleBean.SupportSpeedCadence) > 0;
            case DeviceType.Cadence:
                return ScanDeviceDic.Values.Count(v => v.DeviceMode == DeviceMode.BLE  && v.DeviceBleBean.SupportSpeedCadence) > 0;
        }
        return false;
    }

    /// <summary>
    /// Moves a known device to status 3 unless it is at 4; ConnectBLEDevice calls this just before
    /// asking the plugin to connect.
    /// </summary>
    public void OnDeviceConnectionStatusStart(string uuid) {
        var dev = GetDeviceStatusByUUID(uuid);
        if (dev != null && dev.connectStatus != 4) {
            SetConnectionStatusById(uuid, 3);
        }
    }

    /// <summary>
    /// Posts the device's identity to the server once per DeviceStatus, guarded by ANTCheckActive
    /// and by a known serial that is not "0". If the reply's activation field is false, the device
    /// is unlinked from all slots. type is the first slot holding the UUID plus one, or 0. The
    /// device must be in a slot, since its status is dereferenced unchecked.
    /// </summary>
    void CheckActiveANT(string targetId) {
        var ch = deviceMan.GetDeviceByUUID(targetId);

        int type = 0;
        for (int i = 0, n = bleDevs.Length; i < n; i++) {
            if (bleDevs[i] != null && bleDevs[i].UUID == targetId) {
                type = i + 1;
                break;
            }
        }

        var dev = GetDeviceStatusByUUID(targetId);

        if (!dev.ANTCheckActive &&
            dev.serial_number_string != "0" &&
            dev.serial_number_string != "" &&
            dev.serial_number_string != null)
        {
            dev.ANTCheckActive = true;
            var stringBuilder = new StringBuilder();
            var write = new JsonWriter(stringBuilder);
            write.WriteObjectStart();
                write.WritePropertyName("type");
                write.Write(type.ToString());

                write.WritePropertyName("protocal");
                write.Write("0");

                write.WritePropertyName("manufacturerID");
                write.Write(dev._DeducedManu);

                write.WritePropertyName("modelNo");
                write.Write(dev.Model);

                write.WritePropertyName("SN");
                write.Write(dev.serial_number_string);

                write.WritePropertyName("name");
                write.Write(dev.Name);

                write.WritePropertyName("deviceNum");
                write.Write(dev.deviceNum);

                write.WritePropertyName("transimissionType");
                write.Write(dev.transimissionType);

            write.WriteObjectEnd();
            var json = stringBuilder.ToString();
            byte[] postData = Encoding.UTF8.GetBytes(json);
            Debug.Log(json);

            // The reply must carry a boolean activation field; the error callback only logs the
            // code.
            StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/match/lorratia/deviceStatus", GameController.manager.serverToken, postData, (data) => {
                if (!(bool)data["activation"]) {
                    DeviceUICtrl.instance.ShowActivePanel(dev.Model, dev.Name);
                    DisconnectByUUID(dev.UUID);
                }
            }, (code) => {
                Debug.Log(" deviceStatus： " + dev.Name + "   " + code);
            }));
        }
    }

    /// <summary>
    /// Polls every five real-time seconds until the ANT channel reports a software version. It then
    /// queries the server once for newer firmware, starts the five-step light routine and exits. It
    /// also exits once the device or its channel can no longer be found, because the lookup's
    /// exception leaves st null.
    /// </summary>
    IEnumerator UpdateVersionANT(string targetId) {
        while (true) {
            yield return new WaitForSecondsRealtime(5);
            ANTPlusChannel st = null;
            try {
                st = deviceMan.GetDeviceByUUID(targetId).GetChannel();
            } catch (Exception e) {
                Console.WriteLine(e);
            }
            if (st == null ) {
                break;
            }
            // hasQueriedUpgrade lives on the channel, so a second coroutine for an already-queried
            // channel keeps waiting without querying until that channel disappears.
            if (string.IsNullOrEmpty(st.softVersion) || st.hasQueriedUpgrade) {
                continue;
            }
            st.hasQueriedUpgrade = true;

            var url = NetworkController.manager.HttpReqUrl + string.Format("/service/v1/fireware?mdl={0}&hd={1}&sw={2}", st.modelNumber, st.hdVersion, st.softVersion);
            Debug.Log(url);
            StartCoroutine(SmartHTTP.SmartHTTP.GET(url, GameController.manager.serverToken, (data) => {
                Debug.LogError(data.ToJson());
                st.newVersion = (string)data["version"];
            }, (code) => {
                if (code != 404) {
                    Debug.Log(code);
                }
            }));
            if (lightModeCor != null) {
                GameController.manager.StopCoroutine(lightModeCor);
            }

            // The light routine runs on GameController, so it is stopped and replaced through that
            // component; lightModeCor keeps at most one running.
            lightModeCor = GameController.manager.StartCoroutine(SetDeviceLightModeFiveTimes());
            break;
        }

    }

    /// <summary>
    /// Uses the "hardware,software" version stored at discovery for the firmware query, doing
    /// nothing when none was stored. The reply sets NewVersion, and the light routine restarts as
    /// in UpdateVersionANT. The UUID must be in a slot.
    /// </summary>
    void UpdateVersionBLE(string targetId) {
        DeviceStatus st = manager.GetDeviceStatusByUUID(targetId);
        string bleversion = manager.GetBleVersion(st.UUID);
        if (bleversion == "") {
            return;
        }
        // vs[0] is the hardware version and vs[1] the major.minor text built in OnDeviceDiscover.
        string[] vs = bleversion.Split(new char[] { ',' });
        string url = NetworkController.manager.HttpReqUrl + string.Format("/service/v1/fireware?mdl={0}&hd={1}&sw={2}", st.Model, vs[0], vs[1]);
        StartCoroutine(SmartHTTP.SmartHTTP.GET(url, GameController.manager.serverToken, (data) => {

            Debug.Log(data.ToJson());
            st.NewVersion = (string)data["version"];
        }, (code) => {
            Debug.Log(code);
        }));

        if (lightModeCor != null) {
            GameController.manager.StopCoroutine(lightModeCor);
        }

        lightModeCor = GameController.manager.StartCoroutine(SetDeviceLightModeFiveTimes());
    }

    /// <summary>
    /// Repeats the light command five times, one real second apart, reusing a single
    /// WaitForSecondsRealtime. OnDeviceLightInfo stops it early once the device replies.
    /// </summary>
    IEnumerator SetDeviceLightModeFiveTimes() {
        int count = 5;
        WaitForSecondsRealtime time = new WaitForSecondsRealtime(1);
        while (count > 0) {
            count--;
            SetDeviceLightMode();
            yield return time;
        }
    }

    /// <summary>
    /// Writes 40 02 04 to the Fec-slot device when it exposes the light service; the bytes pass
    /// through a hex string and back before the write.
    /// </summary>
    void SetDeviceLightMode() {
        if (!CanSetLightMode())
            return;

        var data = new byte[] { 0x40, 0x02, 0x04 };
        BLETBWriteCharaterictisSetDeviceMode(BLEBridge.manager.GetDeviceInfoByType(DeviceType.Fec).UUID, BLEBridge.ByteArrayToString(data));
    }

    /// <summary>
    /// Sends the user's FTP to the Fec-slot device as 40 03 followed by the value, low byte first.
    /// Example: FTP 250 (0x00FA) goes out as 40 03 FA 00.
    /// </summary>
    public void SetDeviceFTP() {
        if (!CanSetLightMode())
            return;

        // GetBytes follows host byte order; reversing on little-endian hosts and then taking
        // bytes[1] before bytes[0] puts the low byte first on either kind of host.
        var bytes = BitConverter.GetBytes((Int16)GameController.manager.userInfo.FTP);
        if (BitConverter.IsLittleEndian)
            Array.Reverse(bytes);

        var data = new byte[] { 0x40, 0x03, bytes[1], bytes[0] };
        BLETBWriteCharaterictisSetFTP(BLEBridge.manager.GetDeviceInfoByType(DeviceType.Fec).UUID, BLEBridge.ByteArrayToString(data));
    }

    bool CanSetLightMode() {
        DeviceStatus deviceStatus = GetDeviceInfoByType(DeviceType.Fec);
        if (deviceStatus == null || !deviceStatus.ContainLightService())
            return false;
        return true;
    }

    IEnumerator SetDeviceFTPDelay() {
        int count = 5;
        WaitForSecondsRealtime time = new WaitForSecondsRealtime(1);
        while (count > 0) {
            count--;
            SetDeviceFTP();
            yield return time;
        }
    }

    /// <summary>
    /// Handles replies to the two commands above, matched by their second byte. A light reply (02)
    /// with a zero third byte stops the light routine and starts the five FTP writes. An FTP reply
    /// (03) with a zero third byte stops those writes. Payloads shorter than three bytes are
    /// ignored.
    /// </summary>
    public void OnDeviceLightInfo(string data) {
        var s = SplitData(data);
        if (s.Length < 2) {
            return;
        }
        var arr = StringToByteArrayFastest(s[1]);

        Debug.Log(data + " ------- ");
        Debug.Log(s[1] + " =======");
        Debug.Log(arr);
        if (arr.Length < 3) {
            return;
        }
        if (arr[1] == 0x02) {
            if (arr[2] == 0x00) {
                if (setFtpCor != null) {
                    GameController.manager.StopCoroutine(setFtpCor);
                }

                setFtpCor = GameController.manager.StartCoroutine(SetDeviceFTPDelay());
                if (lightModeCor != null) {
                    GameController.manager.StopCoroutine(lightModeCor);
                }
            }
        }
        else if (arr[1] == 0x03) {
            if (arr[2] == 0x00) {
                if (setFtpCor != null) {
                    GameController.manager.StopCoroutine(setFtpCor);
                }
            }
        }
    }

    /// <summary>
    /// True when any of the Fec, Power, Speed or SpinningBike slots is occupied, whatever its
    /// connection status.
    /// </summary>
    public bool IsDrivenDeviceLinked() {
        return GetDeviceInfoByType(DeviceType.Fec) != null
        || GetDeviceInfoByType(DeviceType.Power) != null
        || GetDeviceInfoByType(DeviceType.Speed) != null
        || GetDeviceInfoByType(DeviceType.SpinningBike) != null;
    }

    /// <summary>
    /// Decodes two characters per byte, high nibble first, through GetHexVal. Odd lengths throw;
    /// other invalid characters are not rejected. Example: "a4" gives 0xA4 and "" gives an empty
    /// array.
    /// </summary>
    public static byte[] StringToByteArrayFastest(string hex) {
        if (hex.Length % 2 == 1)
            throw new Exception("The binary key cannot have an odd number of digits");

        byte[] arr = new byte[hex.Length >> 1];

        for (int i = 0; i < hex.Length >> 1; ++i) {
            arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
        }

        return arr;
    }

    /// <summary>
    /// Emits two lowercase digits per byte, so its output round-trips through
    /// StringToByteArrayFastest.
    /// </summary>
    public static string ByteArrayToString(byte[] ba) {
        StringBuilder hex = new StringBuilder(ba.Length * 2);
        foreach (byte b in ba)
            hex.AppendFormat("{0:x2}", b);
        return hex.ToString();
    }

    public static int GetHexVal(char hex) {
        // Characters below ':' are digits and give 0 to 9; 'A' to 'F' and 'a' to 'f' (as
        // ByteArrayToString writes them) give 10 to 15.
        return hex - (hex < ':' ? 48 : hex < 'a' ? 55 : 87);
    }

    /// <summary>
    /// Splits on every comma, so "uuid,hex" yields two parts and anything with another comma yields
    /// more.
    /// </summary>
    private static string[] SplitData(string str) {
        return str.Split(spliter);
    }

    /// <summary>
    /// Lays out two header bytes, then up to 18 UTF-8 bytes of the code; longer codes are cut and
    /// shorter ones padded with FF. Example: "AB" gives 30 01 41 42 followed by sixteen FF bytes.
    /// </summary>
    public void SendMPASActive(string uuid, string code) {
        byte[] codeBytes = System.Text.Encoding.UTF8.GetBytes(code);
        var data = new byte[] { 0x30, 0x01, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
        for (int i = 0; i < codeBytes.Length && i < data.Length - 2; i++) {
            data[i + 2] = codeBytes[i];
        }

        BLETBWriteCharaterictisMPASActive(uuid, BLEBridge.ByteArrayToString(data));
    }

    /// <summary>
    /// Must run after manager is set, since it starts devCheck on it. The ANT instance is touched
    /// once with failures ignored. The USB thread then checks the adapter with a 3000 ms argument,
    /// posts the result to OnANTStatus on the main thread, and sleeps 3 s, until asked to stop.
    /// </summary>
    public static void BLETBInit() {
        BLEBridge.deviceMan = new DeviceManager(0);
        try {
            var instance = ANTPlusDevice.instance();
        } catch {
            
        }

        BLEBridge.USBCheckThread = UnityThreadHelper.CreateThread(() =>
        {
            while (!ThreadBase.CurrentThread.ShouldStop)
            {
                BLEBridge.deviceMan.CheckUSBStatus(3000);
                UnityThreadHelper.Dispatcher.Dispatch(() => BLEBridge.manager.OnANTStatus(BLEBridge.deviceMan.DeviceAvailable));
                System.Threading.Thread.Sleep(3000);
            }
        });

        BLEBridge.devCheckRoutine = BLEBridge.manager.StartCoroutine(devCheck());
    }

    /// <summary>
    /// Calls UpdateSig every seven scaled seconds unless an ANT search has set the pause flag;
    /// WaitForSeconds follows Time.timeScale.
    /// </summary>
    private static IEnumerator devCheck() {
        while (true) {
            yield return new WaitForSeconds(7);
            if (pauseUpdadeDevice)
                continue;
            BLEBridge.deviceMan.UpdateSig();
        }
    }

    public static void BLETBStartScan() {
        throw new Exception("BLEBStartScan not implement");
    }

    /// <summary>
    /// Turns a scan type into the capability bit string stored on ANT scan entries: 0 gives "1", 1
    /// gives "2", 2 and 3 give "4", 4 gives "8", and anything else gives "0".
    /// </summary>
    public static string GetSupportDeviceForAnt(int type)
    {
        switch (type)
        {
            case 0:
                return "1";
            case 1:
                return "2";
            case 2:
            case 3:
                return "4";
            case 4:
                return "8";
            default:
                return "0";
        }
    }

    /// <summary>
    /// Stops both scans, then after half a second clears ScanDeviceDic and restarts. Type -1 scans
    /// BLE only; any other value also starts an ANT search for that type. The timer is tied to this
    /// component's lifetime.
    /// </summary>
    public void StartScan(int type) {
        StopScan();
        Observable.Timer(TimeSpan.FromSeconds(0.5)).Subscribe(_ => {
            ScanDeviceDic.Clear();
            if (type != -1) {
                StartScanANTDeviceWithType(type);
            }
            StartScanBLEDeviceWithType();
        }).AddTo(this);
    }

    public void StopScan() {
        StopScanANTDevice();
        StopScanBLEDevice();
    }

    /// <summary>
    /// Runs an ANT search on a worker thread that holds the device operation mutex until stopped.
    /// It pauses devCheck, releases every managed channel, then each second publishes matching
    /// results on the main thread. Type 0 wants device type 17, 1 wants 11, 2 wants 123 or 121, 3
    /// wants 122, 121 or 11, and 4 wants 120.
    /// </summary>
    static void StartScanANTDeviceWithType(int type) {
        searchThread = UnityThreadHelper.CreateThread(thread =>
        {
            try
            {
                bool first = false;
                ANTSearch searcher = null;
                deviceMan.AcquireDeviceOpMutex();
                if (ThreadBase.CurrentThread.ShouldStop)
                    return;
                // Wait blocks the worker until the main thread has set the flag, so devCheck sees
                // the pause before the channels are released.
                UnityThreadHelper.Dispatcher.Dispatch(() => BLEBridge.pauseUpdadeDevice = true).Wait();
                BLEBridge.deviceMan.ReleaseAll();
                while (true)
                {
                    if (ThreadBase.CurrentThread.ShouldStop)
                    {
                        if (!first)
                            return;
                        searcher.release();
                        return;
                    }
                    // first stays false while transfer fails, so a new ANTSearch is created on the
                    // next pass. A stop request before any success returns without releasing a
                    // searcher.
                    if (!first)
                    {
                        searcher = new ANTSearch(0);
                        first = searcher.transfer();
                    }
                    // The counter advances 1000 per one-second sleep, so each inner pass lasts
                    // about five seconds before the outer loop repeats. The search itself
                    // continues until the thread is told to stop.
                    int _400ms = 0;
                    while (_400ms < 5000)
                    {
                        if (ThreadBase.CurrentThread.ShouldStop)
                        {
                            if (!first)
                                return;
                            searcher.release();
                            return;
                        }
                        ANTSearch searcher1 = searcher;
                        UnityThreadHelper.Dispatcher.Dispatch(() => {
                            var foundDevices = new List<string>(searcher1.devices.Keys);
                            availiableDevices = searcher1.devices;
                            List<ScanDeviceBean> scanDeviceBeanList = new List<ScanDeviceBean>();
                            foreach (string str in foundDevices)
                            {
                                bool wanted = false;
                                // UUIDs already in deviceMan.devices are skipped, so they are not
                                // offered as scan results.
                                if (!BLEBridge.deviceMan.devices.ContainsKey(str))
                                {
                                    var deviceTypeID = searcher1.devices[str].deviceTypeID;
                                    switch (type)
                                    {
                                        case 0:
                                            wanted = deviceTypeID == 17;
                                            break;
                                        case 1:
                                            wanted = deviceTypeID == 11;
                                            break;
                                        case 2:
                                            wanted = deviceTypeID == 123 || deviceTypeID == 121;
                                            break;
                                        case 3:
                                            wanted = deviceTypeID == 122 || deviceTypeID == 121 || deviceTypeID == 11;
                                            break;
                                        case 4:
                                            wanted = deviceTypeID == 120;
                                            break;
                                    }
                                }
                                if (wanted)
                                {
                                    ScanDeviceBean scanDeviceBean = new ScanDeviceBean()
                                    {
                                        DeviceMode = DeviceMode.ANT,
                                        UUID = str,
                                        DeviceAntBean = new DeviceANTBean()
                                        {
                                            UUID = str,
                                            Name = string.Concat(searcher1.devices[str].deviceNumber, "-", searcher1.devices[str].transmissionTypeID),
                                            DeviceNumber = searcher1.devices[str].deviceNumber,
                                            TransmissionTypeID = searcher1.devices[str].transmissionTypeID,
                                            ModelNumber = searcher1.devices[str].modelNumber,
                                            DeviceTypeID = searcher1.devices[str].deviceTypeID,
                                            SN = searcher1.devices[str].dummyChannel.sn.ToString(),
                                            SupportDeviceForANT = BLEBridge.GetSupportDeviceForAnt(type)
                                        }
                                    };
                                    scanDeviceBeanList.Add(scanDeviceBean);
                                    // The accumulated list is passed on each match, so earlier
                                    // matches are sent again. ScanDeviceDic is keyed by UUID,
                                    // which absorbs the repeats, but the listener fires once per
                                    // match.
                                    BLEBridge.manager.OnDeviceDiscover(scanDeviceBeanList);
                                }
                            }
                        }).Wait();
                        _400ms += 1000;
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogError("ACQ ERROR");
                UnityEngine.Debug.LogError(ex);
            }
            finally
            {
                // Runs on every exit path, including exceptions and early returns, so ConnectAll
                // is called, the mutex is freed and the pause flag is cleared.
                BLEBridge.deviceMan.ConnectAll();
                BLEBridge.deviceMan.ReleaseDeviceOpMutex();
                UnityThreadHelper.Dispatcher.Dispatch(() => BLEBridge.pauseUpdadeDevice = false);
            }
        });
    }

    static void StartScanBLEDeviceWithType() {
        ANT.BLEPlus.Instance.OnDeviceScanStart();
    }

    /// <summary>
    /// Stores each entry by UUID. For BLE entries it records a version "hardware,X.Y", where X is
    /// major divided by 10 and Y is the remaining digit times 100 plus minor. Example: major 23 and
    /// minor 5 give "2.305". The listener then runs on the main thread with the whole dictionary.
    /// </summary>
    void OnDeviceDiscover(IEnumerable<ScanDeviceBean> scanDeviceBean) {

        foreach (var scanDevice in scanDeviceBean) {
            ScanDeviceDic[scanDevice.UUID] = scanDevice;

            if (scanDevice.DeviceMode == DeviceMode.BLE) {
                var hardVersion = scanDevice.DeviceBleBean.HardwareVersion;
                var major = scanDevice.DeviceBleBean.Major;
                var minor = scanDevice.DeviceBleBean.Minor;

                var b = major / 10;
                var format = b + "." + ((major - 10 * b) * 100 + minor);
                AddBleVersion(scanDevice.UUID, hardVersion + "," + format);
            }
        }

        Observable.WhenAll().ObserveOnMainThread().Subscribe((unit) => {
            OnDiscoverDeviceListener(ScanDeviceDic);
        });
    }

    static void StopScanANTDevice() {
        if (searchThread != null && searchThread.IsAlive) {
            searchThread.Exit();
        }
    }

    static void StopScanBLEDevice() {
        ANT.BLEPlus.Instance.OnDeviceScanStop();
    }

    /// <summary>
    /// Creates a fresh DeviceStatus at status 0 from the scan entry and writes it straight into the
    /// slot; refCounts of the slot's previous occupant and of other slots are left alone. ANT
    /// entries keep their device type ID and serial, BLE entries their sub-model. Any other mode
    /// throws before the slot changes.
    /// </summary>
    public void NewDeviceIn(DeviceType type, ScanDeviceBean scanDeviceBean) {

        DeviceStatus status = new DeviceStatus
        {
            DeviceMode = scanDeviceBean.DeviceMode
        };
        switch (scanDeviceBean.DeviceMode) {
            case DeviceMode.ANT: {
                var dto = scanDeviceBean.DeviceAntBean;

                status.UUID = dto.UUID;
                status.Name = dto.Name;
                status.connectStatus = 0;
                status.Model = dto.ModelNumber;
                status.deviceNum = dto.DeviceNumber;
                status.transimissionType = dto.TransmissionTypeID;
                status.DeviceTypeID = dto.DeviceTypeID;
                status.serial_number_string = dto.SN;
                break;
            }
            case DeviceMode.BLE: {
                var dto = scanDeviceBean.DeviceBleBean;

                status.UUID = dto.UUID;
                status.supportWahoo = dto.SupportWahoo;
                status.Name = dto.Name;
                status.connectStatus = 0;
                status.Model = dto.Model;
                status.subModel = dto.SubModel;
                status.deviceNum = dto.DeviceNum;
                status.transimissionType = dto.TransType;
                break;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }

        Debug.Log("int) type   " + (int)type);

        BLEBridge.manager.bleDevs[((int)type)] = status;
    }

    /// <summary>
    /// The slot is filled before connecting, so status callbacks that look the device up by UUID
    /// can find it.
    /// </summary>
    public void Connect(DeviceType type, ScanDeviceBean scanDeviceBean) {
        NewDeviceIn(type, scanDeviceBean);

        switch (scanDeviceBean.DeviceMode) {
            case DeviceMode.ANT:
                ConnectANTDevice(scanDeviceBean.DeviceAntBean.UUID);
                break;
            case DeviceMode.BLE:
                ConnectBLEDevice(scanDeviceBean.DeviceBleBean.UUID);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Acts only on devices present in availiableDevices. On a worker thread under the mutex it
    /// stores the type ID, opens the channel, reconnects the rest and marks the channel active. It
    /// then reports success and capabilities on the main thread: 11 raises power and CSC, 120
    /// heart, 17 FEC, and 121 to 123 CSC. An exception skips these reports but still frees the
    /// mutex.
    /// </summary>
    static void ConnectANTDevice(string uuid) {
        if (availiableDevices == null || !availiableDevices.ContainsKey(uuid)) {
            return;
        }
        var target = availiableDevices[uuid];
        UnityThreadHelper.CreateThread(() =>
        {
            try
            {
                deviceMan.AcquireDeviceOpMutex();
                // The slot filled by Connect must still hold this UUID, because the lookup result
                // is used without a null check.
                manager.GetDeviceStatusByUUID(uuid).DeviceTypeID = target.deviceTypeID;
                deviceMan.ConnectOne((ushort)target.deviceNumber, (byte)target.transmissionTypeID, uuid, target.deviceTypeID);
                deviceMan.ConnectAll();
                deviceMan.devices[uuid].SetActiveStatus();
                
                UnityEngine.Debug.Log("oooooooooooooooooooooooooooooooooooooo");

                UnityThreadHelper.Dispatcher.Dispatch(() => {
                    BLEBridge.manager.OnDeviceConnectionStatusSuccess(uuid);
                });

                UnityThreadHelper.Dispatcher.Dispatch(() => {
                    switch (target.deviceTypeID) {
                        case 11:
                            BLEBridge.manager.OnDeviceSupportPower(uuid);
                            BLEBridge.manager.OnDeviceSupportCSC(uuid);
                            break;
                        case 120:
                            BLEBridge.manager.OnDeviceSupportHeart(uuid);
                            break;
                        case 17:
                            BLEBridge.manager.OnDeviceSupportFEC(uuid);
                            break;
                        case 121:
                        case 122:
                        case 123:
                            BLEBridge.manager.OnDeviceSupportCSC(uuid);
                            break;
                    }
                });
            }
            finally
            {
                deviceMan.ReleaseDeviceOpMutex();
            }
        });
    }

    /// <summary>
    /// Status 3 is set before the request so that the plugin's later success or failure callback
    /// overwrites it.
    /// </summary>
    void ConnectBLEDevice(string uuid) {
        OnDeviceConnectionStatusStart(uuid);
        ANT.BLEPlus.Instance.OnDeviceConnect(uuid);
    }

    /// <summary>
    /// Uppercase counterpart of ByteArrayToString; null input gives an empty string.
    /// </summary>
    public static string ToHexString(byte[] bytes) {
        string hexString = string.Empty;
        if (bytes != null) {
            StringBuilder strB = new StringBuilder();

            foreach (byte b in bytes) {
                strB.Append(b.ToString("X2"));
            }
            hexString = strB.ToString();
        }
        return hexString;
    }

    public void DisconnectDevice(string uuid, DeviceMode deviceMode) {
        Debug.Log("DisconnectDevice------------   " + uuid + "   " + deviceMode);
        if (deviceMode == DeviceMode.ANT) {
            DisconnectANTDevice(uuid);
        } else {
            DisconnectBLEDevice(uuid);
        }
    }

    /// <summary>
    /// Acquiring the mutex on a worker thread keeps the caller from blocking while a running ANT
    /// search holds it.
    /// </summary>
    static void DisconnectANTDevice(string uuid) {
        UnityThreadHelper.CreateThread(() => {
            try
            {
                deviceMan.AcquireDeviceOpMutex();
                deviceMan.FreeOne(uuid);
            }
            finally
            {
                deviceMan.ReleaseDeviceOpMutex();
            }
        });
    }

    
    /// <summary>
    /// After the plugin call, the main thread marks the device failed unless it is at 4 and unlinks
    /// it from all slots. When reached through UnlinkDevice, the slots are already empty, so both
    /// steps find nothing.
    /// </summary>
    static void DisconnectBLEDevice(string uuid) {
        ANT.BLEPlus.Instance.OnDeviceDisConnect(uuid);

        Observable.WhenAll().ObserveOnMainThread().Subscribe((unit) => {
            manager.OnDeviceConnectionStatusFail(uuid);
            manager.DisconnectByUUID(uuid);
        });
    }

    /// <summary>
    /// Stops the USB check thread, frees the device manager's check channel and stops devCheck. The
    /// null assignments mean a second call does not release that channel or stop the coroutine
    /// again.
    /// </summary>
    public static void BLETBRelease() {
        BLEBridge.USBCheckThread.Abort();
        if (deviceMan.deviceToCheck != null)
        {
            BLEBridge.deviceMan.deviceToCheck.release();
        }

        BLEBridge.deviceMan.deviceToCheck = null;
        if (BLEBridge.devCheckRoutine != null) {
            BLEBridge.manager.StopCoroutine(BLEBridge.devCheckRoutine);
            BLEBridge.devCheckRoutine = null;
        }
    }

    /// <summary>
    /// Plain writes pass false to the plugin; the method below passes true and is the one used by
    /// the three opcode-prefixed trainer commands above.
    /// </summary>
    public static void BLETBWriteCharaterictis(string uuid, byte[] bytes) {
        ANT.BLEPlus.Instance.OnWriteCharaterictis(uuid, bytes, false);
    }

    public static void BLETBWriteCharaterictisWahoo(string uuid, byte[] bytes) {
        ANT.BLEPlus.Instance.OnWriteCharaterictis(uuid, bytes, true);
    }

    public static void BLETBWriteCharaterictisMPASActive(string uuid, string hexString) {
    }

    public static void BLETBWriteCharaterictisWithData(string uuid, string hexString, string characteristic) {
    }

    /// <summary>
    /// Takes hex text and decodes it back to bytes before the plain write, as does
    /// BLETBWriteCharaterictisSetFTP.
    /// </summary>
    public static void BLETBWriteCharaterictisSetDeviceMode(string uuid, string hexString) {
        BLETBWriteCharaterictis(uuid, StringToByteArrayFastest(hexString));
    }

    public static void BLETBWriteCharaterictisSetFTP(string uuid, string hexString) {
        BLETBWriteCharaterictis(uuid, StringToByteArrayFastest(hexString));
    }

    public static void BLETBSendUARTMsg(string uuid, string msg) {
    }
    // Input

    public float GetPower() {
        // Power comes from the saved default power UUID, or from the SpinningBike slot in that
        // mode. A missing device, or one not at status 1, empties the buffer and returns 0, so old
        // samples are not averaged in after a reconnect. Otherwise the raw value is pushed, then
        // returned as is when the powerShow setting is on, or averaged over the buffered samples.
        // Example: 200, 210 and 220 average to 210.
        string uuid = defaulPowerDeviceUUID;
        var dev = GetDeviceStatusByUUID(uuid);
        if (this.ConnectMode == ConnectMode.SpinningBike) {
            dev = GetDeviceInfoByType(DeviceType.SpinningBike);
        }
        if (dev == null) {
            while (powers.Size > 0)
                powers.PopFront();
            return 0;
        }

        if (dev.connectStatus != 1) {
            while (powers.Size > 0)
                powers.PopFront();
            return 0;
        }

        powers.PushBack(dev.Power);
        if (GameController.manager.settingInfo.powerShow) {
            return dev.Power;
        }

        float v = 0;
        for (int i = 0, n = powers.Size; i < n; i++) {
            v += powers[i];
        }

        v = v / powers.Size;
        return v;
    }

    /// <summary>
    /// Same buffering as GetPower for the Speed slot, with the result always averaged.
    /// </summary>
    public float GetSpeed() {
        var dev = GetDeviceInfoByType(DeviceType.Speed);
        if (dev == null) {
            while (speeds.Size > 0)
                speeds.PopFront();
            return 0;
        }

        float v = dev.Speed;
        if (dev.connectStatus != 1) {
            while (speeds.Size > 0)
                speeds.PopFront();
            return 0;
        }

        speeds.PushBack(v);

        float ret = 0;
        for (int i = 0, n = speeds.Size; i < n; i++) {
            ret += speeds[i];
        }
        ret = ret / speeds.Size;
        return ret;
    }

    /// <summary>
    /// Averages the Heart slot's readings over the buffer, clamping a negative sum to 0 before
    /// dividing.
    /// </summary>
    public float GetHeartRate() {
        var dev = manager.GetDeviceInfoByType(DeviceType.Heart);
        if (dev == null) {
            while (hearts.Size > 0)
                hearts.PopFront();
            return 0;
        }

        if (dev.connectStatus != 1) {
            while (hearts.Size > 0)
                hearts.PopFront();
            return 0;
        }
        hearts.PushBack(dev.Heart);

        float v = 0;
        for (int i = 0, n = hearts.Size; i < n; i++) {
            v += hearts[i];
        }

        return Mathf.Max(v, 0) / (hearts.Size);
    }

    /// <summary>
    /// Uses the Cadence slot, or slot 5 directly in SpinningBike mode, averaged like speed.
    /// </summary>
    public float GetCadence() {
        var dev = manager.GetDeviceInfoByType(DeviceType.Cadence);
        if (this.ConnectMode == ConnectMode.SpinningBike) {
            dev = manager.bleDevs[5];
        }

        if (dev == null) {
            while (cadences.Size > 0)
                cadences.PopFront();
            return 0;
        }

        float v = dev.Cadence;
        if (dev.connectStatus != 1) {
            while (cadences.Size > 0)
                cadences.PopFront();
            return 0;
        }

        cadences.PushBack(v);
        float ret = 0;
        for (int i = 0, n = cadences.Size; i < n; i++) {
            ret += cadences[i];
        }

        return ret / cadences.Size;
    }

    // BLE Service

    public void OnData(string data) {
        Debug.Log("[OnData]: " + data);
    }

    /// <summary>
    /// Decodes a cycling power measurement: flags in byte 0, power as 16 bits little-endian in
    /// bytes 2 and 3. Crank data is read only when flag 0x20 is set and the device is not already
    /// supplying cadence through CSC. Example: 20 00 C8 00 gives 200 W.
    /// </summary>
    public void OnPower(string data) {
        var data1 = SplitData(data);
        if (data1.Length != 2) {
            return;
        }

        string uuid = data1[0];
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev == null) {
            return;
        }

        var d = StringToByteArrayFastest(data1[1]);

        if (d.Length < 4) {
            return;
        }

        int power = d[2] + (d[3] << 8);
        dev.Power = power;

        if (dev.supportCSC || (d[0] & 0x20) == 0) {
            return;
        }

        // Optional fields ahead of the crank data shift its offset: flag 0x01 adds 1 byte, 0x04
        // adds 2 and 0x10 adds 6. Example: flags 0x21 put the crank data at byte 5.
        int nindex = 4;

        if ((d[0] & 0x01) != 0) {
            nindex++;
        }

        if ((d[0] & 0x04) != 0) {
            nindex += 2;
        }

        if ((d[0] & 0x10) != 0) {
            nindex += 6;
        }

        if (d.Length < nindex + 4) {
            return;
        }

        //get CUM/LAST
        int cum_crank = d[nindex + 0] + (d[nindex + 1] << 8);
        int last_crank = d[nindex + 2] + (d[nindex + 3] << 8);

        // The first sample reports 0 and seeds the counters. Later ones need both the event time
        // and the revolution count to have grown. Times count 1/1024 s, so cadence is revolutions
        // × 60 × 1024 / ticks. Example: 2 revolutions over 1024 ticks gives 120. When either
        // counter wraps or stands still, the last cadence is kept.
        if (dev.lastCrankTime == 0) {
            dev.Cadence = 0;
        } else if ((last_crank > dev.lastCrankTime) && (cum_crank > dev.cumCrank)) {
            dev.Cadence = (int)((cum_crank - dev.cumCrank) * 60.0 * 1024.0 / (last_crank - dev.lastCrankTime));
        }

        dev.lastCrankTime = last_crank;
        dev.cumCrank = cum_crank;
    }

    /// <summary>
    /// Copies single bytes from a frame of at least 15 bytes. Byte 9 goes to left_right_balance,
    /// bytes 12 and 13 to left and right torque effectiveness, and bytes 11 and 14 to left and
    /// right pedal smoothness.
    /// </summary>
    public void OnDualData(string data) {
        var data1 = SplitData(data);
        if (data1.Length != 2) {
            return;
        }

        string uuid = data1[0];
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev == null) {
            return;
        }

        var d = StringToByteArrayFastest(data1[1]);

        if (d.Length < 15) {
            return;
        }

        uint leftCadence = d[6];
        uint rightCadence = d[5];
        uint powerBalance = d[8];
        uint powerBalance2 = d[7];
        uint powerBalanceLeft = d[9];
        uint powerBalanceRight = d[10];
        uint accumulatedTorque = d[11];
        uint accumulatedTorque2 = d[12];
        uint pedalSmoothness = d[14];
        uint pedalSmoothness2 = d[13];

        dev.left_right_balance = powerBalanceLeft;
        dev.left_torque_effectiveness = accumulatedTorque2;
        dev.right_torque_effectiveness = pedalSmoothness2;
        dev.left_pedal_smoothness = accumulatedTorque;
        dev.right_pedal_smoothness = pedalSmoothness;
    }
    /// <summary>
    /// Parses a framed message only for devices without their own power capability. The frame must
    /// start with A4, its length byte minus one must be at least 8, and the buffer must hold 4 plus
    /// that many bytes. The message ID is byte 4.
    /// </summary>
    public void OnFec(string data) {
        var data1 = SplitData(data);
        if (data1.Length != 2) {
            return;
        }

        string uuid = data1[0];
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev == null) {
            return;
        }

        if (dev.supportPower) {
            return;
        }

        var d = StringToByteArrayFastest(data1[1]);

        if (d.Length < 4)
        {
            return;
        }

        if (d[0] != 0xA4) {
            return;
        }

        var length = d[1] - 1;
        if (length < 8 || d.Length < (4 + length)) {
            return;
        }

        byte ID = d[4];

        if (ID == 0x19) {
            // Power is 12 bits, byte 9 plus the low nibble of byte 10. Example: C8 and 30 give
            // 200. The all-ones value 4095 is stored as 0.
            dev.Power = (((d[10] & 0x0F) << 8) | d[9]);
            if (dev.Power == 4095)
            {
                dev.Power = 0;
            }
        }

        if (ID == 0x10) {
            // Speed is bytes 8 and 9, little-endian, times 0.001. Example: 10 27 is 10000, stored
            // as 10.0.
            var speed = (d[8] + d[9] * 256) * 0.001f;
            dev.WheelSpeed = speed;
        }
    }

    /// <summary>
    /// Flag bit 0 clear means an 8-bit heart rate in byte 1; set means 16 bits in bytes 1 and 2.
    /// Example: 00 48 gives 72 and 01 2C 01 gives 300. Payloads that are too short leave the
    /// previous value.
    /// </summary>
    public void OnHeart(string data) {
        var data1 = SplitData(data);
        if (data1.Length != 2) {
            return;
        }

        string uuid = data1[0];
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev != null) {
            var d = StringToByteArrayFastest(data1[1]);

            if (d.Length < 2) {
                return;
            }

            int heartRate = -1;
            if ((d[0] & 0x1) == 0) {
                heartRate = (0xFF & d[1]);
            } else {
                if (d.Length < 3) {
                    return;
                }
                heartRate = d[1] + (d[2] << 8);
            }

            dev.Heart = heartRate;
        }
    }

    /*
     speed/cadence bit 0 - speed data is present
     bit 1 - cadence data is present
    */
    public void OnCsc(string data) {
        // Decodes a speed and cadence measurement. With flag bit 0, wheel data (4-byte
        // revolutions, 2-byte time) starts at byte 1. With bit 1, crank data (2-byte revolutions,
        // 2-byte time) follows at byte 7, or sits at byte 1 when there is no wheel data. A payload
        // shorter than its flags require is dropped whole.
        var data1 = SplitData(data);
        if (data1.Length != 2) {
            return;
        }

        string uuid = data1[0];
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev == null) {
            return;
        }

        var d = StringToByteArrayFastest(data1[1]);

        if (d.Length < 1) {
            return;
        }

        int requiredLength = 1;
        if ((d[0] & 0x1) != 0) {
            requiredLength += 6;
        }
        if ((d[0] & 0x2) != 0) {
            requiredLength += 4;
        }
        if (d.Length < requiredLength) {
            return;
        }

        // Keeps only the two presence bits, giving 0 to 3.
        dev.speedCadenceBit = (d[0] & 0x2) + (d[0] & 0x1);

        if ((d[0] & 0x2) == 0) {
            dev.Cadence = 0;
        } else {
            int nindex;
            int cum_crank;
            int last_crank;

            if ((d[0] & 0x1) == 0) {
                nindex = 1;

                //get CUM/LAST
                cum_crank = d[nindex + 0] + (d[nindex + 1] << 8);
                last_crank = d[nindex + 2] + (d[nindex + 3] << 8);
            }
            else {
                nindex = 7;

                cum_crank = d[nindex + 0] + (d[nindex + 1] << 8);
                last_crank = d[nindex + 2] + (d[nindex + 3] << 8);
            }

            // Follows the seeding and 1/1024 s rule of OnPower. A frame without crank data sets
            // cadence to 0 but leaves the stored counters, so the next crank frame computes
            // against those older values.
            if (dev.lastCrankTime == 0) {
                dev.Cadence = 0;
            } else {
                if ((last_crank > dev.lastCrankTime) && (cum_crank > dev.cumCrank)) {
                    dev.Cadence = (int)((cum_crank - dev.cumCrank) * 60.0 * 1024.0 / (last_crank - dev.lastCrankTime));
                }
            }
            dev.lastCrankTime = last_crank;
            dev.cumCrank = cum_crank;
        }

        if ((d[0] & 0x1) == 0) {
            dev.Speed = 0;
        } else {
            var nIndex = 1;

            var cum_rev = d[nIndex + 0] + (d[nIndex + 1] << 8) + (d[nIndex + 2] << 16) + (d[nIndex + 3] << 24);
            var last_rev = d[nIndex + 4] + (d[nIndex + 5] << 8);

            if (dev.lastWheelEventTime == 0) {
                dev.Speed = 0;
            } else {
                // Speed is revolutions × 1024 / ticks, that is revolutions per second. Example: 3
                // revolutions over 1024 ticks gives 3.0. A first sample reports 0, and a wrapped
                // or unchanged counter keeps the previous speed.
                if ((last_rev > dev.lastWheelEventTime) && (cum_rev > dev.cumWheelRevolutions)) {
                    dev.Speed = (cum_rev - dev.cumWheelRevolutions) * 1024f / (last_rev - dev.lastWheelEventTime);
                }
            }

            dev.lastWheelEventTime = last_rev;
            dev.cumWheelRevolutions = cum_rev;
        }

    }

    /// <summary>
    /// Reads cadence as a big-endian 16-bit value from bytes 2 and 3, but only when the payload has
    /// at least five bytes; shorter payloads set cadence to 0. Example: 00 00 00 5A 00 gives 90.
    /// </summary>
    public void OnRunner1Data(string data) {
        var data1 = SplitData(data);
        if (data1.Length != 2) {
            return;
        }

        string uuid = data1[0];
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev == null) {
            return;
        }

        var d = StringToByteArrayFastest(data1[1]);

        if (d.Length > 4) {
            dev.Cadence = ((int)(d[2]) << 8) + (int)d[3];
        } else {
            dev.Cadence = 0;
        }
    }

    /// <summary>
    /// Stores the text after the comma as the serial; a value containing a comma fails the two-part
    /// check and is dropped, as in the two handlers that follow.
    /// </summary>
    public void OnDeviceInfoSn(string data) {
        var data1 = SplitData(data);
        if (data1.Length != 2) {
            return;
        }
        string uuid = data1[0];
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev == null) {
            return;
        }
        dev.serial_number_string = data1[1];
    }

    public void OnDeviceInfoManu(string data) {
        var data1 = SplitData(data);
        if (data1.Length != 2) {
            return;
        }
        string uuid = data1[0];
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev == null) {
            return;
        }
        dev.manufactuner_name_string = data1[1];
    }

    public void OnDeviceInfoMode(string data) {
        var data1 = SplitData(data);
        if (data1.Length != 2) {
            return;
        }
        string uuid = data1[0];
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev == null) {
            return;
        }
        dev.model_number_string = data1[1];
    }

    /// <summary>
    /// Payload "1" sets MPASStatus 2 and shows the activation page; any other value sets 1. Model
    /// 35 is sent a UART message first.
    /// </summary>
    public void OnDeviceMPASStatus(string data) {

        var data1 = SplitData(data);
        if (data1.Length != 2) {
            return;
        }

        string uuid = data1[0];
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev == null) {
            return;
        }
        if (dev.Model == 35) {
            BLETBSendUARTMsg(dev.UUID, "parmRecv");
        }
        dev.MPASStatus = (data1[1] == "1") ? 2 : 1;
        if (dev.MPASStatus == 2) {
            DeviceUICtrl.instance.ShowActivePage(dev);
        }
    }

    /// <summary>
    /// Payload "1" sets MPASStatus 1; anything else sets 3 and shows a localized alert.
    /// </summary>
    public void OnDeviceMPASResult(string data) {
        var data1 = SplitData(data);
        if (data1.Length != 2) {
            return;
        }
        string uuid = data1[0];
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev == null) {
            return;
        }

        dev.MPASStatus = (data1[1] == "1") ? 1 : 3;
        Debug.Log("[DEBUG-BLE] " + dev.MPASStatus);
        if (dev.MPASStatus == 3) {
            GameController.manager.infoConfirmAlert.ShowWithText(I18N.manager.GetText("BLS_124")
                , null, null, "", "", -1, false, "");
        }
    }

    /// <summary>
    /// Marks the device connected (1) first, then follows up by mode. For ANT it waits half a
    /// second before the activation check and, for deduced manufacturer 107, starts firmware
    /// polling. For BLE it queries firmware at once from the stored version. Unknown UUIDs stop
    /// after the status step, which does nothing for them.
    /// </summary>
    public void OnDeviceConnectionStatusSuccess(string uuid) {
        SetConnectionStatusById(uuid, 1);
        DeviceStatus deviceStatus = manager.GetDeviceStatusByUUID(uuid);
        if (deviceStatus == null)
            return;

        switch (deviceStatus.DeviceMode)
        {
            case DeviceMode.ANT:
                Observable.Timer(TimeSpan.FromSeconds(0.5)).Subscribe(_ => {
                    CheckActiveANT(uuid);
                    if (deviceStatus._DeducedManu == 107) {
                        StartCoroutine(UpdateVersionANT(uuid));
                    }
                });
                break;

            case DeviceMode.BLE:
                UpdateVersionBLE(uuid);
                break;
        }
    }


    /// <summary>
    /// Status 4 is left as it is; any other status becomes 2.
    /// </summary>
    public void OnDeviceConnectionStatusFail(string uuid) {
        Debug.Log("[UNITY]: Device Failed With: " + uuid);

        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev != null && dev.connectStatus != 4) {
            dev.connectStatus = 2;
        }
    }

    public void OnDeviceSupportRunner1(string uuid) {
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev != null)
            dev.supportRunner1 = true;
    }

    /// <summary>
    /// Along with the support flag, resets the companion sent flag to false.
    /// </summary>
    public void OnDeviceSupportWahoo(string uuid) {
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev != null) {
            dev.supportWahoo = true;
            dev.wahooSimModeSended = false;
        }
    }

    /// <summary>
    /// The flags set by these handlers decide what FilterConnectedDevice returns and which notify
    /// handlers decode data; for example, OnFec ignores devices that have supportPower.
    /// </summary>
    public void OnDeviceSupportFEC(string uuid) {
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev != null)
            dev.supportFEC = true;
    }

    public void OnDeviceSupportPower(string uuid) {
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev != null)
            dev.supportPower = true;
    }

    public void OnDeviceSupportCSC(string uuid) {
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev != null)
            dev.supportCSC = true;
    }

    public void OnDeviceSupportHeart(string uuid) {
        DeviceStatus dev = GetDeviceStatusByUUID(uuid);
        if (dev != null)
            dev.supportHeart = true;
    }
}
