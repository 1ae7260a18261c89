// Stand-in for the ENet C# binding (namespace ENet: Library, Host, Peer, Event, EventType, Packet,
// PacketFlags) that torlarex/EnetClientThread.cs and NetworkController.cs call.
// Working replacement: reliable UDP handed on to the LiteNetLib package. Host/Peer/Event/Packet are
// structs, as the callers use them (default(Host), then Initialize on the field).
// Wire mapping: Connect's data travels as the LiteNetLib connection data (one uint); a LiteNetLib server
// accepts it with request.Accept(). PacketFlags.Reliable -> ReliableOrdered, Unsequenced -> Unreliable,
// neither -> Sequenced. The channel id is the LiteNetLib channel number.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using LiteNetLib;
using LiteNetLib.Utils;

namespace ENet
{
    public static class Library
    {
        private static readonly Stopwatch clock;

        // The clock starts when the library is first used (Initialize).
        static Library()
        {
            clock = Stopwatch.StartNew();
        }

        // Milliseconds since the library was started, as ENet's own clock counts them.
        internal static uint Time { get { return (uint)clock.ElapsedMilliseconds; } }

        public static bool Initialize()
        {
            return true;
        }

        public static void Deinitialize()
        {
        }
    }

    public enum EventType
    {
        Connect = 1,
        Disconnect = 2,
        Receive = 3
    }

    [Flags]
    public enum PacketFlags
    {
        Reliable = 1,
        Unsequenced = 2
    }

    public struct Packet : IDisposable
    {
        private byte[] data;

        internal Packet(byte[] data)
        {
            this.data = data;
        }

        public byte[] GetBytes()
        {
            return data == null ? new byte[0] : (byte[])data.Clone();
        }

        public void Dispose()
        {
            data = null;
        }
    }

    public struct Event
    {
        internal Event(EventType type, Packet packet)
        {
            Type = type;
            Packet = packet;
        }

        public EventType Type { get; private set; }

        public Packet Packet { get; private set; }
    }

    public struct Peer
    {
        internal NetPeer netPeer;
        internal HostState host;

        internal Peer(NetPeer netPeer, HostState host)
        {
            this.netPeer = netPeer;
            this.host = host;
        }

        public uint RoundTripTime
        {
            get { return netPeer == null ? 0u : (uint)Math.Max(0, netPeer.RoundTripTime); }
        }

        public uint LastReceiveTime
        {
            get
            {
                if (netPeer == null) return 0u;
                long t = (long)Library.Time - (long)netPeer.TimeSinceLastPacket;
                return t < 0 ? 0u : (uint)t;
            }
        }

        public bool Send(byte channelID, byte[] data, PacketFlags flags)
        {
            if (netPeer == null || data == null) return false;
            DeliveryMethod method;
            if ((flags & PacketFlags.Reliable) != 0) method = DeliveryMethod.ReliableOrdered;
            else if ((flags & PacketFlags.Unsequenced) != 0) method = DeliveryMethod.Unreliable;
            else method = DeliveryMethod.Sequenced;
            netPeer.Send(data, channelID, method);
            return true;
        }

        // timeoutMaximum (ms) is how long a silent peer is kept before it is reported disconnected.
        public void SetTimeouts(uint timeoutLimit, uint timeoutMinimum, uint timeoutMaximum)
        {
            if (host == null) return;
            host.manager.DisconnectTimeout = (int)Math.Max(1u, timeoutMaximum);
        }

        public void SetPingInterval(uint interval)
        {
            if (host == null) return;
            host.manager.PingInterval = (int)Math.Max(1u, interval);
        }

        // Drops the peer at once: the remote side is told, no Disconnect event comes back here.
        public void DisconnectNow(uint data)
        {
            if (netPeer == null || host == null) return;
            host.MarkSilent(netPeer);
            NetDataWriter w = new NetDataWriter();
            w.Put(data);
            host.manager.DisconnectPeer(netPeer, w);
        }
    }

    internal class HostState
    {
        internal NetManager manager;
        internal readonly BlockingCollection<Event> events = new BlockingCollection<Event>();
        private readonly HashSet<NetPeer> silent = new HashSet<NetPeer>();
        internal IPEndPoint address;
        internal int channelLimit;

        internal HostState(IPEndPoint address, int peerLimit, int channelLimit)
        {
            this.address = address;
            this.channelLimit = channelLimit;
            EventBasedNetListener listener = new EventBasedNetListener();
            listener.PeerConnectedEvent += peer => events.Add(new Event(EventType.Connect, default(Packet)));
            listener.PeerDisconnectedEvent += (peer, info) =>
            {
                lock (silent)
                {
                    if (silent.Remove(peer)) return;
                }
                events.Add(new Event(EventType.Disconnect, default(Packet)));
            };
            listener.NetworkReceiveEvent += (peer, reader, channel, method) =>
            {
                byte[] bytes = reader.GetRemainingBytes();
                reader.Recycle();
                events.Add(new Event(EventType.Receive, new Packet(bytes)));
            };
            listener.ConnectionRequestEvent += request =>
            {
                if (manager.ConnectedPeersCount < Math.Max(1, peerLimit)) request.Accept();
                else request.Reject();
            };
            manager = new NetManager(listener);
            manager.UnsyncedEvents = true;
        }

        internal void MarkSilent(NetPeer peer)
        {
            lock (silent) { silent.Add(peer); }
        }

        internal void EnsureStarted(int channels)
        {
            if (manager.IsRunning) return;
            manager.ChannelsCount = (byte)Math.Min(64, Math.Max(1, channels));
            bool ok = address == null ? manager.Start() : manager.Start(address.Port);
            if (!ok) throw new InvalidOperationException("ENet host could not bind its socket");
        }
    }

    public struct Host : IDisposable
    {
        private HostState state;

        public bool IsInitialized { get { return state != null; } }

        // address null makes a client host on any free port; otherwise the host listens on address.Port.
        public void Initialize(IPEndPoint address, int peerLimit, int channelLimit, int incomingBandwidth, int outgoingBandwidth)
        {
            if (state != null) throw new InvalidOperationException("Host is already initialized");
            state = new HostState(address, peerLimit, channelLimit);
            if (address != null) state.EnsureStarted(channelLimit == 0 ? 64 : channelLimit);
        }

        public Peer Connect(string hostName, int port, uint data, uint channelLimit)
        {
            if (state == null) throw new InvalidOperationException("Host is not initialized");
            state.EnsureStarted(channelLimit == 0 ? 64 : (int)channelLimit);
            IPAddress ip;
            if (!IPAddress.TryParse(hostName, out ip)) ip = Dns.GetHostAddresses(hostName)[0];
            if (ip.IsIPv4MappedToIPv6) ip = ip.MapToIPv4();
            NetDataWriter w = new NetDataWriter();
            w.Put(data);
            NetPeer peer = state.manager.Connect(new IPEndPoint(ip, port), w);
            return new Peer(peer, state);
        }

        // Waits up to timeout ms for the next event; false when none came.
        public bool Service(int timeout, out Event @event)
        {
            if (state == null) throw new InvalidOperationException("Host is not initialized");
            if (state.events.TryTake(out @event, Math.Max(0, timeout))) return true;
            @event = default(Event);
            return false;
        }

        public void Dispose()
        {
            if (state == null) return;
            state.manager.Stop();
            state.events.Dispose();
            state = null;
        }
    }
}
