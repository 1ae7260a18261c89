using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using GameServer;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Tests.Game
{
    /// <summary>The program as the README starts it: the server stand-in on a port of its own (through the HTTP proxy
    /// setting), a player folder of its own, the host's scenes from scene 0, driven by input lines. Each start is a
    /// new process: what the game keeps for a process (the status store, the loaded bundles, the intro seen, the
    /// MessagePack resolvers registered) is cleared first.</summary>
    internal sealed class GameRun : IDisposable
    {
        public readonly StringWriter Log = new StringWriter();
        public readonly StringWriter ServerLog = new StringWriter();
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));
        public readonly Server Server;
        readonly IWebProxy m_SavedProxy = HttpClient.DefaultProxy;

        public GameRun(bool keepReceived = false)
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", Dir);
            Server = new Server(Path.Combine(AppContext.BaseDirectory, "data"), 0, TextWriter.Synchronized(ServerLog),
                keepReceived ? Path.Combine(Dir, "received") : null);
            Server.Start();
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + Server.Port);
        }

        /// <summary>The game started, logged in, on the home's menu (device pairing left, the first bike chosen).</summary>
        public static GameRun AtHome()
        {
            GameRun run = new GameRun();
            run.Start();
            run.ToHomeMenu();
            return run;
        }

        /// <summary>A new process: scene 0 until the login window takes input.</summary>
        public void Start()
        {
            NewProcess();
            Player.Reset(true);
            Player.LogWriter = Log;
            GameHost.Program.RegisterScenes();
            SceneManager.LoadScene(0);
            Until(() => Player.ActiveGameObjects().Any(go => go.name == "loginBtn" && go.GetComponent<Button>().IsInteractable()), "the login window");
        }

        public void Login(string account = "rider@example.com")
        {
            Do("type emailInputField " + account);
            Do("type passwordInputField secret1");
            Do("click loginBtn");
        }

        public void ToHomeMenu()
        {
            LeavePairing();
            Until(() => Screen().Contains("[button] bike0Btn"), "the first-bike choice");
            Do("click bike0Btn");
            Frames(2);
            Do("click confirmBt");
            Until(() => Screen().Contains("[button] workOutBtn"), "the home's menu");
        }

        /// <summary>Logged in, device pairing left: the home, where the new account is to choose its first bike.</summary>
        public void LeavePairing()
        {
            Login();
            Until(() => SceneManager.GetActiveScene().name == "Index" && Screen().Contains("[button] nextBtn"), "device pairing");
            Do("click nextBtn");
        }

        public string Screen() { return ConsoleInput.Screen(); }

        /// <summary>The screen shows the object (by its name, with or without the index of a repeated name) with this text.</summary>
        public bool Shows(string name, string text)
        {
            return Regex.IsMatch(Screen(), "^\\[\\w+\\] " + Regex.Escape(name) + "( \\d+)?: " + Regex.Escape(text) + "$", RegexOptions.Multiline);
        }

        public void Do(string line) { Assert.Equal("", ConsoleInput.Execute(line)); }

        public void Until(Func<bool> done, string what, float dt = 1f / 60f) { RunUntil(done, what, Log, dt); }

        public static void Frames(int n, float dt = 1f / 60f)
        {
            for (int i = 0; i < n; i++)
            {
                Player.RunFrame(dt);
                System.Threading.Thread.Sleep(5);
            }
        }

        internal static void RunUntil(Func<bool> done, string what, StringWriter log, float dt = 1f / 60f)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.Elapsed > TimeSpan.FromSeconds(30)) throw new TimeoutException("waited for " + what + "\n" + log);
                Player.RunFrame(dt);
                System.Threading.Thread.Sleep(2);
            }
        }

        static void NewProcess()
        {
            typeof(ReduxStyleStatus.GameStatusManager).GetField("man", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ResourceLoader.bundle = ResourceLoader.equip = null;
            ResourceLoader.assetsLoaded = false;
            IntroUI.alreadyShowed = false;
            RouteChanger.route = null;
            // GameController.Awake registers the resolvers, which MessagePack allows once a process, before first use
            typeof(MessagePack.Resolvers.CompositeResolver).GetField("isFreezed", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        }

        public void Dispose()
        {
            HttpClient.DefaultProxy = m_SavedProxy;
            Player.Reset(true);
            Player.LogWriter = null;
            NewProcess();
            Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", null);
            Server.Dispose();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
