/*
 * Wraps one ANT+ receive channel for a bike sensor. Subclasses fill in the device number, device
 * type, message period and channel slot. transfer() configures and opens the channel on the shared
 * ANTPlusDevice, and the library then calls ANTPlueChannelResponse for each incoming message. The
 * shown subclasses call the helpers here in a fixed order: UnassignChannelifChannelClose, then
 * ANTPlusTimeoutCheck, then page decoding with GetDifference deltas, then CommonDataPageParse.
 * CommonDataPageParse keeps requesting pages 80 and 81 and stores manufacturer, model, hardware,
 * software and serial data in fields and in DeviceManager.manuModeCache under the GetName() key.
 * release() closes the channel and relies on the handler's closed event to unassign it,
 * unassigning itself after a timeout.
 */
using ANT_Managed_Library;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using can.netclient;
using can.json;
using Debug = UnityEngine.Debug;
using System.Collections.Concurrent;
/// <summary>
/// 基础接口，smart trainer/心率类/踏频类/速度类/功率类
/// </summary>
public class ANTPlusChannel
{
    /// <summary>
    /// Channel slot on the ANT device; the subclass constructors default it to 2, 3 or 5 unless a
    /// nonzero channelValue is passed.
    /// </summary>
    protected byte channelNum;
    /// <summary>
    /// Set by transfer() and used by release(), sendAckData and the page requests; it stays null
    /// until transfer() gets a channel, so calling release() first throws NullReferenceException.
    /// </summary>
    protected ANT_Channel _channel;
    public  byte _transmitType; //10-37区分设备固件号
    public delegate void callbackHandler(Dictionary<string, float> antData);
    /// <summary>
    /// Set through set(); callBack() skips the call while it is null.
    /// </summary>
    protected callbackHandler _callbackhandler;
    /// <summary>
    /// Passed to setChannelID and used in the "deviceNumber-transmitType" cache key.
    /// </summary>
    protected UInt16 _deviceNumber;
    protected byte _deviceTypeID;

    /// <summary>
    /// Passed to setChannelPeriod, which ANT counts in 1/32768 s ticks, so 8182 gives about 32768 /
    /// 8182 ≈ 4.0 messages per second.
    /// </summary>
    protected UInt16 _messagePeriod;
    protected bool _inited;
    /// <summary>
    /// Subclasses reset it to 0 on a fresh value and zero their outputs once it exceeds 12, that is
    /// on the 14th stale message in a row; all page types of one channel share this counter.
    /// </summary>
    protected byte valcount = 0;//用于累计0次数
    /// <summary>
    /// 是否需要升级
    /// </summary>
    public bool needToUpgrade
    {
        // True as soon as newVersion holds any text; this class never writes newVersion, so the
        // value changes only when outside code assigns it.
        get
        {
            return newVersion != "";
        }
    }

    /// <summary>
    /// Incremented through countUpdate() after a subclass finishes decoding a data page.
    /// </summary>
    public int msgCount;
    public byte DeviceTypeID
    {
        get { return _deviceTypeID; }
    }
    /// <summary>
    /// ANT+ device type IDs, as the subclasses set them in _deviceTypeID.
    /// </summary>
    public enum DeviceType : byte
    {
        BicylePower = 0x0B,
        FitnessEquipment = 0x11,
        Heartrate = 0x78,
        BicyleSpeedCadence = 0x79,
        BicyleCadence = 0x7A,
        BicyleSpeed = 0x7B,
    }
    /// <summary>
    /// Incremented through signalUpdate() when a data message arrives, before page-specific
    /// decoding, so it can run ahead of msgCount.
    /// </summary>
    public int sigCount;//收到的set个数。

    /// <summary>
    /// Set from page 80 bytes 5-6, or from byte 2 alone on pages 2 and 0x82.
    /// </summary>
    public ushort manufacturerID;

    public ushort modelNumber;
    public byte hdVersion;//硬件号

    /// <summary>
    /// Filled from page 81 bytes 5 to 8, lowest byte first.
    /// </summary>
    public uint sn; //序列号
    /// <summary>
    /// Request budgets: CommonDataPageParse spends one per request, so each page is requested at
    /// most 10 times; a page 80 reply zeroes its budget at once.
    /// </summary>
    protected uint _hasRequsetpage80 =  10; // 是否发送了页面请求 80/81
    protected uint _hasRequestPage81 = 10;
    /// <summary>
    /// Filled from page 81 as "major.minor" text (see CommonDataPageParse).
    /// </summary>
    public string softVersion = ""; //软件版本

