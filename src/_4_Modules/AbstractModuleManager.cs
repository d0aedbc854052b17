using CameraUtils.Core;
using UnityEngine;

namespace BelbeVo._4_Modules
{
    /// <summary>
    /// Runs one module on a saber: applies the config's local transform and enabled state to this
    /// object and puts it on the group's visibility layer. OnDispose runs when the object is
    /// destroyed.
    /// </summary>
    public abstract class AbstractModuleManager<TConfig> : MonoBehaviour, IModuleManager where TConfig : AbstractModuleConfig
    {
        protected TConfig Config { get; private set; }
        protected ModuleGroupController ModuleGroup { get; private set; }
        protected ZenroRexController Saber { get; private set; }

        public void InitializeInternal(ModuleGroupController moduleGroup, IModuleConfig config)
        {
            ModuleGroup = moduleGroup;
            Saber = moduleGroup.Saber;
            Config = (TConfig)config;

            OnInitialize();

            // Subscribed after OnInitialize, so the layer also reaches what it instantiated.
            Config.LocalTransform.AddStateListener(OnLocalTransformStateChanged, this);
            Config.Enabled.AddStateListener(OnEnabledStateChanged, this);
            ModuleGroup.GroupConfig.Visibility.AddStateListener(OnVisibilityStateChanged, this);
        }

        private void OnDestroy()
        {
            Config.LocalTransform.RemoveStateListener(OnLocalTransformStateChanged);
            Config.Enabled.RemoveStateListener(OnEnabledStateChanged);
            ModuleGroup.GroupConfig.Visibility.RemoveStateListener(OnVisibilityStateChanged);
            OnDispose();
        }

        protected virtual void OnInitialize() { }

        protected virtual void OnDispose() { }

        protected virtual void OnVisibilityStateChanged(VisibilitySettings value, ObservableValueState state)
        {
            VisibilityUtils.SetLayerRecursively(transform, value.GetVisibilityLayer());
        }

        private void OnLocalTransformStateChanged(LocalTransformConfig value, ObservableValueState state)
        {
            var selfTransform = transform;
            selfTransform.localPosition = value.Position;
            selfTransform.localRotation = Quaternion.Euler(value.Rotation);
            selfTransform.localScale = value.Scale;
        }

        private void OnEnabledStateChanged(bool value, ObservableValueState state)
        {
            gameObject.SetActive(value);
        }
    }
}
