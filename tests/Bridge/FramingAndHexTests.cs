/*
 * Tests the bridge's TCPBufferHelper framing on real loopback sockets and its CommonUtil hex
 * helpers directly. The read tests call the helper in the same order as GameSide.Receive:
 * ReadHeader, UpdateHeaderReadStatus, ReadData, GetReadString, then Reset before the next frame.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DordeFen.Script;
using Xunit;

namespace Tests.Bridge
{
    /// <summary>The bridge's framing (2-byte big-endian length, UTF-8 body) and hex rules.</summary>
    public class FramingAndHexTests
    {
        [Fact]
        public void Header_IsBigEndian_AndALengthAbove65535Wraps()
        {
            Assert.Equal(new byte[] { 0x01, 0x2C }, DordeFen.Script.TCPBufferHelper.GetBytesHeader(new byte[300]));
            // 65536 + 300 = 65836 keeps only its low 16 bits, 300 = 0x012C, so it gets the same
            // header as 300.
            Assert.Equal(new byte[] { 0x01, 0x2C }, DordeFen.Script.TCPBufferHelper.GetBytesHeader(new byte[65536 + 300]));
        }

        [Fact]
        public async Task Frames_SplitAcrossWrites_AndBackToBack_AreReadWhole()
        {
            var (writer, reader) = SocketPair();
            using (writer)
            using (reader)
            {
                var task = Task.Run(() =>
                {
                    var helper = new DordeFen.Script.TCPBufferHelper();
                    var texts = new string[2];
                    for (var i = 0; i < 2; i++)
                    {
                        helper.ReadHeader(reader.GetStream());
                        helper.UpdateHeaderReadStatus();
                        helper.ReadData(reader.GetStream());
                        texts[i] = helper.GetReadString();
                        helper.Reset();
                    }
                    return texts;
                });
                var stream = writer.GetStream();
                // The length 0x0005 is split over two writes, the body hello over two more, and
                // the last write also carries a whole second frame, length 2 with the UTF-8 bytes
                // of é; the 50 ms pauses make each write arrive on its own.
                foreach (var part in new[] { "00", "05", "68656c", "6c6f0002c3a9" })
                {
                    stream.Write(Convert.FromHexString(part));
                    stream.Flush();
                    await Task.Delay(50);
                }
                // A hung read fails the test after three seconds instead of blocking it.
                Assert.Same(task, await Task.WhenAny(task, Task.Delay(3000)));
                Assert.Equal(new[] { "hello", "é" }, await task);
            }
        }

        [Fact]
        public async Task ReadHeader_EndsWithAResetWhenThePeerCloses()
        {
            var (writer, reader) = SocketPair();
            using (reader)
            {
                // The peer closes before sending a byte; ReadHeader must end with an IOException
                // that carries ConnectionReset.
                writer.Close();
                var task = Task.Run(() => new DordeFen.Script.TCPBufferHelper().ReadHeader(reader.GetStream()));
                Assert.Same(task, await Task.WhenAny(task, Task.Delay(3000)));
                var ex = await Assert.ThrowsAsync<IOException>(() => task);
                var socketException = Assert.IsType<SocketException>(ex.InnerException);
                Assert.Equal(SocketError.ConnectionReset, socketException.SocketErrorCode);
            }
        }

        [Fact]
        public void Hex_Rules()
        {
            Assert.Equal(new byte[] { 0x0A, 0x1B }, CommonUtil.StringToByteArrayFastest("0a1B"));
            // Assert.Throws checks the exact type, so an odd-length string must raise a plain
            // Exception.
            Assert.Throws<Exception>(() => CommonUtil.StringToByteArrayFastest("0a1"));
            Assert.Equal("0a1b", CommonUtil.ByteArrayToString(new byte[] { 0x0A, 0x1B }));
            // The heart monitor's address without colons, read as hex: 0xC1D3 × 2^32 + 0x0AEA3307
            // = 213112165380871.
            Assert.Equal(213112165380871UL, CommonUtil.StringToULong("c1d30aea3307"));
        }

        /// <summary>
        /// Port 0 lets the system pick a free port, so these tests stay clear of the Bridge
        /// collection's port 13000; stopping the listener leaves the accepted connection open.
        /// </summary>
        private static (TcpClient Writer, TcpClient Reader) SocketPair()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var writer = new TcpClient();
            writer.Connect((IPEndPoint)listener.LocalEndpoint);
            var reader = listener.AcceptTcpClient();
            listener.Stop();
            return (writer, reader);
        }
    }
}
