// Stand-in for the Qiniu cloud-storage C# SDK v6 (namespaces Qiniu.IO, Qiniu.IO.Resumable, Qiniu.RPC,
// Qiniu.Http): the upload of ride records and crash logs. Plain stand-in: there is no cloud service
// here, so every upload answers failure (OK false) without touching the network.
namespace Qiniu.RPC
{
    public class CallRet
    {
        internal CallRet()
        {
        }

        public bool OK { get; internal set; }
    }
}

namespace Qiniu.IO
{
    using Qiniu.RPC;

    public class PutExtra
    {
    }

    public class PutRet : CallRet
    {
        internal PutRet()
        {
        }

        public string key { get; internal set; }
    }

    public class IOClient
    {
        public PutRet PutFile(string upToken, string key, string localFile, PutExtra extra)
        {
            PutRet ret = new PutRet();
            ret.OK = false;
            ret.key = key;
            return ret;
        }
    }
}

namespace Qiniu.IO.Resumable
{
    using Qiniu.RPC;

    public class Settings
    {
        public Settings(int chunkSize, int tryTimes)
        {
        }
    }

    public class ResumablePutExtra
    {
    }

    public class ResumablePut
    {
        public ResumablePut(Settings putSetting, ResumablePutExtra extra)
        {
        }

        public CallRet PutFile(string upToken, string localFile, string key)
        {
            CallRet ret = new CallRet();
            ret.OK = false;
            return ret;
        }
    }
}

namespace Qiniu.Http
{
    // Imported by the game with nothing used; a namespace of another assembly needs a type to exist.
    internal static class NamespacePlaceholder
    {
    }
}
