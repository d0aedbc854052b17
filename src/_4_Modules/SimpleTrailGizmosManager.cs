/*
 * Draws a guide for the simple trail's span while the Mesh tab is open. It tracks trail type,
 * offset and width from the config's material settings and marks the gizmo mesh dirty on every
 * change. RebuildMesh draws a line across the span, a vertical tick ending in a small sphere at
 * each end, and a dashed copy of the span above it. The two ticks have different heights, so the
 * start and end can be told apart.
 */
using BelbeVo.Rendering;
using BelbeVo.Trails;
using UnityEngine;

namespace BelbeVo._4_Modules;

internal class SimpleTrailGizmosManager : AbstractModuleGizmosManager<SolvarenSimpleTrail.SimpleTrailConfig>
{
    private SimpleTrailType _trailType;
    private float _offset;
    private float _width;

    protected override void OnInitialize()
    {
        Config.MaterialSettings.AddStateListener(OnSettingChanged, this);
    }

    protected override void OnDispose()
    {
        Config.MaterialSettings.RemoveStateListener(OnSettingChanged);
    }

    private void OnSettingChanged(SimpleTrailMaterialManager.Settings value, ObservableValueState state)
    {
        _trailType = value.trailType;
        _offset = value.offset;
        _width = value.width;
        MarkMeshDirty();
    }

    protected override void RebuildMesh(GizmosMeshBuilder builder, string tab)
    {
        base.RebuildMesh(builder, tab);
        
        if (tab != "Mesh") return;
        builder.color = new Color(0f, 1f, 1f, 0f);
        
        // Offsets along +Y: the start tick rises 0.11, the end tick 0.12, and the dashed copy sits
        // at 0.1.
        var fromOffset = new Vector3(0, 0.11f, 0);
        var toOffset = new Vector3(0, 0.12f, 0);
        var lineOffset = new Vector3(0, 0.1f, 0);
        
        // A trail type other than Tip or Blade draws nothing beyond what the base class adds.
        switch (_trailType)
        {
            // Tip spans sideways along X, centred on x 0 at depth offset: width 0.2 and offset 1
            // give a line from (-0.1, 0, 1) to (0.1, 0, 1).
            case SimpleTrailType.Tip:
                Vector3 tipFrom = new Vector3(-_width / 2, 0, _offset);
                Vector3 tipTo = new Vector3(_width / 2, 0, _offset);

                Vector3 tipFromMarker = tipFrom + fromOffset;
                Vector3 tipToMarker = tipTo + toOffset;

                builder.AppendLine(tipFrom, tipTo, lineWidth: 0.0005f);
                builder.AppendLine(tipFrom, tipFromMarker, lineWidth: 0.0005f);
                builder.AppendLine(tipTo, tipToMarker, lineWidth: 0.0005f);
                builder.AppendSphere(tipFromMarker, 0.004f);
                builder.AppendSphere(tipToMarker, 0.004f);
                builder.AppendDashedLine(tipFrom + lineOffset, tipTo + lineOffset, 0.003f, 0.002f, 0.0005f);
                break;
            
            // Blade runs along Z from offset toward smaller z by width: offset 1 and width 0.3
            // give z 1 to 0.7.
            case SimpleTrailType.Blade:
                Vector3 bladeFrom = new Vector3(0, 0, _offset);
                Vector3 bladeTo = new Vector3(0, 0, _offset - _width);

                Vector3 bladeFromMarker = bladeFrom + fromOffset;
                Vector3 bladeToMarker = bladeTo + toOffset;

                builder.AppendLine(bladeFrom, bladeTo, lineWidth: 0.0005f);
                builder.AppendLine(bladeFrom, bladeFromMarker, lineWidth: 0.0005f);
                builder.AppendLine(bladeTo, bladeToMarker, lineWidth: 0.0005f);
                builder.AppendSphere(bladeFromMarker, 0.004f);
                builder.AppendSphere(bladeToMarker, 0.004f);
                builder.AppendDashedLine(bladeFrom + lineOffset, bladeTo + lineOffset, 0.003f, 0.002f, 0.0005f);
                break;
        }
    }
}
