/*
 * Runs a wildcard ANT search on channel 0 for a single device type and keeps a record of every
 * transmitter heard. transfer opens the channel with extended messages on, so each received
 * message carries the sender's channel ID, and the callback files that message under a
 * "deviceNumber-transmissionType-deviceType" key in devices. A new key gets an ANTChannel record
 * and, for known device types, a decoder object that is then fed each later message from that
 * device. Manufacturer pages also update the shared DeviceManager.manuModeCache. release undoes
 * transfer, so it must come after a successful transfer.
 */
using ANT_Managed_Library;
using System;
using System.Collections.Generic;
class ANTSearch : ANTPlusChannel
{
    public byte count = 0;
    public Dictionary<string, ANTChannel> devices = new Dictionary<string, ANTChannel>();
    /// <summary>
    /// Fixes the search to channel 0; the device type set here is only applied when transfer calls
    /// setChannelID.
    /// </summary>
    public ANTSearch(byte deviceTypeID)
    {
        _deviceTypeID = deviceTypeID;
        channelNum = 0;
    }
    /// <summary>
    /// Takes effect only on the next transfer, because the channel ID is set there.
    /// </summary>
    public void ResetDeviceType(byte deviceTypeID){
        _deviceTypeID = deviceTypeID;
    }
    /// <summary>
    /// Returns false without touching the channel when the ANT device at antDeviceIndex is not
    /// available; otherwise the callback is hooked before the channel is opened, so no early
    /// response is missed.
    /// </summary>
    public bool transfer()
    {
        if (!ANTPlusDevice.instance().isAvailable(antDeviceIndex))
        {
            return false;
        }
        _channel = ANTPlusDevice.instance().getChannel(channelNum, antDeviceIndex);
        _channel.channelResponse += new dChannelResponseHandler(ANTPlueChannelResponse);
        _channel.assignChannelExt(ANT_Managed_Library.ANT_ReferenceLibrary.ChannelType.ADV_TxRx_Only_or_RxAlwaysWildCard_0x40, 
               (byte)0, ANT_Managed_Library.ANT_ReferenceLibrary.ChannelTypeExtended.ADV_AlwaysSearch_0x01);
        // Device number 0 and transmission type 0 are ANT wildcards, so any device of
        // _deviceTypeID matches, e.g. type 120 picks up every heart-rate strap in range.
        _channel.setChannelID(0, false, _deviceTypeID, 0);
        ANTPlusDevice.instance().getDevice(antDeviceIndex).enableRxExtendedMessages(true);
        _channel.setChannelFreq(57);
        // A high-priority timeout of 0 with a low-priority timeout of 255 keeps the channel in
        // low-priority search, which ANT treats as searching with no time limit.
        _channel.setChannelSearchTimeout(0);
        _channel.setLowPrioritySearchTimeout(255);
        _channel.openChannel();
        channel_unassigned = false;
        channel_need_to_close = false;
        return true;
    }
    /// <summary>
    /// Polls channel_unassigned every 500 ms for at most 11 rounds (i from 0 to 10, about 5.5 s)
    /// after requesting the close. If the flag is still false, the channel is unassigned directly,
    /// and it is then disposed either way.
    /// </summary>
    public void release(){
        ANTPlusDevice.instance().getDevice(antDeviceIndex).enableRxExtendedMessages(false);
        _channel.closeChannel();
        int i = 0;
        channel_need_to_close = true;
        do
        {
            System.Threading.Thread.Sleep(500);
            if (channel_unassigned) break;
            i++;
        }
        while (i <= 10);
        if (!channel_unassigned)
        {
            _channel.unassignChannel();
            channel_unassigned = true;
        }
        _channel.Dispose();
    }
    //CallBack
    public override void ANTPlueChannelResponse(ANT_Managed_Library.ANT_Response response)
    {
        // Responses already handled as part of the close sequence stop here; only extended
        // messages are used, because only they carry the sender's device number and type.
        if (UnassignChannelifChannelClose(response))
        {
            return;
        }
        if (response.isExtended())
        {
            ANT_Managed_Library.ANT_ChannelID device = response.getDeviceIDfromExt();
            ushort mfr_id = 0;
            ushort model_num = 0;
            byte hardware_revision = 0;

            string key = device.deviceNumber.ToString() + "-" + device.transmissionTypeID.ToString() + "-" + device.deviceTypeID.ToString();
            // The manufacturer cache key leaves out the device type, so every profile from the
            // same device number and transmission type shares a single ANTManuMode entry.
            string manufacturerKey = device.deviceNumber.ToString() + "-" + device.transmissionTypeID.ToString();
            ParseProductAndManuOfDataPage(response);
            // A page 0x50 layout is read as: hardware revision in byte 4, manufacturer ID in bytes
            // 5-6 and model number in bytes 7-8, each little-endian. For example, bytes 5-6 =
            // 0x20, 0x00 give mfr_id 32.
            if (response.messageContents[1] == 0x50)
            {

                mfr_id = (ushort)(response.messageContents[5] | (response.messageContents[6] << 8));
                model_num = (ushort)(response.messageContents[7] | (response.messageContents[8] << 8));
                hardware_revision = response.messageContents[4];
                ANTManuMode manufacture;
                if (DeviceManager.manuModeCache.ContainsKey(manufacturerKey))
                {
                    manufacture = DeviceManager.manuModeCache[manufacturerKey];
                }
                else
                {
                    manufacture = new ANTManuMode();
                    DeviceManager.manuModeCache[manufacturerKey] = manufacture;
                }
                manufacture.manufacturerID = mfr_id;
                manufacture.modelNumber = model_num;
                manufacture.hdVersion = hardware_revision;
            }

            if (!devices.ContainsKey(key))
            {
                ANTChannel channel = new ANTChannel();
                channel.deviceNumber = device.deviceNumber;
                channel.deviceTypeID = device.deviceTypeID;
                channel.transmissionTypeID = device.transmissionTypeID;
                // mfr_id stays 0 unless this message was a 0x50 page, so other pages never clear
                // manufacturer data learned earlier.
                if (mfr_id > 0)
                {
                    channel.manufacturerID = mfr_id;
                    channel.modelNumber = model_num;
                }

                if (channel.dummyChannel == null)
                {

                    // Device types not listed get no decoder, so only the record and its timestamp
                    // are kept for them.
                    switch (channel.deviceTypeID)
                    {
                        case (byte)ANTPlusChannel.DeviceType.FitnessEquipment:
                            channel.dummyChannel = new FECEquipment(0,0);
                            break;
                        case (byte)ANTPlusChannel.DeviceType.BicylePower:
                            channel.dummyChannel = new BicylePower(0, 0);
                            break;
                        case (byte)ANTPlusChannel.DeviceType.BicyleSpeedCadence:
                            channel.dummyChannel = new BicyleSpeedCadence(0, 0);
                            break;
                        case (byte)ANTPlusChannel.DeviceType.Heartrate:
                            channel.dummyChannel = new HeartRate(0, 0);
                            break;
                        case (byte)ANTPlusChannel.DeviceType.BicyleCadence:
                            channel.dummyChannel = new BicyleCadence(0, 0);
                            break;
                        case (byte)ANTPlusChannel.DeviceType.BicyleSpeed:
                            channel.dummyChannel = new BicyleSpeed(0, 0);
                            break;
                        default:
                            channel.dummyChannel = null;
                            break;
                    }
                }
                if (channel.dummyChannel != null)
                {
                    // Decoder exceptions are logged and swallowed, so a bad message cannot stop
                    // the record from being added.
                    try
                    {
                        channel.dummyChannel.ANTPlueChannelResponse(response);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogError("hmm" + e.ToString());
                    }
                }
                // lastDatetime is refreshed on every message from the device, in UTC.
                channel.lastDatetime = DateTime.UtcNow;
                devices.Add(key, channel);
            }
            else
            {
                ANTChannel channel = devices[key];
                if (mfr_id > 0)
                {
                    channel.manufacturerID = mfr_id;
                    channel.modelNumber = model_num;
                }

                if (channel.dummyChannel != null)
                {
                    try
                    {
                        channel.dummyChannel.ANTPlueChannelResponse(response);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogError("hmm" + e.ToString());
                    }
                }

                channel.lastDatetime = DateTime.UtcNow;
                devices[key] = channel;
            }
        }
    }
}
