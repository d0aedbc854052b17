/*
 * Registers the mod's tab in the gameplay setup menu when the dependency container initializes it,
 * using the panel layout stored as an embedded resource and the ModPanelUI singleton as host. A
 * flag makes adding and removing idempotent, so repeated calls do not add or remove the tab twice.
 */
using BeatSaberMarkupLanguage.GameplaySetup;
using BelbeVo.UI;
using UnityEngine;
using Zenject;

namespace BelbeVo.UI
{
    public class ModPanelUIHelper : IInitializable
    {
        private bool _tabActive;

        public void Initialize()
        {
            AddTab();
        }

        /// <summary>
        /// A manifest resource name for the layout file, not a file system path.
        /// </summary>
        private static string ResourcePath => "BelbeVo._9_Resources.BSML.ModPanel.ModPanelUI.bsml";

        public static string TabName => "BelbeVo";

        public void AddTab()
        {
            if (_tabActive)
            {
                return;
            }

            // The tab name is also the key that RemoveTab uses, so both must use the same TabName.
            GameplaySetup.instance.AddTab(TabName, ResourcePath, ModPanelUI.instance);
            _tabActive = true;
        }

        public void RemoveTab()
        {
            if (!_tabActive)
            {
                return;
            }

            GameplaySetup.instance.RemoveTab(TabName);
            _tabActive = false;
        }
    }
}
