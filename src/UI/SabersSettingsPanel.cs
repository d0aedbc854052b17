/*
 * Page that holds the left- and right-hand config panels, feeding them the left-hand preset groups
 * with SaberA and the right-hand ones with SaberB. It shows itself only while the plugin's page
 * index is 1. A tracker added to the root node reports that node's enabling and disabling to a
 * shared sabers-panel-active state.
 */
using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using UnityEngine;

namespace BelbeVo.UI
{
    public class SabersSettingsPanel : SolvarenUIComponentV2
    {
        [UIValue("LeftHandPanel")] [UsedImplicitly]
        private HandConfigPanel _leftHandPanel = null!;

        [UIValue("RightHandPanel")] [UsedImplicitly]
        private HandConfigPanel _rightHandPanel = null!;

        private void Awake()
        {
            _leftHandPanel = Instantiate<HandConfigPanel>(transform);
            _leftHandPanel.SetPresetsList(MainPluginConfig.LeftHandConfig.PresetGroups, SaberType.SaberA);

            _rightHandPanel = Instantiate<HandConfigPanel>(transform);
            _rightHandPanel.SetPresetsList(MainPluginConfig.RightHandConfig.PresetGroups, SaberType.SaberB);
        }

        protected override void OnInitialize()
        {
            PluginState.PageIndex.AddStateListener(OnPageIndexChanged, this);
            RootNode.gameObject.AddComponent<VisibilityTracker>();
        }

        protected override void OnDispose()
        {
            PluginState.PageIndex.RemoveStateListener(OnPageIndexChanged);
        }

        private void OnPageIndexChanged(int value, ObservableValueState state)
        {
            // Index 1 shows the panel; any other index, including negative ones, hides it.
            gameObject.SetActive(value == 1);
        }

        private class VisibilityTracker : MonoBehaviour
        {
            /// <summary>
            /// Unity calls these as the tracker's object becomes active or inactive, so the shared
            /// flag mirrors that activation.
            /// </summary>
            private void OnEnable()
            {
                PluginState.SabersPanelActive.SetValue(true, this);
            }

            private void OnDisable()
            {
                PluginState.SabersPanelActive.SetValue(false, this);
            }
        }
    }
}
