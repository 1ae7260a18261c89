/*
 * Owns the client's server connection: it connects, handshakes, starts the UDP, TCP and send
 * workers, and watches them from a background thread. InitUsingLogin must succeed before Run,
 * because Run waits on the workers' error events. When a worker signals an error, the Run thread
 * tears everything down and reconnects with a token. Server switches requested through
 * WalkToAnotherServer are queued and carried out on that same thread. DisConnect stops the loop,
 * joins the thread and closes the shared events.
 */
using System;
using UnityEngine;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using LitJson;
using System.Text;
using DisruptorUnity3d;
using torlarex;

class Supervisor
{
    public delegate void HandShakeMethod();
    /// <summary>
    /// Set only by DisConnect, so the Run thread's catch block does not queue a close-connection
    /// notice for a shutdown that was asked for.
    /// </summary>
    bool safeDied = false;
    
    public UDPRecvWorker udper = null;
    public TCPRecvWorker tcper = null;
    public SenderWorker sender = null;
    /// <summary>
    /// True only while the Run thread is inside ReconnectHandler.
    /// </summary>
    public bool duringReconnection = false;
    Transport transport;
    /// <summary>
    /// Handed to both the TCP receiver and the sender; Init sets it once the handshake is done.
    /// </summary>
    AutoResetEvent keepAliveResetEvent = new AutoResetEvent(false);
    /// <summary>
    /// A command from a caller thread for the Run thread; id 2 carries the target address in Obj
    /// and the fallback address in Ori.
    /// </summary>
    private class NetManagerMsg
    {
        public uint id;
        public System.Object Obj;
        public System.Object Ori;
    }
    /// <summary>
    /// Holds up to 100 commands; clientEvent wakes the Run thread to drain them.
    /// </summary>
    RingBuffer<NetManagerMsg> mClientBuffer = new RingBuffer<NetManagerMsg>(100);
    public AutoResetEvent clientEvent = new AutoResetEvent(false);
    public bool shouldQuit = false;
    /// <summary>
    /// The Run thread, joined by DisConnect. Init declares its own local t, which is a different
    /// thread.
    /// </summary>
    Thread t = null;
    public Supervisor()
    {
        transport = new Transport();
        UnityEngine.Debug.Log("===========SUPERVISOR CONSTRUCT ==========");
    }

    /// <summary>
    /// Flags are set before the sockets close, so the Run thread treats the failures that follow as
    /// a requested shutdown. Sending message 4100 with an empty body is best effort, and any error
    /// is ignored. After this call clientEvent is closed, so no more commands can be queued.
    /// </summary>
    public void DisConnect()
    {
        UnityEngine.Debug.Log("Indicate to QUIT");
        // 设置退出相关的事件
        safeDied = true;
        shouldQuit = true;
        
        // CLOSE SOCKET
        try
        {
            transport.SendTCPMessage(4100, new MemoryStream());
        }
        catch { }
        CloseTransports();

        // JOIN MAIN THREAD
        UnityEngine.Debug.Log("Wait for Main Thread to quit");
        if (t != null)
        {
            t.Join();
            t = null;
        }
        UnityEngine.Debug.Log("All QUIT");
        ReleaseResources();
    }

    /// <summary>
    /// Only queues the request and wakes the Run thread, which does the reconnect; the caller does
    /// not wait for the result.
    /// </summary>
    public void WalkToAnotherServer(string ip, string origin_ip)
    {
        Supervisor.NetManagerMsg msg = new Supervisor.NetManagerMsg();
        msg.id = 2; // walk to server
        msg.Obj = ip;
        msg.Ori = origin_ip;

        mClientBuffer.Enqueue(msg);
        clientEvent.Set();
    }

    /// <summary>
    /// True only when all three workers exist and each reports Working.
    /// </summary>
    public bool IsConnected()
    {
        return udper != null &&
               tcper != null &&
               sender != null &&
               udper.status == WorkerStatus.Working &&
               tcper.status == WorkerStatus.Working &&
               sender.status == WorkerStatus.Working;
    }