    public string newVersion = "";//新版本号，可以是固件号也可以是软件版本
    public bool hasQueriedUpgrade = false;//是否已经查询是否有升级了

    /// <summary>
    /// Handshake between release(), which polls channel_unassigned on the caller's thread, and
    /// UnassignChannelifChannelClose in the response handler; transfer() resets both flags.
    /// </summary>
    protected bool channel_unassigned = false;
    protected bool channel_need_to_close = false;
    /// <summary>
    /// Index of the ANTPlusDevice slot used by transfer().
    /// </summary>
    public int antDeviceIndex = 0;


    //声道数据格式
    private Dictionary<string, float> _antData = new Dictionary<string, float>();

	public ANTPlusChannel()
	{
	}

    protected void countUpdate()
    {
        msgCount ++;
    }

    protected void signalUpdate()
    {
        sigCount++;
    }

    //业务端设置回调
    public void set(callbackHandler handler)
    {
        _callbackhandler = handler;
    }

    /// <summary>
    /// Passes the same private dictionary instance on every call; BicylePower calls this once per
    /// decoded data message.
    /// </summary>
    protected void callBack()
    {
        if (_callbackhandler != null)
        {
            _callbackhandler(_antData);
        }
    }

    //打开通道
    public bool transfer()
    {
        // Returns false without touching the radio when the slot was never opened or has reported
        // a lost connection.
        if (!ANTPlusDevice.instance().isAvailable(antDeviceIndex))
        {
            return false;
        }

        Debug.Log("channelNum: " + channelNum + "devicetype: " + _deviceTypeID + " deviceNum:" + _deviceNumber);
        // getChannel rethrows any failure as a generic exception, so this line can also throw.
        _channel = ANTPlusDevice.instance().getChannel(channelNum, antDeviceIndex);
        // Each step below waits up to 1000 ms for the device; a failing step throws and leaves the
        // earlier steps applied, so the channel can remain assigned.
        if (!_channel.assignChannel(ANT_ReferenceLibrary.ChannelType.BASE_Slave_Receive_0x00, 0, 1000))
        {
            throw new Exception("Channel assignment operation failed." + channelNum);
        }

        if (!_channel.setChannelTransmitPower(ANT_ReferenceLibrary.TransmitPower.RADIO_TX_POWER_0DB_0x03, 1000))
        {
            throw new Exception("Set Channel Tx Power operation failed.");
        }

        // Uses RF channel 57 on network 0 (from assignChannel), the network slot that
        // ANTPlusDevice fills with setNetworkKey(0, ...).
        if (!_channel.setChannelFreq(57, 1000))
        {
            throw new Exception("Set ChannelFreq operation failed.");
        }

        // Pairing is off and transmission type 0 is passed; _transmitType is not sent to the radio
        // here and only feeds names and cache keys.
        if (!_channel.setChannelID(_deviceNumber, false, _deviceTypeID, 0, 1000))
        {
            throw new Exception("Set Channel ID operation failed.");
        }

        // High-priority search time is 0, so the search proceeds at low priority with the value
        // 255.
        _channel.setChannelSearchTimeout(0);
        _channel.setLowPrioritySearchTimeout(255);

        if (!_channel.setChannelPeriod(_messagePeriod, 1000))
        {
            throw new Exception("Set Channel Period operation failed.");
        }
        // The handler is attached before openChannel so the open reply and the first events reach
        // ANTPlueChannelResponse, which the subclasses override.
        _channel.channelResponse += new dChannelResponseHandler(ANTPlueChannelResponse);
        if (!_channel.openChannel(1000))
        {
            throw new Exception("Set Channel Period operation failed.");
        }
        // Clearing both flags lets a later release() wait for the next closed event again.
        channel_unassigned = false;
        channel_need_to_close = false;
        return true;
    }

    /// <summary>
    /// Blocks the caller for up to about 5.5 s (11 sleeps of 500 ms) while waiting for the response
    /// handler to unassign on the closed event, then disposes the channel.
    /// </summary>
    public void release()
    {
        //通过设置channel_need_to_close 和 channel_unassigned变量， 保证Channel的unassigned一定会执行
        channel_need_to_close = true;
        // The flag is set before closing so the closed event is recognised whenever it arrives.
        _channel.closeChannel();
        int wait_count = 0;
        do
        {
            Thread.Sleep(500);
            if (channel_unassigned)
            {
                Debug.Log("Channel unassigned " + channelNum);
                break;
            }
            wait_count++;
        } while (wait_count <= 10);
        // If the closed event never arrived, unassign here so the channel is not left assigned
        // before Dispose.
        if (!channel_unassigned) { 
            _channel.unassignChannel();
            channel_unassigned = true;
        }
        _channel.Dispose();
    }

