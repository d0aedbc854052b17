/*
 * Toolbar of the floating preview screen. Five buttons act as a radio group over the global
 * preview type. A colour button opens the colour picker and shows the current colour, a drivers
 * button opens the drivers dialog, and two fields edit swing speed and bubble colour. A click only
 * writes the preview type; OnPreviewTypeChanged then marks which of the five buttons is selected,
 * so the highlight follows changes from any source. Widgets are built in Awake and configured
 * after BSML parsing, and OnDestroy removes their handlers and the listeners.
 */
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.ViewControllers;
using HMUI;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace BelbeVo.UI
{
    [ViewDefinition("BelbeVo._9_Resources.BSML.PresetEditor.PreviewScreen.PreviewScreenViewController.bsml")]
    public class PreviewScreenViewController : BSMLAutomaticViewController
    {
        [UIComponent("Background"), UsedImplicitly]
        private ImageView _background = null!;
        
        [UIValue("StaticToggle"), UsedImplicitly]
        private IconButton _staticToggle = null!;
        [UIValue("AbovePreviewWindowToggle"), UsedImplicitly]
        private IconButton _abovePreviewWindowToggle = null!;
        [UIValue("AboveEditorWindowToggle"), UsedImplicitly]
        private IconButton _aboveEditorWindowToggle = null!;
        [UIValue("LeftHandToggle"), UsedImplicitly]
        private IconButton _leftHandToggle = null!;
        [UIValue("RightHandToggle"), UsedImplicitly]
        private IconButton _rightHandToggle = null!;
        [UIValue("ColorButton"), UsedImplicitly]
        private IconButton _colorButton = null!;
        [UIValue("DriversButton"), UsedImplicitly]
        private IconButton _driversButton = null!;
        
        [UIValue("SPSField"), UsedImplicitly]
        private SliderField _spsField = null!;
        [UIValue("BubbleColorField"), UsedImplicitly]
        private ColorField _bubbleColorField = null!;

        /// <summary>
        /// These are properties, so each read builds a new value.
        /// </summary>
        private static Vector2 IconSize => new Vector2(7f, 7f);
        private static Color DefaultColor => new Color(0.5f, 0.5f, 0.5f, 0.5f);
        private static Color SelectedColor => new Color(0.6f, 1f, 1f, 0.5f);

        private void Awake()
        {
            // Built in Awake so the UIValue fields already hold widgets when BSML parses the view
            // and reads them.
            _staticToggle = SolvarenUIComponentV2.Instantiate<IconButton>(transform);
            _abovePreviewWindowToggle = SolvarenUIComponentV2.Instantiate<IconButton>(transform);
            _aboveEditorWindowToggle = SolvarenUIComponentV2.Instantiate<IconButton>(transform);
            _leftHandToggle = SolvarenUIComponentV2.Instantiate<IconButton>(transform);
            _rightHandToggle = SolvarenUIComponentV2.Instantiate<IconButton>(transform);
            _colorButton = SolvarenUIComponentV2.Instantiate<IconButton>(transform);
            _driversButton = SolvarenUIComponentV2.Instantiate<IconButton>(transform);
            
            _spsField = SolvarenUIComponentV2.Instantiate<SliderField>(transform);
            _bubbleColorField = SolvarenUIComponentV2.Instantiate<ColorField>(transform);
        }

        [UIAction("#post-parse"), UsedImplicitly]
        private void PostParse()
        {
            // Lets the background image receive pointer hits.
            _background.raycastTarget = true;
            
            _spsField.SetContext(EditorState.SwingsPerSecond);
            _bubbleColorField.SetContext(EditorState.BubbleColor);
            
            _staticToggle.SetIcon(BundleLoader.Textures.CircleIcon);
            _abovePreviewWindowToggle.SetIcon(BundleLoader.Textures.AbovePreviewWindowIcon);
            _aboveEditorWindowToggle.SetIcon(BundleLoader.Textures.AboveEditorWindowIcon);
            _leftHandToggle.SetIcon(BundleLoader.Textures.LeftHandIcon);
            _rightHandToggle.SetIcon(BundleLoader.Textures.RightHandIcon);
            _colorButton.SetIcon(BundleLoader.Textures.ColorIcon);
            _driversButton.SetIcon(BundleLoader.Textures.DriverIcon);
            
            // The colour button gets no colour set here, because UpdateColorButton sets its colour
            // from the colour settings.
            _staticToggle.SetColors(DefaultColor, DefaultColor, SelectedColor);
            _abovePreviewWindowToggle.SetColors(DefaultColor, DefaultColor, SelectedColor);
            _aboveEditorWindowToggle.SetColors(DefaultColor, DefaultColor, SelectedColor);
            _leftHandToggle.SetColors(DefaultColor, DefaultColor, SelectedColor);
            _rightHandToggle.SetColors(DefaultColor, DefaultColor, SelectedColor);
            _driversButton.SetColors(DefaultColor, DefaultColor, SelectedColor);
            
            _staticToggle.SetSize(IconSize);
            _abovePreviewWindowToggle.SetSize(IconSize);
            _aboveEditorWindowToggle.SetSize(IconSize);
            _leftHandToggle.SetSize(IconSize);
            _rightHandToggle.SetSize(IconSize);
            _colorButton.SetSize(IconSize);
            _driversButton.SetSize(IconSize);

            _staticToggle.OnClick += StaticOnClick;
            _abovePreviewWindowToggle.OnClick += AbovePreviewWindowOnClick;
            _aboveEditorWindowToggle.OnClick += AboveEditorWindowOnClick;
            _leftHandToggle.OnClick += LeftHandOnClick;
            _rightHandToggle.OnClick += RightHandOnClick;
            _colorButton.OnClick += ColorOnClick;
            _driversButton.OnClick += DriversOnClick;

            EditorState.ColorSettings.AddStateListener(OnColorSettingsChanged, this);
            
            MainPluginConfig.Editor.PreviewType
                .AddStateListener(OnPreviewTypeChanged, null);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            _staticToggle.OnClick -= StaticOnClick;
            _abovePreviewWindowToggle.OnClick -= AbovePreviewWindowOnClick;
            _aboveEditorWindowToggle.OnClick -= AboveEditorWindowOnClick;
            _leftHandToggle.OnClick -= LeftHandOnClick;
            _rightHandToggle.OnClick -= RightHandOnClick;
            _colorButton.OnClick -= ColorOnClick;
            _driversButton.OnClick -= DriversOnClick;
            
            EditorState.ColorSettings.RemoveStateListener(OnColorSettingsChanged);

            MainPluginConfig.Editor.PreviewType
                .RemoveStateListener(OnPreviewTypeChanged);
        }

        private void StaticOnClick()
        {
            // The circle-icon button stands for the Swing preview type.
            MainPluginConfig.Editor.PreviewType.SetValue(SaberPreviewType.Swing, this);
        }
        
        private void AbovePreviewWindowOnClick()
        {
            MainPluginConfig.Editor.PreviewType.SetValue(SaberPreviewType.AbovePreviewWindow, this);
        }
        
        private void AboveEditorWindowOnClick()
        {
            MainPluginConfig.Editor.PreviewType.SetValue(SaberPreviewType.AboveEditorWindow, this);
        }
        
        private void LeftHandOnClick()
        {
            MainPluginConfig.Editor.PreviewType.SetValue(SaberPreviewType.LeftHand, this);
        }
        
        private void RightHandOnClick()
        {
            MainPluginConfig.Editor.PreviewType.SetValue(SaberPreviewType.RightHand, this);
        }

        private void ColorOnClick()
        {
            // The picker receives the ColorSettings observable itself and edits it in place. The
            // button colour then updates through OnColorSettingsChanged.
            SolvarenModalSystem.OpenModal<ColorTransformPicker>(transform, EditorState.ColorSettings);
        }
        
        private void DriversOnClick()
        {
            SolvarenModalSystem.OpenModal<DriversPreviewDialog>(transform, null);
        }

        private void OnColorSettingsChanged(ColorControllerSettings value, ObservableValueState state)
        {
            UpdateColorButton();
        }
        
        private void OnPreviewTypeChanged(SaberPreviewType value, ObservableValueState state)
        {
            // Exactly one of the five buttons is marked, the one whose type equals the value.
            _staticToggle.SetSelected(value == SaberPreviewType.Swing);
            _abovePreviewWindowToggle.SetSelected(value == SaberPreviewType.AbovePreviewWindow);
            _aboveEditorWindowToggle.SetSelected(value == SaberPreviewType.AboveEditorWindow);
            _leftHandToggle.SetSelected(value == SaberPreviewType.LeftHand);
            _rightHandToggle.SetSelected(value == SaberPreviewType.RightHand);
        }

        private void UpdateColorButton()
        {
            ColorControllerSettings settings = EditorState.ColorSettings.Value;
            // SaberA picks the left notes colour, and any other saber type picks the right one.
            SaberType saberType = EditorState.PreviewSaberType.Value;

            Color color;
            // Original shows grey, and NotesColor shows the note colour for the previewed hand.
            // Any other type uses hue and saturation at full value. For example, hue 0 with
            // saturation 1 gives (1, 0, 0).
            switch (settings.type)
            {
                case ColorTransformType.Original:
                    color = Color.grey;
                    break;
                case ColorTransformType.NotesColor:
                    color = saberType == SaberType.SaberA
                        ? PluginState.LeftNotesColor.Value : PluginState.RightNotesColor.Value;
                    break;
                default:
                    color = Color.HSVToRGB(settings.hue, settings.saturation, 1f);
                    break;
            }

            // Alpha is fixed at 0.5, matching the other buttons' colours. color.gamma converts the
            // colour from linear space to gamma space before it is applied.
            color.a = 0.5f;
            _colorButton.SetColor(color.gamma);
        }
    }
}
