using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using LiteNetLib;
using LitJson;
using Newtonsoft.Json.Linq;
using ReduxStyleStatus;
using Tests.Game.Menus;
using UnityEngine;
using Xunit;

namespace Tests.Game.OldVersion
{
    /// <summary>The old lobby on the ride link: a walking match moves the link to the contest server, and a
    /// circle room's seat is taken there (ModeChooseAlert, RoomObItem, NetworkController).</summary>
    [Collection("Unity")]
    public class OldLobbyTests
    {
        /// <summary>A ride server on 127.0.0.1: takes the login and answers time sync, records the other frames.</summary>
        internal sealed class ContestServer : IDisposable
        {
            public readonly List<KeyValuePair<int, string>> Frames = new List<KeyValuePair<int, string>>();
            readonly LiteNetLib.NetManager manager;

            public ContestServer()
            {
                EventBasedNetListener listener = new EventBasedNetListener();
                listener.ConnectionRequestEvent += request => request.Accept();
                listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
                {
                    byte[] d = reader.GetRemainingBytes();
                    reader.Recycle();
                    int msgno = d[2] << 8 | d[3];
                    string body = Encoding.UTF8.GetString(d, 4, d.Length - 4);
                    lock (Frames) Frames.Add(new KeyValuePair<int, string>(msgno, body));
                    if (msgno == 4103)
                        peer.Send(Frame(4103, "{\"statusCode\":200}"), DeliveryMethod.ReliableOrdered);
                    else if (msgno == 1001)
                        peer.Send(Frame(1001, "{\"serverTime\":" + NetManager.GetTime() + ",\"localTime\":" + (long)JObject.Parse(body)["localTime"]
                            + ",\"duringCab\":false}"), DeliveryMethod.ReliableOrdered);
                };
                manager = new LiteNetLib.NetManager(listener);
                manager.UnsyncedEvents = true;
                manager.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, 0);
            }

            public int Port { get { return manager.LocalPort; } }

            public bool Got(int msgno, string body) { lock (Frames) return Frames.Exists(f => f.Key == msgno && f.Value == body); }

            public int Count(int msgno) { lock (Frames) return Frames.FindAll(f => f.Key == msgno).Count; }

            public void Dispose() { manager.Stop(); }

            static byte[] Frame(int msgno, string body)
            {
                byte[] b = Encoding.UTF8.GetBytes(body);
                byte[] d = new byte[4 + b.Length];
                d[0] = (byte)((b.Length + 2) >> 8); d[1] = (byte)(b.Length + 2);
                d[2] = (byte)(msgno >> 8); d[3] = (byte)msgno;
                b.CopyTo(d, 4);
                return d;
            }
        }

        [Fact]
        public void WalkingMatch_MovesTheLinkToTheContestServer_AndBackWhenTheRoomIsFull_WhereACircleSeatIsTaken()
        {
            using (LocalServer http = new LocalServer())
            using (ContestServer home = new ContestServer())
            using (ContestServer contest = new ContestServer())
            {
                // a fresh GameController (it keeps the main-thread helper that hands the link's messages on)
                GameController.manager = null;
                ModeChooseAlert alert = MenuScreen.Load<ModeChooseAlert>((a, gc) =>
                {
                    GameObject seat = new GameObject("RoomObItem");
                    seat.AddComponent<RoomObItem>().room = new CircleRoomInfo { tid = 77 };
                });
                // the ride link's controller, running (its Start registers the link's handlers)
                NetworkController.manager = null;
                NetworkController nc = new GameObject("NetworkController").AddComponent<NetworkController>();
                MenuScreen.Frames(1);
                try
                {
                    GameController.manager.serverToken = "T0K";
                    // the server list: the rider's server and the contest node
                    LoginReducer login = GameStatusManager.Inst().GetReducer<LoginReducer>();
                    login.UpdateServerListRequest(JsonMapper.ToObject("{\"recommend\":\"home\",\"contest\":\"race\",\"threshold\":[100,300],\"nodes\":{"
                        + "\"home\":{\"type\":\"access\",\"nid\":1,\"name\":\"Home\",\"domain\":\"127.0.0.1\",\"port\":" + home.Port + ",\"enable\":true,\"nums\":0,\"capacity\":100},"
                        + "\"race\":{\"type\":\"access\",\"nid\":2,\"name\":\"Race\",\"domain\":\"localhost\",\"port\":" + contest.Port + ",\"enable\":true,\"nums\":0,\"capacity\":100}}}"));
                    Assert.Equal("home", login.GetCurrentStatus().selectedServer.node);
                    nc.host = "127.0.0.1";
                    http.Reply("/api/v2/match/room/enter", 424, "{}");

                    alert.room = new ActivityRoom { rid = 9, type = "match", isWalk = 1, rstart = long.MaxValue / 2, info = new MapInfo { id = 3 } };
                    alert.JoinButtonOnClick();
                    // once the clock is synced on the contest server the rider asks to join the room there
                    Assert.True(MenuScreen.RunUntil(() => http.Seen.Exists(s => s.StartsWith("POST /api/v2/match/room/enter"))), string.Join("\n", contest.Frames));
                    Assert.True(contest.Got(4103, "{\"token\":\"T0K\"}"));
                    Assert.Equal("127.0.0.1", GameController.manager.originalIp);
                    JObject enter = JObject.Parse(http.Seen.Find(s => s.StartsWith("POST /api/v2/match/room/enter")).Substring("POST /api/v2/match/room/enter ".Length));
                    Assert.Equal(9, (int)enter["rid"]);
                    Assert.Equal(3, (int)enter["map"]);
                    Assert.Equal((int)MatchType.Match, (int)enter["type"]);

                    // the room is full: the link walks back to the rider's server
                    Assert.True(MenuScreen.RunUntil(() => !GameController.manager.isInOtherServer && home.Got(4103, "{\"token\":\"T0K\"}")));
                    Assert.Equal("127.0.0.1", nc.host);
                    // the clock is synced there again (ten rounds)
                    Assert.True(MenuScreen.RunUntil(() => home.Count(1001) >= 10));
                    MenuScreen.Frames(5);

                    // an empty seat of a circle room: clicking it asks to watch the room
                    MenuScreen.Do("click RoomObItem");
                    Assert.True(MenuScreen.RunUntil(() => home.Got(Message.MSG_SEND_CIRCLE_ROOM_JOIN, "{\"tid\":77,\"usergroup\":3}")), string.Join("\n", home.Frames));
                }
                finally
                {
                    nc.DisConnect();
                }
            }
        }
    }
}
