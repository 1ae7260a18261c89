/*
 * Runs an ENet client on a worker thread that connects to a configured host, completes a
 * login-plus-time-sync handshake, and then moves messages between the network and the Unity
 * dispatcher. Connect starts the thread. When ENet reports the connection, the thread sends the
 * handshake frame, and the HandShaker consumes every received frame until it reaches Success or
 * Failed. After that, `handShaker` is null and each loop pass dispatches the decoded protocols.
 * The pass then drains the reliable and unreliable queues filled by SendEnetMessage, reading them
 * through a dispatched delegate. Frames carry a 2-byte big-endian length, a 2-byte message number
 * and a body. Broadcast packets instead start with 0xFF 0xFF and pack several sub-frames, each
 * with a 1-byte size.
 */
using ENet;
using LitJson;
using ProtoBuf;
using sync_messages;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;
using UnityThreading;
namespace torlarex
{
    public class EnetClientThread
    {
        /// <summary>
        /// Host and port pair stored by Config and read by the worker thread. EqualTo compares both
        /// fields and returns false for null.
        /// </summary>
        public class IPPortData
        {
            public string ip;

            public int port;

            public IPPortData(string ip, int port)
            {
                this.ip = ip;
                this.port = port;
            }

            public bool EqualTo(EnetClientThread.IPPortData data)
            {
                return data != null && this.ip == data.ip && this.port == data.port;
            }
        }

        /// <summary>
        /// Drives the handshake as a state machine. It moves from UnStart to Login on a 200 login
        /// or reconnect response, and to Success once `syncTimes` time-sync replies have arrived.
        /// It moves to Failed on a non-200 status or a parse exception. While an instance is
        /// attached to the client, every unicast frame goes to it instead of being dispatched.
        /// </summary>
        public class HandShaker
        {
            public enum Status
            {
                UnStart,
                Login,
                Success,
                Failed
            }

            public EnetClientThread client;

            public Peer peer;

            public EnetClientThread.HandShaker.Status status;

            public Protocol responseProtocol;

            public Protocol timeSyncProtocol;

            /// <summary>
            /// Number of time-sync replies to collect before the handshake succeeds. With 10, the
            /// login reply triggers the first request, and each of the first nine replies triggers
            /// another, for ten round trips.
            /// </summary>
            public int syncTimes = 10;

            public HandShaker(EnetClientThread c)
            {
                this.client = c;
            }

            /// <summary>
            /// In UnStart, the frame is offered to both the login and reconnect handlers, and each
            /// one ignores message numbers other than its own. In Login, only time-sync replies
            /// matter. Success and Failed ignore input.
            /// </summary>
            public void HandleProtocol(Protocol p)
            {
                EnetClientThread.HandShaker.Status status = this.status;
                if (status != EnetClientThread.HandShaker.Status.UnStart)
                {
                    if (status == EnetClientThread.HandShaker.Status.Login)
                    {
                        this.HandleTimeSyncResponse(p);
                    }
                }
                else
                {
                    this.HandleLoginResponse(p);
                    this.HandleReConnectRespnose(p);
                }
                UnityEngine.Debug.Log("[ENET]: Handshake status is " + this.status.ToString());
            }

            /// <summary>
            /// Stamps the local send time and marks serverTime as -1. The message is sent straight
            /// on the peer as a reliable frame from the worker thread, bypassing the send queues
            /// that only drain after the handshake.
            /// </summary>
            private void SendSyncTimeMsg()
            {
                SyncTimeMsg syncTimeMsg = new SyncTimeMsg();
                syncTimeMsg.localTime = NetManager.GetTime();
                syncTimeMsg.serverTime = -1L;
                MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(JsonUtility.ToJson(syncTimeMsg)));
                this.peer.Send(0, this.client.CreateEnetMessage(Message.MSG_SYNC_TIME, stream), PacketFlags.Reliable);
            }

