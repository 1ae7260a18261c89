using System;
using System.Collections.Generic;
using LitJson;
using Tests.Game.Menus;
using Tests.Game.Ride;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Game.Subscription
{
    /// <summary>J14 (§6): the trainer-bundled activation check. SubscribeManager.CheckActive posts the trainer's
    /// identity to /api/v2/match/device/log (through the HTTP proxy setting, to a server on 127.0.0.1) and keeps the
    /// answer for ShouldActive.</summary>
    [Collection("Unity")]
    public class ActivationTests : IDisposable
    {
        const string DeviceLog = "/api/v2/match/device/log";
        readonly LocalServer m_Server = new LocalServer();

        List<string> Logged() { return m_Server.Seen.FindAll(s => s.StartsWith("POST " + DeviceLog)); }

        public ActivationTests()
        {
            m_Server.Reply(DeviceLog, 200, "{\"code\":200,\"data\":{\"type\":\"activate\",\"content\":\"Activate the bundled subscription?\"}}");
        }

        public void Dispose() { m_Server.Dispose(); }

        static GameController Subscribed()
        {
            GameController gc = RideSetup.Game();
            gc.subscribeMan = new SubscribeManager();
            gc.expShopMan = new ExperienceShopMode();
            gc.subscribeMan.subscribeTime = RideSetup.Now() / 1000 + 3600;
            // the scene's loading overlay
            gc.loadingUI = new GameObject("loadingUI").AddComponent<LoadingUI>();
            gc.loadingUI.showText = new GameObject("showText").AddComponent<Text>();
            return gc;
        }

        static DeviceStatus Trainer(int mpas, string serial)
        {
            return new DeviceStatus { MPASStatus = mpas, Name = "KICKR 1234", UUID = "ble-01", DeviceMode = DeviceMode.BLE, Model = 7, serial_number_string = serial };
        }

        // true once the server's answer was taken (the success callback SubscribeUI passes)
        static bool Check(GameController gc, DeviceStatus trainer)
        {
            bool answered = false, failed = false;
            gc.StartCoroutine(gc.subscribeMan.CheckActive(trainer, DeviceType.Fec, () => answered = true, () => failed = true));
            return MenuScreen.RunUntil(() => answered || failed) && answered;
        }

        [Fact]
        public void TrainerIdentityIsLoggedAndActivationOffered()
        {
            GameController gc = Subscribed();
            Assert.False(gc.subscribeMan.ShouldActive);
            Assert.True(Check(gc, Trainer(1, "1234")));

            string posted = Assert.Single(Logged());
            JsonData sent = JsonMapper.ToObject(posted.Substring(posted.IndexOf('{')));
            Assert.Equal(0, (int)sent["type"]);
            Assert.Equal("1", (string)sent["protocol"]);
            Assert.Equal(107, (int)sent["manufacturerID"]);
            // model padded to 3 digits, "0", then the serial
            Assert.Equal("00701234", (string)sent["SN"]);
            Assert.Equal("KICKR 1234", (string)sent["name"]);
            Assert.True(gc.subscribeMan.ShouldActive);
        }

        [Fact]
        public void OnlyBundledTrainersAreChecked()
        {
            GameController gc = Subscribed();
            m_Server.Reply(DeviceLog, 200, "{\"code\":200,\"data\":{\"type\":\"none\"}}");
            // MPASStatus other than 1: the check ends at once, nothing is shown or sent
            Assert.False(gc.subscribeMan.CheckActive(Trainer(0, "1234"), DeviceType.Fec, null).MoveNext());

            // no serial: no SN; an answer of another type offers no activation
            Assert.True(Check(gc, Trainer(1, " ")));
            Assert.DoesNotContain("\"SN\"", Assert.Single(Logged()));
            Assert.False(gc.subscribeMan.ShouldActive);
        }

        [Fact]
        public void WithoutSubscriptionTheTrainerIsUnlinked()
        {
            GameController gc = Subscribed();
            gc.subscribeMan.subscribeTime = RideSetup.Now() / 1000 - 60;
            DeviceStatus trainer = Trainer(1, "1234");
            trainer.refCount = 1;
            BLEBridge.manager.bleDevs[(int)DeviceType.Fec] = trainer;

            Assert.True(Check(gc, trainer));
            Assert.Null(BLEBridge.manager.bleDevs[(int)DeviceType.Fec]);
            // the identity is still logged, so activation can be offered
            Assert.Single(Logged());
            Assert.True(gc.subscribeMan.ShouldActive);
        }
    }
}
