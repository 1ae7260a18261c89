using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;

namespace Tests.Game.Menus
{
    /// <summary>One menu screen in a scene of its own, with the persistent controllers it finds alive (GameController
    /// and its alert canvas, as the scene file wires them; NetworkController kept inactive, so no ENet starts), run by
    /// frames as the player runs it.</summary>
    internal static class MenuScreen
    {
        public static T Load<T>(Action<T, GameController> before = null) where T : MonoBehaviour
        {
            Player.Reset();
            PlayerPrefs.DeleteKey("EnableBluetooth");
            GameController gc = new GameObject("GameController").AddComponent<GameController>();
            GameController.manager = gc;
            gc.userInfo = new sync_messages.UserInfo { id = 4242, nickname = "rider", gold = 100, equipmentDict = new Dictionary<string, sync_messages.UserEquipmentInfo>() };
            gc.settingInfo = new SystemSettingInfo();
            GameObject net = new GameObject("NetworkController");
            net.SetActive(false);
            NetworkController.manager = net.AddComponent<NetworkController>();
            NetworkInfo.server_time = -1;
            NetworkInfo.dummy_server_time = -1;
            T screen = null;
            Player.RegisterScene(60, "MenuScreenTest", () =>
            {
                // the alert canvas the screen's messages go to; its dialogs start hidden
                GameObject alerts = new GameObject("AlertCanvas");
                gc.warningAlert = Hidden<WarningAlert>(alerts);
                gc.loadingUI = Hidden<LoadingUI>(alerts);
                gc.infoConfirmAlert = Hidden<InfoConfirmAlert>(alerts);
                gc.posAlert = Hidden<PositionAlert>(alerts);
                screen = new GameObject(typeof(T).Name).AddComponent<T>();
                if (before != null) before(screen, gc);
            });
            SceneManager.LoadScene(60);
            Player.RunFrame(0.02f);
            Player.RunFrame(0.02f);
            return screen;
        }

        static A Hidden<A>(GameObject parent) where A : MonoBehaviour
        {
            GameObject go = new GameObject(typeof(A).Name);
            go.transform.SetParent(parent.transform, false);
            go.SetActive(false);
            return go.AddComponent<A>();
        }

        /// <summary>Runs frames until done() or 30 s of real time.</summary>
        public static bool RunUntil(Func<bool> done)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(30);
            while (!done() && DateTime.UtcNow < until)
            {
                Player.RunFrame(0.02f);
                System.Threading.Thread.Sleep(5);
            }
            return done();
        }

        /// <summary>Runs a few frames (for things that must not happen).</summary>
        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Player.RunFrame(0.02f);
                System.Threading.Thread.Sleep(5);
            }
        }

        /// <summary>Clicks or types as the player does (console lines on the active objects); fails on "no such object".</summary>
        public static void Do(string line)
        {
            string said = ConsoleInput.Execute(line);
            if (said.Length > 0) throw new InvalidOperationException(line + ": " + said);
        }
    }

    /// <summary>The game's server for one test, on 127.0.0.1 through the HTTP proxy setting (the game's hosts are fixed
    /// names). Records "METHOD path?query body" of every request and answers each path with
    /// its reply ("status body"; default 200 and an empty envelope).</summary>
    internal sealed class LocalServer : IDisposable
    {
        readonly HttpListener m_Listener = new HttpListener();
        readonly IWebProxy m_SavedProxy = HttpClient.DefaultProxy;
        readonly List<string> m_Seen = new List<string>();
        readonly Dictionary<string, KeyValuePair<int, string>> m_Replies = new Dictionary<string, KeyValuePair<int, string>>();

        public LocalServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_Listener.Prefixes.Add("http://*:" + port + "/");
            m_Listener.Start();
            m_Listener.BeginGetContext(Serve, null);
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        public void Reply(string path, int status, string body)
        {
            lock (m_Replies) m_Replies[path] = new KeyValuePair<int, string>(status, body);
        }

        public List<string> Seen { get { lock (m_Seen) return new List<string>(m_Seen); } }

        public bool Saw(string request) { return Seen.Contains(request); }

        void Serve(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try { ctx = m_Listener.EndGetContext(ar); } catch (Exception) { return; }
            m_Listener.BeginGetContext(Serve, null);
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string path = ctx.Request.Url.AbsolutePath;
            lock (m_Seen) m_Seen.Add((ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery + " " + body).Trim());
            KeyValuePair<int, string> reply;
            lock (m_Replies)
                if (!m_Replies.TryGetValue(path, out reply)) reply = new KeyValuePair<int, string>(200, "{\"code\":200,\"data\":{}}");
            byte[] bytes = Encoding.UTF8.GetBytes(reply.Value);
            ctx.Response.StatusCode = reply.Key;
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        public void Dispose()
        {
            HttpClient.DefaultProxy = m_SavedProxy;
            m_Listener.Close();
        }
    }
}
