/*
 * Writes an HTTP download straight into a file stream supplied by the caller, flushing after each
 * chunk. It tracks the total position as the resume offset plus the bytes received in this
 * session.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class ResumableDownloadHandler : DownloadHandlerScript {
    private long startRange;
    /// <summary>
    /// Must run before the request delivers data, because ReceiveData writes to fStream.
    /// </summary>
    public void Init(FileStream fStream, long contentSize, long startRange) {
        this.contentSize = contentSize;
        this.fStream = fStream;
        this.startRange = startRange;
    }

    private long contentSize;
    private FileStream fStream;
    private long recvedsize;
    

    public ResumableDownloadHandler() {
    }

    public ResumableDownloadHandler(byte[] buffer) : base(buffer) {
    }

    protected override byte[] GetData() {
        return null;
    }

    /// <summary>
    /// For example, a resume offset of 1000 plus 500 bytes received gives 1500.
    /// </summary>
    public long CurSize {
        get {
            return startRange + recvedsize;
        }
    }
    
    
    /// <summary>
    /// Returning false on a null or empty chunk tells Unity's download handler to stop the
    /// transfer.
    /// </summary>
    protected override bool ReceiveData(byte[] data, int dataLength) {
        if (data == null || data.Length < 1) {
            return false;
        }

        recvedsize += dataLength;
        fStream.Write(data, 0, dataLength);
        fStream.Flush();
        return true;
    }

    protected override void CompleteContent() {
    }

    protected override void ReceiveContentLength(int contentLength) {
    }
}