    public void debug(string msg)
    {
        Debug.Log(msg);
    }

    /// <summary>
    /// Returns false when no channel exists yet; otherwise true only when the library reports Pass
    /// within the 300 ms wait.
    /// </summary>
    public bool sendAckData(byte[] data)
    {
         bool successSend = false;
      if (_channel == null)
      {
        return false;
      }
      else
      {
        if (_channel.sendAcknowledgedData(data, (ushort) 300) == ANT_ReferenceLibrary.MessagingReturnCode.Pass)
        {
          successSend = true;
        }
      }
      return successSend;
    }
    /// <summary>
    /// The default handler only logs; each shown subclass replaces it and does not call this
    /// version.
    /// </summary>
    public virtual void ANTPlueChannelResponse(ANT_Response response)
    {
        debug(decodeChannelResponse(response));
    }

    /// <summary>
    /// Subclasses call this first. When release() has requested the close and the closed event
    /// arrives, it unassigns the channel (500 ms wait) and sets channel_unassigned so release()
    /// stops polling. It then returns true so the caller drops the message; otherwise
    /// ANTPlusTimeoutCheck would reopen the channel that release() closed.
    /// </summary>
    protected bool UnassignChannelifChannelClose(ANT_Response response)
    {
        if (channel_need_to_close && response.responseID == (byte)ANT_ReferenceLibrary.ANTMessageID.EVENT_0x40 && response.getChannelEventCode() == ANT_ReferenceLibrary.ANTEventID.EVENT_CHANNEL_CLOSED_0x07)
        {
            Debug.Log("RECV Channel closed..of " + channelNum);
            if (!_channel.unassignChannel(500))
            {
                Debug.LogError("Channel unassign Failed");
            }
            channel_unassigned = true;
            return true;
        }
        return false;
    }

    /// <summary>
    /// RX failures are ignored. In 3-byte replies, a closed event reopens the channel and the reply
    /// to an open request starts a page 80 request.
    /// </summary>
    protected void ANTPlusTimeoutCheck(ANT_Response response)
    {
        // Check if something went wrong on this channel
        if (response.responseID == (byte)ANT_ReferenceLibrary.ANTMessageID.EVENT_0x40 && response.getChannelEventCode() == ANT_ReferenceLibrary.ANTEventID.EVENT_RX_FAIL_0x02)
        {
           return;
        }

        if (response.messageContents.Length == 3)
        {
            if (response.messageContents[1] == 0x01 && response.messageContents[2] == (int)ANT_ReferenceLibrary.ANTEventID.EVENT_CHANNEL_CLOSED_0x07)
            {
                // Reopens without a timeout argument; after a requested close this is not reached,
                // because UnassignChannelifChannelClose already made the caller return.
                _channel.openChannel();
            }

            if (response.messageContents[1] == (int)ANT_ReferenceLibrary.ANTMessageID.OPEN_CHANNEL_0x4B)
            {
                SendReuestDataPage(80);
            }
        }
    }

    /// <summary>
    /// Sends an 8-byte acknowledged message with the requested page number in byte 6; the result is
    /// discarded, and CommonDataPageParse repeats requests until its budgets run out.
    /// </summary>
    protected void SendReuestDataPage(Byte page)
    {
        byte[] msg = { 0x46, 0xFF, 0xFF, 0xFF, 0xFF, 0x4, page, 0x1 };
        _channel.sendAcknowledgedData(msg);
    }

