/*
 * Runs the bridge tests for pairing against a device list that the constructor writes to a temp
 * file and points BLE_STANDIN_DEVICES at. Dispose puts the variable back. Each test marks the
 * received messages, sends the game's requests over the link, and waits for replies after that
 * mark. A finally block always disconnects the devices and stops the scan, so the next test starts
 * with nothing linked.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DordeFen.Script;
using Xunit;

namespace Tests.Bridge
{
    /// <summary>The game's restore of a saved device, and two devices of one kind, over the link. After the job tests'
    /// last one has closed the link, each test opens a link of its own (the bridge connects again, as when it is started
    /// again; Bluetooth is on already).</summary>
    [Collection("Bridge")]
    public class PairingTests : IDisposable
    {
        /// <summary>
        /// The address at the end matches PM-Crank in Devices; the prefix before it is the same for
        /// both power IDs.
        /// </summary>
        private const string PowerMeter = "BluetoothLE#BluetoothLE00:1a:7d:da:71:13-c1:d3:0a:ea:33:08";
        private const string PowerTrainer = "BluetoothLE#BluetoothLE00:1a:7d:da:71:13-d4:5e:12:34:56:79";

        /// <summary>
        /// Only the two devices with service 1818 are power sources, and each has its own notify
        /// value. The second test tells the devices apart by these values.
        /// </summary>
        private const string Devices = @"[
 { 'name': 'HRM-Pro', 'address': 'c1:d3:0a:ea:33:07',
   'services': [ { 'uuid': '180d', 'characteristics': [ { 'uuid': '2a37', 'notify': [ '0048' ] } ] } ] },
 { 'name': 'PM-Crank', 'address': 'c1:d3:0a:ea:33:08',
   'services': [ { 'uuid': '1818', 'characteristics': [ { 'uuid': '2a63', 'notify': [ '0000FA00' ] } ] } ] },
 { 'name': 'Trainer P', 'address': 'd4:5e:12:34:56:79',
   'services': [ { 'uuid': '1818', 'characteristics': [ { 'uuid': '2a63', 'notify': [ '0000C800' ] } ] } ] } ]";

        private readonly GameSide _game;
        private readonly GameSide _ownLink;
        private readonly string _devicesBefore;

        public PairingTests(GameSide game)
        {
            // When the shared link has quit at least once, a fresh GameSide is opened and kept in
            // _ownLink so that Dispose closes it. Otherwise the shared fixture is used and left
            // open.
            _game = game.Quits > 0 ? _ownLink = new GameSide() : game;
            _devicesBefore = Environment.GetEnvironmentVariable("BLE_STANDIN_DEVICES");
            var file = Path.Combine(Path.GetTempPath(), "ble-pairing-" + Guid.NewGuid().ToString("N") + ".json");
            // The single quotes only keep the constant readable; swapping them for double quotes
            // makes the text valid JSON.
            File.WriteAllText(file, Devices.Replace('\'', '"'));
            Environment.SetEnvironmentVariable("BLE_STANDIN_DEVICES", file);
        }

        public void Dispose()
        {
            // When the saved value was null, setting it removes the variable again.
            Environment.SetEnvironmentVariable("BLE_STANDIN_DEVICES", _devicesBefore);
            _ownLink?.Dispose();
        }

        [Fact]
        public void SavedDevice_ConnectsThoughTheScanStartsWhileItsConnectWaits()
        {
            // The mark is taken before sending, so a reply that arrives quickly is still found.
            var from = _game.Mark();
            try
            {
                // the game's restore: the saved device's connect, then the scan
                _game.Send(new SocketMessageModel { MessageType = "DeviceConnectByStartGame", DeviceId = GameSide.Heart });
                // The scan starts without waiting for the connect, which is the order the restore
                // uses.
                _game.Send(new SocketMessageModel { MessageType = "ScanStart" });
                Assert.Equal(1, _game.WaitFor(m => m.MessageType == "DeviceConnect" && m.ScanDeviceModel.Contains(GameSide.Heart), from).ConnectStatus);
                Assert.Equal("0048", _game.WaitFor(m => m.MessageType == "Charaterictis" && m.DeviceId == GameSide.Heart, from).CharaterictisTypeData);
            }
            finally
            {
                _game.Send(new SocketMessageModel { MessageType = "DeviceDisConnect", DeviceId = GameSide.Heart });
                _game.Send(new SocketMessageModel { MessageType = "ScanStop" });
            }
        }

        [Fact]
        public void TwoPowerSources_EachForwardsItsPowerOncePerSecond()
        {
            var from = _game.Mark();
            try
            {
                _game.Send(new SocketMessageModel { MessageType = "ScanStart" });
                _game.ScannedDevice(PowerMeter, from);
                _game.ScannedDevice(PowerTrainer, from);
                foreach (var id in new[] { PowerMeter, PowerTrainer })
                {
                    _game.Send(new SocketMessageModel { MessageType = "DeviceConnect", DeviceId = id });
                    Assert.Equal(1, _game.WaitFor(m => m.MessageType == "DeviceConnect" && m.ScanDeviceModel.Contains(id), from).ConnectStatus);
                }
                var start = _game.Mark();
                // About three seconds of notifications at once per second gives three per device.
                // The 2 to 4 range below allows one more or one fewer for timing.
                Thread.Sleep(3200);

                // Only messages after start are counted, so each device has already reported a
                // connect status of 1.
                var power = _game.Received(start).Select(r => r.Message).Where(m => m.CharaterictisType == "PowerNotifyUUID").ToList();
                Assert.InRange(power.Count(m => m.DeviceId == PowerMeter && m.CharaterictisTypeData == "0000FA00"), 2, 4);
                Assert.InRange(power.Count(m => m.DeviceId == PowerTrainer && m.CharaterictisTypeData == "0000C800"), 2, 4);
            }
            finally
            {
                _game.Send(new SocketMessageModel { MessageType = "DeviceDisConnect", DeviceId = PowerMeter });
                _game.Send(new SocketMessageModel { MessageType = "DeviceDisConnect", DeviceId = PowerTrainer });
                _game.Send(new SocketMessageModel { MessageType = "ScanStop" });
            }
        }
    }
}
