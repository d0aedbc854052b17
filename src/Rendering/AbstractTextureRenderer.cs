using System.Threading.Tasks;
using UnityEngine;

namespace BelbeVo.Rendering
{
    /// <summary>
    /// The base class for a generic texture renderer.
    /// Texture size is controlled by the constructor and becomes readonly.
    /// <see cref="AbstractMaskRenderer"/> is geared towards one pixel at a time
    /// and alpha and scale are already handled for it. This one receives full control
    /// over the pixels and is ideal for styles that use textures instead of alpha and scale.
    /// </summary>
    public abstract class AbstractTextureRenderer
    {
        
        private readonly int _width;
        private readonly int _height;
        private readonly TextureFormat _textureFormat;
        public Texture2D Texture { get; private set; }

        private Color[] _colors;

        /// <summary>
        /// The size is fixed for the lifetime of the object, and the texture is created lazily on
        /// the first render.
        /// </summary>
        protected AbstractTextureRenderer(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32)
        {
            _width = width;
            _height = height;
            _textureFormat = textureFormat;
        }

        protected abstract Color FragmentShader(float u, float v);

        private void LazyInitialize()
        {
            if (_isInitialized)
            {
                return;
            }

            Texture = new Texture2D(_width, _height, _textureFormat, false)
            {
                wrapMode = TextureWrapMode.Clamp
            };
            _colors = new Color[_width * _height];
            _isInitialized = true;
        }

        public void MarkDirty()
        {
            _isDirty = true;
        }

        private bool _isInitialized;

        private bool _isDirty = true;

        public void RenderIfDirty()
        {
            if (!_isDirty)
            {
                return;
            }

            LazyInitialize();

            // Runs on the calling thread before the parallel fill, so subclasses can prepare state
            // that FragmentShader then only reads.
            OnPreRender();

            Parallel.For(0, _colors.Length, index =>
            {
                // Note that x and y here are a bit confusing.
                // x is the row of the pixel, while y is the column.
                // Although the memory structure is linear, the terms x and y are used only because it's the convention.
                var x = index / _width;
                var y = index % _width;
                // Width or height of 1 divides by zero. On a 4x2 texture, index 5 gives row 1 and
                // column 1, which is u = 1/3 and v = 1.
                var xNormalized = ((float)x) / (_height - 1);
                var yNormalized = ((float)y) / (_width - 1);
                // Arguments are swapped back, so FragmentShader receives u along the width and v
                // along the height.
                _colors[index] = FragmentShader(yNormalized, xNormalized);
            });

            Texture.SetPixels(_colors);
            Texture.Apply();
            _isDirty = false;
        }

        protected virtual void OnPreRender()
        {
        }
    }
}
