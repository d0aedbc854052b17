/*
 * Holds a custom texture selected by id, loaded through CustomTexturesStorage, and binds it to a
 * material texture property.
 */
using BelbeVo.Storages;
using UnityEngine;
using UnityEngine.Rendering;

namespace BelbeVo.Rendering.Textures {
  public class CustomSolvarenTexture : ISolvarenTexture {
    public bool IsActive;
    private Texture2D _customTexture;
    
    public void Select(string customTextureId) {
      // A null or empty id makes IsActive false and clears the texture, so SetMaterialProperties
      // then binds null.
      IsActive = customTextureId != null && customTextureId.Length > 0;
      _customTexture = IsActive ? CustomTexturesStorage.Instance.LoadOrError(customTextureId) : null;
    }

    public void SetMaterialProperties(Material material, int texturePropertyId) {
      material.SetTexture(texturePropertyId, _customTexture);
    }
  }
}