            private void HandleTimeSyncResponse(Protocol p)
            {
                if (p.msgno != Message.MSG_SYNC_TIME)
                {
                    return;
                }
                SyncTimeMsg syncTimeMsg = JsonUtility.FromJson<SyncTimeMsg>(Encoding.UTF8.GetString(p.stream.ToArray()));
                long now = NetManager.GetTime();
                // Round-trip time in NetManager.GetTime units, measured from the stamp that
                // SendSyncTimeMsg put in localTime.
                float delay = (float)(now - syncTimeMsg.localTime);
                UnityEngine.Debug.Log("[ENET]: Receive Time Sync Msg");
                // Keeps only the fastest sample seen so far. NetworkInfo.delay is reset to 9999
                // when login succeeds, so the first reply is normally accepted.
                if (delay < NetworkInfo.delay)
                {
                    // Estimates the server clock at the moment of receipt as the reported server
                    // time plus half the round trip. For example, localTime 1000, now 1040 and
                    // serverTime 5000 give 5020 with a delay of 40.
                    syncTimeMsg.__serverTime = syncTimeMsg.serverTime + (now - syncTimeMsg.localTime) / 2L;
                    syncTimeMsg.__localTime = now;
                    syncTimeMsg.__delay = delay;
                    NetworkInfo.delay = delay;
                    UnityEngine.Debug.Log("[ENET]: Delay Of Server Time is " + delay);
                    // Re-serialises the message so the stored protocol carries the computed __
                    // fields. The best sample is what gets dispatched when the handshake succeeds.
                    p.stream = new MemoryStream(Encoding.UTF8.GetBytes(JsonUtility.ToJson(syncTimeMsg)));
                    this.timeSyncProtocol = p;
                }
                // The counter drops for every reply, whether or not the sample was kept.
                this.syncTimes--;
                if (this.syncTimes <= 0)
                {
                    UnityEngine.Debug.Log("[ENET]: Finish HandShake");
                    this.status = EnetClientThread.HandShaker.Status.Success;
                    return;
                }
                this.SendSyncTimeMsg();
            }

            private void HandleLoginResponse(Protocol p)
            {
                if (p.msgno != Message.MSG_LOGIN)
                {
                    return;
                }
                try
                {
                    // MemoryStream.ToArray returns the whole buffer whatever its position. The
                    // Seek afterwards rewinds the stream so whoever later reads the dispatched
                    // response starts at byte 0.
                    LoginMessageRes loginMessageRes = ParseHelper.ParseLoginMessageRes(LitJson.JsonMapper.ToObject(Encoding.UTF8.GetString(p.stream.ToArray())));
                    p.stream.Seek(0L, SeekOrigin.Begin);
                    // Kept so the worker can dispatch the login response after the time sync
                    // finishes, or immediately on failure.
                    this.responseProtocol = p;
                    UnityEngine.Debug.Log("[ENET]: Handle Login msg, status code: " + loginMessageRes.statusCode);
                    if (loginMessageRes.statusCode != 200)
                    {
                        this.status = EnetClientThread.HandShaker.Status.Failed;
                    }
                    else
                    {
                        this.status = EnetClientThread.HandShaker.Status.Login;
                        NetworkInfo.delay = 9999f;
                        this.SendSyncTimeMsg();
                    }
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.Log("[ENET]: Handle Login msg, Exception " + ex.Message);
                    UnityEngine.Debug.LogError(ex);
                    this.responseProtocol = new Protocol();
                    this.responseProtocol.msgno = Message.MSG_LOGIN;
                    LoginMessageRes loginMessageRes = new LoginMessageRes();
                    loginMessageRes.statusCode = 0;
                    loginMessageRes.message = I18N.manager.GetText("BLS_65", null);
                    byte[] bytes = Encoding.UTF8.GetBytes(JsonUtility.ToJson(loginMessageRes));
                    this.responseProtocol.stream = new MemoryStream(bytes);
                    this.status = EnetClientThread.HandShaker.Status.Failed;
                }
            }

            /// <summary>
            /// Handles a reconnect response the same way as a login response, but it reads
            /// statusCode straight from the JSON tree.
            /// </summary>
            private void HandleReConnectRespnose(Protocol p)
            {
                if (p.msgno != Message.MSG_CONNECT_ENET)
                {
                    return;
                }
                try
                {
                    string json = Encoding.UTF8.GetString(p.stream.ToArray());
                    UnityEngine.Debug.Log(json);
                    JsonData jsonData = LitJson.JsonMapper.ToObject(json);
                    p.stream.Seek(0L, SeekOrigin.Begin);
                    this.responseProtocol = p;
                    // Any exception from parsing or from this cast falls to the catch below.
                    if ((int)jsonData["statusCode"] != 200)
                    {
                        this.status = EnetClientThread.HandShaker.Status.Failed;
                    }
                    else
                    {
                        this.status = EnetClientThread.HandShaker.Status.Login;
                        NetworkInfo.delay = 9999f;
                        this.SendSyncTimeMsg();
                    }
                }
                catch (Exception)
                {
                    // Unlike the login failure path, this synthetic response has no stream.
                    this.responseProtocol = new Protocol();
                    this.responseProtocol.msgno = Message.MSG_CONNECT_ENET;
                    this.status = EnetClientThread.HandShaker.Status.Failed;
                }
            }
        }

