/*
 * Keeps one process-wide TCP link to a local bridge: Init starts a thread that connects, stores
 * the stream, then loops reading length-prefixed JSON messages and hands each message type to the
 * BLE handler singleton. SendMessage writes on the same stream under a lock with the same two-byte
 * header. Both paths fire the quit callback when the socket reports the link reset, so the
 * callback must be set before then to take effect.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DordeFen.Script
{
    /// <summary>
    /// 游戏端的TCP链接工具类
    /// </summary>
    class SocketUtil
    {
        /// <summary>
        /// 网络流
        /// </summary>
        private NetworkStream _networkStream;
        /// <summary>
        /// 关闭软件的回调
        /// </summary>
        public Action quitDetectionAction;

        /// <summary>
        /// Lazy&lt;T&gt; is thread-safe by default, so concurrent first reads of Instance still
        /// create one object.
        /// </summary>
        private static readonly Lazy<SocketUtil> Lazy = new Lazy<SocketUtil>(() =>
        {
            return new SocketUtil();
        });

        /// <summary>
        /// 单例
        /// </summary>
        public static SocketUtil Instance => Lazy.Value;

        /// <summary>
        /// 链接已建立（网络流已设置，之后发送的消息不会被丢弃）
        /// </summary>
        public bool IsConnected => _networkStream != null;

        /// <summary>
        /// 设置退出逻辑
        /// </summary>
        /// <param name="action">action.</param>
        public void SetQuitDetectionAction(Action action)
        {
            quitDetectionAction = action;
        }

        /// <summary>
        /// 初始化方法
        /// </summary>
        public SocketUtil Init()
        {
            // A new Thread is a foreground thread by default, so while its loop runs it keeps the
            // process alive; Init returns without waiting for the connection.
            Thread thread = new Thread(ConnectToServer);
            thread.Start();
            return this;
        }
        
        /// <summary>
        /// 链接本地的Bridge
        /// </summary>
        /// <param name="obj"></param>
        private void ConnectToServer(object obj)
        {
            try
            {
                Console.WriteLine("正在连接");
                TcpClient tcpClient = new TcpClient();
                // One attempt only; if it fails the outer catch logs and the thread ends after a
                // one-second pause.
                tcpClient.Connect(new IPEndPoint(IPAddress.Parse("127.0.0.1"), 13000));
                Thread.Sleep(1000);
                Console.WriteLine("连接成功");
                // Until this assignment IsConnected is false and SendMessage discards its
                // messages.
                _networkStream = tcpClient.GetStream();
                TCPBufferHelper helper = new TCPBufferHelper();
                while (true)
                {
                    try
                    {
                        // Each frame is a two-byte big-endian length then that many UTF-8 bytes;
                        // these steps must run in this order because the helper keeps offset and
                        // size between calls.
                        helper.ReadHeader(_networkStream);
                        helper.UpdateHeaderReadStatus();
                        helper.ReadData(_networkStream);
                        var readString = helper.GetReadString();
                        helper.Reset();
                        // Malformed JSON throws into the catch below; unknown message types reach
                        // default and are ignored.
                        var socketMessage = JsonConvert.DeserializeObject<SocketMessageModel>(readString);
                        switch (socketMessage.MessageType)
                        {
                            case "ScanStart":
                                BLEUtil.Instance.OnScanStart();
                                break;
                            case "ScanStop":
                                BLEUtil.Instance.OnScanStop();
                                break;
                            case "DeviceConnect":
                                BLEUtil.Instance.OnDeviceConnect(socketMessage.DeviceId);
                                break;
                            case "DeviceConnectByStartGame":
                                BLEUtil.Instance.OnDeviceConnectByStartGame(socketMessage.DeviceId);
                                break;
                            case "DeviceDisConnect":
                                BLEUtil.Instance.OnDeviceDisConnect(socketMessage.DeviceId);
                                break;
                            case "WriteCharaterictis":
                                BLEUtil.Instance.OnWriteCharaterictis(socketMessage.DeviceId,socketMessage.SendMessage,socketMessage.SupportWahoo,socketMessage.SupportFTMS);
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every failure is logged and the loop continues; only a reset or aborted
                        // socket, which the helper also raises when Read returns zero, fires the
                        // quit callback.
                        helper.Reset();
                        Console.WriteLine("Receive Message :" + ex.ToString());
                        SocketException socketException = ex.InnerException as SocketException;
                        if (socketException != null)
                        {
                            // Connection reset by peer (10054) or aborted locally (10053), by the
                            // portable code, so the game side is treated as gone.
                            if (socketException.SocketErrorCode == SocketError.ConnectionReset || socketException.SocketErrorCode == SocketError.ConnectionAborted)
                            {
                                quitDetectionAction?.Invoke();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                Console.WriteLine("连接失败");
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// 发送消息到运动端
        /// </summary>
        /// <param name="message"></param>
        public void SendMessage(string message)
        {
            try {
                var bytes = System.Text.Encoding.UTF8.GetBytes(message);
                // The header holds length/256 and length%256, so bodies up to 65535 bytes encode
                // exactly: 300 bytes gives 0x01 0x2C.
                var bytesHeader = TCPBufferHelper.GetBytesHeader(bytes);
                if (_networkStream != null)
                {
                    //有多线程读取，使用lock避免出现线程问题
                    lock (sign)
                    {
                        // Header and body go out under one static lock so concurrent senders
                        // cannot interleave frames.
                        _networkStream.Write(bytesHeader, 0, bytesHeader.Length);
                        _networkStream.Write(bytes, 0, bytes.Length);
                        _networkStream.Flush();
                    }
                }
            } catch (Exception e) {
                Console.WriteLine("SendMessageException："+e.ToString());
                var socketException = e.InnerException as SocketException;
                if (socketException != null)
                {
                        // Here only ConnectionReset fires the callback; an aborted connection is
                        // just logged.
                        if ( socketException.SocketErrorCode == SocketError.ConnectionReset)
                        {
                            quitDetectionAction?.Invoke();
                        }
                }
            }
        }

        /// <summary>
        /// 锁
        /// </summary>
        private static object sign = new object();

    }
}
