// Stand-in for Unity's old UnityEngine.WWW download class: working, a GET through UnityWebRequest
// (so HttpClient); a coroutine yields on it until it is done.
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        private readonly UnityWebRequest m_Request;

        public WWW(string url)
        {
            m_Request = UnityWebRequest.Get(url);
            m_Request.SendWebRequest();
        }

        public override bool keepWaiting { get { return !m_Request.isDone; } }

        public string error { get { return m_Request.error; } }

        public byte[] bytes { get { return m_Request.isDone ? m_Request.downloadHandler.data : new byte[0]; } }

        public void LoadImageIntoTexture(Texture2D texture)
        {
            if (!m_Request.isDone) return;
            texture.LoadImage(bytes);
        }

        public static string EscapeURL(string s) { return s == null ? null : System.Net.WebUtility.UrlEncode(s); }
    }
}
