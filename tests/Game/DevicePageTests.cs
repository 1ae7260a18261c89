using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using GameServer;
using Newtonsoft.Json;
using Tests.Game.Device;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

namespace Tests.Game
{
    /// <summary>J21 pairing on the home's device page as the host builds it: logged in through the server stand-in, the
    /// page's search lists the trainer the bridge reports over the link once, and its row connects it.</summary>
    [Collection("Unity")]
    public class DevicePageTests
    {
        private const string TrainerId = "BluetoothLE#BluetoothLE00:1a:7d:da:71:13-d4:5e:12:34:56:79";

        [Fact]
        public void TheReportedTrainerIsListedOnce_ItsRowConnectsIt_AndItsPowerShows()
        {
            StringWriter log = new StringWriter();
            IWebProxy savedProxy = HttpClient.DefaultProxy;
            string dir = Path.Combine(Path.GetTempPath(), "devicepage-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", dir);
            try
            {
                using (Server server = new Server(Path.Combine(AppContext.BaseDirectory, "data"), 0, TextWriter.Null))
                {
                    server.Start();
                    HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + server.Port);
                    Player.Reset(true);
                    Player.LogWriter = log;
                    GameHost.Program.RegisterScenes();
                    SceneManager.LoadScene(0);
                    GameStartTests.RunUntil(() => ConsoleInput.Screen().Contains("[button] loginBtn\n"), "the login button", log);
                    ConsoleInput.Execute("type emailInputField rider@example.com");
                    ConsoleInput.Execute("type passwordInputField secret1");
                    ConsoleInput.Execute("click loginBtn");
                    // the home's status is applied (an account without a subscription has its devices unlinked then; the
                    // home page's copy of it ends by clearing firstShowInfoDress)
                    GameStartTests.RunUntil(() => !GameController.manager.firstShowInfoDress && ConsoleInput.Screen().Contains("[button] toggleBleBtn"), "the device page", log);

                    // Bluetooth on: the game listens and the bridge connects and reports the radio
                    using (BridgeEnd bridge = new BridgeEnd())
                    {
                        bridge.Send(new { MessageType = "BLEStatus", BLEStatus = true });
                        GameStartTests.RunUntil(() => ANT.BLEPlus.Instance.BLEStatus, "the Bluetooth status", log);
                        // a user's search comes after the device manager's restore, one second into the game (the ANT
                        // search holds the device lock while it waits on the main thread, where the restore takes it)
                        GameStartTests.RunUntil(() => UnityEngine.Time.time > 1.5f, "the device restore", log);
                        int mark = bridge.Mark();
                        Assert.Equal("", ConsoleInput.Execute("click DeviceTypeItem(Clone) 1"));
                        GameStartTests.RunUntil(() => bridge.Has("ScanStart", mark), "the scan", log);

                        // reported twice, and a heart strap the trainer search does not list
                        string trainer = JsonConvert.SerializeObject(new { UUID = TrainerId, Name = "Tacx Neo", Rssi = -50, SupportFec = true });
                        bridge.Send(new { MessageType = "ScanedDevice", ScanDeviceModel = trainer });
                        bridge.Send(new { MessageType = "ScanedDevice", ScanDeviceModel = trainer });
                        bridge.Send(new { MessageType = "ScanedDevice", ScanDeviceModel = JsonConvert.SerializeObject(new { UUID = "hrm", Name = "HRM-Pro", SupportHeart = true }) });
                        GameStartTests.RunUntil(() => ConsoleInput.Screen().Contains("DeviceNameText: Tacx Neo"), "the trainer's row", log);
                        for (int i = 0; i < 20; i++) Player.RunFrame(1f / 60f);
                        Assert.Single(Regex.Matches(ConsoleInput.Screen(), @"\[button\] ConnectBtn"));

                        mark = bridge.Mark();
                        Assert.Equal("", ConsoleInput.Execute("click ConnectBtn"));
                        Assert.Equal(TrainerId, (string)bridge.WaitFor("DeviceConnect", mark)["DeviceId"]);
                        bridge.Send(new { MessageType = "DeviceConnect", ConnectStatus = 1, ScanDeviceModel = trainer });
                        bridge.Send(new { MessageType = "Charaterictis", DeviceId = TrainerId, CharaterictisType = "FecNotifyUUID", CharaterictisTypeData = "A4094E051900000000FA000000" });
                        GameStartTests.RunUntil(() => Regex.IsMatch(ConsoleInput.Screen(), @"searchButtonText( \d+)?: Connected")
                            && Regex.IsMatch(ConsoleInput.Screen(), @"dataShowText( \d+)?: 250"), "the connected trainer's power", log);
                    }
                }
            }
            finally
            {
                HttpClient.DefaultProxy = savedProxy;
                Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", null);
                Player.Reset(true);
                Player.LogWriter = null;
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }
    }
}
