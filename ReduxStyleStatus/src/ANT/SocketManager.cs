/*
 * Keeps one loopback TCP link between the game and a single local client. IssueListen accepts one
 * connection on a worker thread and publishes it through _networkStream, which every other member
 * reads to decide whether a connection exists. Init starts a receive loop that reads
 * header-then-data frames with TCPBufferHelper and passes frames shaped like a JSON object to the
 * registered receive actions. SendMessage writes the matching header and UTF-8 payload. An aborted
 * or reset connection makes CleanResource tear everything down, after which the loop fires the
 * close action once; Destory can also stop the loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityThreading;

namespace ANT
{
    /// <summary>
    /// One flat shape serves every message in both directions; JsonUtility maps public fields by
    /// name, so these field names are the JSON keys the other process sees.
    /// </summary>
    public class SocketMessageModel
    {
        public string MessageType;
        public string DeviceId;
        public string ScanDeviceModel;
        public int ConnectStatus;
        public bool BLEStatus;
        public string CharaterictisType;
        public string CharaterictisTypeData;
        public bool SupportWahoo;
        public string SendMessage;

    }

    public class SocketManager
    {
        private static readonly Lazy<SocketManager> Lazy = new Lazy<SocketManager>(() => new SocketManager());


        public static SocketManager Instance
        {
            get
            {
                return Lazy.Value;
            }
        }

        /// <summary>
        /// Set by CleanResource and cleared only by Init; it stops a second close of stream and
        /// client and signals the receive loop to fire the close action.
        /// </summary>
        private bool socketHasClosed = false;

        /// <summary>
        /// Written by the listen thread after accept and read by the receive loop, SendMessage and
        /// IsConnected; null means no connection.
        /// </summary>
        private NetworkStream _networkStream;
        private TcpClient _tcpClient;
        private TcpListener _tcpListener;

        private Action<string> _recvAction;
        private Action _winFormCloseAction;

        /// <summary>
        /// Checked once per receive loop pass; when true the loop thread returns.
        /// </summary>
        private bool threadShouldQuit = false;

        /// <summary>
        /// Closes stream and client only while socketHasClosed is false, but stops the listener
        /// whenever one exists, logging any error from that.
        /// </summary>
        private void CleanResource()
        {
            if (!socketHasClosed)
            {
                socketHasClosed = true;
                _networkStream?.Close();
                _tcpClient?.Close();
                _networkStream = null;
                _tcpClient = null;
            }

            try
            {
                if (_tcpListener != null)
                {
                    _tcpListener.Stop();
                    _tcpListener = null;
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }

        /// <summary>
        /// Actions are combined with +=, so every registration stays and each one is called per
        /// frame.
        /// </summary>
        public void SetReceiveMsgAction(Action<string> recvAction)
        {
            _recvAction += recvAction;
        }

        public void SetWinFormCloseAction(Action winFormCloseAction)
        {
            _winFormCloseAction += winFormCloseAction;
        }

        /// <summary>
        /// Reports only whether a stream was ever published and not yet cleared; a peer that has
        /// gone away still counts as connected until an abort or reset error reaches CleanResource.
        /// </summary>
        public bool IsConnected()
        {
            return _networkStream !=null;
        }

        /// <summary>
        /// Each call starts a new highest-priority thread that blocks in AcceptTcpClient until one
        /// client connects, then publishes its stream; no further clients are accepted by that
        /// thread.
        /// </summary>
        public void IssueListen()
        {

            UnityThreading.ActionThread listenThread = UnityThreadHelper.CreateThread(thread =>
             {
                 // Binds to the loopback address only, so only processes on the same machine can
                 // connect, on port 13000.
                 _tcpListener = new TcpListener(new IPEndPoint(IPAddress.Parse("127.0.0.1"), 13000));
                 _tcpListener.Start();
                 _tcpClient = _tcpListener.AcceptTcpClient();
                 _networkStream = _tcpClient.GetStream();
             
             
             }, false);
            
            listenThread.Priority = System.Threading.ThreadPriority.Highest;
            listenThread.Start();
        }

        /// <summary>
        /// Resets both flags and starts the receive loop; since the loop polls for the stream, it
        /// may be called before or after IssueListen.
        /// </summary>
        public void Init()
        {
            socketHasClosed = false;
            threadShouldQuit = false;
            ActionThread actionThread = UnityThreadHelper.CreateThread(thread =>
            {
                bool wasPublish = false;
                TCPBufferHelper helper = new TCPBufferHelper();
                while (true)
                {

                    if (threadShouldQuit)
                    {
                        Debug.Log("BLE RECV FORCE TO QUIT");
                        return;
                    }

                    // wasPublish keeps the close action to a single call per loop thread even
                    // though socketHasClosed stays true afterwards.
                    if (!wasPublish && socketHasClosed)
                    {
                        wasPublish = true;
                        _winFormCloseAction?.Invoke();
                    }

                    // Every pass waits 100 ms, plus 1 s while no stream exists, so a new
                    // connection is noticed within about 1.1 s.
                    Thread.Sleep(100);


                    if (_networkStream == null)
                    {
                        Thread.Sleep(1000);
                        continue;
                    }

                    try
                    {
                        // Header, status update, data, string, then Reset, so the next frame
                        // starts from an empty buffer.
                        helper.ReadHeader(_networkStream);
                        helper.UpdateHeaderReadStatus();
                        helper.ReadData(_networkStream);
                        string str = helper.GetReadString();
                        helper.Reset();

                        // Frames that do not start with "{" and end with "}" are dropped without
                        // notice.
                        if (str.StartsWith("{") && str.EndsWith("}"))
                        {
                            _recvAction?.Invoke(str);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Log("BLE RECV THREAD ");
                        Debug.Log(e);
                        helper.Reset();
                        Debug.Log("BUFFER IS RESETED");
                        // NetworkStream reports socket failures wrapped in an IOException, so the
                        // socket error code is taken from the inner exception.
                        if (e.InnerException is SocketException socketException)
                        {
                            // Connection aborted (Winsock's 10053) and connection reset (10054), by
                            // the portable code. Only these close the socket; other errors just
                            // loop again.
                            if (socketException.SocketErrorCode == SocketError.ConnectionAborted || socketException.SocketErrorCode == SocketError.ConnectionReset)
                            {
                                CleanResource();
                            }
                        }
                    }

                }
            }, false);
            actionThread.Priority = System.Threading.ThreadPriority.Highest;
            actionThread.Start();

        }

        /// <summary>
        /// Returns quietly without a stream; otherwise writes the header, then the payload, and
        /// swallows all write errors, tearing down only on abort or reset.
        /// </summary>
        public void SendMessage(string message)
        {
            if (_networkStream == null) return;
            byte[] s = Encoding.UTF8.GetBytes(message);
            byte[] bytesHeader = TCPBufferHelper.GetBytesHeader(s);
            try
            {
                _networkStream.Write(bytesHeader, 0, bytesHeader.Count());
                _networkStream.Write(s, 0, s.Count());
            }
            catch (Exception e)
            {
                if (e.InnerException is SocketException socketException)
                {
                    if (socketException.SocketErrorCode == SocketError.ConnectionAborted || socketException.SocketErrorCode == SocketError.ConnectionReset)
                    {
                        CleanResource();
                    }
                }
            }
        }

        /// <summary>
        /// With quit true the loop stops on its next pass; with quit false only the socket is
        /// closed, and the still running loop fires the close action once and keeps waiting for a
        /// new stream.
        /// </summary>
        public void Destory(bool quit = true)
        {
            threadShouldQuit = quit;
            CleanResource();
            Debug.Log("SOCKET CLOSED......");
        }

    }

}
