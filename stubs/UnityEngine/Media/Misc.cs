// Stand-in for Unity's asset bundles, cache, ping and Android bridge (AssetBundle, Caching, Ping,
// AndroidJavaObject): plain. A bundle holds the assets the host registers by their path (others are null), the
// cache is empty, a ping to an address answers through System.Net.NetworkInformation.Ping, an Android object
// does nothing.
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal AssetBundle() { }

        public static AssetBundle LoadFromFile(string path)
        {
            return System.IO.File.Exists(path) ? new AssetBundle { name = System.IO.Path.GetFileName(path) } : null;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            Object asset;
            if (name == null || !s_Assets.TryGetValue(name, out asset) || !asset) return null;
            if (typeof(Component).IsAssignableFrom(typeof(T)) && asset is GameObject) return ((GameObject)asset).GetComponent(typeof(T)) as T;
            return asset as T;
        }

        // Assets the host supplies by their path in the bundles (Player.RegisterBundleAsset): bundles, like scenes,
        // are not written as files.
        internal static readonly System.Collections.Generic.Dictionary<string, Object> s_Assets = new System.Collections.Generic.Dictionary<string, Object>();
    }

    public static class Caching
    {
        public static bool IsVersionCached(string url, Hash128 hash) { return false; }
    }

    public sealed class Ping
    {
        private volatile bool m_Done;
        private int m_Time = -1;

        public Ping(string address)
        {
            Task.Run(() =>
            {
                try
                {
                    using (System.Net.NetworkInformation.Ping p = new System.Net.NetworkInformation.Ping())
                    {
                        System.Net.NetworkInformation.PingReply r = p.Send(address, 2000);
                        if (r.Status == System.Net.NetworkInformation.IPStatus.Success) m_Time = (int)r.RoundtripTime;
                    }
                }
                catch (System.Exception) { }
                m_Done = true;
            });
        }

        public bool isDone { get { return m_Done; } }
        public int time { get { return m_Time; } }
    }

    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { }

        public void Call(string methodName, params object[] args) { }
    }
}
