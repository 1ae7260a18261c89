using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace Tests.Game.Ride
{
    /// <summary>The managers a ride screen finds alive when it starts (scene 0 keeps them): GameController with a
    /// logged-in user, NetworkController on its offline clock, BLEBridge. Each test gets fresh ones.</summary>
    internal static class RideSetup
    {
        public static GameController Game()
        {
            UnityStandIn.Player.Reset();
            GameController gc = new GameObject("GameController").AddComponent<GameController>();
            GameController.manager = gc;
            gc.userInfo = new sync_messages.UserInfo { id = 4242, nickname = "rider", weight = 70f, ability = "normal" };
            // GameController runs (its coroutines carry the requests); the link and device managers stay inactive, so
            // frames start no ENet, USB-check thread or bridge listener
            PlayerPrefs.DeleteKey("EnableBluetooth");
            NetworkController.manager = Inactive("NetworkController").AddComponent<NetworkController>();
            BLEBridge.manager = Inactive("BLEBridge").AddComponent<BLEBridge>();
            // no ENet time sync yet: server time is the offline clock (local UTC ms)
            NetworkInfo.server_time = -1;
            NetworkInfo.dummy_server_time = -1;
            return gc;
        }

        static GameObject Inactive(string name)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        /// <summary>Server time in ms, as the game reads it.</summary>
        public static long Now()
        {
            return NetworkController.manager.GetServerTime(Time.fixedTime);
        }

        /// <summary>Runs frames until done() or 10 s of real time.</summary>
        public static bool RunUntil(Func<bool> done)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(10);
            while (!done() && DateTime.UtcNow < until)
            {
                UnityStandIn.Player.RunFrame(0.02f);
                System.Threading.Thread.Sleep(5);
            }
            return done();
        }
    }

    /// <summary>The game's server for one test: on 127.0.0.1, reached through the HTTP proxy setting (the game's
    /// hosts are fixed names). Records "METHOD path body" of the requests to Path and answers them with Reply.</summary>
    internal sealed class LocalServer : IDisposable
    {
        readonly HttpListener m_Listener = new HttpListener();
        readonly IWebProxy m_SavedProxy = HttpClient.DefaultProxy;
        readonly string m_Path;
        readonly List<string> m_Seen = new List<string>();
        public volatile string Reply = "{\"code\":200,\"data\":{}}";

        public LocalServer(string path)
        {
            m_Path = path;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_Listener.Prefixes.Add("http://*:" + port + "/");
            m_Listener.Start();
            m_Listener.BeginGetContext(Serve, null);
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        public List<string> Seen { get { lock (m_Seen) return new List<string>(m_Seen); } }

        void Serve(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try { ctx = m_Listener.EndGetContext(ar); } catch (Exception) { return; }
            m_Listener.BeginGetContext(Serve, null);
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            if (ctx.Request.Url.AbsolutePath == m_Path)
                lock (m_Seen) m_Seen.Add(ctx.Request.HttpMethod + " " + m_Path + " " + body);
            byte[] reply = Encoding.UTF8.GetBytes(Reply);
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(reply, 0, reply.Length);
            ctx.Response.Close();
        }

        public void Dispose()
        {
            HttpClient.DefaultProxy = m_SavedProxy;
            m_Listener.Close();
        }
    }
}
