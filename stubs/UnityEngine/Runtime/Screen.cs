// Stand-in for UnityEngine.Screen, Resolution and SleepTimeout (Unity engine runtime): a 1920x1080 desktop
// window whose size SetResolution changes.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        static int s_Width = 1920, s_Height = 1080;
        static bool s_FullScreen = true;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static bool fullScreen
        {
            get { return s_FullScreen; }
            set { s_FullScreen = value; }
        }
        public static int sleepTimeout { get; set; } = -2;

        public static Resolution currentResolution
        {
            get { return s_FullScreen ? new Resolution { width = s_Width, height = s_Height } : new Resolution { width = 1920, height = 1080 }; }
        }

        /// <summary>
        /// A fixed list of four sizes here, while Unity lists the modes the monitor supports.
        /// </summary>
        public static Resolution[] resolutions
        {
            get
            {
                int[,] sizes = { { 1280, 720 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 } };
                Resolution[] r = new Resolution[sizes.GetLength(0)];
                for (int i = 0; i < r.Length; i++) r[i] = new Resolution { width = sizes[i, 0], height = sizes[i, 1] };
                return r;
            }
        }

        /// <summary>
        /// The new size applies at once here, while Unity switches resolution only when the current
        /// frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width > 0 ? width : s_Width;
            s_Height = height > 0 ? height : s_Height;
            s_FullScreen = fullscreen;
        }
    }
}
