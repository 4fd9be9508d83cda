// Stand-in for Unity's Texture, Texture2D, RenderTexture, Sprite and ImageConversion (the engine
// stand-in, not Unity): an RGBA32 pixel buffer, rows bottom-up as in Unity, decoded and encoded
// with StbImageSharp / StbImageWriteSharp.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        internal byte[] m_pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// mipChain is ignored and only one level of pixels exists; in Unity, true allocates a mip
        /// chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height);
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        private void Resize(int w, int h)
        {
            width = w;
            height = h;
            // Every format gets four bytes per pixel, so an RGB24 texture keeps the alpha SetPixel
            // wrote. Unity's RGB24 stores no alpha and reads it back as 1.
            m_pixels = new byte[w * h * 4];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            int i = (y * width + x) * 4;
            m_pixels[i] = ToByte(color.r);
            m_pixels[i + 1] = ToByte(color.g);
            m_pixels[i + 2] = ToByte(color.b);
            m_pixels[i + 3] = ToByte(color.a);
        }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped here, while Unity clamps or repeats them
            // by the texture's wrap mode.
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            int i = (y * width + x) * 4;
            return new Color(m_pixels[i] / 255f, m_pixels[i + 1] / 255f, m_pixels[i + 2] / 255f, m_pixels[i + 3] / 255f);
        }

        /// <summary>Pixels are stored at once; nothing is uploaded.</summary>
        public void Apply() { }

        private static byte ToByte(float v) => (byte)Math.Round(Mathf.Clamp01(v) * 255f);

        internal bool Load(byte[] data)
        {
            ImageResult img;
            try
            {
                img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            Resize(img.Width, img.Height);
            int row = img.Width * 4;
            for (int y = 0; y < img.Height; y++) Buffer.BlockCopy(img.Data, (img.Height - 1 - y) * row, m_pixels, y * row, row);
            return true;
        }

        internal byte[] EncodePng()
        {
            int row = width * 4;
            var topDown = new byte[m_pixels.Length];
            for (int y = 0; y < height; y++) Buffer.BlockCopy(m_pixels, (height - 1 - y) * row, topDown, y * row, row);
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(topDown, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }
    }

    public static class ImageConversion
    {
        /// <summary>Decodes PNG/JPG bytes; the texture takes the image's size. False when the data is not an image.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data) => data != null && tex.Load(data);
        /// <summary>
        /// markNonReadable is ignored and the pixels stay readable; in Unity, true drops the CPU
        /// copy, so GetPixel then fails.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => LoadImage(tex, data);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodePng();
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public void DiscardContents() { }
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
    }
}