        /// <summary>
        /// Reliable frames waiting to be sent. SendEnetMessage appends to this queue, and the
        /// worker empties it through a dispatched delegate once per loop pass after the handshake.
        /// </summary>
        private Queue<byte[]> sendQueue = new Queue<byte[]>();

        /// <summary>
        /// Frames that the worker sends with PacketFlags.Unsequenced instead of Reliable.
        /// </summary>
        private Queue<byte[]> sendQueueUnReliable = new Queue<byte[]>();

        private EnetClientThread.IPPortData loginIPPort;

        private EnetClientThread.HandShaker handShaker;

        /// <summary>
        /// A "{}" body reused for every heartbeat reply. CreateEnetMessage reads it with ToArray,
        /// so the stream position never matters.
        /// </summary>
        private MemoryStream heart_beats = new MemoryStream(Encoding.UTF8.GetBytes("{}"));

        private UnityThreading.ActionThread thread;

        /// <summary>
        /// When true, the worker exits without dispatching MSG_CONNECTION_CLOSED. Connect sets it
        /// while stopping an older thread and clears it before starting the new one.
        /// </summary>
        private bool disableDisconnectNotify;

        private Host host;

        private Peer server;

        /// <summary>
        /// Reads the connected peer's statistics, so it is only meaningful after Connect has
        /// created the peer.
        /// </summary>
        public float GetRoundTripTime()
        {
            return this.server.RoundTripTime;
        }

        public uint GetLastReceiveTime()
        {
            return this.server.LastReceiveTime;
        }

        /// <summary>
        /// Must be called before Connect, because the worker thread reads `loginIPPort` when it
        /// starts.
        /// </summary>
        public void Config(string ip, int port)
        {
            this.loginIPPort = new EnetClientThread.IPPortData(ip, port);
        }

