/*
 * Non-view group base that stores state listeners and forwards initialize, dispose and receive
 * calls to each of them in registration order.
 */
using System.Collections.Generic;

namespace BelbeVo.UI
{
    public abstract class AbstractSolvarenUIGroup : ISolvarenUIGroup
    {
        private readonly List<ISolvarenUIListener> _stateListeners = new List<ISolvarenUIListener>();
        public void RegisterStateListener(ISolvarenUIListener stateListener) => _stateListeners.Add(stateListener);
        public virtual void InitializeUIGroup()
        {
            foreach (ISolvarenUIListener stateListener in _stateListeners)
            {
                stateListener.InitializeUIListener();
            }
        }
        public virtual void DisposeUIGroup()
        {
            foreach (var stateListener in _stateListeners)
            {
                stateListener.DisposeUIListener();
            }
            // Listeners are dropped after dispose, so a later InitializeUIGroup has nothing to
            // start.
            _stateListeners.Clear();
        }
        /// <summary>
        /// Unlike the other members, this is not virtual and cannot be overridden.
        /// </summary>
        public void ReceiveValues()
        {
            foreach (ISolvarenUIListener stateListener in _stateListeners)
            {
                stateListener.ReceiveValue();
            }
        }

        public virtual void OnValidate() {
        }
    }
}
