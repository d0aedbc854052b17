/*
 * Bottom-middle panel that exposes the editor-wide UI scale and curvature values and a gizmos
 * toggle. Each of its two buttons opens a number picker bound to the matching shared value.
 * Listeners on those values rewrite each button's label whenever the value changes, so the labels
 * follow edits made from anywhere. The listeners are added on initialize and removed on dispose.
 */
using BeatSaberMarkupLanguage.Attributes;
using HMUI;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelbeVo.UI
{
    public class BottomMiddlePanel : SolvarenUIComponentV2
    {
        [UIComponent("Background")] [UsedImplicitly]
        private ImageView _background = null!;

        [UIComponent("ScaleButton")] [UsedImplicitly]
        private TextMeshProUGUI _scaleButtonText = null!;

        [UIComponent("CurvatureButton")] [UsedImplicitly]
        private TextMeshProUGUI _curvatureButtonText = null!;

        [UIValue("GizmosToggle")] [UsedImplicitly]
        private IconToggle _gizmosToggle = null!;

        private void Awake()
        {
            // Created in Awake so the toggle already exists when the markup binds the GizmosToggle
            // value and when OnInitialize configures it.
            _gizmosToggle = Instantiate<IconToggle>(transform);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            UIUtils.ApplySkew(_background);

            // Binds the toggle to the shared gizmos-enabled state and gives it its show and hide
            // icons.
            _gizmosToggle.SetContext(EditorState.GizmosEnabled);
            _gizmosToggle.SetValues(BundleLoader.Textures.ShowIcon, BundleLoader.Textures.HideIcon);
            _gizmosToggle.HoverHint = "Show Gizmos";

            EditorState.UIScale.AddStateListener(OnScaleChanged, this);
            EditorState.UICurvature.AddStateListener(OnCurvatureChanged, this);
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            EditorState.UIScale.RemoveStateListener(OnScaleChanged);
            EditorState.UICurvature.RemoveStateListener(OnCurvatureChanged);
        }

        [UIAction("ScaleOnClick")] [UsedImplicitly]
        private void ScaleOnClick()
        {
            SolvarenModalSystem.OpenModal<NumberPicker>(RootNode, EditorState.UIScale);
        }

        [UIAction("CurvatureOnClick")] [UsedImplicitly]
        private void CurvatureOnClick()
        {
            SolvarenModalSystem.OpenModal<NumberPicker>(RootNode, EditorState.UICurvature);
        }

        /// <summary>
        /// Formatting goes through the observable value itself, so the label uses that value's own
        /// number format; the state argument is ignored, so every update refreshes the text, final
        /// or not.
        /// </summary>
        private void OnScaleChanged(float value, ObservableValueState state)
        {
            _scaleButtonText.text = EditorState.UIScale.FormatNumber(value);
        }

        private void OnCurvatureChanged(float value, ObservableValueState state)
        {
            _curvatureButtonText.text = EditorState.UICurvature.FormatNumber(value);
        }
    }
}
