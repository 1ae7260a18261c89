using System;
using System.IO;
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
    /// <summary>The old settings menu at login, through the host's scene 0 and input lines: the settings button opens
    /// it, a tab switches, a difficulty is picked and the menu closes; the difficulty is kept where LoginSetting
    /// writes it (GameController.envData).</summary>
    [Collection("Unity")]
    public class LoginSettingsMenuTests
    {
        [Fact]
        public void TheLoginSettingsMenuKeepsTheDifficultyPickedInIt()
        {
            StringWriter log = new StringWriter();
            IWebProxy savedProxy = HttpClient.DefaultProxy;
            string dir = Path.Combine(Path.GetTempPath(), "loginsettings-" + Guid.NewGuid().ToString("N"));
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
                    GameStartTests.RunUntil(() => { Button b = Active<Button>("settingBtn"); return b != null && b.IsInteractable(); }, "the login window", log);

                    Assert.Equal("", ConsoleInput.Execute("click settingBtn"));
                    // outside a ride the menu opens on its second page, LoginSetting, which has no save button
                    GameStartTests.RunUntil(() => ConsoleInput.Screen().Contains("[text] curState0: "), "the settings menu", log);
                    Assert.DoesNotContain("[button] saveConfigBtn", ConsoleInput.Screen());
                    Assert.Equal("", ConsoleInput.Execute("click Hard"));
                    GameStartTests.RunUntil(() => ConsoleInput.Screen().Contains("[text] curState6: Hard"), "the difficulty shown", log);

                    Assert.Equal("", ConsoleInput.Execute("click environmentTab"));
                    GameStartTests.RunUntil(() => ConsoleInput.Screen().Contains("[button] saveConfigBtn"), "the environment page", log);
                    Assert.DoesNotContain("curState6", ConsoleInput.Screen());
                    Assert.Equal("", ConsoleInput.Execute("click settingTab"));
                    Assert.Equal("", ConsoleInput.Execute("click escButton"));
                    GameStartTests.RunUntil(() => !ConsoleInput.Screen().Contains("environmentTab"), "the menu to close", log);
                    Assert.Contains("[button] loginBtn", ConsoleInput.Screen());
                    Assert.Equal(2, GameController.manager.envData.currentLevel);
                }
            }
            finally
            {
                HttpClient.DefaultProxy = savedProxy;
                Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", null);
                Player.Reset(true);
                Player.LogWriter = null;
                // the loaded resource bundles are kept in statics; the next start loads them again
                ResourceLoader.bundle = null;
                ResourceLoader.equip = null;
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        static T Active<T>(string name) where T : Component
        {
            foreach (GameObject go in Player.ActiveGameObjects())
                if (go.name == name && go.GetComponent<T>() != null) return go.GetComponent<T>();
            return null;
        }
    }
}
