/*
 * Shows one panel per entry of an observable list of module group configs for a single saber type,
 * and lets the user add or remove groups. SetPresetsList swaps the bound list and moves the change
 * listener from the old list to the new one. Any change the list reports leads to a full rebuild
 * of the child panels. Subscription is skipped until the layout is parsed; OnInitialize then
 * attaches the listener to whatever list was set earlier.
 */
using System;
using System.Collections.Generic;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using BeatSaberMarkupLanguage.ViewControllers;
using JetBrains.Annotations;
using BelbeVo.Storages;
using UnityEngine;

namespace BelbeVo.UI
{
    public class HandConfigPanel : SolvarenUIComponentV2
    {
        [UIObject("AddButton")]
        [UsedImplicitly]
        private GameObject _addButton;

        [UIComponent("GroupPanelsContainer")]
        [UsedImplicitly]
        private Transform _groupPanelsContainer;

        private SolvarenObservableList<ModuleGroupConfig> _presetsList;
        private SaberType _saberType;

        protected override void OnInitialize()
        {
            // A list may have been assigned through SetPresetsList before parsing, when Subscribe
            // returned early, so the listener is attached here.
            Subscribe();
        }

        protected override void OnDispose()
        {
            Unsubscribe();
        }

        public void SetPresetsList(SolvarenObservableList<ModuleGroupConfig> list, SaberType saberType)
        {
            // Detaching before the fields are overwritten matters: once _presetsList points at the
            // new list, the old one could no longer be reached to remove the listener.
            Unsubscribe();
            _presetsList = list;
            _saberType = saberType;
            Subscribe();
        }

        private void Subscribe()
        {
            // Both guards must match those in Unsubscribe, so a listener is only removed where one
            // could have been added.
            if (!IsParsed || _presetsList == null)
            {
                return;
            }

            _presetsList.AddStateListener(OnPresetsListChanged);
        }

        private void Unsubscribe()
        {
            if (!IsParsed || _presetsList == null)
            {
                return;
            }

            _presetsList.RemoveStateListener(OnPresetsListChanged);
        }

        private void OnPresetsListChanged(IReadOnlyList<ModuleGroupConfig> list)
        {
            RebuildPanels();
        }

        private void RebuildPanels()
        {
            // Every existing panel is dropped and rebuilt, so panels never carry state over from
            // an earlier list.
            _groupPanelsContainer.Clear();

            if (_presetsList == null)
            {
                return;
            }

            foreach (ModuleGroupConfig groupConfig in _presetsList.Items)
            {
                InstantiatePanel(groupConfig);
            }

            // Caps the list at four groups; with 3 items the add button shows, with 4 it hides. A
            // null list returns above, so the button keeps its last state.
            _addButton.SetActive(_presetsList.Items.Count < 4);
        }

        private ModuleGroupPanel InstantiatePanel(ModuleGroupConfig groupConfig)
        {
            ModuleGroupPanel panel = SolvarenUIComponentV2.Instantiate<ModuleGroupPanel>(_groupPanelsContainer, true);
            panel.ManualInit(_groupPanelsContainer);
            panel.SetConfig(groupConfig, _saberType);
            // The handler captures this panel's config, so a delete removes exactly that entry;
            // the panels are rebuilt only if the list reports the removal through
            // OnPresetsListChanged.
            panel.OnDelete += () => RemoveGroup(groupConfig);
            return panel;
        }

        private void RemoveGroup(ModuleGroupConfig groupConfig)
        {
            _presetsList.RemoveItem(groupConfig);
        }

        [UIAction("AddOnClick")]
        [UsedImplicitly]
        private void AddOnClick()
        {
            _presetsList.AddItem(new ModuleGroupConfig());
        }
    }
}