        /// <summary>
        /// Parses a unicast frame whose length field counts the message number plus the body. For
        /// example, a 5-byte body gives a 9-byte packet with size 7. A heartbeat is answered at
        /// once and swallowed. The method returns null for a short packet, a length mismatch, a
        /// heartbeat or any exception.
        /// </summary>
        private Protocol DataToProtocol(byte[] data, Peer peer)
        {
            Protocol result;
            try
            {
                // A 2-byte packet with size 0 passes both checks. Reading data[2] then throws, and
                // the catch returns null.
                if (data.Length < 2)
                {
                    result = null;
                }
                else
                {
                    short size = (short)((data[0] << 8) + data[1]);
                    if (data.Length != size + 2)
                    {
                        result = null;
                    }
                    else
                    {
                        int msgno = data[2] << 8 | data[3];
                        if (msgno == Message.MSG_HEARTBEAT)
                        {
                            peer.Send(0, this.CreateEnetMessage(Message.MSG_HEARTBEAT, this.heart_beats), PacketFlags.Reliable);
                            result = null;
                        }
                        else
                        {
                            // The body stream wraps the packet array from offset 4 for size-2
                            // bytes, which is exactly the body length.
                            MemoryStream stream = new MemoryStream(data, 4, size - 2);
                            result = new Protocol
                            {
                                msgno = msgno,
                                stream = stream
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.Log(ex);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Parses a broadcast packet: the 0xFF 0xFF marker followed by sub-frames. Each sub-frame
        /// has a size byte covering the message number and body, a 2-byte message number, and
        /// size-2 body bytes. For example, FF FF 05 00 07 AA BB CC gives message 7 with a 3-byte
        /// body and moves the index to 8. Any bad sub-frame discards the whole packet.
        /// </summary>
        private List<Protocol> DataToBoardCastProtocol(byte[] data)
        {
            if (data.Length < 2)
            {
                return null;
            }
            if (data[0] != 255 || data[1] != 255)
            {
                return null;
            }
            List<Protocol> list = new List<Protocol>();
            int idx = 2;
            while (idx < data.Length)
            {
                short size = data[idx];
                // The sub-frame's last byte sits at idx + size and must be inside the array. A
                // size below 3 would leave no body byte.
                if (idx + size >= data.Length || size < 3)
                {
                    UnityEngine.Debug.Log("idx + size >= data.Length || size < 3");
                    return null;
                }
                int msgno = data[idx + 1] << 8 | data[idx + 2];
                MemoryStream stream = new MemoryStream(data, idx + 3, size - 2);
                Protocol item = new Protocol
                {
                    msgno = msgno,
                    stream = stream
                };
                list.Add(item);
                idx = idx + 1 + size;
            }
            return list;
        }

        /// <summary>
        /// Runs on time-sync replies after the handshake. A reply only improves the cached server
        /// and local times if its round trip beats the best so far, including the handshake's best.
        /// A reply flagged duringCab is dropped by returning null. Any other message passes through
        /// unchanged.
        /// </summary>
        private Protocol PreprocessTimeMsg(Protocol p)
        {
            Protocol result;
            if (p.msgno == Message.MSG_SYNC_TIME)
            {
                SyncTimeMsg syncTimeMsg = JsonUtility.FromJson<SyncTimeMsg>(Encoding.UTF8.GetString(p.stream.ToArray()));
                long now = NetManager.GetTime();
                float delay = (float)(now - syncTimeMsg.localTime);
                if (delay < NetworkInfo.delay)
                {
                    syncTimeMsg.__delay = delay;
                    NetworkInfo.delay = delay;
                    NetworkInfo.server_time_cache = syncTimeMsg.serverTime + (now - syncTimeMsg.localTime) / 2L;
                    NetworkInfo.local_time_cache = now;
                    UnityEngine.Debug.LogWarning("TIME SYNCED RUNING: " + delay);
                }
                if (!syncTimeMsg.duringCab)
                {
                    // Every non-dropped reply carries the best cached pair rather than this
                    // reply's own estimate.
                    syncTimeMsg.__serverTime = NetworkInfo.server_time_cache;
                    syncTimeMsg.__localTime = NetworkInfo.local_time_cache;
                    p.stream = new MemoryStream(Encoding.UTF8.GetBytes(JsonUtility.ToJson(syncTimeMsg)));
                    result = p;
                }
                else
                {
                    result = null;
                }
            }
            else
            {
                result = p;
            }
            return result;
        }

        /// <summary>
        /// Builds a unicast frame. For example, message 0x0102 with a 3-byte body gives 00 05 01 02
        /// followed by the body. Convert.ToInt16 throws OverflowException for bodies longer than
        /// 32767 bytes.
        /// </summary>
        private byte[] CreateEnetMessage(int msgno, MemoryStream stream)
        {
            byte[] body = stream.ToArray();
            short bodyLength = Convert.ToInt16(body.Length);
            int length = 4 + bodyLength;
            byte[] message = new byte[length];
            int lengthField = length - 2;
            message[0] = (byte)(lengthField >> 8);
            message[1] = (byte)lengthField;
            message[2] = (byte)(msgno >> 8);
            message[3] = (byte)msgno;
            int pos = 4;
            for (int i = 0; i < body.Length; i++)
            {
                message[pos] = body[i];
                pos++;
            }
            return message;
        }

        /// <summary>
        /// Only queues the frame. Nothing is sent until the handshake finishes and the worker's
        /// next loop pass picks up the queue.
        /// </summary>
        public void SendEnetMessage(int msgno, MemoryStream stream, bool reliable = true)
        {
            byte[] item = this.CreateEnetMessage(msgno, stream);
            if (reliable)
            {
                this.sendQueue.Enqueue(item);
            }
            else
            {
                this.sendQueueUnReliable.Enqueue(item);
            }
        }

        /// <summary>
        /// Suppresses the closed notification for the running thread's exit. The next Connect
        /// clears the flag again.
        /// </summary>
        public void TempDisableDisconnectNotify()
        {
            this.disableDisconnectNotify = true;
        }

        /// <summary>
        /// Replaces any running worker: it asks the old one to abort, then spins until it is dead,
        /// with its close notification suppressed. The new HandShaker is created before the thread
        /// starts, so the first frames received go to the handshake.
        /// </summary>
        public void Connect(Protocol handshakeInfo)
        {
            if (this.thread != null && this.thread.IsAlive)
            {
                this.disableDisconnectNotify = true;
                this.thread.AbortWaitForSeconds(0.05f);
                while (this.thread.IsAlive)
                {
                    System.Threading.Thread.Sleep(1);
                }
                this.thread = null;
            }
            this.disableDisconnectNotify = false;
            this.handShaker = new EnetClientThread.HandShaker(this);
            this.thread = UnityThreadHelper.CreateThread(delegate
            {
                this.host = default(Host);
                this.server = default(Peer);
                try
                {
                    this.host.Initialize(null, 1, 0, 0, 0);
                    string ip = this.loginIPPort.ip;
                    UnityEngine.Debug.Log(this.loginIPPort.ip);
                    // Uses the first resolved address. An address without a colon is IPv4 and is
                    // written in IPv4-mapped IPv6 form. An IPv6 address already contains colons
                    // and is left as it is.
                    ip = Dns.GetHostAddresses(this.loginIPPort.ip)[0].ToString();
                    if (!ip.Contains(":"))
                    {
                        ip = "::ffff:" + ip;
                    }
                    UnityEngine.Debug.Log(string.Concat(new object[]
                    {
                        "[ENET] ip is ",
                        ip,
                        ", ",
                        this.loginIPPort.port
                    }));
                    this.server = this.host.Connect(ip, (ushort)this.loginIPPort.port, 0u, 1u);
                    this.server.SetTimeouts(5, 15000u, 30000u);
                    this.handShaker.peer = this.server;
                    bool disconnected = false;
                    // Pending fetch of the send queues. It is kept across loop passes until it
                    // ends, so at most one fetch is outstanding and no batch is lost.
                    UnityThreading.Task<KeyValuePair<byte[][], byte[][]>> task = null;
                    while (true)
                    {
                        List<Protocol> receivedMsg = new List<Protocol>();
                        ENet.Event @event;
                        // Service waits up to 20 ms for the first event. The inner loop then
                        // drains every event already available before the stop, disconnect and
                        // dispatch checks run.
                        while (this.host.Service(20, out @event))
                        {
                            ENet.EventType type = @event.Type;
                            if (type != ENet.EventType.Connect)
                            {
                                if (type != ENet.EventType.Receive)
                                {
                                    if (type == ENet.EventType.Disconnect)
                                    {
                                        UnityEngine.Debug.Log("Recv Disconnect from ENET");
                                        disconnected = true;
                                    }
                                }
                                else
                                {
                                    byte[] bytes = @event.Packet.GetBytes();
                                    Protocol protocol = null;
                                    List<Protocol> list = this.DataToBoardCastProtocol(bytes);
                                    // Broadcast packets are only accepted after the handshake.
                                    // During the handshake they are dropped, and a packet that
                                    // fails broadcast parsing is tried as a unicast frame.
                                    if (list != null && this.handShaker == null)
                                    {
                                        receivedMsg.AddRange(list);
                                    }
                                    if (list == null)
                                    {
                                        protocol = this.DataToProtocol(bytes, this.server);
                                    }
                                    if (protocol != null)
                                    {
                                        if (this.handShaker == null)
                                        {
                                            protocol = this.PreprocessTimeMsg(protocol);
                                            if (protocol != null)
                                            {
                                                receivedMsg.Add(protocol);
                                            }
                                        }
                                        else
                                        {
                                            this.handShaker.HandleProtocol(protocol);
                                            // On success, the best time-sync sample and then the
                                            // login response become this pass's only messages.
                                            // Nulling `handShaker` switches later frames to the
                                            // normal path.
                                            if (this.handShaker.status == EnetClientThread.HandShaker.Status.Success)
                                            {
                                                receivedMsg.Clear();
                                                receivedMsg.Add(this.handShaker.timeSyncProtocol);
                                                receivedMsg.Add(this.handShaker.responseProtocol);
                                                this.handShaker = null;
                                            }
                                            else if (this.handShaker.status == EnetClientThread.HandShaker.Status.Failed)
                                            {
                                                // A failure is dispatched immediately, and the
                                                // handshake is dropped. The connection stays open,
                                                // and the loop continues in post-handshake mode.
                                                receivedMsg.Clear();
                                                Protocol failedResponse = this.handShaker.responseProtocol;
                                                UnityThreadHelper.Dispatcher.Dispatch(delegate
                                                {
                                                    MessageDispatcher.Instance.DispatchOneMessage(failedResponse);
                                                });
                                                this.handShaker = null;
                                            }
                                        }
                                    }
                                    // GetBytes has already copied the data, so the packet can be
                                    // released even though protocols still reference the copied
                                    // array.
                                    @event.Packet.Dispose();
                                }
                            }
                            else
                            {
                                // The Connect event is where the handshake frame is sent, directly
                                // and reliably, and where pinging starts at a 1000 ms interval.
                                UnityEngine.Debug.Log("[ENET]: Send Login " + handshakeInfo.msgno);
                                this.server.Send(0, this.CreateEnetMessage(handshakeInfo.msgno, handshakeInfo.stream), PacketFlags.Reliable);
                                this.server.SetPingInterval(1000);
                            }
                        }
                        // The abort requested by Connect or Disconnect is seen here once per pass,
                        // after events are serviced. The peer is then dropped at once.
                        if (UnityThreading.ThreadBase.CurrentThread.ShouldStop)
                        {
                            this.server.DisconnectNow(0u);
                            break;
                        }
                        if (disconnected)
                        {
                            break;
                        }
                        // Only after the handshake, received protocols are dispatched in arrival
                        // order, and queued frames are fetched for sending. `receivedMsg` is a new
                        // list each pass, so each closure sees only its own pass.
                        if (this.handShaker == null)
                        {
                            UnityThreadHelper.Dispatcher.Dispatch(delegate
                            {
                                foreach (Protocol message in receivedMsg)
                                {
                                    MessageDispatcher.Instance.DispatchOneMessage(message);
                                }
                            });
                            if (task == null)
                            {
                                task = UnityThreadHelper.Dispatcher.Dispatch<KeyValuePair<byte[][], byte[][]>>(delegate
                                {
                                    byte[][] reliable = this.sendQueue.ToArray();
                                    this.sendQueue.Clear();
                                    byte[][] unreliable = this.sendQueueUnReliable.ToArray();
                                    this.sendQueueUnReliable.Clear();
                                    return new KeyValuePair<byte[][], byte[][]>(reliable, unreliable);
                                });
                            }
                            // The wait is capped at 50 ms. An unfinished fetch is kept and checked
                            // again on the next pass.
                            task.WaitForSeconds(0.05f);
                            if (task.HasEnded)
                            {
                                KeyValuePair<byte[][], byte[][]> result = task.Result;
                                task = null;
                                byte[][] reliable = result.Key;
                                byte[][] unreliable = result.Value;
                                for (int i = 0; i < reliable.Length; i++)
                                {
                                    byte[] data = reliable[i];
                                    // All reliable frames in the batch go out before the
                                    // unreliable ones, all on channel 0.
                                    this.server.Send(0, data, PacketFlags.Reliable);
                                }
                                for (int i = 0; i < unreliable.Length; i++)
                                {
                                    byte[] data = unreliable[i];
                                    this.server.Send(0, data, PacketFlags.Unsequenced);
                                }
                            }
                        }
                    }
                    // Shared exit path for a requested stop and a remote disconnect. The host is
                    // disposed, and then listeners get MSG_CONNECTION_CLOSED with a null stream
                    // unless notification is suppressed.
                    if (this.host.IsInitialized)
                    {
                        this.host.Dispose();
                    }
                    if (!this.disableDisconnectNotify)
                    {
                        UnityThreadHelper.Dispatcher.Dispatch(delegate
                        {
                            Protocol protocol = new Protocol();
                            protocol.msgno = Message.MSG_CONNECTION_CLOSED;
                            protocol.stream = null;
                            MessageDispatcher.Instance.DispatchOneMessage(protocol);
                        });
                    }
                }
                catch (Exception ex)
                {
                    if (this.host.IsInitialized)
                    {
                        this.host.Dispose();
                    }
                    if (!this.disableDisconnectNotify)
                    {
                        UnityThreadHelper.Dispatcher.Dispatch(delegate
                        {
                            Protocol protocol = new Protocol();
                            protocol.msgno = Message.MSG_CONNECTION_CLOSED;
                            protocol.stream = null;
                            MessageDispatcher.Instance.DispatchOneMessage(protocol);
                        });
                    }
                    UnityEngine.Debug.LogError(ex);
                }
            });
        }

        /// <summary>
        /// Requests a stop with a wait of up to 1 s. This does not suppress the close notification,
        /// so listeners still receive MSG_CONNECTION_CLOSED. Nothing happens if no worker is
        /// running.
        /// </summary>
        public void Disconnect()
        {
            UnityEngine.Debug.LogError("[ENET]: INVOKE DISCONNECT");
            if (this.thread == null || !this.thread.IsAlive)
            {
                return;
            }
            this.thread.AbortWaitForSeconds(1f);
        }
    }

    /// <summary>
    /// A decoded message: its number and body stream. The stream is null for the connection-closed
    /// notification and for the synthetic reconnect failure.
    /// </summary>
    public class Protocol
    {
        public int msgno;

        public MemoryStream stream;
    }
}
