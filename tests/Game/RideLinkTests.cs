using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using sync_messages;
using torlarex;
using UnityEngine;
using Xunit;

namespace Tests.Game.RideLink
{
    /// <summary>
    /// J7: the ENet ride link (EnetClientThread over the ENet stand-in) against the ride server stand-in
    /// (stubs/GameServer/RideServer.cs) on 127.0.0.1, with NetworkController's handlers registered as its Start does.
    /// </summary>
    [Collection("Unity")]
    public class RideLinkTests
    {
        static string DataDir { get { return Path.Combine(AppContext.BaseDirectory, "data"); } }

        static void RunUntil(Func<bool> done, float dt = 0.02f, int timeoutMs = 8000)
        {
            DateTime until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!done())
            {
                // A timeout fails the test with an assert instead of returning false, so callers
                // never check a result.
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
            // The single frame runs NetworkController's Start, which the next assert relies on to
            // have set NetworkController.manager.
            UnityStandIn.Player.RunFrame(0.02f);
            Assert.Same(nc, NetworkController.manager);
            return nc;
        }

        static void Connect(NetworkController nc, int port, string token)
        {
            // The auth message as NetworkController's reconnect tracker builds it.
            nc.enetClient.Config("127.0.0.1", port);
            nc.enetClient.Connect(new Protocol { msgno = (int)Message.Type.MSG_AUTH_REQUEST,
                stream = new MemoryStream(Encoding.UTF8.GetBytes("{\"token\":\"" + token + "\"}")) });
            // Both conditions are awaited, since the status alone does not show whether the link
            // is still up.
            RunUntil(() => nc.status == ConnectionStatus.TimeSynced && nc.isConnected);
        }

        [Fact]
        public void Job_HandshakeSyncsTheGameClockToTheRideServer_WhichRecalibratesAndFollowsAClockSetOnItsConsole()
        {
            NetworkController nc = StartController();
            StringWriter log = new StringWriter();
            UnityStandIn.Player.LogWriter = log;
            using (GameServer.RideServer server = new GameServer.RideServer(DataDir, 0, TextWriter.Null))
            {
                try
                {
                    // Before any rider: the clock is set ten minutes before an event's start (no link to drop).
                    long start = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 86400;
                    server.Command("hold " + start);
                    Connect(nc, server.Port, "stand-in-token");
                    Assert.Contains("[ENET]: Finish HandShake", log.ToString());
                    // The offset the client measured, server time minus local time, must match the
                    // server's own offset within 50 ms.
                    Assert.InRange(NetworkInfo.server_time - NetworkInfo.local_time - (server.Now - NetManager.GetTime()), -50, 50);
                    // The hold put the clock at start minus 600000 ms, ten minutes earlier; the
                    // read may run up to 2 s past that for the time spent connecting.
                    Assert.InRange(nc.GetServerTime(Time.fixedTime) - (start * 1000 - 600000), 0, 2000);

                    // Every 600 s the controller calibrates again: 10 requests, the last reaches the handler.
                    int synced = Regex.Matches(log.ToString(), "TIME SYNCED\\b(?! RUNING)").Count;
                    // 1810 frames of 1/3 s come to about 603 s of game time, just past the 600 s
                    // recalibration interval. The regex counts only lines not followed by "
                    // RUNING", and exactly one new line is awaited with 0.2 s frames.
                    for (int i = 0; i < 1810; i++) UnityStandIn.Player.RunFrame(1f / 3f);
                    RunUntil(() => Regex.Matches(log.ToString(), "TIME SYNCED\\b(?! RUNING)").Count == synced + 1, 0.2f);

                    // "release": the clock reads the start and the links drop (message 0 reaches the controller);
                    // connected again, the game's clock reads the start.
                    Assert.StartsWith("ride clock", server.Command("release"));
                    RunUntil(() => !nc.isConnected);
                    Connect(nc, server.Port, "stand-in-token");
                    Assert.InRange(nc.GetServerTime(Time.fixedTime) - start * 1000, 0, 2000);
                }
                finally
                {
                    UnityStandIn.Player.LogWriter = null;
                    nc.DisConnect();
                }
            }
        }

        [Fact]
        public void HandShaker_LoginRefusedFails_AndTimeSyncKeepsTheFastestRoundTrip()
        {
            EnetClientThread.HandShaker refused = new EnetClientThread.HandShaker(new EnetClientThread());
            Protocol reply = new Protocol { msgno = 4103, stream = new MemoryStream(Encoding.UTF8.GetBytes("{\"statusCode\":403}")) };
            // The reply's stream is left at 5 so that the later assert shows the handshaker
            // rewinds it to 0 when it keeps the reply.
            reply.stream.Position = 5;
            // A time-sync reply before any login is ignored, and the status stays UnStart.
            refused.HandleProtocol(new Protocol { msgno = 1001, stream = new MemoryStream(Encoding.UTF8.GetBytes("{}")) });
            Assert.Equal(EnetClientThread.HandShaker.Status.UnStart, refused.status);
            refused.HandleProtocol(reply);
            Assert.Equal(EnetClientThread.HandShaker.Status.Failed, refused.status);
            Assert.Same(reply, refused.responseProtocol);
            Assert.Equal(0, reply.stream.Position);

            EnetClientThread.HandShaker hs = new EnetClientThread.HandShaker(new EnetClientThread());
            // The status is forced past login, and three sync rounds are set so the third reply
            // completes the handshake.
            hs.status = EnetClientThread.HandShaker.Status.Login;
            hs.syncTimes = 3;
            NetworkInfo.delay = 9999f;
            long now = NetManager.GetTime();
            foreach (long[] r in new[] { new[] { 400L, 5000L }, new[] { 100L, 7000L }, new[] { 300L, 9000L } })
            {
                // Each localTime is now minus r[0], giving round trips of about 400, 100 and 300
                // ms. The 100 ms round with serverTime 7000 is the one kept, and 7050 to 7075 is
                // 7000 plus half of a 100 to 150 ms delay.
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
        public void RidingState_RoadInfoSetAgain_ReplacesTheOld()
        {
            // as a rider's post-turn state is set at the turn's start and again at its end
            Lanvevia.proto.MsgRidingState state = new Lanvevia.proto.MsgRidingState();
            state.SetRoadInfo(3, false, 2, true);
            // The second call replaces both the current and the next road, rather than adding to
            // them.
            state.SetRoadInfo(5, true, 4, false);
            Assert.Equal(new KeyValuePair<uint, bool>(5, true), state.GetCurRoadInfo());
            Assert.Equal(new KeyValuePair<uint, bool>(4, false), state.GetNextRoadInfo());
        }

        [Fact]
        public void GetServerTime_WithoutASyncRunsADummyClockOnTheFrameTime()
        {
            NetworkController nc = StartController();
            // With no sync, the result is the wall clock plus the frame time (2.5 s gives about
            // now + 2500). One more second of frame time adds exactly 1000.
            long t0 = nc.GetServerTime(2.5f);
            Assert.InRange(t0 - 2500 - NetManager.GetTime(), -50L, 1L);
            Assert.Equal(t0 + 1000, nc.GetServerTime(3.5f));
        }
    }
}
