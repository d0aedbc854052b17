/*
 * Settings list view that is both container and group. On initialize, SolvarenAutoUI.Populate
 * scans its own fields for SolvarenUIFieldAttribute, lets each attribute build UI under
 * FieldsContainer and register listeners, and registers this list as a group. InitializeUIGroups
 * then starts the listeners of every registered group, and dispose stops and clears them.
 */
using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;

namespace BelbeVo.UI
{
    [ViewDefinition("BelbeVo._9_Resources.BSML.Automatic.AbstractSettingsList.bsml")]
    public abstract class AbstractSettingsList : SolvarenUIComponentV2, ISolvarenUIContainer, ISolvarenUIGroup
    {
        private readonly List<ISolvarenUIGroup> _groups = new List<ISolvarenUIGroup>();
        private readonly List<ISolvarenUIListener> _stateListeners = new List<ISolvarenUIListener>();

        [UIComponent("FieldsContainer"), UsedImplicitly]
        private protected Transform FieldsContainer = null;
        /// <summary>
        /// Root exposes the BSML-bound container into which generated field UI is placed.
        /// </summary>
        public Transform Root => FieldsContainer;

        protected override void OnInitialize() {
            SolvarenAutoUI.Populate(this, this);
            // Must follow Populate, because groups and listeners are only registered during it.
            InitializeUIGroups();
        }
        protected override void OnDispose() => DisposeUIGroups();


        public void RegisterUIGroup(ISolvarenUIGroup group) => _groups.Add(group);
        public void InitializeUIGroups() {
            foreach (ISolvarenUIGroup group in _groups)
            {
                group.InitializeUIGroup();
            }
        }
        public void DisposeUIGroups() {
            foreach (ISolvarenUIGroup group in _groups)
            {
                group.DisposeUIGroup();
            }
        }
        

        public void RegisterStateListener(ISolvarenUIListener stateListener) => _stateListeners.Add(stateListener);
        public virtual void InitializeUIGroup()
        {
            foreach (ISolvarenUIListener stateListener in _stateListeners)
            {
                stateListener.InitializeUIListener();
            }
        }
        /// <summary>
        /// Writes each listener's current field value into its context.
        /// </summary>
        public virtual void ReceiveValues()
        {
            foreach (ISolvarenUIListener stateListener in _stateListeners)
            {
                stateListener.ReceiveValue();
            }
        }
        public virtual void DisposeUIGroup()
        {
            foreach (ISolvarenUIListener stateListener in _stateListeners)
            {
                stateListener.DisposeUIListener();
            }
            // After clearing, a later InitializeUIGroup has no listeners to start until they are
            // registered again.
            _stateListeners.Clear();
        }
        /// <summary>
        /// Listeners call this after a field changes; empty by default so subclasses can override
        /// it to react.
        /// </summary>
        public virtual void OnValidate() {
        }
    }
}
