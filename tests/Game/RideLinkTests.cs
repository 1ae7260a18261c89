using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using LiteNetLib;
using Newtonsoft.Json.Linq;
using sync_messages;
using torlarex;
using UnityEngine;
using Xunit;

namespace Tests.Game.RideLink
{
    /// <summary>
    /// J7: the ENet ride link (EnetClientThread over the ENet stand-in) against a LiteNetLib ride server on
    /// 127.0.0.1, with NetworkController's handlers registered as its Start does.
    /// </summary>
    [Collection("Unity")]
    public class RideLinkTests
    {
        /// <summary>The ride server: answers the auth message and time-sync requests with its own clock
        /// (local clock + Offset), and records every frame it gets.</summary>
        sealed class RideServer : IDisposable
        {
            public long Offset = 10000000;
            public readonly List<KeyValuePair<int, string>> Frames = new List<KeyValuePair<int, string>>();
            public readonly List<byte[]> Raw = new List<byte[]>();
            public NetPeer Peer;
            readonly LiteNetLib.NetManager manager;

            public RideServer()
            {
                EventBasedNetListener listener = new EventBasedNetListener();
                listener.ConnectionRequestEvent += request => request.Accept();
                listener.PeerConnectedEvent += peer => Peer = peer;
                listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
                {
                    byte[] d = reader.GetRemainingBytes();
                    reader.Recycle();
                    int msgno = d[2] << 8 | d[3];
                    string body = Encoding.UTF8.GetString(d, 4, d.Length - 4);
                    lock (Frames) { Frames.Add(new KeyValuePair<int, string>(msgno, body)); Raw.Add(d); }
                    if (msgno == 4103)
                        Send(Frame(4103, "{\"statusCode\":200}"));
                    else if (msgno == 1001)
                    {
                        JObject req = JObject.Parse(body);
                        long local = (long)req["localTime"];
                        Send(Frame(1001, "{\"serverTime\":" + (NetManager.GetTime() + Offset) + ",\"localTime\":" + local
                            + ",\"duringCab\":" + ((bool)req["duringCab"] ? "true" : "false") + "}"));
                    }
                };
                manager = new LiteNetLib.NetManager(listener);
                manager.UnsyncedEvents = true;
                manager.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, 0);
            }

            public int Port { get { return manager.LocalPort; } }

            public void Send(byte[] data) { Peer.Send(data, 0, DeliveryMethod.ReliableOrdered); }

            public int Count(int msgno)
            {
                lock (Frames) return Frames.FindAll(f => f.Key == msgno).Count;
            }

            public void Dispose() { manager.Stop(); }
        }

        static byte[] Frame(int msgno, string body)
        {
            byte[] b = Encoding.UTF8.GetBytes(body);
            byte[] d = new byte[4 + b.Length];
            d[0] = (byte)((b.Length + 2) >> 8); d[1] = (byte)(b.Length + 2);
            d[2] = (byte)(msgno >> 8); d[3] = (byte)msgno;
            b.CopyTo(d, 4);
            return d;
        }

