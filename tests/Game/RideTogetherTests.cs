using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GameServer;
using Lanvevia.proto;
using LiteNetLib;
using ProtoBuf;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

namespace Tests.Game.RideLink
{
    /// <summary>The ride link in a ride from the home, against the server stand-in and the ride server stand-in (on
    /// ports of their own): a second rider on the same route is seen, and an event's riders are held and released by
    /// the ride server's clock (its console's hold and release lines).</summary>
    [Collection("Unity")]
    public class RideTogetherTests : IDisposable
    {
        readonly RideServer m_Ride = new RideServer(Path.Combine(AppContext.BaseDirectory, "data"), 0, TextWriter.Null);
        readonly GameRun m_Game = GameRun.AtHome();

        public RideTogetherTests()
        {
            // the node the login chose (endpoints.json) is this test's ride server
            NetworkController.manager.enetClient.Config("127.0.0.1", m_Ride.Port);
        }

        public void Dispose()
        {
            m_Game.Dispose();
            m_Ride.Dispose();
        }

        /// <summary>A second game's side of the link, as its EnetClientThread frames it: it logs in with the second
        /// account's token and rides beside the first rider (its riding state copied, under its own id, 20 m on).</summary>
        sealed class SecondRider : IDisposable
        {
            public readonly List<KeyValuePair<int, byte[]>> Received = new List<KeyValuePair<int, byte[]>>();
            readonly LiteNetLib.NetManager m_Client;

            public SecondRider(int port)
            {
                EventBasedNetListener listener = new EventBasedNetListener();
                listener.PeerConnectedEvent += peer => Send(peer, 4103, Encoding.UTF8.GetBytes("{\"token\":\"stand-in-token-2\"}"));
                listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
                {
                    byte[] d = reader.GetRemainingBytes();
                    reader.Recycle();
                    int msgno = d[2] << 8 | d[3];
                    byte[] body = d.Skip(4).ToArray();
                    lock (Received) Received.Add(new KeyValuePair<int, byte[]>(msgno, body));
                    // its first riding state names its room (1, the room answer's); then it rides beside the first rider
                    if (msgno == 4103) Send(peer, 0x0101, State(new MsgRidingState { id = 10003, rid = 1 }));
                    if (msgno == 0x0101)
                    {
                        MsgRidingState state = Serializer.Deserialize<MsgRidingState>(new MemoryStream(body));
                        state.id = 10003;
                        state.SetDistance(state.GetDistance() + 20f);
                        Send(peer, 0x0101, State(state));
                    }
                };
                m_Client = new LiteNetLib.NetManager(listener);
                m_Client.UnsyncedEvents = true;
                m_Client.Start();
                m_Client.Connect("127.0.0.1", port, "");
            }

            public bool Got(int msgno, Func<byte[], bool> match)
            {
                lock (Received) return Received.Any(r => r.Key == msgno && match(r.Value));
            }

            static byte[] State(MsgRidingState state)
            {
                MemoryStream s = new MemoryStream();
                Serializer.Serialize(s, state);
                return s.ToArray();
            }

            static void Send(NetPeer peer, int msgno, byte[] body)
            {
                byte[] d = new byte[4 + body.Length];
                d[0] = (byte)((body.Length + 2) >> 8); d[1] = (byte)(body.Length + 2);
                d[2] = (byte)(msgno >> 8); d[3] = (byte)msgno;
                body.CopyTo(d, 4);
                peer.Send(d, 0, DeliveryMethod.ReliableOrdered);
            }

            public void Dispose() { m_Client.Stop(); }
        }

        [Fact]
        public void Job_TwoRidersOnOneRoute_SeeEachOther()
        {
            GameController gc = GameController.manager;
            gc.exerInfo = new SelfExerInfo { lid = "r1", name = "Route 1", distance = 3000f, lines = new List<int> { 1 }, directions = new List<bool> { true } };
            NetworkController.manager.SendEnterRoom(MatchType.RoadChallenge, 6, 1, true, 0, () =>
            {
                gc.onlineMatchMan.isChallengeMirror = false;
                gc.predefined_lines = new[] { 1 };
                SceneManager.LoadScene(2);
            });
            m_Game.Until(() => BikeManager.manager != null && NetworkController.manager.isConnected, "the ride and its link");
            using (SecondRider second = new SecondRider(m_Ride.Port))
            {
                // the first rider sees the second: its riding state, its profile (name), its position
                m_Game.Until(() => BikeManager.manager.GetPlayerById(10003) != null, "the second rider's bike");
                UserInfoOf(10003, "SecondRider");
                m_Game.Until(() => BikeManager.manager.nearByDatas != null && BikeManager.manager.nearByDatas.positions.Any(p => p.id == 10003), "the second rider's position");
                Assert.Contains(BikeManager.manager.nearByDatas.positions, p => p.id == 10001);
                // the second sees the first: its riding states and the room's positions
                Assert.True(second.Got(0x0101, b => Serializer.Deserialize<MsgRidingState>(new MemoryStream(b)).id == 10001));
                m_Game.Until(() => second.Got(0x0108, b => Serializer.Deserialize<MsgUserPositionsMessage>(new MemoryStream(b)).positions.Any(p => p.id == 10001)), "the positions at the second rider");
            }
            // a rider of the room finished (the ride server's achievement line): one message in the ride's messages
            m_Ride.Command("achievement 1 Bob");
            m_Game.Until(() => m_Game.Screen().Contains("CombatModeResult1BobBLS_798"), "the achievement's message");
            GameRun.Frames(10);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(m_Game.Screen(), "CombatModeResult1Bob"));
        }

