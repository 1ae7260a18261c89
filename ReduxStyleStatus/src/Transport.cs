/*
 * Holds one TCP and one UDP socket to the server and writes framed messages on them. InitConnect
 * and ReleaseConnect are guarded by isConnect, so repeated calls do nothing. The TCP frame matches
 * what Supervisor.RecvHelper reads: a length that counts the message number plus the body, then
 * both.
 */
using System;
using System.Net.Sockets;
using System.IO;

class Transport
{
    private UdpClient _uClient;
    private TcpClient _tClient;
    private NetworkStream _tStream;
    bool isConnect = false;
    public Transport()
    {
    }


    public UdpClient uClient
    {
        get
        {
            return _uClient;
        }
    }
    public NetworkStream tStream
    {
        get
        {
            return _tStream;
        }
    }
    public void InitConnect(String mIp, int mPort)
    {
        if (isConnect)
            return;
        _uClient = new UdpClient();
        // UDP goes to the TCP port plus 11; for example, port 9000 uses UDP 9011.
        _uClient.Connect(mIp, mPort + 11);
        _tClient = new TcpClient(mIp, mPort);
        _tClient.NoDelay = true;
        _tStream = _tClient.GetStream();
        // A TCP write that takes longer than 1000 ms throws instead of blocking.
        _tStream.WriteTimeout = 1000;
        isConnect = true;
    }

    public void ReleaseConnect()
    {
        if (!isConnect)
            return;
        if (_tStream != null)
        {
            _tStream.Close();
        }
        if (_tClient != null)
        {
            _tClient.Close();
        }
        if (_uClient != null)
        {
            _uClient.Close();
        }
        _tStream = null;
        _tClient = null;
        _uClient = null;
        isConnect = false;
    }

    // 发送UDP信息
    public void SendUDPMessage(int msgno, MemoryStream stream, UInt32 id)
    {
        byte[] bytes = stream.ToArray();
        // Convert.ToInt16 throws OverflowException for bodies over 32767 bytes.
        Int16 bodylen = Convert.ToInt16(bytes.Length);
        int datalen = 2 + 4 + 1 + bodylen;
        byte[] mtomsg = new byte[datalen];
        mtomsg[0] = (byte)(msgno >> 8);
        mtomsg[1] = (byte)(msgno);
        mtomsg[2] = (byte)(id >> 24);
        mtomsg[3] = (byte)(id >> 16);
        mtomsg[4] = (byte)(id >> 8);
        mtomsg[5] = (byte)(id);
        // Byte 6 is derived from the body length and one body byte, at index bodylen/3, then
        // truncated to 8 bits. For a 9-byte body that is byte 3; an empty body uses 0.
        byte b = bodylen > 0 ? bytes[bodylen / 3] : (byte)0;
        mtomsg[6] = (byte)(((bodylen + 2015) * 3 + 1230) * 2 + b);
        int curr = 7;
        for (int i = 0; i < bytes.Length; ++i)
        {
            mtomsg[curr] = bytes[i];
            curr++;
        }
        uClient.Send(mtomsg, mtomsg.Length);
    }

    public void SendTCPMessage(int msgno, MemoryStream stream)
    {
        byte[] bytes = stream.ToArray();
        Int16 len = Convert.ToInt16(bytes.Length);
        // For example, a 3-byte body under message 4097 gives datalen 7 and send_len 5, so the
        // frame is 00 05 10 01 followed by the body.
        int datalen = 2 + 2 + len;  // length header + msgno(sint16) + content
        byte[] stcpmsg = new byte[datalen];
        int send_len = datalen-2;
        stcpmsg[0] = (byte)(send_len >> 8);
        stcpmsg[1] = (byte)(send_len);
        stcpmsg[2] = (byte)(msgno >> 8);
        stcpmsg[3] = (byte)(msgno);

        int curr = 4;
        for (int i = 0; i < bytes.Length; ++i)
        {
            stcpmsg[curr] = bytes[i];
            curr++;
        }
        tStream.Write(stcpmsg, 0, stcpmsg.Length);
        tStream.Flush();
    }
}
