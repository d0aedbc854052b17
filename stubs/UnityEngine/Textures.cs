// Stand-in for UnityEngine's textures and sprites: a Texture2D keeps real pixels (row 0 at the bottom, as
// in the engine), and ImageConversion.LoadImage decodes PNG and JPEG through System.Drawing.
using System;
using System.Drawing;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
        RGBAHalf = 17
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) {}

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) {}

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            // The mipChain and linear arguments are ignored.
            format = textureFormat;
            Resize(width, height);
        }

        public TextureFormat format { get; }

        /// <summary>
        /// Stand-in only: how many times Apply uploaded the pixels.
        /// </summary>
        public int AppliedCount { get; private set; }

        internal void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            _pixels = new Color[newWidth * newHeight];
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped here, even when wrapMode is Repeat, where
        /// Unity repeats them.
        /// </summary>
        public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
        public Color[] GetPixels() => (Color[])_pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != _pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, _pixels, colors.Length);
        }

        public void Apply() => AppliedCount++;
        public void Apply(bool updateMipmaps) => Apply();
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) => Apply();

        internal override Object CloneAsset()
        {
            var copy = (Texture2D)base.CloneAsset();
            copy._pixels = (Color[])_pixels.Clone();
            return copy;
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Replaces the texture's size and pixels with the decoded image; false when the data is
        /// not an image.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            Bitmap bitmap;
            try
            {
                bitmap = new Bitmap(new MemoryStream(data));
            }
            catch (ArgumentException)
            {
                // The texture is left as it was, where Unity replaces it with a small red
                // question-mark image when decoding fails.
                return false;
            }

            using (bitmap)
            {
                tex.Resize(bitmap.Width, bitmap.Height);
                for (var y = 0; y < bitmap.Height; y++)
                for (var x = 0; x < bitmap.Width; x++)
                {
                    var pixel = bitmap.GetPixel(x, bitmap.Height - 1 - y);
                    tex.SetPixel(x, y, new Color32(pixel.R, pixel.G, pixel.B, pixel.A));
                }
            }
            tex.Apply();
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, name = texture.name };
    }
}
