using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// The editor's controller for one module config. OnDispose runs when the object is destroyed.
    /// </summary>
    public abstract class AbstractModuleUIController<TC> : MonoBehaviour, IModuleUIController where TC : AbstractModuleConfig
    {
        protected TC Config { get; private set; }

        public void InitializeInternal(IModuleConfig moduleConfig)
        {
            Config = (TC)moduleConfig;
            OnInitialize();
        }

        private void OnDestroy()
        {
            OnDispose();
        }

        protected virtual void OnInitialize() { }

        protected virtual void OnDispose() { }
    }
}
