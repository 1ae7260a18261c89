/*
 * Wraps several kinds of ANT+ sensor channel (power, trainer, heart rate, cadence, speed,
 * speed-and-cadence) behind one DeviceWrapper base, and manages them per USB stick through
 * DeviceManager. DeviceManager.ConnectOne picks a wrapper subclass from a device type ID, gives it
 * a channel number from a pool of seven, and stores it by uuid. FreeOne undoes that and returns
 * the number to the pool. Readings flow from each wrapper's channel object through virtual
 * getters, where -1 means that reading is not supplied. Each UpdateSig call compares signal counts
 * and reports each device's link state, while CheckUSBStatus, under a mutex, reinitialises a lost
 * stick and reconnects every held wrapper.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
//是对一种设备的抽象
public class DeviceWrapper
{

    /// <summary>
    /// ANT channel number handed out by DeviceManager's pool; FreeOne returns this value to the
    /// pool, so it must stay as assigned while the wrapper is held.
    /// </summary>
    public byte channelNum;

    public ushort deviceNum;

    public byte transmitType;

    /// <summary>
    /// Set by each subclass constructor; DeviceManager.FreeOne checks it for FECEquipment to clear
    /// its trainer shortcut.
    /// </summary>
    public SearchType type;

    /// <summary>
    /// Index of the USB stick this device belongs to, copied onto the channel as antDeviceIndex.
    /// </summary>
    public int deviceIndex;

    /// <summary>
    /// Tick stamp written by DeviceManager.UpdateSig; a wrapper whose stamp already equals the
    /// current tick is skipped on that pass.
    /// </summary>
    public int refresh_time;

    /// <summary>
    /// Starts false; set only by a subclass Connect after a successful transfer, and cleared by
    /// Release.
    /// </summary>
    protected bool isConnect ;

    private string _aid = "";
    /// <summary>
    /// Key built as "deviceNum-transmitType", e.g. 1234 with type 5 gives "1234-5"; computed once,
    /// so later changes to either field are not reflected.
    /// </summary>
    public string AID
    {
        get
        {
            if (_aid == "")
            {
                _aid = deviceNum.ToString() + "-" + transmitType.ToString();
            }
            return _aid;
        }
    }

    /// <summary>
    /// Indexed by ProvideStatus cast to int, so that enum must have at most five values starting at
    /// zero.
    /// </summary>
    public bool[] provides = new bool[5];

    /// <summary>
    /// Throws IndexOutOfRangeException for any ProvideStatus value outside 0..4, because the array
    /// has five slots.
    /// </summary>
    public bool GetProvideStatus(ProvideStatus s)
    {
        return provides[(int)s];
    }

    /// <summary>
    /// Subclass constructors use this to declare which readings they supply;
    /// DeviceManager.GetChannel(ProvideStatus) searches on these flags.
    /// </summary>
    public void SetProvideStatus(ProvideStatus s, bool re)
    {
        provides[(int)s] = re;
    }

    /// <summary>
    /// True only when all five provide flags are off.
    /// </summary>
    public virtual bool IsUseless()
    {
        return provides[0] == false && provides[1] == false && provides[2] == false && provides[3] == false && provides[4] == false;
    }

    /// <summary>
    /// The readings below return -1 in the base class to mean the device does not supply that
    /// value.
    /// </summary>
    public virtual float GetPower()
    {
        return -1;
    }
    public virtual float GetCadence()
    {
        return -1;
    }
    public virtual float GetHeart()
    {
        return -1;
    }
    public virtual float GetSpeed()
    {
        return -1;
    }

    /// <summary>
    /// -1 never matches a real signal count, so the first signal check always counts as a change.
    /// </summary>
    public int lastMsgCount = -1;
    public int lastSigCount = -1;
    /// <summary>
    /// Starts true so a fresh device is not treated as lost; UpdateSig clears it when the signal
    /// count stops moving, and SetSlope/SetTargetPower refuse to send while it stays false.
    /// </summary>
    public bool sigOk = true;

    /// <summary>
    /// Base wrappers report no messages; each subclass returns its channel's msgCount instead.
    /// </summary>
    public virtual int GetMsgCount()
    {
        return 0;
    }

    /// <summary>
    /// With no channel, as in the base class, the count is fixed at 0: UpdateSig then reports
    /// success on the first tick (0 differs from -1) and failure on every later one.
    /// </summary>
    public virtual int GetSignalCount()
    {
        ANTPlusChannel channel = GetChannel();
        if (channel == null)
        {
            return 0;
        }
        return channel.sigCount;
    }

    /// <summary>
    /// Only ever turns sigOk back on when the count moved since the last UpdateSig; it never clears
    /// it.
    /// </summary>
    public virtual bool UpgradeSignalTemp()
    {
        // lastSigCount is not updated here, so after one change repeated calls keep returning true
        // until UpdateSig records the new count.
        if (GetSignalCount() != lastSigCount)
        {
            sigOk = true;
        }
        return sigOk;
    }

    /// <summary>
    /// Base Connect and Release do nothing; subclasses open and close their channel here.
    /// </summary>
    public virtual void Connect()
    {

    }

    public virtual void Release()
    {

    }

    /// <summary>
    /// Null here makes GetSignalCount return 0; subclasses return their typed channel.
    /// </summary>
    public virtual ANTPlusChannel GetChannel()
    {
        return null;
    }

    public void SetActiveStatus()
    {
    }
}

/// <summary>
/// Supplies both power and cadence from one bicycle power channel.
/// </summary>
public class PowerDevice : DeviceWrapper
{
    /// <summary>
    /// Each subclass below follows the same pattern: the constructor allocates the ANT channel,
    /// sets its provide flags and type, and Connect/Release guard on isConnect so repeated calls
    /// are no-ops.
    /// </summary>
    BicylePower channel;

    /// <summary>
    /// deviceIndex defaults to 0 only in this constructor; the other subclasses require it.
    /// </summary>
    public PowerDevice(ushort deviceNum, byte transmitType, byte channelNum, int deviceIndex = 0)
    {
        this.channel = new BicylePower(deviceNum, transmitType, channelNum);
        this.channelNum = channelNum;
        SetProvideStatus(ProvideStatus.ProvidePower, true);
        SetProvideStatus(ProvideStatus.ProvideCadence, true);
        this.deviceNum = deviceNum;
        this.transmitType = transmitType;
        this.deviceIndex = deviceIndex;
        channel.antDeviceIndex = deviceIndex;
        type = SearchType.Power;
    }

    /// <summary>
    /// Passes the channel's power through unchanged, with no range check, unlike cadence.
    /// </summary>
    public override float GetPower()
    {
        float p = (float)channel.power;
        return (float)p;
    }

    public override float GetCadence()
    {
        float cad = (float)channel.cadence;
        // Cadence outside 0..254 is reported as 0 rather than passed through.
        if (cad > 254 || cad < 0)
        {
            cad = 0;
        }
        return cad;
    }


    /// <summary>
    /// isConnect is set only when transfer succeeds, so a failed attempt can be retried by calling
    /// Connect again.
    /// </summary>
    public override void Connect()
    {
        if (isConnect == false)
        {
            if (channel.transfer())
            {
                isConnect = true;
            }
        }
    }

    public override void Release()
    {
        // Clearing the flag before release means a throwing release still leaves the wrapper
        // marked disconnected.
        if (isConnect)
        {
            isConnect = false;
            channel.release();
        }
    }

    public override int GetMsgCount()
    {
        return channel.msgCount;
    }

    /// <summary>
    /// Returning the typed channel lets the base GetSignalCount read its sigCount.
    /// </summary>
    public override ANTPlusChannel GetChannel()
    {
        return channel;
    }

};

/// <summary>
/// Wraps a trainer channel that both reports power and accepts control commands; DeviceManager
/// keeps the current one in fecDevice and routes slope, target power and wind settings to it.
/// </summary>
public class FECDevice : DeviceWrapper
{
    FECEquipment channel;

    public FECDevice(ushort deviceNum, byte transmitType, byte channelNum, int deviceIndex)
    {
        this.channel = new FECEquipment(deviceNum, transmitType, channelNum);
        this.channelNum = channelNum;
        SetProvideStatus(ProvideStatus.ProvidePower, true);
        SetProvideStatus(ProvideStatus.ProvideFEC, true);
        this.deviceNum = deviceNum;
        this.transmitType = transmitType;
        this.deviceIndex = deviceIndex;
        channel.antDeviceIndex = deviceIndex;
        type = SearchType.FECEquipment;
    }

    /// <summary>
    /// Reports the channel's insPower without the clamping applied to cadence readings.
    /// </summary>
    public override float GetPower()
    {
        return channel.insPower;
    }

    /// <summary>
    /// Returns the channel's own success flag; DeviceManager.SetSlope turns true into 1 and false
    /// into 0.
    /// </summary>
    public bool SetSlope(float slope)
    {
        return channel.trackResistance(slope);
    }

    /// <summary>
    /// p is the target power and c the cadence, both forwarded unchanged; DeviceManager passes 0
    /// for c when the caller gives none.
    /// </summary>
    public bool SetTargetPower(float p, float c)
    {
        return channel.targetPower(p, c);
    }
    /// <summary>
    /// The windSpeed argument is ignored; the channel always receives 127.
    /// </summary>
    public bool SetWindResistance(float coefficient, float windSpeed, float draftingFactor)
    {
        return channel.windResistance(coefficient, 127, draftingFactor);
    }

    public override void Connect()
    {
        if (isConnect == false)
        {
            if (channel.transfer())
            {
                isConnect = true;
            }
        }
    }

    public override void Release()
    {
        if (isConnect)
        {
            isConnect = false;
            channel.release();
        }
    }

    public override int GetMsgCount()
    {
        return channel.msgCount;
    }

    public override ANTPlusChannel GetChannel()
    {
        return channel;
    }

};

/// <summary>
/// Supplies heart rate only, read straight from the channel with no range check.
/// </summary>
public class HeartDevice : DeviceWrapper
{
    HeartRate channel;

    public HeartDevice(ushort deviceNum, byte transmitType, byte channelNum, int deviceIndex)
    {
        this.channel = new HeartRate(deviceNum, transmitType, channelNum);
        this.channelNum = channelNum;
        SetProvideStatus(ProvideStatus.ProvideHeart, true);
        this.deviceNum = deviceNum;
        this.transmitType = transmitType;
        this.deviceIndex = deviceIndex;
        channel.antDeviceIndex = deviceIndex;
        type = SearchType.HeartRate;
    }

    public override float GetHeart()
    {
        return (float)channel.heartRate;
    }

    public override void Connect()
    {
        if (isConnect == false)
        {
            if (channel.transfer())
            {
                isConnect = true;
            }
        }
    }
    public override void Release()
    {
        if (isConnect)
        {
            isConnect = false;
            channel.release();
        }
    }

    public override int GetMsgCount()
    {
        return channel.msgCount;
    }

    public override ANTPlusChannel GetChannel()
    {
        return channel;
    }

};

/// <summary>
/// Supplies cadence only; out-of-range values are zeroed as in PowerDevice.
/// </summary>
public class CadenceDevice : DeviceWrapper
{
    BicyleCadence channel;

    public CadenceDevice(ushort deviceNum, byte transmitType, byte channelNum, int deviceIndex)
    {
        this.channel = new BicyleCadence(deviceNum, transmitType, channelNum);
        this.channelNum = channelNum;
        SetProvideStatus(ProvideStatus.ProvideCadence, true);
        this.deviceNum = deviceNum;
        this.transmitType = transmitType;
        this.deviceIndex = deviceIndex;
        channel.antDeviceIndex = deviceIndex;
        type = SearchType.Cadence;
    }

    /// <summary>
    /// Example: a channel value of 255 or -3 gives 0, while 90 passes through as 90.
    /// </summary>
    public override float GetCadence()
    {
        float cad = (float)channel.candance;
        if (cad > 254 || cad < 0)
        {
            cad = 0;
        }
        return cad;
    }

    public override void Connect()
    {
        if (isConnect == false)
        {
            if (channel.transfer())
            {
                isConnect = true;
            }
        }
    }
    public override void Release()
    {
        if (isConnect)
        {
            isConnect = false;
            channel.release();
        }
    }

    public override int GetMsgCount()
    {
        return channel.msgCount;
    }

    public override ANTPlusChannel GetChannel()
    {
        return channel;
    }

};

/// <summary>
/// Supplies speed only, passing the channel's value through as a float.
/// </summary>
public class SpeedDevice : DeviceWrapper
{
    BicyleSpeed channel;

    public SpeedDevice(ushort deviceNum, byte transmitType, byte channelNum, int deviceIndex)
    {
        this.channel = new BicyleSpeed(deviceNum, transmitType, channelNum);
        this.channelNum = channelNum;
        SetProvideStatus(ProvideStatus.ProvideSpeed, true);
        this.deviceNum = deviceNum;
        this.transmitType = transmitType;
        this.deviceIndex = deviceIndex;
        channel.antDeviceIndex = deviceIndex;
        channel.antDeviceIndex = deviceIndex;
        type = SearchType.Speed;
    }

    public override float GetSpeed()
    {
        return (float)channel.speed;
    }

    public override void Connect()
    {
        if (isConnect == false)
        {
            if (channel.transfer())
            {
                isConnect = true;
            }
        }
    }
    public override void Release()
    {
        if (isConnect)
        {
            isConnect = false;
            channel.release();
        }
    }

    public override int GetMsgCount()
    {
        return channel.msgCount;
    }

    public override ANTPlusChannel GetChannel()
    {
        return channel;
    }

};

/// <summary>
/// Combined sensor: one channel feeds both speed and cadence, so it carries both provide flags and
/// can answer GetChannel for either.
/// </summary>
public class SpeedCadenceDevice : DeviceWrapper
{
    BicyleSpeedCadence channel;

    public SpeedCadenceDevice(ushort deviceNum, byte transmitType, byte channelNum, int deviceIndex)
    {
        this.channel = new BicyleSpeedCadence(deviceNum, transmitType, channelNum);
        this.channelNum = channelNum;
        SetProvideStatus(ProvideStatus.ProvideSpeed, true);
        SetProvideStatus(ProvideStatus.ProvideCadence, true);
        this.deviceNum = deviceNum;
        this.transmitType = transmitType;
        this.deviceIndex = deviceIndex;
        channel.antDeviceIndex = deviceIndex;
        type = SearchType.SpeedCadence;
    }

    public override float GetSpeed()
    {
        return (float)channel.speed;
    }

    public override float GetCadence()
    {
        // Uses the same 0..254 window as the other cadence readers, so a raw 300 reads as 0.
        float cad = (float)channel.candance;
        if (cad > 254 || cad < 0)
        {
            cad = 0;
        }
        return cad;
    }

    public override void Connect()
    {
        if (isConnect == false)
        {
            if (channel.transfer())
            {
                isConnect = true;
            }
        }
    }
    public override void Release()
    {
        if (isConnect)
        {
            isConnect = false;
            channel.release();
        }
    }

    public override int GetMsgCount()
    {
        return channel.msgCount;
    }

    public override ANTPlusChannel GetChannel()
    {
        return channel;
    }

};



/// <summary>
/// Serializable record of a device's number, transmit type and search type, plus the ProvideStatus
/// it is targeted at.
/// </summary>
[Serializable]
class DeviceStore
{
    public ushort deviceNum;

    public byte transmitType;

    public SearchType type;

    public ProvideStatus targetType;

}


//负责连接与握手
public class DeviceManager
{

    /// <summary>
    /// Stick index passed to every wrapper constructor and to each ANTPlusDevice call.
    /// </summary>
    public int deviceIndex;

    /// <summary>
    /// Serialises USB checks with other device operations; callers using Acquire must pair it with
    /// ReleaseDeviceOpMutex on the same thread.
    /// </summary>
    private System.Threading.Mutex deviceMutex = new System.Threading.Mutex();
    /// <summary>
    /// Created lazily by the first CheckUSBStatus; while it is null, DeviceAvailable falls back to
    /// the cached flag.
    /// </summary>
    public ANTPlusDevice deviceToCheck;
    /// <summary>
    /// Defaults to false, so DeviceAvailable reads false until a check runs; once deviceToCheck is
    /// set this flag is still written on each check, but the getter queries the stick directly
    /// instead.
    /// </summary>
    private bool deviceAvailable;
    /// <summary>
    /// Before the first USB check (deviceToCheck null) this returns the cached flag; afterwards it
    /// queries the stick live, and any exception reads as unavailable.
    /// </summary>
    public bool DeviceAvailable
    {
        get
        {
            try
            {
                if (deviceToCheck == null)
                {
                    return deviceAvailable;
                }
                // ConnectionLost is queried on every read, so after the first check this getter
                // touches the stick each time it is used.
                if (deviceToCheck.ConnectionLost(deviceIndex))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// System.Threading.Mutex is owned by the calling thread and is re-entrant: a thread holding it
    /// can call CheckUSBStatus without blocking, but each WaitOne needs its own ReleaseMutex.
    /// </summary>
    public void AcquireDeviceOpMutex()
    {
        deviceMutex.WaitOne();
    }

    /// <summary>
    /// Throws ApplicationException if the calling thread does not hold the mutex.
    /// </summary>
    public void ReleaseDeviceOpMutex()
    {
        deviceMutex.ReleaseMutex();
    }

    /// <summary>
    /// Skips silently if the mutex is not obtained within mSec, leaving deviceAvailable unchanged.
    /// </summary>
    public void CheckUSBStatus(int mSec)
    {
        // WaitOne with a timeout returns false rather than throwing, so a busy mutex just skips
        // this check.
        if (!deviceMutex.WaitOne(mSec))
        {
            return;
        }

        try
        {
            if (deviceToCheck == null)
            {
                // If instance() throws, deviceToCheck stays null and the catch marks the device
                // unavailable, so DeviceAvailable then returns that cached false.
                deviceToCheck = ANTPlusDevice.instance();
            }

            // On a lost connection every channel is released before the stick is reinitialised,
            // then reopened only if the reinit took.
            if (deviceToCheck.ConnectionLost(deviceIndex))
            {
                // ReleaseAll clears each wrapper's isConnect, which is what lets ConnectAll below
                // call transfer again instead of skipping them as already connected.
                ReleaseAll();
                deviceToCheck.release(deviceIndex);
                deviceToCheck.initDevice(deviceIndex);
                if (!deviceToCheck.ConnectionLost(deviceIndex))
                {
                    ConnectAll();
                    deviceAvailable = true;
                }
                else
                {
                    deviceAvailable = false;
                }
            }
            else
            {
                deviceAvailable = true;
            }
        }
        catch (Exception tt)
        {
            // Exceptions are logged through Unity's Debug.Log and not rethrown, so callers only
            // see the availability flag change.
            Debug.Log(tt.ToString());
            deviceAvailable = false;
        }
        finally
        {

            // Runs on every path once the mutex was taken, including exceptions.
            ReleaseDeviceOpMutex();
        }
    }

    /// <summary>
    /// Keyed by the part of a UUID before its last '-', as read by DeviceStatus.
    /// </summary>
    public static Dictionary<string, ANTManuMode> manuModeCache = new Dictionary<string, ANTManuMode>();

    /// <summary>
    /// Pool of ANT channels 1..7; channel 0 is never handed out.
    /// </summary>
    protected Queue<byte> channelNums = new Queue<byte>();

    /// <summary>
    /// Shared by all managers and replaced by each constructor; the ID range has gaps, for example
    /// 41 and 256 have no entry.
    /// </summary>
    public static Dictionary<int, string> deviceManuNameDict = new Dictionary<int, string>();

    /// <summary>
    /// Maps manufacturer ID to display name; IDs absent here have no entry, so callers must check
    /// ContainsKey.
    /// </summary>
    private static void InitDeviceManuNameDict()
    {
        // A new dictionary is assigned instead of clearing the old one, so code holding the
        // previous reference keeps its old contents.
        deviceManuNameDict = new Dictionary<int, string>();
        deviceManuNameDict[0] = "";
        deviceManuNameDict[1] = "Garmin";
        deviceManuNameDict[2] = "Garmin_fr405_antfs";
        deviceManuNameDict[3] = "Zephyr";
        deviceManuNameDict[4] = "Dayton";
        deviceManuNameDict[5] = "Idt";
        deviceManuNameDict[6] = "Srm";
        deviceManuNameDict[7] = "Quarq";
        deviceManuNameDict[8] = "Ibike";
        deviceManuNameDict[9] = "Saris";
        deviceManuNameDict[10] = "Spark_hk";
        deviceManuNameDict[11] = "Tanita";
        deviceManuNameDict[12] = "Echowell";
        deviceManuNameDict[13] = "Dynastream_oem";
        deviceManuNameDict[14] = "Nautilus";
        deviceManuNameDict[15] = "Dynastream";
        deviceManuNameDict[16] = "Timex";
        deviceManuNameDict[17] = "Metrigear";
        deviceManuNameDict[18] = "Xelic";
        deviceManuNameDict[19] = "Beurer";
        deviceManuNameDict[20] = "Cardiosport";
        deviceManuNameDict[21] = "A_and_d";
        deviceManuNameDict[22] = "Hmm";
        deviceManuNameDict[23] = "Suunto";
        deviceManuNameDict[24] = "Thita_elektronik";
        deviceManuNameDict[25] = "Gpulse";
        deviceManuNameDict[26] = "Clean_mobile";
        deviceManuNameDict[27] = "Pedal_brain";
        deviceManuNameDict[28] = "Peaksware";
        deviceManuNameDict[29] = "Saxonar";
        deviceManuNameDict[30] = "Lemond_fitness";
        deviceManuNameDict[31] = "Dexcom";
        deviceManuNameDict[32] = "Wahoo_fitness";
        deviceManuNameDict[33] = "Octane_fitness";
        deviceManuNameDict[34] = "Archinoetics";
        deviceManuNameDict[35] = "The_hurt_box";
        deviceManuNameDict[36] = "Citizen_systems";
        deviceManuNameDict[37] = "Magellan";
        deviceManuNameDict[38] = "Osynce";
        deviceManuNameDict[39] = "Holux";
        deviceManuNameDict[40] = "Concept2";
        deviceManuNameDict[42] = "One_giant_leap";
        deviceManuNameDict[43] = "Ace_sensor";
        deviceManuNameDict[44] = "Brim_brothers";
        deviceManuNameDict[45] = "Xplova";
        deviceManuNameDict[46] = "Perception_digital";
        deviceManuNameDict[47] = "Bf1systems";
        deviceManuNameDict[48] = "Pioneer";
        deviceManuNameDict[49] = "Spantec";
        deviceManuNameDict[50] = "Metalogics";
        deviceManuNameDict[51] = "4iiiis";
        deviceManuNameDict[52] = "Seiko_epson";
        deviceManuNameDict[53] = "Seiko_epson_oem";
        deviceManuNameDict[54] = "Ifor_powell";
        deviceManuNameDict[55] = "Maxwell_guider";
        deviceManuNameDict[56] = "Star_trac";
        deviceManuNameDict[57] = "Breakaway";
        deviceManuNameDict[58] = "Alatech_technology_ltd";
        deviceManuNameDict[59] = "Mio_technology_europe";
        deviceManuNameDict[60] = "Rotor";
        deviceManuNameDict[61] = "Geonaute";
        deviceManuNameDict[62] = "Id_bike";
        deviceManuNameDict[63] = "Specialized";
        deviceManuNameDict[64] = "Wtek";
        deviceManuNameDict[65] = "Physical_enterprises";
        deviceManuNameDict[66] = "North_pole_engineering";
        deviceManuNameDict[67] = "Bkool";
        deviceManuNameDict[68] = "Cateye";
        deviceManuNameDict[69] = "Stages_cycling";
        deviceManuNameDict[70] = "Sigmasport";
        deviceManuNameDict[71] = "Tomtom";
        deviceManuNameDict[72] = "Peripedal";
        deviceManuNameDict[73] = "Wattbike";
        deviceManuNameDict[76] = "Moxy";
        deviceManuNameDict[77] = "Ciclosport";
        deviceManuNameDict[78] = "Powerbahn";
        deviceManuNameDict[79] = "Acorn_projects_aps";
        deviceManuNameDict[80] = "Lifebeam";
        deviceManuNameDict[81] = "Bontrager";
        deviceManuNameDict[82] = "Wellgo";
        deviceManuNameDict[83] = "Scosche";
        deviceManuNameDict[84] = "Magura";
        deviceManuNameDict[85] = "Woodway";
        deviceManuNameDict[86] = "Elite";
        deviceManuNameDict[87] = "Nielsen_kellerman";
        deviceManuNameDict[88] = "Dk_city";
        deviceManuNameDict[89] = "Tacx";
        deviceManuNameDict[90] = "Direction_technology";
        deviceManuNameDict[91] = "Magtonic";
        deviceManuNameDict[92] = "1partcarbon";
        deviceManuNameDict[93] = "Inside_ride_technologies";
        deviceManuNameDict[94] = "Sound_of_motion";
        deviceManuNameDict[95] = "Stryd";
        deviceManuNameDict[96] = "Icg";
        deviceManuNameDict[97] = "MiPulse";
        deviceManuNameDict[98] = "Bsx_athletics";
        deviceManuNameDict[99] = "Look";
        deviceManuNameDict[100] = "Campagnolo_srl";
        deviceManuNameDict[101] = "Body_bike_smart";
        deviceManuNameDict[102] = "Praxisworks";
        deviceManuNameDict[103] = "Limits_technology";
        deviceManuNameDict[104] = "Topaction_technology";
        deviceManuNameDict[105] = "Cosinuss";
        deviceManuNameDict[106] = "Fitcare";
        deviceManuNameDict[107] = "Lorratia";
        deviceManuNameDict[108] = "Giant_manufacturing_co";
        deviceManuNameDict[255] = "Development";
        deviceManuNameDict[257] = "Healthandlife";
        deviceManuNameDict[258] = "Lezyne";
        deviceManuNameDict[259] = "Scribe_labs";
        deviceManuNameDict[260] = "Zwift";
        deviceManuNameDict[261] = "Watteam";
        deviceManuNameDict[262] = "Recon";
        deviceManuNameDict[263] = "Favero_electronics";
        deviceManuNameDict[264] = "Dynovelo";
        deviceManuNameDict[265] = "Strava";
        deviceManuNameDict[266] = "Precor";
        deviceManuNameDict[267] = "Bryton";
        deviceManuNameDict[268] = "Sram";
        deviceManuNameDict[269] = "Navman";
        deviceManuNameDict[270] = "Cobi";
        deviceManuNameDict[271] = "Spivi";
        deviceManuNameDict[272] = "Mio_magellan";
        deviceManuNameDict[273] = "Evesports";
        deviceManuNameDict[274] = "Sensitivus_gauge";
        deviceManuNameDict[5759] = "Actigraphcorp";
    }
    /// <summary>
    /// Each manager owns its own channel pool and device table, but rebuilds the shared
    /// manufacturer names.
    /// </summary>
    public DeviceManager(int idx)
    {
        InitDeviceManuNameDict();
        // Numbers are queued 1..7 in order, so the first ConnectOne gets channel 1, and a freed
        // channel goes to the back of the queue.
        channelNums.Enqueue(1);
        channelNums.Enqueue(2);
        channelNums.Enqueue(3);
        channelNums.Enqueue(4);
        channelNums.Enqueue(5);
        channelNums.Enqueue(6);
        channelNums.Enqueue(7);
        deviceIndex = idx;
    }

    /// <summary>
    /// Throws InvalidOperationException when all seven channels are in use.
    /// </summary>
    protected byte GetChannelNumber()
    {
        return channelNums.Dequeue();
    }

    /// <summary>
    /// There is no duplicate check, so each number must be returned exactly once: FreeOne returns
    /// the held wrapper's number, and ConnectOne returns one it did not use.
    /// </summary>
    protected void ReturnChannelNumber(byte b)
    {
        channelNums.Enqueue(b);
    }

    /// <summary>
    /// Keyed by the uuid passed to ConnectOne, which stores only non-null wrappers; the field is
    /// public, and every loop still skips nulls.
    /// </summary>
    public Dictionary<string, DeviceWrapper> devices = new Dictionary<string, DeviceWrapper>();

    /// <summary>
    /// The most recently connected trainer; ConnectOne sets it, and FreeOne clears it whenever any
    /// FECEquipment wrapper is freed.
    /// </summary>
    public FECDevice fecDevice;

    /// <summary>
    /// Tick counter cycling through 0..1023; UpdateSig stamps each wrapper with it.
    /// </summary>
    private int refresh_time;

    //不可重入
    public void UpdateSig()
    {
        // Example: 1023 becomes 1024 % 1024 = 0. A wrapper whose stamp already equals the new tick
        // is skipped, and this includes a freshly built wrapper (stamp 0) on the tick when the
        // counter wraps to 0.
        refresh_time++;
        refresh_time = refresh_time % 1024;

        // devices must not gain or lose entries while this loop runs, because changing a
        // Dictionary during foreach throws InvalidOperationException.
        foreach (KeyValuePair<string, DeviceWrapper> kv in devices)
        {
            DeviceWrapper d = kv.Value;
            if (d == null)
            {
                continue;
            }

            if (d.refresh_time != refresh_time)
            {
                d.refresh_time = refresh_time;
            }
            else
            {
                continue;
            }

            // Example: a device whose count reads 10 and then 10 again is reported failed on the
            // second tick; if it then reads 11, lastSigCount becomes 11 and success is reported.
            int cur = d.GetSignalCount();
            // An unchanged count since the last tick marks the signal lost and reports failure;
            // lastSigCount is left as is, so recovery is detected on the next change.
            if (cur == d.lastSigCount)
            {
                d.sigOk = false;
                BLEBridge.manager.OnDeviceConnectionStatusFail(kv.Key);
            }
            else
            {
                d.lastSigCount = d.GetSignalCount();

                d.sigOk = true;
                BLEBridge.manager.OnDeviceConnectionStatusSuccess(kv.Key);
                // Success also sends a status string of the form "uuid,0" to the bridge.
                BLEBridge.manager.OnDeviceMPASStatus(kv.Key + "," + "0");
            }
        }
    }

    /// <summary>
    /// Returns null for an unknown id instead of throwing.
    /// </summary>
    public DeviceWrapper GetDeviceByUUID(string id)
    {
        if (devices.ContainsKey(id))
        {
            return devices[id];
        }
        return null;
    }

    /// <summary>
    /// The held device that provides s (the first one found), or null when none does.
    /// </summary>
    public DeviceWrapper GetChannel(ProvideStatus s)
    {
        // Dictionary enumeration order decides which device is returned when several provide s,
        // for example a PowerDevice and a CadenceDevice that both supply cadence.
        foreach (DeviceWrapper d in devices.Values)
        {
            if (d != null && d.GetProvideStatus(s))
            {
                return d;
            }
        }
        return null;
    }

    /// <summary>
    /// Wrappers stay in devices and keep their channel numbers, so ConnectAll can reopen them
    /// later.
    /// </summary>
    public void ReleaseAll()
    {

        foreach (KeyValuePair<string, DeviceWrapper> kv in devices)
        {
            if (kv.Value != null)
            {
                kv.Value.Release();
            }
        }

    }
    /// <summary>
    /// Each wrapper's Connect skips if it is already connected, so repeated calls retry only the
    /// wrappers whose transfer failed.
    /// </summary>
    public void ConnectAll()
    {

        foreach (KeyValuePair<string, DeviceWrapper> kv in devices)
        {
            if (kv.Value != null)
            {
                Debug.Log("Try to Connect to " + kv.Key);
                kv.Value.Connect();
            }
        }

    }


    /// <summary>
    /// Unlike SetSlope, this ignores sigOk and discards the trainer's result, so the caller gets no
    /// success signal.
    /// </summary>
    public void SetWindResistance(float coefficient, float windSpeed, float draftingFactor)
    {
        if (fecDevice == null)
        {
            return;
        }

        fecDevice.SetWindResistance(coefficient, windSpeed, draftingFactor);
    }

    public int SetSlope(float value)
    {
        // Returns -1 with no trainer or a lost signal that has not since recovered, 1 if the
        // command was sent, 0 if the channel refused it.
        if (fecDevice == null || (!fecDevice.sigOk && !fecDevice.UpgradeSignalTemp()))
        {
            return -1;
        }

        if (fecDevice.SetSlope(value))
        {
            return 1;
        }

        return 0;

    }

    /// <summary>
    /// Same -1/1/0 result contract and signal gate as SetSlope; cadence defaults to 0.
    /// </summary>
    public int SetTargetPower(float value, float cadence = 0)
    {
        if (fecDevice == null || (!fecDevice.sigOk && !fecDevice.UpgradeSignalTemp()))
        {
            return -1;
        }

        if (fecDevice.SetTargetPower(value, cadence))
        {
            return 1;
        }

        return 0;
    }


    public void FreeOne(string uuid)
    {
        // Unknown uuids are ignored, so ConnectOne can call this for a uuid it sees for the first
        // time.
        DeviceWrapper d = GetDeviceByUUID(uuid);

        if (d == null)
        {
            return;
        }

        // Clears the trainer shortcut first so slope and power calls stop using a released device.
        if (d.type == SearchType.FECEquipment)
        {
            fecDevice = null;
        }
        d.Release();
        // The channel goes back to the pool so later ConnectOne calls can reuse it.
        ReturnChannelNumber(d.channelNum);
        devices.Remove(uuid);
    }

    /// <summary>
    /// Maps ANT device type IDs to wrappers; connection happens later via Connect or ConnectAll.
    /// </summary>
    public void ConnectOne(ushort deviceNum, byte transmitType, string uuid, byte deviceTypeID)
    {
        DeviceWrapper d = null;
        // The channel is dequeued before the type is known; for an unlisted type it is
        // returned to the pool.
        byte b = GetChannelNumber();
        // Six type IDs are recognised: 122 cadence, 123 speed, 121 speed-and-cadence, 11 power,
        // 120 heart rate and 17 trainer; any other value leaves d null.
        switch (deviceTypeID)
        {

            case 122:
                d = new CadenceDevice(deviceNum, transmitType, b, deviceIndex);
                break;
            case 123:
                d = new SpeedDevice(deviceNum, transmitType, b, deviceIndex);
                break;
            case 121:
                d = new SpeedCadenceDevice(deviceNum, transmitType, b, deviceIndex);
                break;
            case 11:
                d = new PowerDevice(deviceNum, transmitType, b, deviceIndex);
                break;
            case 120:
                d = new HeartDevice(deviceNum, transmitType, b, deviceIndex);
                break;
            case 17:
                d = new FECDevice(deviceNum, transmitType, b, deviceIndex);
                break;
        }
        if (d != null)
        {
            // An existing entry with the same uuid is released and its channel freed before
            // being overwritten.
            FreeOne(uuid);
            devices[uuid] = d;
            // Only type 17 builds a FECDevice, so this cast cannot fail; if a trainer was
            // replaced, FreeOne has already cleared it from fecDevice.
            if (deviceTypeID == 17)
            {
                fecDevice = (FECDevice)d;
            }
        }
        else
        {
            ReturnChannelNumber(b);
        }
    }

}
