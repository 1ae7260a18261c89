// Stand-in for Unity's audio (AudioSource, AudioClip, AudioType, UnityEngine.Audio.AudioMixer): plain, no sound
// is made. A playing source counts as playing until its clip's length has passed (a clip with no known
// length plays until stopped).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioType { MPEG = 13, OGGVORBIS = 14 }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }

        internal float length { get; set; }
        public int frequency { get; internal set; } = 44100;
    }

    public class AudioSource : Behaviour
    {
        private bool m_Playing;
        private bool m_Paused;
        private float m_StartedAt;
        private float m_PausedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        internal bool loop { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Paused) return false;
                if (loop || clip == null || clip.length <= 0f) return true;
                // Ends by the realtime clock: a 3 s clip at pitch 2 counts as playing for 1.5 s;
                // Unity follows actual playback.
                return Time.realtimeSinceStartup - m_StartedAt < clip.length / Mathf.Max(pitch, 0.01f);
            }
        }

        public float time
        {
            get
            {
                if (!m_Playing) return 0f;
                float t = (m_Paused ? m_PausedAt : Time.realtimeSinceStartup) - m_StartedAt;
                return clip != null && clip.length > 0f ? t % clip.length : t;
            }
            set { m_StartedAt = Time.realtimeSinceStartup - value; m_PausedAt = m_StartedAt + value; }
        }

        public int timeSamples
        {
            get { return (int)(time * (clip != null ? clip.frequency : 44100)); }
            set { time = (float)value / (clip != null ? clip.frequency : 44100); }
        }

        public void Play()
        {
            m_Playing = true;
            m_Paused = false;
            m_StartedAt = Time.realtimeSinceStartup;
        }

        public void Stop() { m_Playing = false; m_Paused = false; }

        public void Pause()
        {
            if (!m_Playing || m_Paused) return;
            m_Paused = true;
            m_PausedAt = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Plays nothing; Unity plays the clip once.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Params = new Dictionary<string, float>();

        /// <summary>
        /// Always true; Unity returns false for a name no exposed parameter has.
        /// </summary>
        public bool SetFloat(string name, float value) { m_Params[name] = value; return true; }
    }
}
