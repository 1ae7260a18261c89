using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using GameServer;
using SYVOVIO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

namespace Tests.Game
{
    /// <summary>What a start keeps for the next one (the player's folder): the remembered account logs in with its stored
    /// password hash, and the language picked on the login window is the next start's language. Through the host's
    /// scenes against the server stand-in, two starts on one folder.</summary>
    [Collection("Unity")]
    public class StartAgainTests
    {
        [Fact]
        public void RememberedAccount_LogsInWithItsStoredPasswordHash()
        {
            TwoStarts((server, log, serverLog) =>
            {
                Assert.Equal("", ConsoleInput.Execute("type emailInputField rider@example.com"));
                Assert.Equal("", ConsoleInput.Execute("type passwordInputField secret1"));
                Assert.Equal("", ConsoleInput.Execute("click loginBtn"));
                GameStartTests.RunUntil(() => SceneManager.GetActiveScene().name == "Index", "the home", log);
            }, (server, log, serverLog) =>
            {
                // the account is remembered: its name and as many stars as its password had
                GameStartTests.RunUntil(() => ConsoleInput.Screen().Contains("[input] emailInputField: \"rider@example.com\""), "the remembered account", log);
                Assert.Contains("[input] passwordInputField: \"*******\"", ConsoleInput.Screen());
                Assert.Equal("", ConsoleInput.Execute("click loginBtn"));
                GameStartTests.RunUntil(() => SceneManager.GetActiveScene().name == "Index", "the home", log);
                string[] logins = serverLog.ToString().Split('\n').Where(l => l.StartsWith("POST http://") && l.Contains("/api/v2/match/login 200")).ToArray();
                Assert.Equal(2, logins.Length);
                string hash = "\"password\":\"e52d98c459819a11775936d8dfbb7929\"";   // MD5 of secret1
                Assert.Contains(hash, logins[0]);
                Assert.Contains(hash, logins[1]);
            });
        }

        [Fact]
        public void LanguagePickedOnTheLoginWindow_IsTheNextStartsLanguage()
        {
            TwoStarts((server, log, serverLog) =>
            {
                Assert.Equal("", ConsoleInput.Execute("click languageBtn"));
                Player.RunFrame(1f / 60f);
                Assert.Equal("", ConsoleInput.Execute("click LngItem(Clone) 2"));
                GameStartTests.RunUntil(() => I18N.manager.currentLang == "zh-tw", "the language", log);
                Assert.Equal("zh-tw", SystemSettingInfo.ParseSystemInfo().language);
            }, (server, log, serverLog) =>
            {
                Assert.Equal("zh-tw", I18N.manager.currentLang);
                GameStartTests.RunUntil(() => ConsoleInput.Screen().Contains("[text] loginLngText: 繁體中文"), "the login window's language", log);
            });
        }

        // Starts the game twice on one player folder; before the second start the language in memory is set apart
        // from the saved one, as a new process has it.
        static void TwoStarts(Action<Server, StringWriter, StringWriter> first, Action<Server, StringWriter, StringWriter> second)
        {
            StringWriter log = new StringWriter(), serverLog = new StringWriter();
            IWebProxy savedProxy = HttpClient.DefaultProxy;
            string savedLang = I18N.manager.currentLang;
            string dir = Path.Combine(Path.GetTempPath(), "startagain-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", dir);
            try
            {
                using (Server server = new Server(Path.Combine(AppContext.BaseDirectory, "data"), 0, TextWriter.Synchronized(serverLog)))
                {
                    server.Start();
                    HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + server.Port);
                    Start(log);
                    first(server, log, serverLog);
                    I18N.manager.currentLang = "zh-cn";
                    Start(log);
                    second(server, log, serverLog);
                }
            }
            finally
            {
                HttpClient.DefaultProxy = savedProxy;
                ResourceLoader.bundle = null;
                ResourceLoader.equip = null;
                IntroUI.alreadyShowed = false;
                Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", null);
                Player.Reset(true);
                Player.LogWriter = null;
                I18N.manager.ChangeLang(savedLang);
                try { Directory.Delete(dir, true); } catch (IOException) { }
            }
        }

        // One start: scene 0 until the login window takes input.
        static void Start(StringWriter log)
        {
            ResourceLoader.bundle = null;
            ResourceLoader.equip = null;
            IntroUI.alreadyShowed = false;
            Player.Reset(true);
            Player.LogWriter = log;
            // a new process makes its status tree afresh (the saved accounts' path among it)
            typeof(ReduxStyleStatus.GameStatusManager).GetField("man", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            GameHost.Program.RegisterScenes();
            SceneManager.LoadScene(0);
            Player.RunFrame(1f / 60f);
            LoginWindowComponent window = UnityEngine.Object.FindObjectOfType<BeforeLoginCheck>().loginWindow.GetComponent<LoginWindowComponent>();
            GameStartTests.RunUntil(() => window.gameObject.activeInHierarchy && window.GetComponent<CanvasGroup>().interactable
                && window.loginBtn.IsInteractable(), "the login window", log);
        }
    }
}