    /// <summary>
    /// Reads one framed TCP message directly from the stream; it is used only during handshakes,
    /// before the workers start. The frame is a 2-byte big-endian length followed by that many
    /// bytes, the first two of which are the message number. For example, header 00 05 gives num 5:
    /// the body is 5 bytes, msgno comes from the first two, and the stream holds the other 3. Any
    /// short read or zero-byte read throws.
    /// </summary>
    private Protocol RecvHelper()
    {
        byte[] buffer = new byte[1024 * 10];
        byte[] header = new byte[2];
        int len = transport.tStream.Read(header, 0, header.Length);
        if (len == 0)
        {
            throw new System.Exception("Error RECV LOGIN RESPONSE");
        }
        while (len < header.Length)
        {
            int len2 = transport.tStream.Read(header, len, header.Length - len);
            if (len2 == 0)
            {
                throw new System.Exception("Error RECV LOGIN RESPONSE");
            }
            len += len2;
        }
        UInt16 num = (UInt16)((header[0] << 8) | header[1]);
        // A length below 2 could not hold a message number, and one above 10240 would not fit in
        // the buffer.
        if (num < 2 || num > buffer.Length)
        {
            throw new System.Exception("Error RECV LOGIN RESPONSE");
        }
        len = transport.tStream.Read(buffer, 0, num);
        if (len == 0)
        {
            throw new System.Exception("Error RECV LOGIN RESPONSE");
        }
        while (len < num)
        {
            int len2 = transport.tStream.Read(buffer, len, num - len);
            if (len2 == 0)
            {
                throw new System.Exception("Error RECV LOGIN RESPONSE");
            }
            len += len2;
        }
        int msgno = (int)((buffer[0] << 8) | buffer[1]);
        // The stream is left positioned at its end; callers that pass it on rewind it first.
        System.IO.MemoryStream received = new MemoryStream(len - 2);
        received.Write(buffer, 2, len - 2);
        Protocol protocol = new Protocol();
        protocol.msgno = msgno;
        protocol.stream = received;
        return protocol;
    }

    bool LoginHandShake(MemoryStream loginStream)
    {
        transport.SendTCPMessage(4097, loginStream);
        var protoMsg = RecvHelper();
        // Waits for the reply that carries the same number as the request. A message 1 that
        // arrives meanwhile is answered at once with "{}", and any other message is dropped.
        while (protoMsg.msgno == 1 || protoMsg.msgno != 4097)
        {
            if (protoMsg.msgno == 1)
            {
                transport.SendTCPMessage(1, new MemoryStream(System.Text.Encoding.UTF8.GetBytes("{}")));
            }
            protoMsg = RecvHelper();
        }
        try
        {
            String data = System.Text.Encoding.UTF8.GetString(protoMsg.stream.ToArray());
            JsonData response = LitJson.JsonMapper.ToObject(data);
            sync_messages.LoginMessageRes res = sync_messages.ParseHelper.ParseLoginMessageRes(response);
            // The reply is also passed on to the game through the receive buffer, rewound so it
            // can be read from the start.
            protoMsg.stream.Seek(0, SeekOrigin.Begin);
            NetworkInfo.mRecvBuffer.Enqueue(protoMsg);
            // Only statusCode 200 counts as success; a parse error also returns false.
            if (res.statusCode != 200)
            {
                return false;
            }
            return true;
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError(ex);
            return false;
        }
    }

    /// <summary>
    /// Starts from a delay of 9999 and runs ten exchanges, so only ever-shorter round trips replace
    /// the estimate.
    /// </summary>
    void TimeSyncHandShake()
    {
        NetworkInfo.delay = 9999f;
        for (int i = 0; i < 10; ++i)
        {
            TimeSyncHandShakeOneTime();
        }
    }

