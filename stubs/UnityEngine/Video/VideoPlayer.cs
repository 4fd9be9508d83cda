// Stand-in for UnityEngine.Video.VideoPlayer (the engine stand-in, not Unity): Prepare fetches the
// url (HTTP through EngineHost.ResolveUrl, or a file) off the main thread and reads the MP4's size
// and duration; playback is a clock in simulated time. Nothing is decoded or drawn.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        private static readonly HttpClient s_http = new HttpClient();
        [SerializeField] private string m_Url = "";
        [SerializeField] private RenderTexture m_TargetTexture;
        [SerializeField] private bool m_Looping;
        private int m_generation;
        private bool m_preparing, m_playRequested;
        private double m_timeBase, m_playStart = double.NaN;
        private float[] m_volumes = { 1f };

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        /// <summary>Changing the url drops what was prepared.</summary>
        public string url
        {
            get => m_Url;
            set { if (value != m_Url) { Stop(); m_Url = value; } }
        }

        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }
        public bool isPrepared { get; private set; }
        public bool isPlaying => !double.IsNaN(m_playStart);
        public uint width { get; private set; }
        public uint height { get; private set; }
        public double length { get; private set; }

        public double time
        {
            get => isPlaying ? Math.Min(m_timeBase + Time.unscaledTime - m_playStart, length) : m_timeBase;
            set
            {
                m_timeBase = Math.Max(0, Math.Min(value, length));
                if (isPlaying) { m_playStart = Time.unscaledTime; Watch(); }
            }
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
            if (trackIndex >= m_volumes.Length) Array.Resize(ref m_volumes, trackIndex + 1);
            m_volumes[trackIndex] = Mathf.Clamp01(volume);
        }

        public float GetDirectAudioVolume(ushort trackIndex) => trackIndex < m_volumes.Length ? m_volumes[trackIndex] : 1f;

        public void Prepare()
        {
            if (isPrepared || m_preparing) return;
            m_preparing = true;
            int generation = m_generation;
            string target = m_Url;
            EngineHost.BeginIO();
            Task<(uint, uint, double)> fetch = Task.Run(() => { try { return Fetch(target); } finally { EngineHost.EndIO(); } });
            EngineHost.WhenReady(() => fetch.IsCompleted, () => Prepared(generation, fetch));
        }

        public void Play()
        {
            if (isPlaying) return;
            if (!isPrepared) { m_playRequested = true; Prepare(); return; }
            m_playStart = Time.unscaledTime;
            Watch();
        }

        public void Pause()
        {
            if (!isPlaying) return;
            m_timeBase = time;
            m_playStart = double.NaN;
        }

        /// <summary>Stops playback and releases what was prepared; the time goes back to 0.</summary>
        public void Stop()
        {
            m_generation++;
            m_playStart = double.NaN;
            m_timeBase = 0;
            isPrepared = m_preparing = m_playRequested = false;
        }

        private void Prepared(int generation, Task<(uint, uint, double)> fetch)
        {
            if (generation != m_generation || this == null) return;
            m_preparing = false;
            if (fetch.IsFaulted)
            {
                m_playRequested = false;
                errorReceived?.Invoke(this, $"VideoPlayer cannot play url : {m_Url} ({fetch.Exception.GetBaseException().Message})");
                return;
            }
            (width, height, length) = fetch.Result;
            isPrepared = true;
            prepareCompleted?.Invoke(this);
            if (m_playRequested && isPrepared) { m_playRequested = false; Play(); }
        }

        /// <summary>Raises loopPointReached at the end of the clip, then loops or stops.</summary>
        private void Watch()
        {
            int generation = ++m_generation;
            EngineHost.WhenReady(() => generation != m_generation || !isPlaying || time >= length, () =>
            {
                if (generation != m_generation || !isPlaying || this == null) return;
                bool loop = m_Looping;
                m_playStart = double.NaN;
                m_timeBase = loop ? 0 : length;
                loopPointReached?.Invoke(this);
                if (loop && !isPlaying && isPrepared) Play();
            });
        }

        private static (uint, uint, double) Fetch(string url)
        {
            if (string.IsNullOrEmpty(url)) throw new ArgumentException("no url");
            byte[] data;
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
            {
                using HttpResponseMessage response = s_http.GetAsync(EngineHost.ResolveUrl(url)).Result;
                if (!response.IsSuccessStatusCode) throw new IOException("HTTP " + (int)response.StatusCode);
                data = response.Content.ReadAsByteArrayAsync().Result;
            }
            else data = File.ReadAllBytes(uri != null && uri.IsFile ? uri.LocalPath : url);
            // Only MP4 (ISO BMFF) data is accepted here. Formats Unity also plays, such as WebM,
            // raise errorReceived.
            return ReadMp4(data) ?? throw new InvalidDataException("not an MP4 movie");
        }

        // Size from the first track header with one, duration from the movie header (ISO BMFF boxes).
        private static (uint, uint, double)? ReadMp4(byte[] b)
        {
            uint w = 0, h = 0;
            double seconds = -1;
            void Walk(int start, int end)
            {
                for (int p = start, size; p + 8 <= end; p += size)
                {
                    size = (int)Be(b, p);
                    if (size < 8 || p + size > end) return;
                    string type = Encoding.ASCII.GetString(b, p + 4, 4);
                    if (type == "moov" || type == "trak") Walk(p + 8, p + size);
                    else if (type == "mvhd")
                    {
                        bool v1 = b[p + 8] == 1;
                        uint scale = Be(b, p + (v1 ? 28 : 20));
                        double duration = v1 ? (double)Be(b, p + 32) * 4294967296.0 + Be(b, p + 36) : Be(b, p + 24);
                        if (scale > 0) seconds = duration / scale;
                    }
                    else if (type == "tkhd" && w == 0)
                    {
                        w = Be(b, p + size - 8) >> 16;
                        h = Be(b, p + size - 4) >> 16;
                    }
                }
            }
            Walk(0, b.Length);
            // With no track size this reports 1280 by 720, where Unity reports the decoded video's
            // size.
            return seconds < 0 ? null : ((uint, uint, double)?)(w == 0 ? 1280u : w, h == 0 ? 720u : h, seconds);
        }

        private static uint Be(byte[] b, int i) => (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]);
    }
}
