/*
 * Draws a gizmo for the blade offset range of any AbstractVFXConfig, shown only on the "Spawn"
 * tab. It caches the minimum and maximum blade offsets whenever SpawnSettings changes and marks
 * the mesh dirty. RebuildMesh then draws a line between the two offsets along local z, with a
 * marker stalk and sphere above each end and a dashed guide line between them.
 */
using IPA.Logging;
using BelbeVo.ParticleSystems;
using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo._4_Modules
{
    internal class VFXGizmosManager : AbstractModuleGizmosManager<AbstractVFXConfig>
    {
        private float _from;
        private float _to;

        protected override void OnInitialize()
        {
            Config.SpawnSettings.AddStateListener(OnSpawnSettingChanged, this);
        }

        protected override void OnDispose()
        {
            Config.SpawnSettings.RemoveStateListener(OnSpawnSettingChanged);
        }

        private void OnSpawnSettingChanged(VFXSpawnSettings value, ObservableValueState _)
        {
            _from = value.MinBladeOffset;
            _to = value.MaxBladeOffset;
            // Only marks the mesh dirty; RebuildMesh reads the cached offsets when it runs.
            MarkMeshDirty();
        }

        protected override void RebuildMesh(GizmosMeshBuilder builder, string tab)
        {
            base.RebuildMesh(builder, tab);
            // Other tabs get only the base gizmos.
            if (tab != "Spawn")
                return;
            builder.color = new Color(0, 1, 1, 0);
            // Both ends lie on local z; with the sparks defaults of 1 and 1 they coincide.
            var p1 = new Vector3(0, 0, _from);
            var p2 = new Vector3(0, 0, _to);
            const float rotSphereOffset = 0.11f;
            var p1SphereRot = p1 + new Vector3(0, rotSphereOffset, 0);
            // The extra 0.01 puts the second sphere higher, so equal offsets still show two
            // separate markers.
            var p2SphereRot = p2 + new Vector3(0, rotSphereOffset + 0.01f, 0);
            builder.AppendLine(p1, p2);
            builder.AppendLine(p1, p1SphereRot);
            builder.AppendLine(p2, p2SphereRot);

            const float rotSphereSize = 0.004f;
            builder.AppendSphere(p1SphereRot, rotSphereSize);
            builder.AppendSphere(p2SphereRot, rotSphereSize);

            const float step = 0.002f;
            const float offset = 0.1f;
            // The dashed line runs 0.1 above the axis, below the spheres at 0.11 and 0.12, with
            // 0.003 and 0.002 as its two spacing arguments.
            builder.AppendDashedLine(p1 + new Vector3(0, offset, 0), p2 + new Vector3(0, offset, 0), step * 1.5f, step);
        }
    }
}
