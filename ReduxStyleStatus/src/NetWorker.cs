/*
 * Runs network I/O on background threads that share a common Worker lifecycle. Run starts a thread
 * that resets the three events, sets workingEvent and calls the subclass's DoWork. When DoWork
 * returns or throws, diedEvent is set and status becomes Terminated; an exception also sets
 * errorEvent. The UDP and TCP receivers turn incoming bytes into Protocol records (a big-endian
 * 2-byte msgno plus payload) and enqueue them on their ring buffer. SenderWorker drains its own
 * ring buffer through Transport each time sendResetEvent fires. The sender and the TCP receiver
 * share keepAliveResetEvent for the msgno 2 round trip, and NetworkInfo for time-sync caches and
 * the message to resend after a failure.
 */
using UnityEngine;
using torlarex;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.IO;
using DisruptorUnity3d;


/// <summary>
/// Base for one background thread: Run starts it, ForceQuit asks DoWork's loop to stop, and
/// Terminate aborts it.
/// </summary>
internal class Worker
{
    /// <summary>
    /// Queue the subclass reads from or writes into; it is passed in by the caller, so other code
    /// on other threads can share it.
    /// </summary>
    public RingBuffer<Protocol> channel;
    /// <summary>
    /// Manual-reset events stay signalled until Run resets them at the start of the next thread, so
    /// a waiter can observe them after the fact.
    /// </summary>
    public ManualResetEvent errorEvent;
    public ManualResetEvent workingEvent;
    public ManualResetEvent diedEvent;
    private Thread t;
    public WorkerStatus status;
    /// <summary>
    /// Checked only at the top of each DoWork loop, so a thread blocked in Receive, Read or WaitOne
    /// keeps waiting until that call returns.
    /// </summary>
    protected bool shouldQuit;

    public Worker(RingBuffer<Protocol> queue)
    {
        status = WorkerStatus.Start;
        channel = queue;
        errorEvent = new ManualResetEvent(false);
        workingEvent = new ManualResetEvent(false);
        diedEvent = new ManualResetEvent(false);
    }
    public bool isWorking()
    {
        return status == WorkerStatus.Working;
    }

    /// <summary>
    /// Closes the three events; Run must not be called again after this, because the new thread
    /// would Reset closed handles.
    /// </summary>
    public void ReleaseResource()
    {
        errorEvent.Close();
        workingEvent.Close();
        diedEvent.Close();
    }

    public virtual void DoWork()
    {
        Debug.Log("NOT HERE PLEASE");
    }

    public void Run()
    {
        // Each Run creates a fresh thread, so the events are reset here rather than in the
        // constructor to clear signals left by an earlier run.
        t = new Thread(delegate ()
        {
            this.errorEvent.Reset();
            this.workingEvent.Reset();
            this.diedEvent.Reset();

            try
            {
                this.workingEvent.Set();
                this.status = WorkerStatus.Working;
                this.DoWork();

            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError("Worker Encounter Error");
                UnityEngine.Debug.LogError(e);
                this.errorEvent.Set();
                this.status = WorkerStatus.Terminated;

            }
            // Reached after a normal return and after a caught exception, so waiters on diedEvent
            // learn of both.
            this.diedEvent.Set();
            this.status = WorkerStatus.Terminated;
        });
        this.t.Start();
    }

    public void ForceQuit()
    {
        shouldQuit = true;
    }

    /// <summary>
    /// Aborts the thread and drops the reference; a later Run creates a new one.
    /// </summary>
    public void Terminate()
    {
        if (t != null)
        {
            t.Abort();

            t = null;
        }
    }
}




/// <summary>
/// Receives whole UDP datagrams and queues each one as a Protocol record.
/// </summary>
internal class UDPRecvWorker : Worker
{
    private UdpClient uClient;

    public UDPRecvWorker(RingBuffer<Protocol> queue, UdpClient uClient) : base(queue)
    {
        this.uClient = uClient;
    }

    public override void DoWork()
    {
    

            // Receive fills this with the sender's address; the address is not used afterwards.
            IPEndPoint endPoint = null;
            while (!shouldQuit)
            {
   

                // Blocks until a datagram arrives; an exception here leaves DoWork, and Run then
                // marks the worker Terminated.
                var bytes = uClient.Receive(ref endPoint);

                var tmpStr2 = Encoding.UTF8.GetString(bytes);

                var len = bytes.Length;

                // A datagram needs at least the 2 msgno bytes; shorter ones are dropped.
                if (len < 2)
                {
                    continue;
                }


                // Big-endian: bytes 0x10 0x02 give (0x10 << 8) | 0x02 = 4098.
                int msgno = (bytes[0] << 8)
                    | (bytes[1] << 0);




                MemoryStream stream = new MemoryStream(len - 2);




                // After this Write the stream position sits at the end, so the consumer must seek
                // back or use ToArray to read the payload.
                stream.Write(bytes, 2, len - 2);


                Protocol p = new Protocol();
                p.msgno = msgno;
                p.stream = stream;

                channel.Enqueue( p);
            }
         
    }
}

