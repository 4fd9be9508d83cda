// Stand-in for UnityEngine.Networking's download handlers and texture/audio requests (not Unity):
// the body is kept, decoded into a Texture2D or AudioClip, or written to a file.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum AudioType { MPEG = 13 }
}

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler
    {
        public byte[] data { get; private set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);

        internal string Receive(byte[] body, bool ok)
        {
            data = body;
            try
            {
                return ok ? Process(body) : null;
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        internal virtual string Process(byte[] body) => null;
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        private readonly string m_path;
        public DownloadHandlerFile(string path) { m_path = path; }

        internal override string Process(byte[] body)
        {
            File.WriteAllBytes(m_path, body);
            return null;
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        internal override string Process(byte[] body)
        {
            var decoded = new Texture2D(2, 2);
            if (!decoded.LoadImage(body)) return "Failed to decode texture";
            texture = decoded;
            return null;
        }

        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        private static readonly int[] s_mpeg1Kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        private static readonly int[] s_mpeg2Kbps = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
        private readonly string m_name;
        internal DownloadHandlerAudioClip(string url) { m_name = Path.GetFileNameWithoutExtension(url.Split('?')[0]); }

        public AudioClip audioClip { get; private set; }

        internal override string Process(byte[] body)
        {
            var format = Measure(body);
            if (format == null) return "Unable to read the audio data";
            audioClip = AudioClip.Create(m_name, format.Value.samples, format.Value.channels, format.Value.frequency, false);
            return null;
        }

        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;

        // Length from a WAV header, or roughly from the first MP3 (layer III) frame's bitrate.
        private static (int samples, int channels, int frequency)? Measure(byte[] b)
        {
            if (b.Length > 12 && Encoding.ASCII.GetString(b, 0, 4) == "RIFF" && Encoding.ASCII.GetString(b, 8, 4) == "WAVE")
            {
                int channels = 0, frequency = 0, align = 0;
                for (int i = 12, size; i + 8 <= b.Length; i += 8 + size + (size & 1))
                {
                    size = BitConverter.ToInt32(b, i + 4);
                    string id = Encoding.ASCII.GetString(b, i, 4);
                    if (id == "fmt ") (channels, frequency, align) = (BitConverter.ToInt16(b, i + 10), BitConverter.ToInt32(b, i + 12), BitConverter.ToInt16(b, i + 20));
                    else if (id == "data" && align > 0) return (Math.Min(size, b.Length - i - 8) / align, channels, frequency);
                }
                return null;
            }
            int p = b.Length > 10 && b[0] == 'I' && b[1] == 'D' && b[2] == '3' ? 10 + (b[6] << 21 | b[7] << 14 | b[8] << 7 | b[9]) : 0;
            for (; p + 4 <= b.Length; p++)
            {
                if (b[p] != 0xFF || (b[p + 1] & 0xE0) != 0xE0) continue;
                int version = (b[p + 1] >> 3) & 3, layer = (b[p + 1] >> 1) & 3, rate = b[p + 2] >> 4, freq = (b[p + 2] >> 2) & 3;
                if (layer != 1 || version == 1 || rate == 0 || rate == 15 || freq == 3) continue;
                int kbps = (version == 3 ? s_mpeg1Kbps : s_mpeg2Kbps)[rate];
                int frequency = new[] { 44100, 48000, 32000 }[freq] >> (version == 3 ? 0 : version == 2 ? 1 : 2);
                double seconds = (b.Length - p) * 8.0 / (kbps * 1000);
                return ((int)(seconds * frequency), (b[p + 3] >> 6) == 3 ? 1 : 2, frequency);
            }
            return null;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
        /// <summary>
        /// nonReadable is ignored here; in Unity, true leaves the texture's pixels unreadable from
        /// script.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// audioType is ignored here and the format is guessed from a WAV or MP3 header, while
        /// Unity decodes the data as the given type.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerAudioClip(uri) };
    }
}
