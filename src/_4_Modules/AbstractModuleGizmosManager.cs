/*
 * Base for per-module gizmo drawers. InitializeInternal casts the config, sets up the mesh and
 * renderer, runs the subclass's OnInitialize, then follows the local transform, the gizmos toggle
 * and the selected tab. Subclasses fill the shared builder in RebuildMesh and call MarkMeshDirty
 * when their geometry changes; LateUpdate turns any number of marks in one frame into a single
 * rebuild. OnDestroy removes the listeners, calls OnDispose and destroys the mesh.
 */
using UnityEngine;

namespace BelbeVo._4_Modules
{
    /// <summary>
    /// Draws a module's wire gizmos on the editor saber with the bundled gizmos material, in the
    /// module's local transform, while gizmos are on. The mesh is rebuilt on the next frame after
    /// it is marked dirty or the selected tab changes.
    /// </summary>
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public abstract class AbstractModuleGizmosManager<TConfig> : MonoBehaviour, IModuleGizmosManager where TConfig : AbstractModuleConfig
    {
        protected TConfig Config { get; private set; }

        private readonly GizmosMeshBuilder _builder = new GizmosMeshBuilder();
        private Mesh _mesh;
        private MeshRenderer _meshRenderer;
        private string _tab;
        /// <summary>
        /// Starts true so the first LateUpdate builds the mesh even before any listener fires.
        /// </summary>
        private bool _meshDirty = true;

        public void InitializeInternal(ModuleGroupController moduleGroup, IModuleConfig config)
        {
            Config = (TConfig)config;

            _mesh = new Mesh { name = "Gizmos" };
            GetComponent<MeshFilter>().mesh = _mesh;
            _meshRenderer = GetComponent<MeshRenderer>();
            _meshRenderer.sharedMaterial = BundleLoader.Materials.gizmosOpaqueMaterial;

            // The mesh and renderer exist before OnInitialize, so subclasses may mark the mesh
            // dirty there.
            OnInitialize();

            Config.LocalTransform.AddStateListener(OnLocalTransformStateChanged, this);
            EditorState.GizmosEnabled.AddStateListener(OnGizmosEnabledStateChanged, this);
            EditorState.SelectedTab.AddStateListener(OnSelectedTabStateChanged, this);
        }

        private void OnDestroy()
        {
            Config.LocalTransform.RemoveStateListener(OnLocalTransformStateChanged);
            EditorState.GizmosEnabled.RemoveStateListener(OnGizmosEnabledStateChanged);
            EditorState.SelectedTab.RemoveStateListener(OnSelectedTabStateChanged);
            OnDispose();
            // The mesh was created here at runtime, so it is destroyed here; Unity does not free
            // it together with the object.
            Destroy(_mesh);
        }

        protected virtual void OnInitialize() { }

        protected virtual void OnDispose() { }

        protected void MarkMeshDirty() => _meshDirty = true;

        protected virtual void RebuildMesh(GizmosMeshBuilder builder, string tab) { }

        private void LateUpdate()
        {
            if (!_meshDirty) return;
            _builder.Clear();
            // _tab stays null until the selected-tab listener first delivers a value.
            RebuildMesh(_builder, _tab);
            _builder.WriteTo(_mesh);
            _meshDirty = false;
        }

        private void OnLocalTransformStateChanged(LocalTransformConfig value, ObservableValueState state)
        {
            var selfTransform = transform;
            selfTransform.localPosition = value.Position;
            // Rotation holds Euler angles in degrees.
            selfTransform.localRotation = Quaternion.Euler(value.Rotation);
            selfTransform.localScale = value.Scale;
        }

        private void OnGizmosEnabledStateChanged(bool value, ObservableValueState state)
        {
            _meshRenderer.enabled = value;
        }

        private void OnSelectedTabStateChanged(string value, ObservableValueState state)
        {
            _tab = value;
            MarkMeshDirty();
        }
    }
}
