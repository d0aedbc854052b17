/*
 * A placeholder option for an id whose source cannot be found. It loads the bundled missingTexture
 * and shows a red-tinted display name built from the id.
 */
using BelbeVo.Collections;
using UnityEngine;

namespace BelbeVo.Storages
{
    public class MissingTextureStorageOption : IStorageOption<Texture2D>
    {
        public MissingTextureStorageOption(string optionId)
        {
            Id = optionId;
            // Unity rich text colors the label; for id "abc" the display name reads Missing (abc)
            // in light red.
            DisplayName = "<color=#FF8888>Missing (" + optionId + ")</color>";
        }
        
        public string Id { get; }
        public string DisplayName { get; }

        public bool TryLoad(out Texture2D result, out string failReason)
        {
            result = BundleLoader.Textures.missingTexture;
            failReason = "";
            return true;
        }
    }
}