    /// <summary>
    /// Handles pages 2 and 3 in plain and 0x80-flagged form. Byte 2 becomes manufacturerID (one
    /// byte only) and byte 4 becomes modelNumber. Each writes into the shared cache entry, creating
    /// the entry on first use.
    /// </summary>
    protected void ParseProductAndManuOfDataPage(ANT_Response response)
    {

        // Same text as GetName(); all three parsers must build the key identically to reach the
        // same cache entry.
        String devName = _deviceNumber.ToString() + "-" + _transmitType.ToString();
        if (response.messageContents[1] == 0x2 || response.messageContents[1] == 0x82)
        {
            manufacturerID = (byte)response.messageContents[2];
            ANTManuMode manumod;
            if (DeviceManager.manuModeCache.ContainsKey(devName))
            {
                manumod = DeviceManager.manuModeCache[devName];
            }
            else
            {
                manumod = new ANTManuMode();
                DeviceManager.manuModeCache[devName] = manumod;
            }

            manumod.manufacturerID = this.manufacturerID;
        }

        if (response.messageContents[1] == 0x3 || response.messageContents[1] == 0x83)
        {
            this.modelNumber = (byte)response.messageContents[4];
            ANTManuMode manumod;
            if (DeviceManager.manuModeCache.ContainsKey(devName))
            {
                manumod = DeviceManager.manuModeCache[devName];
            }
            else
            {
                manumod = new ANTManuMode();
                DeviceManager.manuModeCache[devName] = manumod;
            }

            manumod.modelNumber = this.modelNumber;
        }
    }

    /// <summary>
    /// Subclasses call this for each non-extended 9-byte message. Traced from budgets 10/10: each
    /// call sends 80 (budget to 9) and then 81 (to 9), and later calls keep sending both. Once page
    /// 80 arrives its budget is 0, and only 81 requests continue until that budget reaches 0,
    /// because a page 81 reply does not zero it.
    /// </summary>
    protected void CommonDataPageParse(ANT_Response response)
    {
        if (_hasRequsetpage80 > 0 && _hasRequsetpage80 >= _hasRequestPage81)
        {
            _hasRequsetpage80--;
            SendReuestDataPage(80);
        }

        if (_hasRequestPage81 > 0 && _hasRequestPage81 > _hasRequsetpage80)
        {
            _hasRequestPage81--;
            SendReuestDataPage(81);
        }

        if (response.messageContents[1] == 80)
        {
            String devName =  _deviceNumber.ToString() + "-" + _transmitType.ToString();
            _hasRequsetpage80 = 0;
            // Little-endian 16-bit fields: bytes 0x34 then 0x12 give 0x1234 = 4660.
            manufacturerID = (UInt16)((byte)(response.messageContents[5]) | (byte)(response.messageContents[6]) << 8);
            modelNumber = (UInt16)((byte)(response.messageContents[7]) | (byte)(response.messageContents[8]) << 8);
            Debug.Log("--------------------------------------------------------    " + modelNumber + "   " + manufacturerID);
            hdVersion = (byte)response.messageContents[4];// Hardware revision (bits 7:0)
            ANTManuMode manumod;
            if (DeviceManager.manuModeCache.ContainsKey(devName))
            {
                manumod = DeviceManager.manuModeCache[devName];
            }
            else
            {
                manumod = new ANTManuMode();
                DeviceManager.manuModeCache[devName] = manumod;
            }

            manumod.manufacturerID = this.manufacturerID;
            manumod.modelNumber = this.modelNumber;
            manumod.hdVersion = this.hdVersion;
        }

        if (response.messageContents[1] == 81)// Get Soft version
        {
            int mostSigminorVersionNum = (int)(byte)(response.messageContents[4]);
            int minorVersionNum = (int)(byte)(response.messageContents[3]);
            // Example: byte 4 = 12 and byte 3 = 34 give msgV 1234, and softVersion becomes
            // "1.234".
            int msgV = mostSigminorVersionNum * 100 + minorVersionNum;
            softVersion = (msgV / 1000).ToString() + "." + (msgV % 1000).ToString("000");

            try
            {
                // Assembles bytes 5 to 8 lowest first; any exception from the reads sets sn to 0.
                sn = (uint)((((byte)response.messageContents[5]) & 0xff) | 
                            ((((byte)response.messageContents[6]) & 0xff) << 8) | 
								((((byte)response.messageContents[7]) & 0xff) << 16) | 
									((((byte)response.messageContents[8]) & 0xff) << 24));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                sn = 0;
            }
            String devName = _deviceNumber.ToString() + "-" + _transmitType.ToString();
            ANTManuMode manumod;
            if (DeviceManager.manuModeCache.ContainsKey(devName))
            {
                manumod = DeviceManager.manuModeCache[devName];
            }
            else
            {
                manumod = new ANTManuMode();
                DeviceManager.manuModeCache[devName] = manumod;
            }

            // The serial number is stored in the cache as decimal text.
            manumod.sn = this.sn.ToString();
            manumod.softVersion = this.softVersion;

            Debug.Log("=============================");
            Debug.Log("=============================");
            Debug.Log("=============================");
            Debug.Log("=============================");
            Debug.Log("=============================  +" + sn);
        }
    }
    
