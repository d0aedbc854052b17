/*
 * A storage option wrapping a Texture2D given at construction. TryLoad always succeeds and returns
 * that same texture reference with an empty fail reason.
 */
using UnityEngine;

namespace BelbeVo.Storages
{
    public class BundledTextureStorageOption : IStorageOption<Texture2D>
    {
        private readonly Texture2D _texture;

        public BundledTextureStorageOption(string optionId, string displayName, Texture2D texture)
        {
            _texture = texture;
            Id = optionId;
            DisplayName = displayName;
        }

        public string Id { get; }
        public string DisplayName { get; }
        
        public bool TryLoad(out Texture2D result, out string failReason)
        {
            result = _texture;
            failReason = "";
            return true;
        }
    }
}