        static void RunUntil(Func<bool> done, float dt = 0.02f, int timeoutMs = 8000)
        {
            DateTime until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < until, "timed out");
                UnityStandIn.Player.RunFrame(dt);
                Thread.Sleep(5);
            }
        }

        static NetworkController StartController()
        {
            UnityStandIn.Player.Reset();
            NetworkInfo.server_time = -1;
            NetworkInfo.dummy_server_time = -1;
            NetworkController nc = new GameObject("NetworkController").AddComponent<NetworkController>();
            UnityStandIn.Player.RunFrame(0.02f);
            Assert.Same(nc, NetworkController.manager);
            return nc;
        }

        [Fact]
        public void Job_HandshakeSyncsTheServerClock_ThenFramesBroadcastsHeartbeatsRecalibrationAndDisconnect()
        {
            NetworkController nc = StartController();
            using (RideServer server = new RideServer())
            {
                try
                {
                    // The auth message as NetworkController's reconnect tracker builds it.
                    nc.enetClient.Config("127.0.0.1", server.Port);
                    nc.enetClient.Connect(new Protocol { msgno = (int)Message.Type.MSG_AUTH_REQUEST,
                        stream = new MemoryStream(Encoding.UTF8.GetBytes("{\"token\":\"T0K\"}")) });
                    RunUntil(() => nc.status == ConnectionStatus.TimeSynced);

                    Assert.Equal("{\"token\":\"T0K\"}", server.Frames[0].Value);
                    Assert.Equal(10, server.Count(1001));
                    Assert.True(nc.isConnected);
                    Assert.InRange(NetworkInfo.server_time - NetworkInfo.local_time, server.Offset - 50, server.Offset + 50);
                    Assert.InRange(nc.GetServerTime(Time.fixedTime) - NetManager.GetTime(), server.Offset - 1000, server.Offset + 1000);

                    // Broadcasts and plain frames reach the handlers in order; a broadcast with one bad entry and
                    // a frame whose length disagrees with the packet are dropped whole; a heartbeat is answered.
                    List<string> a = new List<string>(), b = new List<string>();
                    MessageDispatcher.Instance.SetDispatcher(0x0201, (n, s) => a.Add(Encoding.UTF8.GetString(s.ToArray())));
                    MessageDispatcher.Instance.SetDispatcher(0x0202, (n, s) => b.Add(Encoding.UTF8.GetString(s.ToArray())));
                    server.Send(new byte[] { 0xFF, 0xFF, 5, 0x02, 0x01, (byte)'a', (byte)'b', (byte)'c', 4, 0x02, 0x02, (byte)'x', (byte)'y' });
                    server.Send(new byte[] { 0xFF, 0xFF, 3, 0x02, 0x01, (byte)'q', 2, 0x02, 0x02 });
                    server.Send(new byte[] { 0x00, 0x09, 0x02, 0x01, (byte)'z' });
                    server.Send(Frame(1, "{}"));
                    server.Send(Frame(0x0201, "ok"));
                    RunUntil(() => a.Count == 2);
                    Assert.Equal(new[] { "abc", "ok" }, a);
                    Assert.Equal(new[] { "xy" }, b);
                    RunUntil(() => server.Count(1) == 1);
                    lock (server.Frames)
                        Assert.Equal(new byte[] { 0x00, 0x04, 0x00, 0x01, 0x7B, 0x7D }, server.Raw.Find(r => r[3] == 1));

                    // Every 600 s the controller calibrates again: 10 requests, only the last one reaches the
                    // handler, with the best of the round trips.
                    server.Offset += 5000;
                    for (int i = 0; i < 1810; i++) UnityStandIn.Player.RunFrame(1f / 3f);
                    RunUntil(() => server.Count(1001) == 20, 0.2f);
                    lock (server.Frames)
                        Assert.Equal(9, server.Frames.FindAll(f => f.Key == 1001 && f.Value.Contains("\"duringCab\":true")).Count);
                    RunUntil(() => NetworkInfo.server_time - NetworkInfo.local_time > server.Offset - 100);
                    Assert.InRange(NetworkInfo.server_time - NetworkInfo.local_time, server.Offset - 50, server.Offset + 50);

                    // The server drops the link: message 0 reaches the controller.
                    server.Peer.Disconnect();
                    RunUntil(() => !nc.isConnected);
                }
                finally
                {
                    nc.DisConnect();
                }
            }
        }

        [Fact]
        public void HandShaker_LoginRefusedFails_AndTimeSyncKeepsTheFastestRoundTrip()
        {
            EnetClientThread.HandShaker refused = new EnetClientThread.HandShaker(new EnetClientThread());
            Protocol reply = new Protocol { msgno = 4103, stream = new MemoryStream(Encoding.UTF8.GetBytes("{\"statusCode\":403}")) };
            reply.stream.Position = 5;
            refused.HandleProtocol(new Protocol { msgno = 1001, stream = new MemoryStream(Encoding.UTF8.GetBytes("{}")) });
            Assert.Equal(EnetClientThread.HandShaker.Status.UnStart, refused.status);
            refused.HandleProtocol(reply);
            Assert.Equal(EnetClientThread.HandShaker.Status.Failed, refused.status);
            Assert.Same(reply, refused.responseProtocol);
            Assert.Equal(0, reply.stream.Position);

            EnetClientThread.HandShaker hs = new EnetClientThread.HandShaker(new EnetClientThread());
            hs.status = EnetClientThread.HandShaker.Status.Login;
            hs.syncTimes = 3;
            NetworkInfo.delay = 9999f;
            long now = NetManager.GetTime();
            foreach (long[] r in new[] { new[] { 400L, 5000L }, new[] { 100L, 7000L }, new[] { 300L, 9000L } })
            {
                string json = "{\"serverTime\":" + r[1] + ",\"localTime\":" + (now - r[0]) + "}";
                hs.HandleProtocol(new Protocol { msgno = 1001, stream = new MemoryStream(Encoding.UTF8.GetBytes(json)) });
            }
            Assert.Equal(EnetClientThread.HandShaker.Status.Success, hs.status);
            SyncTimeMsg best = JsonUtility.FromJson<SyncTimeMsg>(Encoding.UTF8.GetString(hs.timeSyncProtocol.stream.ToArray()));
            Assert.InRange(best.__delay, 100f, 150f);
            Assert.InRange(best.__serverTime, 7050L, 7075L);
            Assert.InRange(best.__localTime - now, 0L, 50L);
        }

        [Fact]
        public void GetServerTime_WithoutASyncRunsADummyClockOnTheFrameTime()
        {
            NetworkController nc = StartController();
            long t0 = nc.GetServerTime(2.5f);
            Assert.InRange(t0 - 2500 - NetManager.GetTime(), -50L, 1L);
            Assert.Equal(t0 + 1000, nc.GetServerTime(3.5f));
        }
    }
}
