using ANT_Managed_Library;
using Xunit;

namespace Tests.Game.Device
{
    /// <summary>
    /// ANT+ sensors (J21): DeviceManager.ConnectOne makes the wrapper for the device type, and each broadcast the
    /// stick reports reaches the channel's response handler (the one it subscribes to ANT_Channel.channelResponse).
    /// Extended messages carry the channel ID, as the stick reports them with extended messages on.
    /// </summary>
    [Collection("Unity")]
    public class AntDeviceTests
    {
        static ANT_Response Ext(ushort deviceNumber, byte deviceType, params byte[] page)
        {
            byte[] m = new byte[14];
            m[0] = 1;
            page.CopyTo(m, 1);
            m[9] = 0x80;
            m[10] = (byte)deviceNumber;
            m[11] = (byte)(deviceNumber >> 8);
            m[12] = deviceType;
            m[13] = 1;
            return new ANT_Response { responseID = 0x4E, messageContents = m };
        }

        static DeviceWrapper Connect(DeviceManager dm, ushort number, byte type)
        {
            string uuid = number + "-1-" + type;
            dm.ConnectOne(number, 1, uuid, type);
            return dm.devices[uuid];
        }

        [Fact]
        public void HeartRate_FiltersJumps_AndTheProductPageCachesTheModelNumber()
        {
            DeviceManager dm = new DeviceManager(0);
            DeviceWrapper hr = Connect(dm, 4321, 120);
            ANTPlusChannel ch = hr.GetChannel();

            // Page 2 (manufacturer 107), then page 3 (model 42); every page carries the heart rate in its last byte.
            ch.ANTPlueChannelResponse(Ext(4321, 120, 0x02, 107, 0, 0, 0, 0, 0, 140));
            ch.ANTPlueChannelResponse(Ext(4321, 120, 0x83, 1, 2, 42, 0, 0, 0, 159));
            Assert.Equal(159f, hr.GetHeart());
            DeviceStatus st = new DeviceStatus { UUID = "4321-1-120", DeviceMode = DeviceMode.ANT };
            Assert.Equal(42, st.Model);
            Assert.Equal(107, DeviceManager.manuModeCache["4321-1"].manufacturerID);

            // A jump of a seventh or more is taken only on the 7th reading in a row.
            for (int i = 0; i < 6; i++)
            {
                ch.ANTPlueChannelResponse(Ext(4321, 120, 0x04, 0, 0, 0, 0, 0, 0, 185));
                Assert.Equal(159f, hr.GetHeart());
            }
            ch.ANTPlueChannelResponse(Ext(4321, 120, 0x04, 0, 0, 0, 0, 0, 0, 185));
            Assert.Equal(185f, hr.GetHeart());

            // Connecting the same sensor again frees its old channel, so the seven channels do not run out.
            for (int i = 0; i < 7; i++) Connect(dm, 4321, 120);
            Assert.NotNull(Connect(dm, 7777, 17));
        }

        [Fact]
        public void SpeedCadence_RatesFromEventTimes_AcrossTheCounterRollover()
        {
            DeviceManager dm = new DeviceManager(0);
            DeviceWrapper sc = Connect(dm, 5555, 121);
            ANTPlusChannel ch = sc.GetChannel();
            // cadence time, cadence revs, speed time, speed revs: all 16-bit LE
            ch.ANTPlueChannelResponse(Ext(5555, 121, 0x00, 0x04, 10, 0, 0x00, 0x04, 5, 0));
            ch.ANTPlueChannelResponse(Ext(5555, 121, 0x00, 0x0C, 12, 0, 0x00, 0x08, 8, 0));
            Assert.Equal(60f, sc.GetCadence());
            Assert.Equal(3f, sc.GetSpeed());

            ch.ANTPlueChannelResponse(Ext(5555, 121, 0x00, 0xFC, 0xFF, 0xFF, 0x00, 0xFC, 0xFE, 0xFF));
            ch.ANTPlueChannelResponse(Ext(5555, 121, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00));
            Assert.Equal(120f, sc.GetCadence());
            Assert.Equal(2f, sc.GetSpeed());
        }

        [Fact]
        public void FecTrainer_PowerPerEventFromPage0x19_SkippingInvalidPages()
        {
            DeviceManager dm = new DeviceManager(0);
            DeviceWrapper fec = Connect(dm, 7777, 17);
            ANTPlusChannel ch = fec.GetChannel();
            // page 0x19: event count, cadence, accumulated power (LE), instantaneous power (12 bits), ...
            ch.ANTPlueChannelResponse(Ext(7777, 17, 0x19, 10, 85, 0xE8, 0x03, 0xFA, 0x00, 0x00));
            ch.ANTPlueChannelResponse(Ext(7777, 17, 0x19, 12, 86, 0xDC, 0x05, 0xFA, 0x00, 0x00));
            Assert.Equal(250f, fec.GetPower());
            ch.ANTPlueChannelResponse(Ext(7777, 17, 0x19, 14, 86, 0xDC, 0x0F, 0xFF, 0x0F, 0x00));
            Assert.Equal(250f, fec.GetPower());
            ch.ANTPlueChannelResponse(Ext(7777, 17, 0x19, 15, 86, 0x34, 0x08, 0xFA, 0x00, 0x00));
            Assert.Equal(200f, fec.GetPower());
        }
    }
}
