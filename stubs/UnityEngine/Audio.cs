// Stand-in for Unity's AudioClip, AudioSource and AudioReverbFilter (the engine stand-in, not
// Unity): nothing is heard; a source is playing for its clip's length in simulated time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>A blank clip; e.g. Create("note", 44100, 1, 44100, false) lasts one second.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_audioClip;
        [SerializeField] private float m_Volume = 1f, m_Pitch = 1f;
        [SerializeField] private bool m_Loop, m_Mute;
        private double m_clipEnd = double.NegativeInfinity, m_shotEnd = double.NegativeInfinity, m_pausedAt = double.NaN;

        /// <summary>Every clip started by Play or PlayOneShot, in order (for the host).</summary>
        public List<AudioClip> PlayedClips { get; } = new List<AudioClip>();

        public AudioClip clip { get => m_audioClip; set => m_audioClip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool mute { get => m_Mute; set => m_Mute = value; }
        public bool isPlaying => isActiveAndEnabled && double.IsNaN(m_pausedAt) && Now < Math.Max(m_clipEnd, m_shotEnd);

        private static double Now => Time.unscaledTime;
        private double Start => double.IsNaN(m_pausedAt) ? Now : m_pausedAt;
        private double Duration(AudioClip c) => c.length / Math.Max(Math.Abs(m_Pitch), 1e-3f);

        public void Play()
        {
            if (!CanPlay()) return;
            UnPause();
            if (m_audioClip == null) return;
            m_clipEnd = m_Loop ? double.PositiveInfinity : Now + Duration(m_audioClip);
            PlayedClips.Add(m_audioClip);
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogWarning("PlayOneShot was called with a null AudioClip."); return; }
            if (!CanPlay()) return;
            m_shotEnd = Math.Max(m_shotEnd, Start + Duration(clip));
            PlayedClips.Add(clip);
        }

        public void Stop()
        {
            m_clipEnd = m_shotEnd = double.NegativeInfinity;
            m_pausedAt = double.NaN;
        }

        public void Pause()
        {
            if (double.IsNaN(m_pausedAt)) m_pausedAt = Now;
        }

        public void UnPause()
        {
            if (double.IsNaN(m_pausedAt)) return;
            double paused = Now - m_pausedAt;
            m_clipEnd += paused;
            m_shotEnd += paused;
            m_pausedAt = double.NaN;
        }

        private bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }
    }

    public sealed class AudioReverbFilter : Behaviour { }
}
