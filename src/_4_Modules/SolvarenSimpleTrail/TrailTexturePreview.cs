/*
 * Draws a preview of the simple trail's texture. A settings change stores the trail type and
 * animation layout and selects the custom texture by id. It also picks the blending mode and marks
 * the material dirty. SetMaterialProperties then binds the custom texture with its animation when
 * that texture is active. Otherwise it binds a built-in texture chosen by trail type, with no
 * animation.
 */
using BelbeVo.Rendering;
using BelbeVo.Rendering.Textures;
using BelbeVo.Trails;
using BelbeVo.UI;
using UnityEngine;

namespace BelbeVo._4_Modules.SolvarenSimpleTrail;

public class TrailTexturePreview : AbstractModulePreview
{
	private readonly CustomSolvarenTexture _customTexture = new CustomSolvarenTexture();

	private readonly SimpleSolvarenTexture _defaultTexture = new SimpleSolvarenTexture();

	private IObservableValue<SimpleTrailMaterialManager.Settings> _settings;

	private const string CustomTextureKeyword = "SOLVAREN_CUSTOM_TEXTURE";

	private AnimationLayout _animationLayout;

	private SimpleTrailType _trailType;

	public void Construct(IObservableValue<SimpleTrailMaterialManager.Settings> settings)
	{
		_settings = settings;
		_settings.AddStateListener(OnSettingsChanged, this);
	}

	protected override void OnDispose()
	{
		base.OnDispose();
		_settings.RemoveStateListener(OnSettingsChanged);
	}

	private void OnSettingsChanged(SimpleTrailMaterialManager.Settings value, ObservableValueState state)
	{
		_trailType = value.trailType;
		SolvarenMaterialManager.Settings generalSettings = value.generalSettings;
		_customTexture.Select(generalSettings.customTextureId);
		_animationLayout = generalSettings.animationLayout;
		// Only the Default material uses the configured blending mode. Distortion and any other
		// type fall back to alpha blending.
		BlendingMode blendingMode = value.materialType switch
		{
			MaterialType.Default => generalSettings.blendingMode, 
			MaterialType.Distortion => BlendingMode.AlphaBlend, 
			_ => BlendingMode.AlphaBlend, 
		};
		SetBlendingMode(blendingMode);
		MarkMaterialPropertiesDirty();
	}

	protected override void SetMaterialProperties(Material material)
	{
		// The keyword is enabled in both branches, so the built-in textures go through the same
		// custom-texture path.
		material.EnableKeyword(CustomTextureKeyword);
		if (_customTexture.IsActive)
		{
			SetTexture(_customTexture);
			SetAnimationLayout(_animationLayout);
		}
		else
		{
			// A trail type other than Tip or Blade shows the missing-texture image.
			Texture2D texture = _trailType switch
			{
				SimpleTrailType.Tip => BundleLoader.Textures.defaultTipTrailTexture, 
				SimpleTrailType.Blade => BundleLoader.Textures.defaultBladeTrailTexture, 
				_ => BundleLoader.Textures.missingTexture, 
			};
			_defaultTexture.SetTexture(texture);
			SetTexture(_defaultTexture);
			SetAnimationLayout(AnimationLayout.NoAnimation);
		}
		base.SetMaterialProperties(material);
	}
}
