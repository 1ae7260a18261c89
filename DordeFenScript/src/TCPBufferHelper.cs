using System.Net.Sockets;
using System.Text;

namespace DordeFen.Script {
    /// <summary>
    /// Frames are a 2-byte big-endian length followed by that many UTF-8 bytes. One instance is
    /// reused per message through Reset.
    /// </summary>
    public class TCPBufferHelper {
        //buffer缓冲区
        private byte[] buffer;

        //本次读取到的消息的起始位置
        private int offset;

        //本次读取的消息的长度
        private int dataSize;

        //数据的头
        public int Offset {
            get { return offset; }
        }

        //初始化
        public TCPBufferHelper() {
            // 1 MiB buffer; a 16-bit length field caps a message body at 65535 bytes, so it always
            // fits.
            buffer = new byte[1048576];
            offset = 0;
            dataSize = 0;
        }

        /// <summary>
        /// 获取读取的消息
        /// </summary>
        /// <returns></returns>
        public string GetReadString() {
            return Encoding.UTF8.GetString(buffer, offset, dataSize);
        }

        /// <summary>
        /// 更新头部状态
        /// </summary>
        public void UpdateHeaderReadStatus() {
            offset += 2;
            // Big-endian: header bytes 0x01 0x2C give 256 + 44 = 300 bytes.
            dataSize = (int) (buffer[offset - 2] << 8) + buffer[offset - 1];
        }

        /// <summary>
        /// 重置到初始值
        /// </summary>
        public void Reset() {
            offset = 0;
            dataSize = 0;
        }

        /// <summary>
        /// 读取头部，获取消息总长度
        /// </summary>
        /// <param name="readStream"></param>
        public void ReadHeader(NetworkStream readStream) {
            int readLength = 0;
            while (readLength < 2) {
                // Read may return fewer bytes than asked, so it loops until both header bytes
                // arrive.
                int hasRead = readStream.Read(buffer, offset + readLength, 2 - readLength);
                // Read gives 0 once the peer has closed the link: reported as a reset.
                if (hasRead == 0) throw new System.IO.IOException("The link was closed", new SocketException((int) SocketError.ConnectionReset));
                readLength += hasRead;
            }
        }
        
        /// <summary>
        /// 读取消息体
        /// </summary>
        /// <param name="readStream"></param>
        public void ReadData(NetworkStream readStream) {
            int readLength = 0;
            while (readLength < dataSize) {
                // Loops over partial reads until dataSize bytes sit right after the header, at
                // buffer[offset].
                int hasRead = readStream.Read(buffer, offset + readLength, dataSize - readLength);
                // Read gives 0 once the peer has closed the link: reported as a reset.
                if (hasRead == 0) throw new System.IO.IOException("The link was closed", new SocketException((int) SocketError.ConnectionReset));
                readLength += hasRead;
            }
        }

        /// <summary>
        /// 返回2位byte用来表示消息长度
        /// 因为byte存储范围为0~255，所以采用大端模式分两位存储
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static byte[] GetBytesHeader(byte[] bytes) {
            int length = bytes.Length;
            // Big-endian split: 300 becomes {1, 44}. Lengths of 65536 or more wrap, because the
            // high byte is cast.
            return new byte[] {(byte) (length / 256), (byte) (length % 256)};
        }
    }
}
