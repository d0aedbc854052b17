using System.Threading.Tasks;
using UnityEngine;

namespace BelbeVo.Rendering
{
    /// <summary>
    /// The base class for a mask renderer, which is a Texture2D that's computed in
    /// parallel on CPU. Care should be taken with blur and other
    /// cross-pixel operations, since those would be almost non-parallelizable.
    ///
    /// The caller should use the RenderIfDirty on a pre-render basis.
    /// </summary>
    public abstract class AbstractMaskRenderer
    {
        public Texture2D Texture;

        private int _width = 1;
        private int _height = 1;
        private bool _needNewTexture = true;
        private bool _isDirty = true;

        private Color[] _colors;

        protected const float DefaultAlpha = 1f;
        protected const float DefaultScale = 1f;
        protected static readonly Color DefaultColor = new Color(DefaultScale, DefaultScale, DefaultScale, DefaultAlpha);

        protected abstract Color FragmentShader(float xNormalized, int y);

        /// <summary>
        /// Returns true only on an actual change, and a change forces a new texture on the next
        /// render.
        /// </summary>
        protected bool SetDimensions(int width, int height)
        {
            if (_width == width && _height == height)
            {
                return false;
            }

            _width = width;
            _height = height;
            _needNewTexture = true;
            return true;
        }

        private void CreateTextureIfNeeded()
        {
            if (!_needNewTexture)
            {
                return;
            }

            if (Texture != null)
            {
                Object.Destroy(Texture);
            }

            Texture = new Texture2D(_width, _height, TextureFormat.RGBAHalf, false)
            {
                wrapMode = TextureWrapMode.Clamp
            };
            _colors = new Color[_width * _height];
            _needNewTexture = false;
            MarkDirty();
        }

        protected void MarkDirty()
        {
            _isDirty = true;
        }

        public void RenderIfDirty()
        {
            if (!_isDirty)
            {
                return;
            }

            CreateTextureIfNeeded();
            // FragmentShader runs concurrently on worker threads, so overrides must not touch
            // Unity objects or shared mutable state.
            Parallel.For(0, _colors.Length, index =>
            {
                var x = index % _width;
                var y = index / _width;
                // A width of 1 divides by zero here. With a width of 5, x maps to 0, 0.25, 0.5,
                // 0.75 and 1.
                var xNormalized = ((float)x) / (_width - 1);
                _colors[index] = FragmentShader(xNormalized, y);
            });

            // SetPixels and Apply run on the calling thread after the parallel loop finishes, as
            // Unity requires.
            Texture.SetPixels(_colors);
            Texture.Apply();
            _isDirty = false;
        }
    }
}
