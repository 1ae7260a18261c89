// Stand-in for the Dynastream ANT managed library (namespace ANT_Managed_Library), which drives an ANT
// USB stick through its native wrapper. Plain stand-in: no stick can be present here, so constructing an
// ANT_Device fails as the real one does when no stick is plugged in (ANTPlusDevice.initDevice catches it).
// ANT_Response decodes its message bytes for real: [0] channel, [1..8] payload, and, in an extended
// message, [9] flag byte (0x80: channel ID follows), [10..11] device number (LE), [12] device type,
// [13] transmission type.
using System;

namespace ANT_Managed_Library
{
    public delegate void dChannelResponseHandler(ANT_Response response);

    public static class ANT_ReferenceLibrary
    {
        public enum ChannelType : byte
        {
            BASE_Slave_Receive_0x00 = 0x00,
            ADV_TxRx_Only_or_RxAlwaysWildCard_0x40 = 0x40
        }

        public enum ChannelTypeExtended : byte
        {
            ADV_AlwaysSearch_0x01 = 0x01
        }

        public enum TransmitPower : byte
        {
            RADIO_TX_POWER_0DB_0x03 = 0x03
        }

        public enum ANTMessageID : byte
        {
            EVENT_0x40 = 0x40,
            OPEN_CHANNEL_0x4B = 0x4B
        }

        public enum ANTEventID : byte
        {
            EVENT_RX_FAIL_0x02 = 0x02,
            EVENT_TRANSFER_TX_COMPLETED_0x05 = 0x05,
            EVENT_CHANNEL_CLOSED_0x07 = 0x07
        }

        public enum MessagingReturnCode : byte
        {
            Pass = 1
        }
    }

    public struct ANT_ChannelID
    {
        public ushort deviceNumber;
        public byte deviceTypeID;
        public byte transmissionTypeID;
    }

    public class ANT_Response
    {
        public byte responseID;
        public byte[] messageContents;

        public bool isExtended()
        {
            return messageContents != null && messageContents.Length >= 14 && (messageContents[9] & 0x80) != 0;
        }

        // For a channel event (responseID 0x40): [1] is 1 and [2] holds the event code.
        public ANT_ReferenceLibrary.ANTEventID getChannelEventCode()
        {
            return (ANT_ReferenceLibrary.ANTEventID)messageContents[2];
        }

        public ANT_ChannelID getDeviceIDfromExt()
        {
            if (!isExtended()) throw new InvalidOperationException("Response is not an extended message");
            ANT_ChannelID id;
            id.deviceNumber = (ushort)(messageContents[10] | (messageContents[11] << 8));
            id.deviceTypeID = messageContents[12];
            id.transmissionTypeID = messageContents[13];
            return id;
        }
    }

    public class ANT_Device
    {
        public delegate void dDeviceResponseHandler(ANT_Response response);

        public delegate void dSerialErrorHandler(ANT_Device sender, serialErrorCode error, bool isCritical);

        public enum serialErrorCode
        {
            DeviceConnectionLost
        }

        public event dDeviceResponseHandler deviceResponse;

        public event dSerialErrorHandler serialError;

        // Opens the first ANT USB stick; there is none here.
        public ANT_Device()
        {
            throw new InvalidOperationException("No ANT USB device found");
        }

        public void ResetSystem()
        {
        }

        public bool setNetworkKey(byte netNumber, byte[] networkKey)
        {
            return false;
        }

        public void enableRxExtendedMessages(bool enable)
        {
        }

        public ANT_Channel getChannel(byte num)
        {
            return new ANT_Channel(num);
        }

        public static void shutdownDeviceInstance(ref ANT_Device deviceToShutdown)
        {
            deviceToShutdown = null;
        }
    }

    // A channel of a stick; only an ANT_Device hands one out, so none exists here. Every request fails.
    public class ANT_Channel : IDisposable
    {
        private readonly byte number;

        internal ANT_Channel(byte number)
        {
            this.number = number;
        }

        public event dChannelResponseHandler channelResponse;

        public bool assignChannel(ANT_ReferenceLibrary.ChannelType channelTypeByte, byte networkNumber, uint responseWaitTime)
        {
            return false;
        }

        public bool assignChannelExt(ANT_ReferenceLibrary.ChannelType channelTypeByte, byte networkNumber, ANT_ReferenceLibrary.ChannelTypeExtended extAssignByte)
        {
            return false;
        }

        public bool setChannelTransmitPower(ANT_ReferenceLibrary.TransmitPower transmitPower, uint responseWaitTime)
        {
            return false;
        }

        public bool setChannelFreq(byte RFFreqOffset, uint responseWaitTime = 0)
        {
            return false;
        }

        public bool setChannelID(ushort deviceNumber, bool pairingEnabled, byte deviceTypeID, byte transmissionTypeID, uint responseWaitTime = 0)
        {
            return false;
        }

        public bool setChannelSearchTimeout(byte searchTimeout)
        {
            return false;
        }

        public bool setLowPrioritySearchTimeout(byte lowPriorityTimeout)
        {
            return false;
        }

        public bool setChannelPeriod(ushort messagePeriod, uint responseWaitTime)
        {
            return false;
        }

        public bool openChannel(uint responseWaitTime = 0)
        {
            return false;
        }

        public bool closeChannel()
        {
            return false;
        }

        public bool unassignChannel(uint responseWaitTime = 0)
        {
            return false;
        }

        // Nothing is sent without a stick, so the send never passes.
        public ANT_ReferenceLibrary.MessagingReturnCode sendAcknowledgedData(byte[] data, uint responseWaitTime = 0)
        {
            return (ANT_ReferenceLibrary.MessagingReturnCode)0;
        }

        public void Dispose()
        {
        }
    }
}