    void TimeSyncHandShakeOneTime()
    {
        sync_messages.SyncTimeMsg syncMsg = new sync_messages.SyncTimeMsg();
        syncMsg.localTime = NetManager.getTime();
        syncMsg.serverTime = -1;
        var json_string = JsonUtility.ToJson(syncMsg);
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json_string);
        MemoryStream stream = new MemoryStream(bytes);
        transport.SendTCPMessage(4098, stream);
        var protoMsg = RecvHelper();
        while (protoMsg.msgno == 1 || protoMsg.msgno != 4098)
        {
            if (protoMsg.msgno == 1)
            {
                transport.SendTCPMessage(1, new MemoryStream(System.Text.Encoding.UTF8.GetBytes("{}")));
            }
            protoMsg = RecvHelper();
        }
        syncMsg = JsonUtility.FromJson<sync_messages.SyncTimeMsg>(System.Text.Encoding.UTF8.GetString(protoMsg.stream.ToArray()));
        long tmpLocal = NetManager.getTime();
        // The round trip measured with the local clock; the server time it implies is taken as the
        // middle of the trip. For example, sent at 1000, received at 1040 and stamped 5000 by the
        // server gives a delay of 40 and a __serverTime of 5020.
        float delay = (tmpLocal - syncMsg.localTime);
        if (delay < NetworkInfo.delay)
        {
            syncMsg.__serverTime = syncMsg.serverTime + (tmpLocal - syncMsg.localTime) / 2;
            syncMsg.__localTime = tmpLocal;
            syncMsg.__delay = delay;
            NetworkInfo.delay = delay;
            UnityEngine.Debug.LogWarning("DDDDDDDDDDDDDDDDDDD");
            UnityEngine.Debug.LogWarning(delay);
            UnityEngine.Debug.LogWarning(NetworkInfo.server_time);
            UnityEngine.Debug.LogWarning(NetworkInfo.local_time);
            protoMsg.stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(syncMsg)));
            // Each improved sample is queued, so the game can receive several, each better than
            // the one before.
            NetworkInfo.mRecvBuffer.Enqueue(protoMsg);
        }
    }

    /// <summary>
    /// Sends {"token": serverToken} under sendno, where 4103 is used for reconnect and 4117 for a
    /// server switch. It then waits for the reply with the same number. A statusCode other than 200
    /// throws, which makes Init count the attempt as failed and retry.
    /// </summary>
    void ReConnectHandShakeHelper(int sendno)
    {
        string token = GameController.manager.serverToken;
        // Construct ReConnection Message
        StringBuilder sb = new StringBuilder();
        JsonWriter jw = new JsonWriter(sb);
        jw.WriteObjectStart();
        jw.WritePropertyName("token");
        jw.Write(token);
        jw.WriteObjectEnd();

        var json_string = sb.ToString();
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(json_string);
        MemoryStream stream = new MemoryStream(bytes);
        transport.SendTCPMessage(sendno, stream);

        var protoMsg = RecvHelper();
        while (protoMsg.msgno == 1 || protoMsg.msgno != sendno)
        {
            if (protoMsg.msgno == 1)
            {
                transport.SendTCPMessage(1, new MemoryStream(System.Text.Encoding.UTF8.GetBytes("{}")));
            }
            protoMsg = RecvHelper();
        }
        
        string data = System.Text.Encoding.UTF8.GetString(protoMsg.stream.ToArray());
        JsonData responseData = LitJson.JsonMapper.ToObject(data);
        UnityEngine.Debug.Log("data : " + data);
        int status_code = (int)responseData["statusCode"];
        if (status_code != 200)
        {
            throw new System.Exception("Reconnection failed");
        }

        UnityEngine.Debug.Log("RECONNECTION SUCC");
        protoMsg.stream.Seek(0, SeekOrigin.Begin);
        NetworkInfo.mRecvBuffer.Enqueue(protoMsg);
    }

    /// <summary>
    /// Order matters. The sockets are closed first, then each worker is told to quit. Only the
    /// workers still running are waited for through diedEvent, and sendResetEvent is set so the
    /// sender wakes. After that the resources are released and the references cleared, which is why
    /// IsConnected returns false afterwards.
    /// </summary>
    void UnInit()
    {
        CloseTransports();
        var waitArray = new System.Collections.Generic.List<WaitHandle>();
        if (udper != null)
        {
            udper.ForceQuit();
            if (udper.isWorking())
                waitArray.Add(udper.diedEvent);
        }
        if (tcper != null)
        {
            tcper.ForceQuit();
            if (tcper.isWorking())
                waitArray.Add(tcper.diedEvent);
        }
        if (sender != null)
        {
            sender.ForceQuit();
            if (sender.isWorking())
                waitArray.Add(sender.diedEvent);
        }
        NetworkInfo.sendResetEvent.Set();
        // WaitAll throws on an empty array, so it is called only when some worker is still
        // running.
        if (waitArray.Count > 0)
            WaitHandle.WaitAll(waitArray.ToArray());

        if (udper != null)
            udper.ReleaseResource();
        if (tcper != null)
            tcper.ReleaseResource();
        if (sender != null)
            sender.ReleaseResource();

        udper = null;
        sender = null;
        tcper = null;
    }

    public bool InitUsingLogin(MemoryStream loginStream)
    {
        // Login gets a single attempt; a rejected login throws, so that attempt counts as failed.
        HandShakeMethod handshakeMethod = delegate 
        {
            var val = LoginHandShake(loginStream);
            if (val != true)
            {
                throw new System.Exception("Login rejected by server");
            }
            TimeSyncHandShake();
        };
        return Init(1, handshakeMethod);
    }

    /// <summary>
    /// Runs up to retry_count attempts on a helper thread, while the caller waits for either
    /// completion or a one-shot 60-second timer. It returns true only if completion came first and
    /// an attempt succeeded. If the timer wins, later retries are cut off, because finally aborts
    /// the helper thread.
    /// </summary>
    bool Init(int retry_count, HandShakeMethod handshake)
    {
        AutoResetEvent finishedEvent = new AutoResetEvent(false);
        bool failed = true;
        AutoResetEvent timerEvent = new AutoResetEvent(false);
        Timer timer = new Timer((o) => { timerEvent.Set(); });
        timer.Change((60) * (1000), 0);
        Thread t = new Thread(() =>
        {
            for (int i = 0; i < retry_count; ++i)
            {
                try
                {
                    if (shouldQuit)
                    {
                        break;
                    }
                    transport.InitConnect(NetworkInfo.mIp, NetworkInfo.mPort);
                    udper = new UDPRecvWorker(NetworkInfo.mRecvBufferUDP, transport.uClient);
                    tcper = new TCPRecvWorker(NetworkInfo.mRecvBuffer, transport.tStream, keepAliveResetEvent);
                    sender = new SenderWorker(NetworkInfo.mSendBuffer, keepAliveResetEvent, NetworkInfo.sendResetEvent, transport);
                    // The handshake reads the TCP stream itself, so the workers are started only
                    // after it returns.
                    handshake();
                    keepAliveResetEvent.Set();
                    NetworkInfo.sendResetEvent.Set();
                    udper.Run();
                    tcper.Run();
                    sender.Run();
                    failed = false;
                    finishedEvent.Set();
                    return;
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogError("Error While Init Connection, retry times: " + i.ToString() + "/" + retry_count);
                    UnityEngine.Debug.LogError(ex);
                    UnInit();
                    // After a failed attempt everything built so far is torn down, and the next
                    // try follows 8 seconds later unless shutdown was asked for.
                    if (!shouldQuit)
                        Thread.Sleep(8 * 1000);
                }
            }
            failed = true;
            finishedEvent.Set();
        });
        try
        {
            t.Start();
            WaitHandle[] waitArray = new WaitHandle[2] { finishedEvent, timerEvent };
            var id = WaitHandle.WaitAny(waitArray);
            UnityEngine.Debug.Log("Init Thread Returned");
            UnityEngine.Debug.Log(id);
            UnityEngine.Debug.Log(failed);
            if (id == 0)
            {
                if (failed)
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError("Error when Init Connection with server");
            UnityEngine.Debug.LogError(ex);
            return false;
        }
        finally
        {
            timer.Dispose();
            finishedEvent.Close();
            timerEvent.Close();
            if (t != null)
            {
                t.Abort();
                t = null;
            }
        }
    }

    public void ReleaseResources()
    {
        keepAliveResetEvent.Close();
        clientEvent.Close();
    }

    void CloseTransports()
    {
        UnityEngine.Debug.Log("Transport Closed");
        transport.ReleaseConnect();
    }

    /// <summary>
    /// Drops the current connection and reconnects to NetworkInfo.mIp with message 4117, allowing
    /// up to 5 attempts.
    /// </summary>
    bool WalkToServerHandler()
    {
        try {
            UnInit();
            HandShakeMethod handshakeMethod = delegate
            {
                ReConnectHandShakeHelper(4117);
                TimeSyncHandShake();
            };
            return Init(5, handshakeMethod);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError(ex);
            return false;
        }
    }
    /// <summary>
    /// Same as WalkToServerHandler, but the token handshake uses 4103.
    /// </summary>
    bool ReconnectHandler()
    {
        try
        {
            UnityEngine.Debug.Log("Enter Re-Connect Routine");
            UnInit();
            HandShakeMethod handshakeMethod = delegate {
                ReConnectHandShakeHelper(4103);
                TimeSyncHandShake();
            };
            return Init(5, handshakeMethod);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError(ex);
            return false;
        }
    }

    /// <summary>
    /// Drains every queued command and returns false if any of them failed, which ends the Run
    /// loop.
    /// </summary>
    bool CommandHandler()
    {
        NetManagerMsg msg = null;
        bool iRet = true;
        while (mClientBuffer.TryDequeue(out msg))
        {
            if (msg.id == 2) // walk to another server
            {
                string new_ip = (string)msg.Obj;
                string origin_ip = (string)msg.Ori;
                NetworkInfo.mIp = new_ip;
                bool succ = false;
                succ = WalkToServerHandler();
                // A failed switch is reported to the game as a 4117 reply with statusCode 111. The
                // client then goes back to origin_ip if one was given. With an empty origin_ip it
                // stays failed.
                if (succ == false)
                {

                    Protocol protoMsg = new torlarex.Protocol();
                    protoMsg.msgno = 4117;
                    StringBuilder sb = new StringBuilder();
                    JsonWriter jw = new JsonWriter(sb);
                    jw.WriteObjectStart();
                    jw.WritePropertyName("statusCode");
                    jw.Write(111);
                    jw.WriteObjectEnd();
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
                    MemoryStream stream = new MemoryStream(bytes);
                    protoMsg.stream = stream;
                    NetworkInfo.mRecvBuffer.Enqueue(protoMsg);
                    if (origin_ip != string.Empty)
                    {
                        NetworkInfo.mIp = origin_ip;
                        try
                        {
                            WalkToServerHandler();
                            succ = true;
                        }
                        catch
                        {
                            succ = false;
                        }
                    }
                }
                iRet = iRet && succ;
            }
        }
        return iRet;
    }

    /// <summary>
    /// Supervision loop on its own thread. Handles 0 to 2 are worker errors and lead to a
    /// reconnect, 3 is a queued command, and 4 fires every 10 seconds to send an empty message 2.
    /// The shouldQuit flag is only seen once some handle wakes the loop. Whatever happens, finally
    /// tears the workers down.
    /// </summary>
    public void Run()
    {
        t = new Thread(() =>
        {
            AutoResetEvent timerEvent = null;
            Timer timer = null;
            try
            {
                timerEvent = new AutoResetEvent(false);
                timer = new Timer((o) => { timerEvent.Set();});
                WaitHandle[] waitHandle = new WaitHandle[5]
                                      {
                                          udper.errorEvent,
                                          tcper.errorEvent,
                                          sender.errorEvent,
                                          clientEvent,
                                          timerEvent
                                      };
                timer.Change(10 * (1000), 10 * (1000));  // wait for 10 secs
                bool failed = false;
                while (true)
                {
                    int idx = WaitHandle.WaitAny(waitHandle);
                    if (shouldQuit)
                    {
                        break;
                    }

                    switch (idx)
                    {
                        case 0:
                        case 1:
                        case 2:
                            duringReconnection = true;
                            failed = !ReconnectHandler();
                            duringReconnection = false;
                            // A successful reconnect or switch creates new worker objects, so the
                            // handle array is rebuilt to watch their error events.
                            if (failed == false)
                                waitHandle = new WaitHandle[5]
                                      {
                                          udper.errorEvent,
                                          tcper.errorEvent,
                                          sender.errorEvent,
                                          clientEvent, 
                                          timerEvent
                                      };
                            break;
                        case 3:
                            failed = !CommandHandler();
                            if (failed == false)
                                waitHandle = new WaitHandle[5]
                                      {
                                          udper.errorEvent,
                                          tcper.errorEvent,
                                          sender.errorEvent,
                                          clientEvent,
                                          timerEvent
                                      };
                            break;
                        case 4:
                            MemoryStream stream = new MemoryStream();
                            NetManager.Instance.Send(2, stream);
                            break;
                    }

                    if (failed)
                    {
                        // Once recovery fails, the game is told to close the connection and the
                        // loop ends.
                        NetworkInfo.EnqueueCloseConnecton();
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex);
                if (safeDied == false)
                {
                    NetworkInfo.EnqueueCloseConnecton();
                }
            }
            finally
            {
                if (timer != null)
                {
                    timer.Dispose();
                }
                if (timerEvent != null)
                {
                    timerEvent.Close();
                }
                UnInit();
            }
        });
        t.Start();
    }

    public void SendUDPMessage(int msgno, MemoryStream stream, UInt32 id)
    {
        transport.SendUDPMessage(msgno, stream, id);
    }
}
