using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using GameServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Tests.Game
{
    /// <summary>The game's start: the host's scenes against the server stand-in, through the HTTP proxy setting;
    /// typing an account and password and clicking login reaches the home scene, whose requests are answered.</summary>
    [Collection("Unity")]
    public class GameStartTests
    {
        [Fact]
        public void LoginReachesTheHomeAndItsRequestsAreAnswered()
        {
            Player.Reset(true);
            StringWriter log = new StringWriter();
            Player.LogWriter = log;
            IWebProxy savedProxy = HttpClient.DefaultProxy;
            string dir = Path.Combine(Path.GetTempPath(), "gamestart-" + Guid.NewGuid().ToString("N"));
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

                    // the login window comes once the resources are in and the server list has come
                    RunUntil(() => { Button b = Active<Button>("loginBtn"); return b != null && b.IsInteractable(); }, "the login button to be enabled", log);
                    Assert.Equal("", ConsoleInput.Execute("type emailInputField rider@example.com"));
                    Assert.Equal("", ConsoleInput.Execute("type passwordInputField secret1"));
                    Assert.Equal("rider@example.com", Active<InputField>("emailInputField").text);
                    Assert.Equal("", ConsoleInput.Execute("click loginBtn"));

                    RunUntil(() => SceneManager.GetActiveScene().name == "Index" && server.Requests.Contains("GET /api/v2/boot/config 200")
                        && server.Requests.Contains("GET /api/v2/match/events 200"), "the home scene and its requests", log);
                    // the home's reply is applied: a new account (its free distance counts) without a subscription
                    RunUntil(() => GameController.manager.subscribeMan.isNewUser, "the home's reply", log);
                    string[] asked = server.Requests;
                    foreach (string r in new[] { "GET /api/v1/match/resource 200", "GET /api/v1/endpoints 200", "GET /api/v2/match/config/boot 200",
                        "POST /api/v2/match/login 200", "GET /api/v2/match/home 200", "GET /api/v2/boot/config 200" })
                        Assert.Contains(r, asked);
                    Assert.Equal("NewRider", GameController.manager.userInfo.nickname);
                    Assert.Equal("stand-in-token", GameController.manager.serverToken);
                    Assert.Equal(0, GameController.manager.subscribeMan.subscribeTime);
                    // on first entry the home opens on device pairing
                    string screen = ConsoleInput.Screen();
                    Assert.Contains("[button] nextBtn", screen);
                    Assert.DoesNotContain("loginBtn", screen);
                    // leaving pairing without devices shows the home page's menu
                    Assert.Equal("", ConsoleInput.Execute("click nextBtn"));
                    RunUntil(() => ConsoleInput.Screen().Contains("[button] workOutBtn"), "the home page's menu", log);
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

        static T Active<T>(string name) where T : Component
        {
            foreach (GameObject go in Player.ActiveGameObjects())
                if (go.name == name && go.GetComponent<T>() != null) return go.GetComponent<T>();
            return null;
        }

        internal static void RunUntil(Func<bool> done, string what, StringWriter log)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.Elapsed > TimeSpan.FromSeconds(30)) throw new TimeoutException("waited for " + what + "\n" + log);
                Player.RunFrame(1f / 60f);
                System.Threading.Thread.Sleep(5);
            }
        }
    }
}
