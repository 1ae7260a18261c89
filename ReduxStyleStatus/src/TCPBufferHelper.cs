/*
 * Reads length-prefixed messages from a network stream into a 1 MiB buffer: two big-endian length
 * bytes, then that many UTF-8 bytes. Calls must run in order: ReadHeader, UpdateHeaderReadStatus,
 * ReadData, GetReadString, then Reset before the next message. The order matters because offset
 * and dataSize are shared and UpdateHeaderReadStatus advances offset.
 */
using System.Net.Sockets;
using UnityEngine;
using System.Text;

public class TCPBufferHelper
{
    public int Offset
    {
        get{ return offset; }
    }

    public TCPBufferHelper()
	{
		buffer = new byte[1024*1024];
		offset = 0;
		dataSize = 0;
	}

    public string GetReadString()
    {
        return System.Text.Encoding.UTF8.GetString(buffer, offset, dataSize);
    }

    public void UpdateHeaderReadStatus()
    {
        offset += 2;
        // High byte first: header bytes 1 and 44 give 256 + 44 = 300.
        dataSize = (buffer[offset - 2] << 8) + buffer[offset - 1];
    }

    public void Reset()
    {
        offset = 0;
        dataSize = 0;
    }

    public void ReadHeader(NetworkStream readStream)
    {
        Debug.Log("offset " + (offset) + "," + dataSize);
        int hasRead = 0;
        // Read can return fewer bytes than asked for, so it loops until both header bytes arrive.
        for(int i = 0;i < 2; i += hasRead)
        {
            hasRead = readStream.Read(buffer, offset + i, 2 - i);
            // Read gives 0 once the peer has closed the link: reported as a reset.
            if (hasRead == 0) throw new System.IO.IOException("The link was closed", new SocketException((int) SocketError.ConnectionReset));
        }
    }

    public void ReadData(NetworkStream readStream)
    {
        int hasRead = 0;
        for(int i = 0;i < dataSize;i += hasRead)
        {
            hasRead = readStream.Read(buffer, (offset) + i, dataSize - i);
            // Read gives 0 once the peer has closed the link: reported as a reset.
            if (hasRead == 0) throw new System.IO.IOException("The link was closed", new SocketException((int) SocketError.ConnectionReset));
        }
    }

    public static byte[] GetBytesHeader(byte[] bytes)
    {
        // Big-endian length, so 300 gives {1, 44}. Lengths above 65535 lose their high bits in the
        // byte cast.
        byte res1 = (byte)(bytes.Length / 256);
        byte res2 = (byte)(bytes.Length % 256);
        return new byte[] { res1, res2 };
    }

    byte[] buffer;

    int offset;

    int dataSize;
}
