/*
 * Defines scan-result records for ANT and BLE devices, plus a per-device status object read for
 * naming, capability bits and live metrics. For ANT devices, DeviceStatus takes model, serial and
 * manufacturer from DeviceManager.manuModeCache and live metrics from BLEBridge.deviceMan. For
 * other modes it returns its own fields. Metric setters stamp the time with NetManager.GetTime,
 * and getters report -1 once a value is more than 5000 of those units old.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Scan result pairing a device mode and UUID with slots for its ANT and BLE details.
/// </summary>
public class ScanDeviceBean
{
    public DeviceMode DeviceMode { get; set; }
    public string UUID { get; set; }
    public DeviceANTBean DeviceAntBean { get; set; }
    public DeviceBLEBean DeviceBleBean { get; set; }
}

public class DeviceANTBean
{
    public string UUID { get; set; }
    public string Name { get; set; }
    public ushort DeviceNumber { get; set; }
    public byte TransmissionTypeID { get; set; }
    public ushort ModelNumber { get; set; }
    public byte DeviceTypeID { get; set; }
    public string SupportDeviceForANT { get; set; }
    public string SN { get; set; }
    /// <summary>
    /// Starts as an empty list, so callers can add to it without a null check.
    /// </summary>
    public List<string> SupportDeviceForANTs { get; set; } = new List<string>();
}

public class DeviceBLEBean
{
    public bool DiscoverAdvertisementConnectableUndirected;
    public bool DiscoverAdvertisementScanResponse;
    public bool ConnectableDevice;
    public bool ConnectedDevice;
    public int ReloadConnectCount;

    public string UUID;
    public string Name;
    public int Rssi;
    public string DeviceAddress;
    public int Model;
    public int DeviceNum;
    public int TransType;
    public int HardwareVersion;
    public int Major;
    public int Minor;

    public int SubModel;
    public List<string> ServiceUuids = new List<string>();
    public bool SupportWahoo;
    public bool SupportSpinning;
    public bool SupportFec;
    public bool SupportPower;
    public bool SupportHeart;
    public bool SupportSpeedCadence;
}

public class DeviceStatus
{

    public int speedCadenceBit;
    public string Name;
    public string UUID;
    public byte DeviceTypeID;
    public DeviceMode DeviceMode { get; set; }
    public bool ANTCheckActive { get; set; }
    public string NewVersion = "";
    public bool NeedToUpgrade
    {
        // Any NewVersion other than the empty string, null included, reports that an upgrade is
        // needed.
        get { return NewVersion != ""; }
    }
    public string sn = "";
    public string manufactuner_name_string = "";
    public string model_number_string = "";

    int model;
    public int Model
    {
        get
        {
            // In ANT mode the cache key is the UUID up to its last '-', so "12-34-5" gives
            // "12-34". A UUID without '-' makes Substring throw, and a missing key gives 0. Other
            // modes return the stored field.
            return (DeviceMode == DeviceMode.ANT) ?
                (
                      (DeviceManager.manuModeCache.ContainsKey(UUID.Substring(0, UUID.LastIndexOf('-'))) ?
                      DeviceManager.manuModeCache[UUID.Substring(0, UUID.LastIndexOf('-'))].modelNumber : 0)
                ) : model;
        }
        // In ANT mode the stored value is kept, but the getter never reads it back.
        set
        {
            model = value;
        }
    }

    public string serial_number_string
    {
        get
        {
            // Same cache lookup as Model, but a missing ANT entry yields the string "0" rather
            // than an empty string.
            return (DeviceMode == DeviceMode.ANT) ?
                (
                    (DeviceManager.manuModeCache.ContainsKey(UUID.Substring(0, UUID.LastIndexOf('-'))) ?
                    DeviceManager.manuModeCache[UUID.Substring(0, UUID.LastIndexOf('-'))].sn : "0")
                ) : sn;
        }
        set
        {
            sn = value;
        }
    }

    public int _DeducedManu
    {
        get
        {
            // ANT devices take the cached manufacturerID. Other modes give 107 whenever the stored
            // model field is non-zero, reading the backing field rather than Model.
            return (DeviceMode == DeviceMode.ANT) ?
               (
                     (DeviceManager.manuModeCache.ContainsKey(UUID.Substring(0, UUID.LastIndexOf('-'))) ?
                     DeviceManager.manuModeCache[UUID.Substring(0, UUID.LastIndexOf('-'))].manufacturerID : 0)
               ) : (model == 0 ? 0 : 107);

        }
    }

    public int subModel;
    public string _displayName = "";
    public string getName()
    {
        // Cleared on every call so a prefix from an earlier model does not linger.
        _displayName = "";

        var model = Model;
        var mStr = model.ToString();

        // A prefix is added only for models listed in deviceProfiles. Model 19 gets one prefix, 81
        // and 83 share a second, and every other listed model gets a third. For example, a listed
        // model 83 yields the second prefix followed by Name.
        if (BLEBridge.manager.deviceProfiles.ContainsKey(mStr))
        {
            model = Model;
            if (model == 19)
            {
                _displayName = "GIANT " + Name;
            }
            else if (model == 81 || model == 83)
            {
                _displayName = "Lanvevia " + Name;
            }
            else
            {
                _displayName = "Lorratia " + Name;
            }
        }

        if (_displayName != "")
        {
            return _displayName;
        }
        return Name;
    }

    public string getTypeName()
    {
        // ANT devices pass -1 in place of subModel.
        return BLEBridge.manager.GetDeviceTypeName(Model, DeviceMode == DeviceMode.ANT ? -1 : subModel);
    }

    public bool ContainLightService()
    {
        return Model == 17;
    }

    /// <summary>
    /// Last-set times per metric: index 0 is power, 1 speed, 2 cadence and 3 heart. They start at
    /// 0, so an unset metric reads as stale once GetTime passes 5000.
    /// </summary>
    long[] timeStampArray = new long[4];
    /// <summary>
    /// -1 is the no-reading value the getters also return when a value is stale or no ANT device is
    /// found.
    /// </summary>
    float _power = -1;
    public float Power
    {
        get 
        {
            if (DeviceMode == DeviceMode.ANT)
            {
                // ANT values come from the live device object, looked up afresh on each read; the
                // stored field and timestamp are ignored.
                if (BLEBridge.deviceMan.GetDeviceByUUID(UUID) != null)
                {
                    return BLEBridge.deviceMan.GetDeviceByUUID(UUID).GetPower();
                }
                return -1;
            }
            if (NetManager.GetTime() - timeStampArray[0] > 5000)
            {
                return -1;
            }
            return _power;
        }
        set 
        { 
            _power = value;
            timeStampArray[0] = NetManager.GetTime();
        }
    }

    float _heart = -1;
    public float Heart
    {
        get
        {
            if (DeviceMode == DeviceMode.ANT)
            {
                if (BLEBridge.deviceMan.GetDeviceByUUID(UUID) != null)
                {
                    return BLEBridge.deviceMan.GetDeviceByUUID(UUID).GetHeart();
                }
                return -1;
            }
            if (NetManager.GetTime() - timeStampArray[3] > 5000)
            {
                return -1;
            }
            return _heart;

        }
        set { _heart = value;
            timeStampArray[3] = NetManager.GetTime();
        }
    }

    float _speed = -1;
    public float Speed
    {
        get 
        { 
            if (DeviceMode == DeviceMode.ANT)
            {
                if (BLEBridge.deviceMan.GetDeviceByUUID(UUID) != null)
                {
                    return BLEBridge.deviceMan.GetDeviceByUUID(UUID).GetSpeed();
                }
                return -1;
            }
            if (NetManager.GetTime() - timeStampArray[1] > 5000)
            {
                return -1;
            }
            return _speed;

        }
        set { _speed = value;
            timeStampArray[1] = NetManager.GetTime();
        }
    }

    float _cadence = -1;
    public float Cadence
    {
        get 
        { 
            if (DeviceMode == DeviceMode.ANT)
            {
                if (BLEBridge.deviceMan.GetDeviceByUUID(UUID) != null)
                {
                    return BLEBridge.deviceMan.GetDeviceByUUID(UUID).GetCadence();
                }
                return -1;
            }
            if (NetManager.GetTime() - timeStampArray[2] > 5000)
            {
                return -1;
            }
            return _cadence;
        }
        set 
        { 
            _cadence = value;
            timeStampArray[2] = NetManager.GetTime();
        }
    }

    float _wheelSpeed = -1;
    public float WheelSpeed
    {
        get 
        { 
            if (DeviceMode == DeviceMode.ANT)
            {
                if (BLEBridge.deviceMan.GetDeviceByUUID(UUID) != null)
                {
                    // ANT wheel speed is the same GetSpeed reading that Speed returns.
                    return BLEBridge.deviceMan.GetDeviceByUUID(UUID).GetSpeed();
                }
                return -1;
            }
            // Unlike the other metrics, BLE wheel speed has no staleness check and keeps its last
            // value.
            return _wheelSpeed;
        }
        set { _wheelSpeed = value; }
    }

    public uint left_right_balance;
    public uint left_torque_effectiveness;
    public uint right_torque_effectiveness;
    public uint left_pedal_smoothness;
    public uint right_pedal_smoothness;

    public int connectStatus = 0;
    /// <summary>
    /// Packs status into bits: 0 connected (connectStatus == 1), 1 FEC, 2 power, 3 CSC, 4 heart, 5
    /// runner1, 6 wahoo. For example, a connected device with power and heart gives 1 + 4 + 16 =
    /// 21.
    /// </summary>
    public int GetSupportBits()
    {
        int total = 0;
        
        total += connectStatus == 1 ? 1 : 0;
        if (supportFEC)
        {
            total += 1 << 1;
        }
        if (supportPower)
        {
            total += 1 << 2;
        }
        if (supportCSC)
        {
            total += 1 << 3;
        }
        if (supportHeart)
        {
            total += 1 << 4;
        }
        if (supportRunner1)
        {
            total += 1 << 5;
        }
        if (supportWahoo)
        {
            total += 1 << 6; //蓝牙风阻能力
        }
        return total; 
    }

    public int MPASStatus = 1;

    public int refCount = 1;

    public int deviceNum = 0;
    public int transimissionType = 0;
    public bool supportWahoo = false;
    public bool wahooSimModeSended = false;
    public bool supportFEC = false;
    public bool supportPower = false;
    public bool supportCSC = false;
    public bool supportHeart = false;
    public bool supportRunner1 = false;

	public int lastCrankTime;
	public int lastWheelEventTime;
	public int cumCrank;
    public int cumWheelRevolutions;

}
