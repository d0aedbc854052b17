/*
 * Builds and maintains one group of modules under a saber. The static Instantiate creates a child
 * object under the saber's smoothed root, adds this component and a ColorController, and wires
 * both to the group's config. Start subscribes to the group's transform, smoothing flag,
 * visibility and module list, and to the scene type. Each callback caches its value and reapplies
 * the parent, the local transform or the active state, and OnDestroy removes the same listeners. A
 * change to the module list rebuilds one manager object, plus a gizmos object on editor sabers,
 * for each registered module id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BelbeVo
{
    public class ModuleGroupController : MonoBehaviour
    {
        public static ModuleGroupController Instantiate(ZenroRexController saber, ModuleGroupConfig groupConfig)
        {
            var groupObject = new GameObject("ModuleGroup (" + groupConfig.PresetId.Value + ")");
            groupObject.transform.SetParent(saber.SmoothieRoot, false);

            var result = groupObject.AddComponent<ModuleGroupController>();
            // Construct runs right after AddComponent, before Unity calls Start, so Saber and
            // GroupConfig are set when Start subscribes to them.
            result.Construct(saber, groupConfig);
            return result;
        }

        public ZenroRexController Saber { get; private set; }

        public ModuleGroupConfig GroupConfig { get; private set; }

        public ColorController ColorController { get; private set; }

        private VisibilitySettings _visibilitySettings;
        private SceneType _sceneType;
        private Vector3 _localPos;
        private Quaternion _localRot;
        private Vector3 _localScale;

        private void Construct(
            ZenroRexController saber,
            ModuleGroupConfig groupConfig
        ) {
            Saber = saber;
            GroupConfig = groupConfig;
            ColorController = gameObject.AddComponent<ColorController>();
            // The colour controller follows the saber's type and this group's colour settings.
            ColorController.Initialize(saber.Type, groupConfig.ColorSettings);
        }

        private void Start()
        {
            GroupConfig.LocalTransform.AddStateListener(OnLocalTransformStateChanged, this);
            GroupConfig.IgnoreSmoothing.AddStateListener(OnIgnoreSmoothingStateChanged, this);
            GroupConfig.Visibility.AddStateListener(OnVisibilityStateChanged, this);
            PluginState.SceneTypeOV.AddStateListener(OnSceneTypeChanged, this);
            GroupConfig.ModuleConfigs.AddStateListener(OnModulesListChanged);
        }

        private void OnDestroy()
        {
            GroupConfig.LocalTransform.RemoveStateListener(OnLocalTransformStateChanged);
            GroupConfig.IgnoreSmoothing.RemoveStateListener(OnIgnoreSmoothingStateChanged);
            GroupConfig.Visibility.RemoveStateListener(OnVisibilityStateChanged);
            PluginState.SceneTypeOV.RemoveStateListener(OnSceneTypeChanged);
            GroupConfig.ModuleConfigs.RemoveStateListener(OnModulesListChanged);
        }

        private void OnModulesListChanged(IEnumerable<IModuleConfig> configs)
        {
            var selfTransform = transform;
            // Children are rebuilt from the full config list on every change rather than patched
            // one by one.
            selfTransform.Clear();
            foreach (var moduleConfig in configs)
            {
                // Configs whose module id is not registered are skipped without error.
                if (!ModulesManager.TryGetModuleById(moduleConfig.ModuleId, out var module)) continue;
                var moduleObject = new GameObject(module.ModuleId);
                moduleObject.transform.SetParent(selfTransform, false);
                var moduleManager = module.AddManagerComponent(moduleObject);
                moduleManager.InitializeInternal(this, moduleConfig);
                // Gizmos objects are created only for editor sabers, as siblings of the module
                // objects with the same name.
                if (!Saber.EditorSaber) continue;

                var gizmosObject = new GameObject(module.ModuleId);
                gizmosObject.transform.SetParent(selfTransform, false);
                var gizmosManager = module.AddGizmosManagerComponent(gizmosObject);
                gizmosManager.InitializeInternal(this, moduleConfig);
            }
        }

        private void OnSceneTypeChanged(SceneType value, ObservableValueState state)
        {
            _sceneType = value;
            UpdateActive();
        }

        private void OnIgnoreSmoothingStateChanged(bool value, ObservableValueState state)
        {
            // Moves the group between the saber's smoothed and non-smoothed roots; the cached
            // local transform is reapplied afterwards so the offset stays the same under the new
            // parent.
            transform.SetParent(value ? Saber.NonSmoothieRoot : Saber.SmoothieRoot, false);

            UpdateLocalTransform();
        }

        private void OnVisibilityStateChanged(VisibilitySettings value, ObservableValueState state)
        {
            _visibilitySettings = value;
            UpdateActive();
        }
        
        private void OnLocalTransformStateChanged(LocalTransformConfig value, ObservableValueState state)
        {
            _localPos = value.Position;
            // The config stores rotation as Euler angles in degrees.
            _localRot = Quaternion.Euler(value.Rotation);
            _localScale = value.Scale;
            
            UpdateLocalTransform();
        }

        private void UpdateLocalTransform()
        {
            var transform = this.transform;
            transform.localPosition = _localPos;
            transform.localRotation = _localRot;
            transform.localScale = _localScale;
        }

        /// <summary>
        /// The group is active only if its visibility settings allow it and the flag for the
        /// current scene is set; scene types other than Menu and Gameplay add no restriction.
        /// </summary>
        private void UpdateActive()
        {
            var value = true;
            value &= _visibilitySettings.IsObjectActive();
            value &= _sceneType switch
            {
                SceneType.Menu => _visibilitySettings.inMenu,
                SceneType.Gameplay => _visibilitySettings.inGame,
                _ => true
            };
            gameObject.SetActive(value);
        }
    }
}
