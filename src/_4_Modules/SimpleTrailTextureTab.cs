/*
 * Tab that edits the simple trail's custom texture id and animation layout through an included
 * CustomTextureUIGroup. Construct sets up the group and subscribes to the config's material
 * settings. Incoming values are pushed into the group and refreshed. OnValidate copies the group's
 * values into generalSettings and writes the whole settings back. ReceiveValues and OnValidate do
 * nothing until Construct has run.
 */
using BelbeVo._4_Modules.SolvarenSimpleTrail;
using BelbeVo.Trails;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;
using UnityEngine;

namespace BelbeVo._4_Modules;

internal class SimpleTrailTextureTab : AbstractSettingsList
{
    [SolvarenHeader(Text = "Custom Texture")]
    [SolvarenInclude]
    private readonly CustomTextureUIGroup _customTextureUIGroup = new();
    
    private IObservableValue<SimpleTrailMaterialManager.Settings>? _settings;
    private bool _constructed;

    public void Construct(SimpleTrailConfig config)
    {
        // The group is set up before subscribing, so it exists when the first values are pushed
        // into it.
        _customTextureUIGroup.Construct(this);
        
        _settings = config.MaterialSettings;
        _settings.AddStateListener(OnSettingsChanged, this);
        _constructed = true;
        ReceiveValues();
    }

    public override void DisposeUIGroup()
    {
        base.DisposeUIGroup();
        // Construct must have run, since _settings is dereferenced without a null check.
        _settings!.RemoveStateListener(OnSettingsChanged);
    }

    private void OnSettingsChanged(SimpleTrailMaterialManager.Settings settings, ObservableValueState state)
    {
        _customTextureUIGroup.CustomTextureId = settings.generalSettings.customTextureId;
        _customTextureUIGroup.AnimationLayout = settings.generalSettings.animationLayout;
        // Only the group is refreshed here, because it holds every field this tab shows.
        _customTextureUIGroup.ReceiveValues();
    }

    public override void ReceiveValues()
    {
        if (_constructed == false) return;
        base.ReceiveValues();
    }

    public override void OnValidate()
    {
        if (_constructed == false) return;
        
        // The nested general settings are updated first and then stored into the outer value, so
        // SetValue carries the edit.
        var generalSettings = _settings!.Value.generalSettings;
        generalSettings.customTextureId = _customTextureUIGroup.CustomTextureId;
        generalSettings.animationLayout = _customTextureUIGroup.AnimationLayout;

        var settings = _settings!.Value;
        settings.generalSettings = generalSettings;
        
        _settings.SetValue(settings, this);
    }
}
