using System;
using System.Linq;
using System.Threading;
using DordeFen.Script;
using Xunit;

namespace Tests.Bridge
{
    /// <summary>One test per bridge job, through the real classes, in name order over one link.</summary>
    [Collection("Bridge")]
    [TestCaseOrderer("Tests.Bridge.ByNameOrderer", "Tests")]
    public class BridgeJobTests
    {
        private const string FtmsWrite = "write Smart Trainer T1 00002ad9-0000-1000-8000-00805f9b34fb ";
        private const string FecWrite = "write Smart Trainer T1 6e40fec3-b5a3-f393-e0a9-e50e24dcca9e ";

        private readonly GameSide _game;

        public BridgeJobTests(GameSide game)
        {
            _game = game;
        }

        [Fact]
        public void Job1_LinkComesUpAndBluetoothStatusIsSent()
        {
            Assert.True(_game.WaitFor(m => m.MessageType == "BLEStatus").BLEStatus);
        }

        [Fact]
        public void Job2_ScanReportsSensorAndTrainerByServicesManufacturerDataAndName_ThenStops()
        {
            var from = _game.Mark();
            _game.Send(new SocketMessageModel { MessageType = "ScanStart" });

            var heart = _game.ScannedDevice(GameSide.Heart, from);
            Assert.Equal(("HRM-Pro", -58, "c1:d3:0a:ea:33:07"), (heart.Name, heart.Rssi, heart.DeviceAddress));
            Assert.True(heart.SupportHeart);
            Assert.False(heart.SupportFec || heart.SupportFtms || heart.SupportPower);

            var trainer = _game.ScannedDevice(GameSide.Trainer, from);
            Assert.True(trainer.SupportFtms && trainer.SupportFec && trainer.SupportPower);
            Assert.False(trainer.SupportHeart || trainer.SupportSpinning || trainer.SupportWahoo);
            Assert.Equal((17, 5, 2, 1, 7, 3), (trainer.Model, trainer.TransType, trainer.HardwareVersion, trainer.Major, trainer.Minor, trainer.SubModel));

            // FS-B1 has no services or advertising data in the device file, so these flags can
            // come only from its name.
            var spinBike = _game.ScannedDevice(GameSide.SpinBike, from);
            Assert.True(spinBike.SupportFtms && spinBike.SupportSpinning);

            var console = _game.ConsoleMark();
            _game.Send(new SocketMessageModel { MessageType = "ScanStop" });
            // Each watcher prints when stopped, so both lines prove that ScanStop reached both
            // watchers.
            _game.WaitForConsole("advertisement watcher stopped", console);
            _game.WaitForConsole("device watcher stopped", console);
        }

        [Fact]
        public void Job3_ConnectForwardsDataAtMostOncePerTypePerSecond()
        {
            var from = _game.Mark();
            foreach (var id in new[] { GameSide.Heart, GameSide.Trainer })
            {
                _game.Send(new SocketMessageModel { MessageType = "DeviceConnect", DeviceId = id });
                Assert.Equal(1, _game.WaitFor(m => m.MessageType == "DeviceConnect" && m.ScanDeviceModel.Contains(id), from).ConnectStatus);
            }
            // Payloads arrive every 300 ms, so about ten per characteristic come in 3.2 s; at most
            // one forward per second gives forwards near 0, 1, 2 and 3 s, which is why 2 to 4 are
            // accepted below.
            Thread.Sleep(3200);

            var data = _game.Received(from).Where(r => r.Message.MessageType == "Charaterictis").ToList();
            foreach (var (id, type, payloads) in new[] {
                (GameSide.Heart, "HeartNotifyUUID", new[] { "0048", "004A", "004C" }),
                (GameSide.Trainer, "FTMSIndoorBikeDataNotifyUuid", new[] { "4402C800", "4402D200" }) })
            {
                var ofType = data.Where(r => r.Message.CharaterictisType == type).ToList();
                Assert.InRange(ofType.Count, 2, 4);
                Assert.All(ofType, r => Assert.Equal(id, r.Message.DeviceId));
                Assert.All(ofType, r => Assert.Contains(r.Message.CharaterictisTypeData, payloads));
                for (var i = 1; i < ofType.Count; i++)
                    Assert.True((ofType[i].At - ofType[i - 1].At).TotalMilliseconds >= 900);
            }
        }

        [Fact]
        public void Job4_WriteCharaterictisForFtmsAndForFec()
        {
            var console = _game.ConsoleMark();
            _game.Send(new SocketMessageModel { MessageType = "WriteCharaterictis", DeviceId = GameSide.Trainer, SendMessage = "115", SupportFTMS = true });
            var printed = _game.WaitForConsole(FtmsWrite + "110000F401282D", console);
            // The newline makes this match the whole one-byte write 00 rather than the start of a
            // longer one, and the index comparison requires it to be printed first.
            Assert.True(printed.IndexOf(FtmsWrite + "00" + Environment.NewLine) < printed.IndexOf(FtmsWrite + "110000F401282D"));

            _game.Send(new SocketMessageModel { MessageType = "WriteCharaterictis", DeviceId = GameSide.Trainer, SendMessage = "05200", SupportFTMS = true });
            _game.WaitForConsole(FtmsWrite + "05C800", console);

            console = _game.ConsoleMark();
            _game.Send(new SocketMessageModel { MessageType = "WriteCharaterictis", DeviceId = GameSide.Trainer, SendMessage = "a4094f0533ffffffffff204e0047" });
            printed = _game.WaitForConsole(FecWrite + "A4094F0533FFFFFFFFFF204E0047", console);
            Assert.DoesNotContain(FtmsWrite, printed);
        }

        [Fact]
        public void Job5_DisconnectReleasesTheDeviceAndItsDataStops()
        {
            var console = _game.ConsoleMark();
            _game.Send(new SocketMessageModel { MessageType = "DeviceDisConnect", DeviceId = GameSide.Heart });
            _game.WaitForConsole("disconnected HRM-Pro", console);
            // One notify interval, so a heart message already on its way arrives before the mark.
            Thread.Sleep(300);

            var from = _game.Mark();
            // Longer than two seconds, so the trainer's data, forwarded about once a second, must
            // still show up.
            Thread.Sleep(2200);
            var types = _game.Received(from).Select(r => r.Message.CharaterictisType).ToList();
            Assert.DoesNotContain("HeartNotifyUUID", types);
            Assert.Contains("FTMSIndoorBikeDataNotifyUuid", types);
        }

        [Fact]
        public void Job6_QuitWhenTheGameClosesTheLink()
        {
            // The bridge's read side then fails, and the fixture's quit action counts the quit.
            _game.CloseLink();
            var until = DateTime.UtcNow.AddSeconds(3);
            while (_game.Quits == 0 && DateTime.UtcNow < until)
                Thread.Sleep(50);
            // The send path may quit as well, when data is forwarded on the closed link.
            Assert.True(_game.Quits > 0);
        }
    }
}