/// <summary>
/// Reads length-prefixed frames from a TCP stream. Keep-alive replies, pings and time-sync replies
/// are handled here; every other frame is queued.
/// </summary>
internal class TCPRecvWorker : Worker
{
	private NetworkStream mStream;
	private AutoResetEvent keepAliveResetEvent;
	/// <summary>
	/// 65535 is the largest length a 2-byte prefix can express, so any frame body fits.
	/// </summary>
	byte[] buf = new byte[65535];
    byte[] header = new byte[2];
	public TCPRecvWorker(RingBuffer<Protocol> queue, NetworkStream mStream, AutoResetEvent keepAliveResetEvent) : base(queue)
    {
		this.mStream = mStream;
		this.keepAliveResetEvent = keepAliveResetEvent;
	}

    



    public override void DoWork()
    {
        

            while (!shouldQuit)
            {


               

                // A frame is a 2-byte big-endian length followed by that many bytes, the first two
                // of which are the msgno.
                var bytesRead = this.mStream.Read(header, 0, header.Length);

  
                int read = bytesRead;

                // Read returning 0 means the peer closed the connection; the exception ends the
                // thread through Run's catch.
                if( bytesRead == 0 ) {
                    throw new System.Exception ("CONNECTION OUT");
                }

                // Read may return fewer bytes than asked, so this keeps reading until both header
                // bytes are in.
                while (read < header.Length) {
                    var tmp = this.mStream.Read(header, read, header.Length - read);

                    if( tmp == 0 ) {
                        throw new System.Exception ("CONNECTION OUT");
                    }
                    read += tmp;
                    bytesRead = read;
                }

                
                int len = (header[0] << 8
                    | header[1] << 0);

                // A body shorter than 2 bytes cannot hold a msgno, so it is read past and ignored.
                if (len < 2)
                {
                    if (len > 0 && this.mStream.Read(buf, 0, len) == 0)
                    {
                        throw new System.Exception("CONNECTION OUT");
                    }
                    continue;
                }


       


                bytesRead = this.mStream.Read(buf, 0, len);

                if (bytesRead == 0)
                {
                    throw new System.Exception("CONNECTION OUT");
                }

                read = bytesRead;



                // Loops until the whole body is in. For example, header 0x00 0x05 needs 5 body
                // bytes: 2 msgno bytes and 3 payload bytes.
                while (read < len) {
                    var tmp = this.mStream.Read(buf, read, len - read);

                    if( tmp == 0 ) {
                        throw new System.Exception ("CONNECTION OUT");
                    }

                    read += tmp;
                    bytesRead = read;
                }



                int msgno = (buf[0] << 8)
                    | (buf[1] << 0);

            






                // Keep-alive reply: setting the event wakes SenderWorker, which is waiting up to
                // 5000 ms for it. The frame is not queued.
                if (msgno == 2)
                {




                    keepAliveResetEvent.Set();
                    continue;
                }
                else if (msgno == 1)
                {

                    // A msgno 1 frame is answered at once with msgno 1 and an empty JSON object,
                    // and is not queued.
                    NetManager.Instance.Send(1, new MemoryStream(Encoding.UTF8.GetBytes("{}")));




                    continue;
                }



                MemoryStream stream = new MemoryStream(bytesRead - 2);




                stream.Write(buf, 2, bytesRead - 2);

                Protocol p = new Protocol();
                p.msgno = msgno;
                p.stream = stream;
                if (msgno != 4098)
                {
                    channel.Enqueue(p);
                }
                else {
             
                    // Time-sync reply: localTime is the value SenderWorker stamped when it sent
                    // the request, so del is the full round trip.
                    string sync_time_str = Encoding.UTF8.GetString(stream.ToArray());

                    var sync_time = JsonUtility.FromJson<sync_messages.SyncTimeMsg>(sync_time_str);
                    var receive_time = NetManager.getTime();
                    float del = receive_time - sync_time.localTime;


                    // Only a round trip shorter than the best seen so far updates the caches. The
                    // server time is estimated as serverTime plus half the round trip; for example
                    // localTime 100, receive 140 and serverTime 1000 give del 40 and
                    // server_time_cache 1020.
                    if (del < NetworkInfo.delay) {
                        sync_time.__delay = del;
                        NetworkInfo.delay = del;
                        NetworkInfo.server_time_cache = sync_time.serverTime + (receive_time - sync_time.localTime) / 2;

                        NetworkInfo.local_time_cache = receive_time;
                        Debug.LogWarning("DDDDDDDDDDDDDDDDDDD");
                        Debug.LogWarning(del);
                    }

                    // A request sent with a null stream comes back with duringCab set; it still
                    // updates the caches above but is not queued.
                    if (!sync_time.duringCab)
                    {
                        sync_time.__serverTime = NetworkInfo.server_time_cache;
                        sync_time.__localTime = NetworkInfo.local_time_cache;
                        // The payload is re-serialized so the consumer receives the cached server
                        // and local times along with the reply.
                        p.stream = new MemoryStream(Encoding.UTF8.GetBytes(JsonUtility.ToJson(sync_time)));

                        channel.Enqueue(p);
                    }

                }



            }

    }

}

