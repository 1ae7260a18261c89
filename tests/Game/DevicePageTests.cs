using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Tests.Game.Device;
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
            using (GameRun game = new GameRun())
            {
                game.Start();
                game.Login();
                // the home's status is applied (an account without a subscription has its devices unlinked then; the
                // home page's copy of it ends by clearing firstShowInfoDress)
                game.Until(() => !GameController.manager.firstShowInfoDress && game.Screen().Contains("[button] toggleBleBtn"), "the device page");

                // Bluetooth on: the game listens and the bridge connects and reports the radio
                using (BridgeEnd bridge = new BridgeEnd())
                {
                    bridge.Send(new { MessageType = "BLEStatus", BLEStatus = true });
                    game.Until(() => ANT.BLEPlus.Instance.BLEStatus, "the Bluetooth status");
                    // a user's search comes after the device manager's restore, one second into the game (the ANT
                    // search holds the device lock while it waits on the main thread, where the restore takes it)
                    game.Until(() => UnityEngine.Time.time > 1.5f, "the device restore");
                    int mark = bridge.Mark();
                    game.Do("click DeviceTypeItem(Clone) 1");
                    game.Until(() => bridge.Has("ScanStart", mark), "the scan");

                    // reported twice, and a heart strap the trainer search does not list
                    string trainer = JsonConvert.SerializeObject(new { UUID = TrainerId, Name = "Tacx Neo", Rssi = -50, SupportFec = true });
                    bridge.Send(new { MessageType = "ScanedDevice", ScanDeviceModel = trainer });
                    bridge.Send(new { MessageType = "ScanedDevice", ScanDeviceModel = trainer });
                    bridge.Send(new { MessageType = "ScanedDevice", ScanDeviceModel = JsonConvert.SerializeObject(new { UUID = "hrm", Name = "HRM-Pro", SupportHeart = true }) });
                    game.Until(() => game.Screen().Contains("DeviceNameText: Tacx Neo"), "the trainer's row");
                    GameRun.Frames(20);
                    Assert.Single(Regex.Matches(game.Screen(), @"\[button\] ConnectBtn"));

                    mark = bridge.Mark();
                    game.Do("click ConnectBtn");
                    Assert.Equal(TrainerId, (string)bridge.WaitFor("DeviceConnect", mark)["DeviceId"]);
                    bridge.Send(new { MessageType = "DeviceConnect", ConnectStatus = 1, ScanDeviceModel = trainer });
                    bridge.Send(new { MessageType = "Charaterictis", DeviceId = TrainerId, CharaterictisType = "FecNotifyUUID", CharaterictisTypeData = "A4094E051900000000FA000000" });
                    game.Until(() => Regex.IsMatch(game.Screen(), @"searchButtonText( \d+)?: Connected")
                        && Regex.IsMatch(game.Screen(), @"dataShowText( \d+)?: 250"), "the connected trainer's power");

                    // Next, as after an earlier Next of this process (the flag is static): the one power source is
                    // saved as the default with the devices, and the page is left without the source choice
                    DeviceUICtrl.forceShowPowerSelect = true;
                    game.Do("click nextBtn");
                    game.Until(() => !game.Screen().Contains("[button] toggleBleBtn"), "the device page left");
                    Assert.Contains(TrainerId, System.IO.File.ReadAllText(System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "device2.dog")));
                    Assert.Equal(0, UnityEngine.PlayerPrefs.GetInt("DefaultPowerDevice", -1));
                    Assert.False(DeviceUICtrl.instance.defaultPanel.activeSelf);
                }
            }
        }
    }
}
