// Stand-in for Unity's UnityEngine.Video (VideoPlayer, VideoClip) and UnityEngine.U2D (SpriteAtlas,
// SpriteAtlasManager): plain. Nothing is shown; a playing video counts as playing until its clip's
// length has passed (a clip of unknown length plays until stopped).
using System;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        internal VideoClip() { }

        internal double length { get; set; }
    }

    public sealed class VideoPlayer : Behaviour
    {
        private bool m_Playing;
        private float m_StartedAt;

        public VideoClip clip { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing) return false;
                if (clip == null || clip.length <= 0) return true;
                return Time.realtimeSinceStartup - m_StartedAt < clip.length;
            }
        }

        public void Play()
        {
            if (m_Playing) return;
            m_Playing = true;
            m_StartedAt = Time.realtimeSinceStartup;
        }

        public void Stop() { m_Playing = false; }
    }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object { }

    public static class SpriteAtlasManager
    {
        public static event Action<string, Action<SpriteAtlas>> atlasRequested;
    }
}
