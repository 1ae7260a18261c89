using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

namespace Tests.Game.Ride
{
    /// <summary>J23/J24/J28/J29: a ride from the home, in the host's scenes against the server stand-in (through the
    /// HTTP proxy setting): the room answer loads scene 2, the HUD shows, and the stand-in account's missing
    /// subscription holds the speed at 0 behind SubscribeTimeWarning.</summary>
    [Collection("Unity")]
    public class RideTests : IDisposable
    {
        readonly StringWriter m_Log = new StringWriter();
        readonly IWebProxy m_SavedProxy = HttpClient.DefaultProxy;
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "ride-" + Guid.NewGuid().ToString("N"));
        readonly Server m_Server;

        public RideTests()
        {
            Directory.CreateDirectory(m_Dir);
            Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", m_Dir);
            m_Server = new Server(Path.Combine(AppContext.BaseDirectory, "data"), 0, TextWriter.Null);
            m_Server.Start();
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + m_Server.Port);
            Player.Reset(true);
            Player.LogWriter = m_Log;
            GameHost.Program.RegisterScenes();
            SceneManager.LoadScene(0);
            GameStartTests.RunUntil(() => Player.ActiveGameObjects().Any(go => go.name == "loginBtn" && go.GetComponent<UnityEngine.UI.Button>().IsInteractable()), "the login window", m_Log);
            Do("type emailInputField rider@example.com");
            Do("type passwordInputField secret1");
            Do("click loginBtn");
            GameStartTests.RunUntil(() => ConsoleInput.Screen().Contains("[button] nextBtn"), "the home", m_Log);
            Do("click nextBtn");
            // the home settles: the menu shows and the unfinished-ride check has run
            GameStartTests.RunUntil(() => ConsoleInput.Screen().Contains("[button] workOutBtn"), "the home page's menu", m_Log);
            Frames(30);
        }

        static void Frames(int n)
        {
            for (int i = 0; i < n; i++) { Player.RunFrame(1f / 60f); System.Threading.Thread.Sleep(2); }
        }

        public void Dispose()
        {
            string dump = Environment.GetEnvironmentVariable("RIDE_TEST_LOG");
            if (dump != null) File.WriteAllText(dump, m_Log + "\n=====SCREEN\n" + ConsoleInput.Screen());
            HttpClient.DefaultProxy = m_SavedProxy;
            Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", null);
            Player.Reset(true);
            Player.LogWriter = null;
            m_Server.Dispose();
            try { Directory.Delete(m_Dir, true); } catch (IOException) { }
        }

        static void Do(string line)
        {
            string said = ConsoleInput.Execute(line);
            if (said.Length > 0) throw new InvalidOperationException(line + ": " + said);
        }

        void EnterRoute(int lid)
        {
            GameController gc = GameController.manager;
            gc.exerInfo = new SelfExerInfo { lid = "r" + lid, name = "Route " + lid, distance = 3000f, lines = { lid }, directions = { true } };
            NetworkController.manager.SendEnterRoom(MatchType.RoadChallenge, 6, lid, true, 0, () =>
            {
                gc.predefined_lines = new[] { lid };
                SceneManager.LoadScene(2);
            });
            GameStartTests.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 2 && GameUIControl.instance != null, "the ride scene", m_Log);
        }

        [Fact]
        public void Ride_ShowsTheHud_BehindTheSubscriptionWarning()
        {
            EnterRoute(1);
            int seen = m_Log.ToString().Length;
            Frames(120);
            string screen = ConsoleInput.Screen();
            Assert.Contains("SubscribeTimeWarning", screen);
            Assert.False(GameController.manager.subscribeMan.canRiding);
            Assert.Equal(0f, BikeManager.manager.GetPlayer().Speed);
            Assert.DoesNotContain("\nException: ", m_Log.ToString().Substring(seen));
        }
    }
}
