// Stand-in for UnityEngine.SceneManagement (Unity engine runtime): SceneManager, Scene and LoadSceneMode. Scenes
// are not files: loading builds the scene from the table the host registered with UnityStandIn.Player.
using UnityStandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        internal int handle { get { return m_Handle; } }

        Player.SceneInfo Info { get { return Player.GetSceneInfo(m_Handle); } }

        public string name { get { Player.SceneInfo i = Info; return i == null ? null : i.Name; } }
        public int buildIndex { get { Player.SceneInfo i = Info; return i == null ? -1 : i.BuildIndex; } }

        public override int GetHashCode() { return m_Handle; }
        /// <summary>
        /// Unlike Unity's Scene, this stub defines no == or != operators, so scenes are compared
        /// with Equals.
        /// </summary>
        public override bool Equals(object other) { return other is Scene && ((Scene)other).m_Handle == m_Handle; }
    }

    public class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene(Player.ActiveSceneHandle); }
        public static Scene GetSceneAt(int index) { return new Scene(Player.LoadedSceneAt(index)); }

        public static void LoadScene(int sceneBuildIndex) { Player.LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName) { Player.LoadScene(sceneName, LoadSceneMode.Single); }
    }
}
