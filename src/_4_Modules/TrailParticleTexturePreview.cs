/*
 * Texture preview for trail particles that applies the trail particle material settings to the
 * preview material. Construct subscribes to the settings. Each change refreshes the layered
 * texture, selects the custom texture by id, caches the animation layout and sets a blending mode,
 * then marks material properties dirty. SetMaterialProperties decides between the custom and
 * layered texture. OnDispose assumes Construct was called, because it uses _settings without
 * checking for null.
 */
using UnityEngine;
using BelbeVo.ParticleSystems;
using BelbeVo.Rendering;
using BelbeVo.Rendering.Textures;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;

namespace BelbeVo._4_Modules;

public class TrailParticleTexturePreview : AbstractModulePreview
{
    private readonly CustomSolvarenTexture _customTexture = new();
    private readonly LayeredTexture _layeredTexture = new();
    
    private IObservableValue<ParticleSystems.TrailParticleMaterialManager.Settings>? _settings;
    
    /// <summary>
    /// Turned on only while a custom texture is active, and off in every other case.
    /// </summary>
    private const string CustomTextureKeyword = "SOLVAREN_CUSTOM_TEXTURE";

    /// <summary>
    /// Stored for SetMaterialProperties, which applies it only with the custom texture.
    /// </summary>
    private AnimationLayout _animationLayout;
    
    public void Construct(IObservableValue<ParticleSystems.TrailParticleMaterialManager.Settings> settings)
    {
        _settings = settings;
        _settings.AddStateListener(OnSettingsChanged, this);
    }

    protected override void OnDispose()
    {
        base.OnDispose();
        _settings!.RemoveStateListener(OnSettingsChanged);
    }

    private void OnSettingsChanged(ParticleSystems.TrailParticleMaterialManager.Settings value, ObservableValueState _)
    {
        _layeredTexture.ApplySettings(value.textureSettings);
        var general = value.generalSettings;
        _customTexture.Select(general.customTextureId);

        _animationLayout = general.animationLayout;
        
        // Default uses the settings' blending mode; Distortion and every other material type use
        // AlphaBlend.
        var blending = value.materialType switch
        {
            MaterialType.Default => general.blendingMode,
            MaterialType.Distortion => BlendingMode.AlphaBlend,
            _ => BlendingMode.AlphaBlend
        };
        
        SetBlendingMode(blending);
        MarkMaterialPropertiesDirty();
    }

    protected override void SetMaterialProperties(Material material)
    {
        // With the custom texture inactive, the preview falls back to the layered texture with no
        // animation.
        if (_customTexture.IsActive)
        {
            material.EnableKeyword(CustomTextureKeyword);
            SetTexture(_customTexture);
            SetAnimationLayout(_animationLayout);
        }
        else
        {
            material.DisableKeyword(CustomTextureKeyword);
            SetTexture(_layeredTexture);
            SetAnimationLayout(AnimationLayout.NoAnimation);
        }
        
        // Called last, after the texture and animation layout have been set.
        base.SetMaterialProperties(material);
    }
}
