// Stands in for Windows.Storage.Streams.IBuffer, Windows.Security.Cryptography.CryptographicBuffer.CopyToByteArray and
// System.Runtime.InteropServices.WindowsRuntime's byte[].AsBuffer(), as the BLE bridge (001) calls them.
// Plain stand-in, part of the simulated adapter: a buffer is a copy of its bytes.
using System;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
    }

    /// <summary>The stand-in's buffer: a copy of some bytes.</summary>
    internal class StandInBuffer : IBuffer
    {
        internal readonly byte[] Bytes;

        internal StandInBuffer(byte[] bytes)
        {
            Bytes = (byte[])bytes.Clone();
        }
    }
}

namespace Windows.Security.Cryptography
{
    public static class CryptographicBuffer
    {
        public static void CopyToByteArray(IBuffer buffer, out byte[] value)
        {
            value = (byte[])((StandInBuffer)buffer).Bytes.Clone();
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source)
        {
            return new StandInBuffer(source);
        }
    }
}
