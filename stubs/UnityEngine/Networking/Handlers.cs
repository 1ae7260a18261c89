// Stand-in for Unity's UnityEngine.Networking download and upload handlers (DownloadHandler, DownloadHandlerBuffer,
// DownloadHandlerScript with its overridable callbacks, DownloadHandlerFile, DownloadHandlerAudioClip,
// DownloadHandlerAssetBundle, UploadHandler, UploadHandlerRaw) and the UnityWebRequestMultimedia /
// UnityWebRequestAssetBundle helpers. Buffer, script and file handlers work; the audio clip and asset
// bundle ones keep the bytes and give a plain object (nothing is decoded).
using System;
using System.IO;
using UnityEngine;

namespace UnityEngine.Networking
{
    /// <summary>
    /// UnityWebRequest drives each handler through the internal OnContentLength, OnData, OnComplete
    /// and OnAbort hooks. The audio clip and asset bundle handlers route OnData into an inner
    /// buffer handler, and their clip or bundle exists only once OnComplete has set isDone.
    /// </summary>
    public abstract class DownloadHandler : IDisposable
    {
        private volatile bool m_IsDone;

        internal bool isDone { get { return m_IsDone; } }
        public byte[] data { get { return GetData(); } }

        protected virtual byte[] GetData() { return null; }

        protected virtual bool ReceiveData(byte[] data, int dataLength) { return true; }
        protected virtual void ReceiveContentLength(int contentLength) { }
        protected virtual void CompleteContent() { }

        public virtual void Dispose() { }

        // Called by UnityWebRequest as the response comes in.
        internal virtual void OnContentLength(long length) { ReceiveContentLength((int)Math.Min(length, int.MaxValue)); }
        internal virtual bool OnData(byte[] chunk, int length) { return ReceiveData(chunk, length); }
        internal virtual void OnComplete() { CompleteContent(); m_IsDone = true; }
        internal virtual void OnAbort() { }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream m_Stream = new MemoryStream();

        protected override byte[] GetData()
        {
            lock (m_Stream) return m_Stream.ToArray();
        }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            lock (m_Stream) m_Stream.Write(data, 0, dataLength);
            return true;
        }
    }

    public class DownloadHandlerScript : DownloadHandler
    {
        public DownloadHandlerScript() { }

        // The buffer is where Unity would copy each chunk; here each chunk comes in its own array.
        public DownloadHandlerScript(byte[] preallocatedBuffer) { }
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string m_Path;
        private FileStream m_File;
        private bool m_Disposed;

        public DownloadHandlerFile(string path) { m_Path = path; }

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            if (m_Disposed) return false;
            if (m_File == null) m_File = Open();
            m_File.Write(data, 0, dataLength);
            return true;
        }

        protected override void CompleteContent()
        {
            if (m_Disposed) return;
            if (m_File == null) m_File = Open();
            Close();
        }

        internal override void OnAbort()
        {
            Close();
        }

        public override void Dispose() { m_Disposed = true; Close(); }

        private FileStream Open()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(m_Path));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            return new FileStream(m_Path, FileMode.Create, FileAccess.Write);
        }

        private void Close()
        {
            FileStream f = m_File;
            m_File = null;
            if (f != null) f.Dispose();
        }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly DownloadHandlerBuffer m_Buffer = new DownloadHandlerBuffer();
        private readonly string m_Url;
        private AudioClip m_Clip;

        /// <summary>
        /// audioType, compressed and streamAudio have no effect here, unlike Unity, where they
        /// decide how the clip is decoded and loaded.
        /// </summary>
        internal DownloadHandlerAudioClip(string url, AudioType audioType) { m_Url = url; }

        public bool compressed { get; set; }
        public bool streamAudio { get; set; }

        internal AudioClip audioClip
        {
            get
            {
                if (m_Clip == null && isDone) m_Clip = new AudioClip { name = Path.GetFileNameWithoutExtension(new Uri(m_Url).LocalPath) };
                return m_Clip;
            }
        }

        protected override byte[] GetData() { return m_Buffer.data; }
        internal override bool OnData(byte[] chunk, int length) { return m_Buffer.OnData(chunk, length); }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            DownloadHandlerAudioClip dh = www.downloadHandler as DownloadHandlerAudioClip;
            return dh != null ? dh.audioClip : null;
        }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private readonly DownloadHandlerBuffer m_Buffer = new DownloadHandlerBuffer();
        private readonly string m_Url;
        private AssetBundle m_Bundle;

        /// <summary>
        /// hash and crc are ignored here, unlike Unity, which uses the hash for its bundle cache
        /// and fails the download when a nonzero crc does not match.
        /// </summary>
        internal DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) { m_Url = url; }

        internal AssetBundle assetBundle
        {
            get
            {
                if (m_Bundle == null && isDone) m_Bundle = new AssetBundle { name = Path.GetFileName(new Uri(m_Url).LocalPath) };
                return m_Bundle;
            }
        }

        protected override byte[] GetData() { return m_Buffer.data; }
        internal override bool OnData(byte[] chunk, int length) { return m_Buffer.OnData(chunk, length); }

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            DownloadHandlerAssetBundle dh = www.downloadHandler as DownloadHandlerAssetBundle;
            return dh != null && !www.isNetworkError && !www.isHttpError ? dh.assetBundle : null;
        }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data { get { return m_Data; } }
        public string contentType { get; set; }

        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_Data = data; }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, hash, crc), null);
        }
    }
}
