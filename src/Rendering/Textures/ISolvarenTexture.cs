/*
 * A texture that writes its own properties onto a material under a property id.
 */
using UnityEngine;

namespace BelbeVo.Rendering.Textures
{
    public interface ISolvarenTexture
    {
        void SetMaterialProperties(Material material, int texturePropertyId);
    }
}