/// <summary>
/// Sends queued messages over TCP, with keep-alive timing and time-sync stamping.
/// </summary>
internal class SenderWorker : Worker
{

	private AutoResetEvent sendResetEvent;
	private AutoResetEvent keepAliveResetEvent;
	private Transport transport;

    public SenderWorker(RingBuffer<Protocol> queue, AutoResetEvent keepAliveResetEvent, AutoResetEvent sendResetEvent, Transport _transport) : base(queue)
    {
        transport = _transport;

		this.sendResetEvent = sendResetEvent;
		this.keepAliveResetEvent = keepAliveResetEvent;

	}
    public override void DoWork()
    {

            bool hasError = false;
            Protocol fail = null;

        try
        {
        

            // A message that failed in an earlier run is sent first; its stream is rewound because
            // the earlier attempt left the position past the data.
            if (NetworkInfo.lastFailProtocol != null)
            {
                NetworkInfo.lastFailProtocol.stream.Seek(0, SeekOrigin.Begin);
                transport.SendTCPMessage(NetworkInfo.lastFailProtocol.msgno, NetworkInfo.lastFailProtocol.stream);
                NetworkInfo.lastFailProtocol = null;
            }



            long lastSendTime = 0;
            while (!shouldQuit)
            {
      
              
                // Auto-reset event: one signal wakes one pass, and that pass drains everything
                // queued.
                sendResetEvent.WaitOne();

                fail = null;
                // fail keeps the message being handled so the catch below knows which one to keep
                // for resending.
                hasError = true;


				while (channel.TryDequeue(out fail)){
					if (fail.msgno == 2) {
						// Cleared before sending so that a stale keep-alive signal cannot satisfy
						// the wait below.
						keepAliveResetEvent.Reset ();
						lastSendTime = NetManager.getTime ();
					}
                    if (fail.msgno == 4098){
                        // The outgoing time-sync body is always rebuilt, stamped with the current
                        // local time; serverTime -1 is what is sent before the server fills it in.
                        sync_messages.SyncTimeMsg syncMsg = new sync_messages.SyncTimeMsg();
                        syncMsg.localTime = NetManager.getTime();
                        syncMsg.serverTime = -1;
                        if (fail.stream == null)
                        {
                            syncMsg.duringCab = true;
                        }
                        var msgStr = Encoding.UTF8.GetBytes(JsonUtility.ToJson(syncMsg));
                        var stream = new MemoryStream(msgStr);
                        fail.stream = stream;
                        
                       
                    }
                        transport.SendTCPMessage (fail.msgno, fail.stream);
				

						if (fail.msgno == 4097) {
						    Debug.Log("SENG LOGIN");
						}
						if (fail.msgno == 2) {

							// Waits for TCPRecvWorker to see the keep-alive reply; delayMs becomes
							// the measured round trip, or 5000 on timeout.
							bool left = keepAliveResetEvent.WaitOne (5000);
                        NetworkInfo.delayMs = NetManager.getTime() - lastSendTime;
                      
                        if (!left) {
                            NetworkInfo.delayMs = 5000;

                            // The throw leaves the loop and ends the thread.
                            throw new System.Exception ("Connection must be out..");
						}
					}
				}
			}
        }
        catch (System.Exception e)
        {

            // Keep-alives are never kept for resending; any other message that was in flight is
            // stored so the next SenderWorker sends it first.
            if(hasError && fail != null && fail.msgno != 2)
            {
                NetworkInfo.lastFailProtocol = fail;
            }
            // Rethrown so that Run's catch sets errorEvent and marks the worker Terminated.
            throw e;
        }
    }

}
