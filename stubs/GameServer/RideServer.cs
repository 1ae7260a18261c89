// Stand-in for the game's ride server (plain): LiteNetLib (the transport of the ENet stand-in) on 127.0.0.1 at the
// port the node of data/api/v1/endpoints.json names; it accepts every connection and speaks on channel 0 in the
// game's frames: u16be (body+2) | u16be msgno | body. It only answers, relays and sends what is typed:
//   4103 {"token"}               -> 4103 {"statusCode":200}
//   1001 {"localTime",...}       -> 1001 {"serverTime": its clock in UTC ms, "localTime" and "duringCab" as sent}
//   0x0101 riding state, 1003    -> to the other riders of the sender's room (the riding state's rid, protobuf field 18)
//   0x0109 {"uids":[...]}        -> 0x0109 the profiles (protobuf) of the users of the login answers under data/
//                                   (api/v2/match/login.json, accounts/<account>/api/v2/match/login.json)
//   each second, to each rider of a room: 0x0108 positions and 0x0104 map icons, from the room's last riding states
// Console lines (Command): to the riders of room ROOM,
//   popup ROOM STYLE             0x1400 {"style":STYLE} (the game acts on "kick")
//   voice ROOM FROM [UID ...]    1002 {"from":FROM,"narraters":[UID ...]}
//   achievement ROOM NAME        0x1203 {"username":NAME}
// and to every rider, the clock the time answers read:
//   hold START                   the clock reads START (the event's startTime, UTC seconds) less 10 minutes, and runs
//   release                      the clock reads the START of the last hold, and runs
//   clock                        the clock is the machine's again
//   (each of the three drops the riders' links, so the games connect and sync their time again, as they do after a drop)
//   riders                       lists the riders that sent a riding state: id, room, name
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using LiteNetLib;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed class RideServer : IDisposable
    {
        const int Auth = 4103, TimeSync = 1001, RidingState = 0x0101, TurnAround = 1003, MapIcons = 0x0104,
            Positions = 0x0108, Profiles = 0x0109, VoicePermission = 1002, MatchAchievement = 0x1203, Popup = 0x1400;

        sealed class Rider
        {
            public NetPeer Peer;
            public long Room = -1;
            public Dictionary<int, ulong> State;
        }

        readonly LiteNetLib.NetManager m_Manager;
        readonly Dictionary<NetPeer, Rider> m_Riders = new Dictionary<NetPeer, Rider>();
        readonly Dictionary<long, JObject> m_Users = new Dictionary<long, JObject>();
        readonly TextWriter m_Log;
        readonly Timer m_Timer;
        long m_ClockOffset, m_HoldStart = -1;

        public RideServer(string dataDir, int port, TextWriter log)
        {
            m_Log = log ?? TextWriter.Null;
            string login = Path.Combine("api", "v2", "match", "login.json");
            List<string> answers = new List<string> { Path.Combine(dataDir, login) };
            if (Directory.Exists(Path.Combine(dataDir, "accounts")))
                foreach (string account in Directory.GetDirectories(Path.Combine(dataDir, "accounts"))) answers.Add(Path.Combine(account, login));
            foreach (string file in answers)
            {
                if (!File.Exists(file)) continue;
                JObject user = (JObject)JObject.Parse(File.ReadAllText(file))["data"]["userinfo"];
                m_Users[(long)user["id"]] = user;
            }
            EventBasedNetListener listener = new EventBasedNetListener();
            listener.ConnectionRequestEvent += request => request.Accept();
            listener.PeerConnectedEvent += peer => { lock (m_Riders) m_Riders[peer] = new Rider { Peer = peer }; };
            listener.PeerDisconnectedEvent += (peer, info) => { lock (m_Riders) m_Riders.Remove(peer); };
            listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
            {
                byte[] d = reader.GetRemainingBytes();
                reader.Recycle();
                if (d.Length >= 4 && d.Length == (d[0] << 8 | d[1]) + 2) lock (m_Riders) Receive(peer, d[2] << 8 | d[3], d);
            };
            m_Manager = new LiteNetLib.NetManager(listener);
            m_Manager.UnsyncedEvents = true;
            if (!m_Manager.Start(IPAddress.Loopback, IPAddress.IPv6Loopback, port))
                m_Log.WriteLine("ride server stand-in: port " + port + " is taken, no ride server");
            m_Timer = new Timer(_ => { lock (m_Riders) SendPositions(); }, null, 1000, 1000);
        }

        public int Port { get { return m_Manager.LocalPort; } }

        /// <summary>The port of the recommended node in data/api/v1/endpoints.json.</summary>
        public static int PortIn(string dataDir)
        {
            JObject data = (JObject)JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "api", "v1", "endpoints.json")))["data"];
            return (int)data["nodes"][(string)data["recommend"]]["port"];
        }

        /// <summary>The ride server's clock, UTC ms.</summary>
        public long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + m_ClockOffset; } }

        public void Dispose()
        {
            m_Timer.Dispose();
            m_Manager.Stop();
        }

        void Receive(NetPeer peer, int msgno, byte[] frame)
        {
            Rider rider;
            if (!m_Riders.TryGetValue(peer, out rider)) return;
            string body = Encoding.UTF8.GetString(frame, 4, frame.Length - 4);
            if (msgno == Auth)
            {
                m_Log.WriteLine("ride: a rider connected (" + peer.Address + ":" + peer.Port + ")");
                Send(peer, Auth, "{\"statusCode\":200}");
            }
            else if (msgno == TimeSync)
            {
                JObject req = JObject.Parse(body);
                Send(peer, TimeSync, "{\"serverTime\":" + Now + ",\"localTime\":" + (long)req["localTime"]
                    + ",\"duringCab\":" + ((bool?)req["duringCab"] == true ? "true" : "false") + "}");
            }
            else if (msgno == RidingState)
            {
                rider.State = ReadFields(frame, 4);
                ulong rid;
                rider.Room = rider.State.TryGetValue(18, out rid) ? (long)rid : 0;
                ToRoom(rider.Room, peer, frame);
            }
            else if (msgno == TurnAround)
                ToRoom(rider.Room, peer, frame);
            else if (msgno == Profiles)
            {
                MemoryStream profiles = new MemoryStream();
                JObject user;
                foreach (JToken uid in JObject.Parse(body)["uids"])
                    if (m_Users.TryGetValue((long)uid, out user))
                    {
                        MemoryStream p = new MemoryStream();
                        Varint(p, 1, (ulong)(long)user["id"]);
                        Text(p, 2, (string)user["nickname"] ?? "");
                        string avatar = (string)user["avatar"] ?? "";
                        uint number;
                        Varint(p, 3, avatar.StartsWith("P5") && uint.TryParse(avatar.Substring(2), out number) ? number : 0);
                        Varint(p, 4, (ulong)(long)(user["sex"] ?? 0));
                        Varint(p, 5, (ulong)(long)Math.Round((double)(user["weight"] ?? 70)));
                        Varint(p, 6, (ulong)(long)(user["height"] ?? 175));
                        Varint(p, 7, 0);
                        Bytes(profiles, 1, p.ToArray());
                    }
                Send(peer, Profiles, profiles.ToArray());
            }
        }

        // 0x0108 and 0x0104 to each rider of a room, from the last riding states of the room
        void SendPositions()
        {
            Dictionary<long, List<Rider>> rooms = new Dictionary<long, List<Rider>>();
            foreach (Rider r in m_Riders.Values)
            {
                if (r.State == null) continue;
                if (!rooms.ContainsKey(r.Room)) rooms[r.Room] = new List<Rider>();
                rooms[r.Room].Add(r);
            }
            ulong sec = (ulong)(Now / 1000);
            foreach (List<Rider> room in rooms.Values)
            {
                MemoryStream positions = new MemoryStream(), icons = new MemoryStream();
                Varint(positions, 1, sec);
                Varint(icons, 1, sec);
                foreach (Rider r in room)
                {
                    MemoryStream p = new MemoryStream(), i = new MemoryStream();
                    foreach (int[] f in new[] { new[] { 1, 1 }, new[] { 2, 11 }, new[] { 3, 2 }, new[] { 4, 14 }, new[] { 5, 15 }, new[] { 11, 7 }, new[] { 13, 5 }, new[] { 14, 13 } })
                        Varint(p, f[0], Field(r.State, f[1]));
                    foreach (int[] f in new[] { new[] { 1, 1 }, new[] { 2, 14 }, new[] { 3, 15 } })
                        Varint(i, f[0], Field(r.State, f[1]));
                    Bytes(positions, 2, p.ToArray());
                    Bytes(icons, 2, i.ToArray());
                }
                foreach (Rider r in room)
                {
                    Send(r.Peer, Positions, positions.ToArray());
                    Send(r.Peer, MapIcons, icons.ToArray());
                }
            }
        }

        /// <summary>One console line (see the top of this file); returns what it did.</summary>
        public string Command(string line)
        {
            string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return "";
            lock (m_Riders)
            {
                long room;
                if (w[0] == "popup" && w.Length == 3 && long.TryParse(w[1], out room))
                    return ToRoom(room, Popup, new JObject { ["style"] = w[2] });
                if (w[0] == "voice" && w.Length >= 3 && long.TryParse(w[1], out room))
                {
                    JArray narraters = new JArray();
                    for (int i = 3; i < w.Length; i++) narraters.Add(long.Parse(w[i]));
                    return ToRoom(room, VoicePermission, new JObject { ["from"] = long.Parse(w[2]), ["narraters"] = narraters });
                }
                if (w[0] == "achievement" && w.Length >= 3 && long.TryParse(w[1], out room))
                    return ToRoom(room, MatchAchievement, new JObject { ["username"] = string.Join(" ", w, 2, w.Length - 2) });
                if (w[0] == "hold" && w.Length == 2)
                {
                    m_HoldStart = long.Parse(w[1]) * 1000;
                    return SetClock(m_HoldStart - 10 * 60 * 1000);
                }
                if (w[0] == "release" && w.Length == 1 && m_HoldStart >= 0)
                    return SetClock(m_HoldStart);
                if (w[0] == "clock" && w.Length == 1)
                {
                    m_ClockOffset = 0;
                    return SetClock(Now);
                }
                if (w[0] == "riders")
                {
                    StringBuilder sb = new StringBuilder();
                    JObject user;
                    foreach (Rider r in m_Riders.Values)
                        if (r.State != null)
                            sb.Append(Field(r.State, 1) + " room " + r.Room + " " + (m_Users.TryGetValue((long)Field(r.State, 1), out user) ? user["nickname"] : "?")).Append('\n');
                    return sb.Length == 0 ? "no riders" : sb.ToString().TrimEnd('\n');
                }
            }
            return "? " + line + " (popup ROOM STYLE, voice ROOM FROM [UID ...], achievement ROOM NAME, hold START, release, clock, riders)";
        }

        string SetClock(long ms)
        {
            m_ClockOffset = ms - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            foreach (Rider r in new List<Rider>(m_Riders.Values)) r.Peer.Disconnect();
            return "ride clock " + DateTimeOffset.FromUnixTimeMilliseconds(ms).ToString("u") + ", links dropped";
        }

        string ToRoom(long room, int msgno, JObject body)
        {
            int n = 0;
            foreach (Rider r in m_Riders.Values)
                if (r.Room == room) { Send(r.Peer, msgno, body.ToString(Newtonsoft.Json.Formatting.None)); n++; }
            return "sent 0x" + msgno.ToString("X4") + " " + body.ToString(Newtonsoft.Json.Formatting.None) + " to " + n + " rider(s) of room " + room;
        }

        void ToRoom(long room, NetPeer from, byte[] frame)
        {
            foreach (Rider r in m_Riders.Values)
                if (r.Peer != from && r.Room == room) r.Peer.Send(frame, 0, DeliveryMethod.ReliableOrdered);
        }

        static void Send(NetPeer peer, int msgno, string body) { Send(peer, msgno, Encoding.UTF8.GetBytes(body)); }

        static void Send(NetPeer peer, int msgno, byte[] body)
        {
            byte[] d = new byte[4 + body.Length];
            d[0] = (byte)((body.Length + 2) >> 8); d[1] = (byte)(body.Length + 2);
            d[2] = (byte)(msgno >> 8); d[3] = (byte)msgno;
            body.CopyTo(d, 4);
            peer.Send(d, 0, DeliveryMethod.ReliableOrdered);
        }

        // protobuf: the varint fields of a message (others skipped), and varint / length-delimited fields written
        static Dictionary<int, ulong> ReadFields(byte[] d, int at)
        {
            Dictionary<int, ulong> fields = new Dictionary<int, ulong>();
            while (at < d.Length)
            {
                ulong key = ReadVarint(d, ref at);
                int type = (int)(key & 7);
                if (type == 0) fields[(int)(key >> 3)] = ReadVarint(d, ref at);
                else if (type == 2) at += (int)ReadVarint(d, ref at);
                else at += type == 1 ? 8 : 4;
            }
            return fields;
        }

        static ulong ReadVarint(byte[] d, ref int at)
        {
            ulong v = 0;
            for (int shift = 0; at < d.Length; shift += 7)
            {
                byte b = d[at++];
                v |= (ulong)(b & 0x7F) << shift;
                if (b < 0x80) break;
            }
            return v;
        }

        static ulong Field(Dictionary<int, ulong> state, int n) { ulong v; return state.TryGetValue(n, out v) ? v : 0; }

        static void WriteVarint(Stream s, ulong v)
        {
            for (; v >= 0x80; v >>= 7) s.WriteByte((byte)(v | 0x80));
            s.WriteByte((byte)v);
        }

        static void Varint(Stream s, int field, ulong v) { WriteVarint(s, (ulong)field << 3); WriteVarint(s, v); }

        static void Bytes(Stream s, int field, byte[] b) { WriteVarint(s, (ulong)field << 3 | 2); WriteVarint(s, (ulong)b.Length); s.Write(b, 0, b.Length); }

        static void Text(Stream s, int field, string t) { Bytes(s, field, Encoding.UTF8.GetBytes(t)); }
    }
}
