/*
 * Holds a texture set through SetTexture and binds it to the given material property, which is
 * null until one is set.
 */
using UnityEngine;

namespace BelbeVo.Rendering.Textures {
  public class SimpleSolvarenTexture : ISolvarenTexture {
    private Texture2D _texture;
    
    public void SetTexture(Texture2D texture) {
      _texture = texture;
    }

    public void SetMaterialProperties(Material material, int texturePropertyId) {
      material.SetTexture(texturePropertyId, _texture);
    }
  }
}