    #region private
    /// <summary>
    /// Produces lowercase two-digit hex with no separators, so {0x0A, 0xFF} gives "0aff"; a null
    /// array throws.
    /// </summary>
    public static string ByteArrayToHexString(byte[] ba)
    {
        StringBuilder hex = new StringBuilder(ba.Length * 2);
        foreach (byte b in ba)
            hex.AppendFormat("{0:x2}", b);
        return hex.ToString();
    }
    /// <summary>
    /// Called only by the base response handler for logging. Event messages are named by the event
    /// code in byte 2, other messages by the message ID; the hex ID and dash-separated contents are
    /// appended.
    /// </summary>
    string decodeChannelResponse(ANT_Response response)
    {
        StringBuilder strDisplayString = new StringBuilder("Channel: ", 100);
        strDisplayString = new StringBuilder("Channel " + response.messageContents[0] + ": ", 100);
        if (response.responseID == (byte)ANT_ReferenceLibrary.ANTMessageID.EVENT_0x40)
        {
            strDisplayString.AppendLine(((ANT_ReferenceLibrary.ANTEventID)response.messageContents[2]).ToString());
        }
        else
        {
            strDisplayString.AppendLine("Received " + ((ANT_ReferenceLibrary.ANTMessageID)response.responseID).ToString());
        }
        strDisplayString.Append("  :: ");
        strDisplayString.Append(Convert.ToString(response.responseID, 16));
        strDisplayString.Append(", ");
        strDisplayString.Append(BitConverter.ToString(response.messageContents) + System.Environment.NewLine);

        return strDisplayString.ToString();
    }

    /// <summary>
    /// The cast already wraps: current 5 and previous 65530 give 11. The rollover branch then adds
    /// 0xFFFF + 1, which the cast drops again, so the result stays 11.
    /// </summary>
    protected UInt16 GetDifference(UInt16 _currentVal, UInt16 _previousVal)
    {
        UInt16 ccMAXNum16 = 0xFFFF; //Max value for the 16 bit variables
        UInt16 _difference = 0x0000;

        _difference = (UInt16)(_currentVal - _previousVal);

    // Check for rollovers
    if (_previousVal > _currentVal) 
    {
      _difference = (UInt16)(ccMAXNum16 + _difference + 1);
    }

        return _difference;
    }

    /// <summary>
    /// Counter delta with rollover at ccMAXNum32 + 1, computed the same way as the 8-bit overload.
    /// </summary>
    protected UInt32 GetDifference(UInt32 _currentVal, UInt32 _previousVal)
    {
        // Example: previous 0xFFFFF0 and current 0x10 give 0xFFFFFF + 0x10 - 0xFFFFF0 + 1 = 0x20 =
        // 32.
        UInt32 ccMAXNum32 = 0xFFFFFF;
        UInt32 _difference = 0x00000000;

        // Check for rollovers
        if (_previousVal > _currentVal)
        {
            _difference = (UInt32)(ccMAXNum32 + _currentVal - _previousVal + 1);
        }
        else //No roll over get simple difference
        {
            _difference = (UInt32)(_currentVal - _previousVal);
        }
        return _difference;
    }

    /// <summary>
    /// Example: current 3 and previous 250 give 255 + 3 - 250 + 1 = 9 events.
    /// </summary>
    protected byte GetDifference(byte _currentVal, byte _previousVal)
    {
    byte ccMAXNum8 = 0xFF; //Max value for the 8 bit variables
    byte _difference = 0x0;

        // Check for rollovers
        if (_previousVal > _currentVal) 
        {
          _difference = (byte)(ccMAXNum8 + _currentVal - _previousVal + 1);
        }
        else //No roll over get simple difference
        {
          _difference = (byte)(_currentVal - _previousVal);
        }
        return _difference;
    }

    /// <summary>
    /// Keeps two decimals and rounds halves away from zero, so 0.125 gives 0.13.
    /// </summary>
    protected double round(double number)
    {
        return Math.Round(number, 2, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Device 1234 with transmission type 1 gives "1234-1", the same key the parsers use for the
    /// cache.
    /// </summary>
    public string GetName()
    {
        return _deviceNumber.ToString() + "-" + _transmitType.ToString();
    }

    #endregion
}
