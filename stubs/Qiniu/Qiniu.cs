// Stand-in for the Qiniu cloud-storage C# SDK v6 (namespaces Qiniu.IO, Qiniu.IO.Resumable, Qiniu.RPC,
// Qiniu.Http): the upload of ride records and crash logs. Working replacement: a put sends the file with its
// upload token and key as a multipart form (fields "token", "key", "file") in one HTTP POST to the upload
// host (QINIU_UP_HOST, or http://up.qiniu.com), through HttpClient, which follows the HTTP_PROXY setting;
// OK is a 200 answer. The resumable put sends the file in one request, tried up to its settings' number of times.
using System;
using System.IO;
using System.Net.Http;

namespace Qiniu.RPC
{
    public class CallRet
    {
        internal CallRet()
        {
        }

        public bool OK { get; internal set; }

        // The form upload both puts share: the answer's status and body.
        internal static bool Put(string upToken, string key, string localFile, out string answer)
        {
            answer = "";
            string host = Environment.GetEnvironmentVariable("QINIU_UP_HOST");
            if (string.IsNullOrEmpty(host)) host = "http://up.qiniu.com";
            try
            {
                using (HttpClient http = new HttpClient())
                using (MultipartFormDataContent form = new MultipartFormDataContent())
                {
                    form.Add(new StringContent(upToken ?? ""), "token");
                    if (key != null) form.Add(new StringContent(key), "key");
                    form.Add(new ByteArrayContent(File.ReadAllBytes(localFile)), "file", Path.GetFileName(localFile));
                    using (HttpResponseMessage r = http.PostAsync(host.TrimEnd('/') + "/", form).GetAwaiter().GetResult())
                    {
                        answer = r.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        return r.IsSuccessStatusCode;
                    }
                }
            }
            catch (Exception e)
            {
                answer = e.Message;
                return false;
            }
        }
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
            string answer;
            PutRet ret = new PutRet();
            ret.OK = CallRet.Put(upToken, key, localFile, out answer);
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
            TryTimes = tryTimes;
        }

        internal int TryTimes { get; private set; }
    }

    public class ResumablePutExtra
    {
    }

    public class ResumablePut
    {
        private readonly Settings m_Settings;

        public ResumablePut(Settings putSetting, ResumablePutExtra extra)
        {
            m_Settings = putSetting;
        }

        public CallRet PutFile(string upToken, string localFile, string key)
        {
            string answer;
            CallRet ret = new CallRet();
            // a failed put is tried again, up to the settings' number of tries
            for (int i = 0; i < Math.Max(1, m_Settings.TryTimes) && !ret.OK; i++)
                ret.OK = CallRet.Put(upToken, key, localFile, out answer);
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
