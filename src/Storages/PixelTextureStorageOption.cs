/*
 * A storage option that produces a 1×1 texture filled with one color. The texture is created on
 * the first TryLoad and then reused, so every later load returns the same instance.
 */
using UnityEngine;

namespace BelbeVo.Storages
{
    public class PixelTextureStorageOption : IStorageOption<Texture2D>
    {
        private readonly Color _color;
        private Texture2D? _texture;
        private bool _initialized;

        public PixelTextureStorageOption(string optionId, string displayName, Color color)
        {
            _color = color;
            Id = optionId;
            DisplayName = displayName;
        }

        /// <summary>
        /// The _initialized flag makes this run once. Apply uploads the pixel set by SetPixel to
        /// the GPU; without it the texture would not show the color.
        /// </summary>
        private void LazyInit()
        {
            if (_initialized) return;
            
            // Creating the texture here, rather than in the constructor, defers the Texture2D
            // allocation until the option is first loaded.
            _texture = new Texture2D(1, 1);
            _texture.SetPixel(0, 0, _color);
            _texture.Apply();
            _initialized = true;
        }

        public string Id { get; }
        public string DisplayName { get; }

        public bool TryLoad(out Texture2D result, out string failReason)
        {
            LazyInit();
            result = _texture!;
            failReason = "";
            return true;
        }
    }
}