        [Fact]
        public void Job_ATeamWorkoutFromItsCard_JoinsTheVoiceRoom_AndTheVoiceLineRejoinsItAsASpeaker()
        {
            m_Game.Until(() => new[] { ": Team Spin", "[click] eventItem(Clone) 6" }.All(m_Game.Screen().Contains), "the team workout's card");
            m_Game.Do("click eventItem(Clone) 6");
            m_Game.Until(() => m_Game.Screen().Contains("[button] joinBtn"), "the event's detail");
            m_Game.Do("click joinBtn");
            m_Game.Until(() => GameController.manager.CurMatchType == MatchType.TeamWorkout && m_Game.Log.ToString().Contains("OnJoinRoomComplete"), "the voice room");
            // the room answer's room 1: the rider may speak; the game quits the voice room and joins it again, its mic open
            m_Game.Until(() => m_Ride.Command("voice 1 20001 10001").EndsWith(" 1 rider(s) of room 1"), "the rider in room 1", 0.1f);
            m_Game.Until(() => GameController.manager.voiceMan.micOpen, "the mic");
            string log = m_Game.Log.ToString();
            Assert.True(log.IndexOf("OnJoinRoomComplete", log.IndexOf("OnQuitRoomComplete")) > 0, log);
            // two voice lines within a second: the second's quit finds the room already left by the first's; both
            // still join again, and the last line leaves the rider a listener
            int joins = System.Text.RegularExpressions.Regex.Matches(log, "OnJoinRoomComplete").Count;
            m_Ride.Command("voice 1 20001 10001");
            m_Ride.Command("voice 1 20001");
            m_Game.Until(() => System.Text.RegularExpressions.Regex.Matches(m_Game.Log.ToString(), "OnJoinRoomComplete").Count == joins + 2, "both lines' joins", 0.1f);
            m_Game.Until(() => !GameController.manager.voiceMan.micOpen, "the mic closed");
        }

        static void UserInfoOf(uint id, string nickname)
        {
            sync_messages.UserInfo user;
            Assert.True(GameController.manager.TryGetUser(id, out user));
            Assert.Equal(nickname, user.nickname);
        }

        [Fact]
        public void Job_AnEventsRidersAreHeldBeforeTheStart_AndReleasedWhenTheRideServersClockReachesIt()
        {
            long start = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 86400;
            m_Ride.Command("hold " + start);
            GameController gc = GameController.manager;
            EventInfo info = new EventInfo { eid = 7, rid = 1, type = "match", mapId = 6, startTime = start,
                lines = new List<int> { 1 }, directions = new List<bool> { true },
                matchInfo = new MatchEventInfo { distance = 100000f, leastTime = 36000f } };
            gc.eventManager.selectedInfo = info;
            gc.joinEventManager.JoinEvent(info);
            m_Game.Until(() => BikeManager.manager != null && BikeManager.manager.GetPlayer() != null, "the event's ride");
            MBike rider = BikeManager.manager.GetPlayer();
            // ActivityCtrlMan.Init: the match's rank request, and the hold once the synced clock is 10 min before the start
            m_Game.Until(() => m_Game.Server.Requests.Contains("GET /api/v2/match/event/rank/7 200"), "the rank request");
            m_Game.Until(() => rider.lockSpeed, "the hold", 0.1f);
            Assert.False(gc.activityCtrlMan.matchStart);
            for (int i = 0; i < 30; i++) { Player.RunFrame(0.1f); Thread.Sleep(2); }
            Assert.True(rider.lockSpeed);

            // release: the ride server's clock reads the start, the link drops, the game connects and syncs again
            m_Ride.Command("release");
            m_Game.Until(() => gc.activityCtrlMan.matchStart, "the release", 0.1f);
            Assert.False(rider.lockSpeed);
            Assert.InRange(NetworkController.manager.GetServerTime(Time.fixedTime) - start * 1000, 0, 5000);
        }
    }
}
