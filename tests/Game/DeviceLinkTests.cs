using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Game.Device
{
    /// <summary>
    /// The bridge's end of the game's device link: BLEPlus.Init (as GameController starts it when Bluetooth is on)
    /// listens on 127.0.0.1:13000 through SocketManager, and this client connects as DordeFen.exe would, records
    /// the frames the game sends (2-byte big-endian length + JSON) and sends the bridge's messages. Dispose closes
    /// the game's side first (SocketManager.Destory, as GameController.OnDestroy does), which frees the port.
    /// </summary>
    public sealed class BridgeEnd : IDisposable
    {
        private TcpClient _client;
        private bool _quit;
        private readonly List<JObject> _received = new List<JObject>();

        public BridgeEnd()
        {
            ANT.BLEPlus.Instance.Init();
            Connect();
        }

        /// <summary>Connects again when the link is down, after the game listens again as its relaunch path does
        /// (InitBLEProcess). When the game closed it (GameController.OnDestroy, as the player tears the scene down) its
        /// receive loop has ended and a fresh one starts; when the bridge quit, the game's loop is still running.</summary>
        public void Open()
        {
            if (ANT.SocketManager.Instance.IsConnected()) return;
            _client.Close();
            if (!_quit)
            {
                Thread.Sleep(300);   // the closed loop's thread sees its stream fail and quits
                ANT.SocketManager.Instance.Init();
            }
            _quit = false;
            ANT.BLEPlus.Instance.InitBLEProcess();
            Connect();
        }

        /// <summary>The bridge quits (DordeFen.exe exits): its end of the link closes.</summary>
        public void Quit()
        {
            _quit = true;
            _client.Close();
        }

        private void Connect()
        {
            DateTime until = DateTime.UtcNow.AddSeconds(10);
            while (true)
            {
                _client = new TcpClient();
                try { _client.Connect("127.0.0.1", 13000); break; }
                catch (SocketException) when (DateTime.UtcNow < until) { _client.Close(); Thread.Sleep(100); }
            }
            while (!ANT.SocketManager.Instance.IsConnected() && DateTime.UtcNow < until)
                Thread.Sleep(20);
            TcpClient client = _client;
            new Thread(() => Receive(client)) { IsBackground = true }.Start();
        }

        private void Receive(TcpClient client)
        {
            NetworkStream s = client.GetStream();
            try
            {
                while (true)
                {
                    byte[] head = ReadFully(s, 2);
                    if (head == null) return;
                    byte[] body = ReadFully(s, head[0] << 8 | head[1]);
                    if (body == null) return;
                    lock (_received)
                    {
                        _received.Add(JObject.Parse(Encoding.UTF8.GetString(body)));
                        Monitor.PulseAll(_received);
                    }
                }
            }
            catch (Exception)
            {
                // the link is closed
            }
        }

        private static byte[] ReadFully(NetworkStream s, int n)
        {
            byte[] b = new byte[n];
            for (int i = 0; i < n;)
            {
                int r = s.Read(b, i, n - i);
                if (r <= 0) return null;
                i += r;
            }
            return b;
        }

        public int Mark()
        {
            lock (_received) return _received.Count;
        }

        /// <summary>The next frame after the mark whose MessageType is the given one.</summary>
        public JObject WaitFor(string messageType, int from, int timeoutMs = 5000)
        {
            DateTime until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (_received)
            {
                while (true)
                {
                    JObject m = _received.Skip(from).FirstOrDefault(j => (string)j["MessageType"] == messageType);
                    TimeSpan left = until - DateTime.UtcNow;
                    if (m != null) return m;
                    if (left <= TimeSpan.Zero) throw new TimeoutException("no " + messageType + " from the game");
                    Monitor.Wait(_received, left);
                }
            }
        }

        public bool Has(string messageType, int from)
        {
            lock (_received) return _received.Skip(from).Any(j => (string)j["MessageType"] == messageType);
        }

        public void Send(object message)
        {
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
            NetworkStream s = _client.GetStream();
            s.Write(new[] { (byte)(body.Length >> 8), (byte)body.Length }, 0, 2);
            s.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            ANT.SocketManager.Instance.Destory(true);
            _client.Close();
        }
    }

    /// <summary>J21 device pairing, sensor data and trainer control over the link, through BLEPlus and BLEBridge.</summary>
    [Collection("Unity")]
    public class DeviceLinkTests : IClassFixture<BridgeEnd>
    {
        private const string HeartId = "BluetoothLE#BluetoothLE00:1a:7d:da:71:13-c1:d3:0a:ea:33:07";
        private const string TrainerId = "BluetoothLE#BluetoothLE00:1a:7d:da:71:13-d4:5e:12:34:56:78";
        private readonly BridgeEnd _bridge;

        public DeviceLinkTests(BridgeEnd bridge)
        {
            _bridge = bridge;
        }

        /// <summary>The managers scene 0 keeps alive, then one frame so BLEBridge.Start registers its listeners.</summary>
        private BLEBridge Game()
        {
            // A GameController left by an earlier test is torn down as a copy, not as the manager, which would
            // close the game's side of the link (GameController.OnDestroy).
            GameController.manager = null;
            UnityStandIn.Player.Reset();
            _bridge.Open();
            GameController.manager = new GameObject("GameController").AddComponent<GameController>();
            NetworkController.manager = new GameObject("NetworkController").AddComponent<NetworkController>();
            BLEBridge b = new GameObject("BLEBridge").AddComponent<BLEBridge>();
            Assert.Same(b, BLEBridge.manager);
            // One second after Start, BLEBridge restores the saved devices under the device-op mutex on the main
            // thread; an ANT search holds that mutex, so the screen is used after it, as a player would.
            DateTime until = DateTime.UtcNow.AddSeconds(1.3);
            while (DateTime.UtcNow < until)
            {
                UnityStandIn.Player.RunFrame(0.05f);
                Thread.Sleep(20);
            }
            return b;
        }

        /// <summary>Ends BLEBridge as the game does (OnDestroy stops its USB check thread). The GameController stays
        /// until the next test tears the scene down; it is no longer the manager then, so it leaves the link open.</summary>
        private static void End(BLEBridge b)
        {
            UnityEngine.Object.Destroy(b.gameObject);
            UnityStandIn.Player.RunFrame(0.02f);
            GameController.manager = null;
        }

        private static void RunUntil(Func<bool> done, int timeoutMs = 5000)
        {
            DateTime until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < until, "timed out");
                UnityStandIn.Player.RunFrame(0.05f);
                Thread.Sleep(10);
            }
        }

        private void Data(string uuid, string type, string hex)
        {
            _bridge.Send(new { MessageType = "Charaterictis", DeviceId = uuid, CharaterictisType = type, CharaterictisTypeData = hex });
        }

        private static DeviceStatus Slot(BLEBridge b, DeviceType type, string uuid)
        {
            DeviceStatus st = new DeviceStatus { UUID = uuid, Name = "dev", DeviceMode = DeviceMode.BLE };
            b.bleDevs[(int)type] = st;
            return st;
        }

        /// <summary>The device screen (DeviceUICtrl, as its scene holds it) opened on the search for one type, after the
        /// bridge has reported Bluetooth on; returns once the game has asked the bridge to scan.</summary>
        private DeviceUICtrl OpenSearch(int typeButton)
        {
            UnityStandIn.Player.RegisterScene(77, "DeviceUICtrlTest", () =>
            {
                DeviceUICtrl c = new GameObject("DeviceUI").AddComponent<DeviceUICtrl>();
                c.noDevicePrompts = new[] { new GameObject("noDevicePrompt0"), new GameObject("noDevicePrompt1") };
                c.DeviceTypeItem = new GameObject("DeviceTypeItem").AddComponent<global::Device.DeviceTypeItem>();
                c.DeviceTypeItem.gameObject.AddComponent<UnityEngine.UI.Button>();
                c.itemPrefab = new GameObject("itemPrefab").AddComponent<SearchItem>();
                c.itemPrefab.BlueTooth = new[] { Bar(), Bar(), Bar() };
            });
            UnityStandIn.Player.LoadScene("DeviceUICtrlTest", UnityEngine.SceneManagement.LoadSceneMode.Additive);
            UnityStandIn.Player.RunFrame(0.02f);
            DeviceUICtrl ctrl = DeviceUICtrl.instance;
            Assert.NotNull(ctrl);

            int mark = _bridge.Mark();
            _bridge.Send(new { MessageType = "BLEStatus", BLEStatus = true });
            RunUntil(() => ANT.BLEPlus.Instance.BLEStatus);
            ctrl.searchButtons[typeButton].onClick.Invoke();
            RunUntil(() => _bridge.Has("ScanStart", mark));
            Assert.True(ctrl.searchPanel.activeSelf);
            return ctrl;
        }

        /// <summary>Back from the search stops the scan; its ANT search thread ends through the main thread.</summary>
        private static void CloseSearch(DeviceUICtrl ctrl)
        {
            if (ctrl == null) return;
            ctrl.searchBack.onClick.Invoke();
            RunUntil(() => BLEBridge.searchThread == null || !BLEBridge.searchThread.IsAlive);
        }

        private static UnityEngine.UI.Image Bar()
        {
            return new GameObject("bar").AddComponent<UnityEngine.UI.Image>();
        }

        private static string HeartBean()
        {
            return JsonConvert.SerializeObject(new { UUID = HeartId, Name = "HRM-Pro", Rssi = -58, Model = 7, HardwareVersion = 2, Major = 12, Minor = 5, SupportHeart = true });
        }

        private static int Listed(DeviceUICtrl ctrl, int frames = 40)
        {
            for (int i = 0; i < frames; i++)
            {
                UnityStandIn.Player.RunFrame(0.05f);
                Thread.Sleep(10);
            }
            return ctrl.searchItemParent.transform.childCount;
        }

        [Fact]
        public void Job_ScanListsTheSensor_ItsItemPairsIt_AndItsDataReachesTheSlot()
        {
            BLEBridge b = Game();
            DeviceUICtrl ctrl = null;
            try
            {
                ctrl = OpenSearch(3);   // Fec, Power, Speed, Heart, Cadence
                _bridge.Send(new { MessageType = "ScanedDevice", ScanDeviceModel = HeartBean() });
                Assert.Equal(1, Listed(ctrl));
                SearchItem item = ctrl.searchItemParent.transform.GetChild(0).GetComponent<SearchItem>();
                Assert.Equal("HRM-Pro", item.DeviceNameText.text);

                int mark = _bridge.Mark();
                item.ConnectBtn.onClick.Invoke();
                Assert.Equal(HeartId, (string)_bridge.WaitFor("DeviceConnect", mark)["DeviceId"]);
                DeviceStatus slot = b.GetDeviceInfoByType(DeviceType.Heart);
                Assert.Equal("HRM-Pro", slot.Name);

                _bridge.Send(new { MessageType = "DeviceConnect", ConnectStatus = 1, ScanDeviceModel = HeartBean() });
                RunUntil(() => slot.connectStatus == 1 && slot.supportHeart);
                Data(HeartId, "HeartNotifyUUID", "0048");
                RunUntil(() => slot.Heart == 72);

                // Status 2 (connect failed) marks the slot failed.
                _bridge.Send(new { MessageType = "DeviceConnect", ConnectStatus = 2, ScanDeviceModel = HeartBean() });
                RunUntil(() => slot.connectStatus == 2);
            }
            finally
            {
                CloseSearch(ctrl);
                End(b);
            }
        }

        [Fact]
        public void ScanList_AnAntDeviceAlreadyLinkedDoesNotHideTheRestOfTheBatch()
        {
            BLEBridge b = Game();
            DeviceUICtrl ctrl = null;
            try
            {
                b.bleDevs[(int)DeviceType.Power] = new DeviceStatus { UUID = "9999-1-11", Name = "pm", DeviceMode = DeviceMode.ANT };
                ctrl = OpenSearch(3);
                // What the ANT search reports (no stick here): the linked power meter, found before the BLE sensor.
                b.ScanDeviceDic["9999-1-11"] = new ScanDeviceBean { DeviceMode = DeviceMode.ANT, UUID = "9999-1-11",
                    DeviceAntBean = new DeviceANTBean { UUID = "9999-1-11", Name = "9999-1", DeviceTypeID = 11, SupportDeviceForANT = "3" } };
                _bridge.Send(new { MessageType = "ScanedDevice", ScanDeviceModel = HeartBean() });
                Assert.Equal(1, Listed(ctrl));
            }
            finally
            {
                CloseSearch(ctrl);
                End(b);
            }
        }

        [Fact]
        public void SensorData_HeartPowerCscAndFecAreDecodedIntoTheirSlots()
        {
            BLEBridge b = Game();
            try
            {
                DeviceStatus heart = Slot(b, DeviceType.Heart, HeartId);
                DeviceStatus trainer = Slot(b, DeviceType.Fec, TrainerId);
                DeviceStatus csc = Slot(b, DeviceType.Speed, "csc-1");
                DeviceStatus power = Slot(b, DeviceType.Power, "pm-1");

                Data(HeartId, "HeartNotifyUUID", "01A000");          // 16-bit heart rate
                // power 200 W with crank data (flags 0x20): 10 revolutions at 1024, then 12 at 3072 -> 60 rpm
                Data("pm-1", "PowerNotifyUUID", "2000C8000A000004");
                Data("pm-1", "PowerNotifyUUID", "2000D2000C00000C");
                // wheel + crank (flags 3): 3 wheel revolutions in 1024 ticks -> 3 rev/s, 1 crank rev in 512 -> 120 rpm
                Data("csc-1", "SpeedCadenceNotifyUUID", "030A000000000405000002");
                Data("csc-1", "SpeedCadenceNotifyUUID", "030D000000000806000004");
                Data("csc-1", "SpeedCadenceNotifyUUID", "0300");                    // too short: dropped
                // FE-C page 0x19: power 0x0FA = 250 W; page 0x10: 10000 mm/s
                Data(TrainerId, "FecNotifyUUID", "A4094E051900000000FA000000");
                Data(TrainerId, "FecNotifyUUID", "A5094E0519000000002301000000");  // not an ANT frame: dropped
                Data(TrainerId, "FecNotifyUUID", "A4094E05100000001027000000");

                RunUntil(() => trainer.WheelSpeed > 0, 8000);
                Assert.Equal(160, heart.Heart);
                Assert.Equal(210, power.Power);
                Assert.Equal(60, power.Cadence);
                Assert.Equal(3f, csc.Speed);
                Assert.Equal(120, csc.Cadence);
                Assert.Equal(250, trainer.Power);
                Assert.Equal(10f, trainer.WheelSpeed, 3);

                // The invalid power 4095 reads as 0; with a power service FE-C power is ignored.
                Data(TrainerId, "FecNotifyUUID", "A4094E051900000000FF0F0000");
                RunUntil(() => trainer.Power == 0);
                trainer.supportPower = true;
                Data(TrainerId, "FecNotifyUUID", "A4094E051900000000FA000000");
                Data(HeartId, "HeartNotifyUUID", "0048");
                RunUntil(() => heart.Heart == 72);
                Assert.Equal(0, trainer.Power);
            }
            finally { End(b); }
        }

        [Fact]
        public void TrainerCommands_ReachTheBridgeAsFecFramesWithTheirChecksumAndAsWahooCommands()
        {
            BLEBridge b = Game();
            try
            {
                string[] sent = Commands(
                    () => b.SendSlope(TrainerId, 5f),
                    () => b.SendWindResistance(TrainerId, 0.5f),
                    () => b.SendTargetPower(TrainerId, 200),
                    () => b.WahooSetSimMode(TrainerId),
                    () => b.WahooSetTargetPower(TrainerId, 250),
                    () => b.WahooSetGrade(TrainerId, 0.05f));
                Assert.Equal(new[]
                {
                    "A4094F0533FFFFFFFF145050C0 False",
                    "A4094F0532FFFFFFFFFFFF32E7 False",
                    "A4094F0531FFFFFFFFFF20030A False",
                    "43701728005802 True",
                    "42FA00 True",
                    "466686 True",
                }, sent);
            }
            finally { End(b); }
        }

        [Fact]
        public void BridgeQuits_TheGameClosesItsSideAndUnlinksTheDevices()
        {
            BLEBridge b = Game();
            try
            {
                Slot(b, DeviceType.Heart, HeartId);
                _bridge.Quit();
                // The receive loop sees the link end and cleans up; its close action unlinks on the main thread.
                RunUntil(() => !ANT.SocketManager.Instance.IsConnected() && b.bleDevs[(int)DeviceType.Heart] == null);
            }
            finally { End(b); }
        }

        private string[] Commands(params Action[] commands)
        {
            List<string> sent = new List<string>();
            foreach (Action command in commands)
            {
                int mark = _bridge.Mark();
                command();
                JObject m = _bridge.WaitFor("WriteCharaterictis", mark);
                Assert.Equal(TrainerId, (string)m["DeviceId"]);
                sent.Add((string)m["SendMessage"] + " " + (bool)m["SupportWahoo"]);
            }
            return sent.ToArray();
        }
    }
}
