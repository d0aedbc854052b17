/*
 * Draws a wire box around the blur saber's mesh volume while the Mesh tab is open. It listens to
 * the config's saber settings, caches the diameter and Z range, and marks the gizmo mesh dirty so
 * RebuildMesh redraws the box.
 */
using BelbeVo.Rendering;
using static BelbeVo.Sabers.BlurSaber;
using UnityEngine;

namespace BelbeVo._4_Modules;

internal class BlurSaberGizmosManager : AbstractModuleGizmosManager<SolvarenBlurSaber.BlurSaberConfig>
{
    private float _diameter;
    private float _zFrom;
    private float _zTo;

    protected override void OnInitialize()
    {
        Config.SaberSettings.AddStateListener(OnSaberSettingChanged, this);
    }

    protected override void OnDispose()
    {
        Config.SaberSettings.RemoveStateListener(OnSaberSettingChanged);
    }

    private void OnSaberSettingChanged(Settings value, ObservableValueState state)
    {
        // Thickness × 0.0224: a thickness of 1 gives 0.0224, the same figure the Mesh tab shows as
        // 22.4 mm.
        _diameter = value.thickness * 0.0112f * 2f;
        _zFrom = value.zOffsetFrom;
        _zTo = value.zOffsetTo;
        MarkMeshDirty();
    }

    protected override void RebuildMesh(GizmosMeshBuilder builder, string tab)
    {
        base.RebuildMesh(builder, tab);
        
        if (tab != "Mesh") return;
        Vector3 center = new Vector3(0, 0, (_zFrom + _zTo) / 2);
        // Abs allows From to be greater than To: from 0.2 to -0.8 gives centre z -0.3 and depth
        // 1.0.
        Vector3 size = new Vector3(_diameter, _diameter, Mathf.Abs(_zFrom - _zTo));
        
        builder.color = new Color(0f, 1f, 1f, 0f);
        builder.AppendWireCube(center, size, 0.0005f);
    }
}
