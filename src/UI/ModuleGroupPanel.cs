/*
 * One editable row for a module group config: it shows the chosen preset and buttons to change its
 * color and tweaks, toggle visibility, edit or delete it. SetConfig loads a config's values into
 * private input contexts, and each context's state listener writes changes back into that config.
 * Modal pickers open on those same contexts, so edits made in a modal flow back the same way.
 * Button visuals are not updated in the listeners; they set dirty flags, and Update redraws at
 * most once per frame for each button.
 */
using System;
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using BeatSaberMarkupLanguage.ViewControllers;
using HMUI;
using JetBrains.Annotations;
using BelbeVo.Storages;
using BelbeVo.UI.Dialogs;
using BelbeVo.UI.Tweaks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BelbeVo.UI
{
    public class ModuleGroupPanel : SolvarenUIComponentV2
    {
        /// <summary>
        /// The color, tweaks and storage contexts are shared with the modal pickers, so a picker
        /// edits the same value this panel reads.
        /// </summary>
        private readonly ColorTransformInputContext _colorTransformContext = new ColorTransformInputContext
        {
            Header = "Change Preset Color",
        };

        private readonly TweaksInputContext _tweaksContext = new TweaksInputContext
        {
            Header = "Quick Preset Tweaks",
        };

        private readonly StorageInputContext _storageFieldContext = new StorageInputContext
        {
            Header = "Select Preset",
            Storage = PresetsStorage.Instance
        };
        /// <summary>
        /// Fed to the ColorController so the color preview can take account of the current saber
        /// type.
        /// </summary>
        private readonly ObservableValue<SaberType> _saberTypeOV = new ObservableValue<SaberType>();

        [UIComponent("Background")]
        [UsedImplicitly]
        private ImageView _background;

        [UIComponent("PresetButton")]
        [UsedImplicitly]
        private TextMeshProUGUI _presetButtonText;

        [UIValue("DeleteButton")]
        [UsedImplicitly]
        private IconButton _deleteButton;

        [UIComponent("EditButton")]
        [UsedImplicitly]
        private Button _editButton;

        [UIValue("ColorButton")]
        [UsedImplicitly]
        private IconButton _colorButton;

        [UIValue("TweaksButton")]
        [UsedImplicitly]
        private IconButton _tweaksButton;

        [UIValue("Toggles")]
        [UsedImplicitly]
        private ModuleGroupToggles _toggles;

        private ColorController _colorController;
        private ModuleGroupConfig _config;

        [CanBeNull]
        private ISelectableOption _selectedOption;

        /// <summary>
        /// Dirty flags start true so the first Update draws each button even before SetConfig runs.
        /// </summary>
        private bool _colorButtonDirty = true;
        private bool _tweaksButtonDirty = true;
        private bool _presetButtonDirty = true;

        /// <summary>
        /// Raised by the delete button; the owner of this panel decides what removal means.
        /// </summary>
        public event Action OnDelete;

        private void Awake()
        {
            // The icon buttons and toggles are created before parsing so the layout can bind them
            // through the UIValue fields.
            _deleteButton = SolvarenUIComponentV2.Instantiate<IconButton>(transform, true);
            _colorButton = SolvarenUIComponentV2.Instantiate<IconButton>(transform, true);
            _tweaksButton = SolvarenUIComponentV2.Instantiate<IconButton>(transform, true);
            _toggles = SolvarenUIComponentV2.Instantiate<ModuleGroupToggles>(transform, true);

            _deleteButton.OnClick += () => OnDelete?.Invoke();
            _colorButton.OnClick += ColorOnClick;
            _tweaksButton.OnClick += TweaksOnClick;
        }

        protected override void OnInitialize()
        {
            _background.ApplySkew(0.18f);

            _presetButtonText.enableAutoSizing = true;
            _presetButtonText.fontSizeMin = 2;
            _presetButtonText.fontSizeMax = 3.4f;

            _deleteButton.HoverHint = "Remove";
            _deleteButton.SetIcon(BundleLoader.Textures.DeleteIcon);
            _deleteButton.SetColors(
                new Color(0.6f, 0.6f, 0.6f, 0.5f),
                new Color(1.0f, 0.2f, 0.2f, 0.6f),
                Color.clear
            );
            _deleteButton.SetSize(new Vector2(5, 5));

            _colorButton.HoverHint = "Change Preset Color";
            _colorButton.SetIcon(BundleLoader.Textures.ColorIcon);
            _colorButton.SetSize(new Vector2(5, 5));

            _tweaksButton.HoverHint = "Quick Preset Tweaks";
            _tweaksButton.SetIcon(BundleLoader.Textures.TweaksIcon);
            _tweaksButton.SetSize(new Vector2(5, 5));

            _colorController = gameObject.AddComponent<ColorController>();
            _colorController.Initialize(_saberTypeOV, _colorTransformContext);
            // The swatch color comes from the controller's HSB transform, so a change there must
            // also redraw the color button.
            _colorController.HsbTransform.AddStateListener(OnPresetColorChanged, this);

            _storageFieldContext.AddStateListener(OnSelectedPresetChanged, this);
            _colorTransformContext.AddStateListener(OnColorSettingsChanged, this);
            _tweaksContext.AddStateListener(OnTweaksChanged, this);

            // Keeps the edit button disabled while the preset editor is open.
            EditorState.IsOpened.AddStateListener(OnPresetEditorOpenedChanged, this);
        }

        protected override void OnDispose()
        {
            _colorController.HsbTransform.RemoveStateListener(OnPresetColorChanged);

            _storageFieldContext.RemoveStateListener(OnSelectedPresetChanged);
            _colorTransformContext.RemoveStateListener(OnColorSettingsChanged);
            _tweaksContext.RemoveStateListener(OnTweaksChanged);

            EditorState.IsOpened.RemoveStateListener(OnPresetEditorOpenedChanged);
        }

        private void Update()
        {
            UpdatePresetButtonIfDirty();
            UpdateTweaksButtonIfDirty();
            UpdateColorButtonIfDirty();
        }

        public void SetConfig(ModuleGroupConfig value, SaberType saberType)
        {
            _config = value;
            // The selected option is looked up from the stored preset id before the storage
            // context is set, so the label and edit target match the config.
            _selectedOption = PresetsStorage.Instance.GetOptionOrDefault(value.PresetId.Value);
            _saberTypeOV.SetValue(saberType, this);
            _storageFieldContext.SetValue(_selectedOption, this);
            _colorTransformContext.SetValue(value.ColorSettings.Value, this);
            _tweaksContext.SetValue(value.Tweaks.Value, this);
            // Visibility and ignore-smoothing are passed as the config's own observable values, so
            // the toggles edit the config with no listener in this class.
            _toggles.SetContexts(value.Visibility, value.IgnoreSmoothing);
            MarkPresetButtonDirty();
            MarkTweaksButtonDirty();
            MarkColorButtonDirty();
        }

        private void OnSelectedPresetChanged(ISelectableOption value, ObservableValueState state)
        {
            _selectedOption = value;
            // The incoming state is forwarded with the id; clearing the selection stores a null
            // id.
            _config.PresetId.SetValue(value?.Id, state, this);
            MarkPresetButtonDirty();
        }

        private void OnColorSettingsChanged(ColorControllerSettings value, ObservableValueState state)
        {
            _config.ColorSettings.SetValue(value, this);
            MarkColorButtonDirty();
        }

        private void OnTweaksChanged(TweaksConfig value, ObservableValueState state)
        {
            _config.Tweaks.SetValue(value, this);
            MarkTweaksButtonDirty();
        }

        private void OnPresetColorChanged(HsbTransform hsbTransform, ObservableValueState state)
        {
            MarkColorButtonDirty();
        }

        private void OnPresetEditorOpenedChanged(bool value, ObservableValueState state)
        {
            _editButton.interactable = !value;
        }

        [UIAction("PresetOnClick")]
        [UsedImplicitly]
        private void PresetOnClick()
        {
            // Opens the preset browser on the shared storage context; the choice comes back
            // through OnSelectedPresetChanged.
            SolvarenModalSystem.OpenModal<StorageBrowser>(RootNode, _storageFieldContext);
        }

        [UIAction("EditOnClick")]
        [UsedImplicitly]
        private void EditOnClick()
        {
            // With no preset selected the editor opens with a null id.
            PresetEditor.OpenEditor(_selectedOption?.Id);
        }

        private void ColorOnClick()
        {
            SolvarenModalSystem.OpenModal<ColorTransformPicker>(RootNode, _colorTransformContext);
        }

        private void TweaksOnClick()
        {
            SolvarenModalSystem.OpenModal<TweaksPicker>(RootNode, _tweaksContext);
        }

        private void MarkColorButtonDirty()
        {
            _colorButtonDirty = true;
        }

        private void UpdateColorButtonIfDirty()
        {
            if (!_colorButtonDirty)
            {
                return;
            }

            _colorButtonDirty = false;

            HsbTransform hsbTransform = _colorController.HsbTransform.Value;
            // A transform of type Original shows as grey; otherwise hue and saturation come from
            // the transform with brightness fixed at 1.
            Color color = hsbTransform.type == ColorTransformType.Original
                ? Color.grey
                : Color.HSVToRGB(hsbTransform.hueRadians, hsbTransform.saturation, 1f);
            // Every button tint uses half alpha and is converted with gamma before it is applied.
            color.a = 0.5f;
            _colorButton.SetColor(color.gamma);
        }

        private void MarkTweaksButtonDirty()
        {
            _tweaksButtonDirty = true;
        }

        private void UpdateTweaksButtonIfDirty()
        {
            if (!_tweaksButtonDirty)
            {
                return;
            }

            _tweaksButtonDirty = false;

            // Grey means the tweaks do nothing; any non-identity tweak shows white.
            Color color = _tweaksContext.Value.IsIdentity() ? Color.grey : Color.white;
            color.a = 0.5f;
            _tweaksButton.SetColor(color.gamma);
        }

        private void MarkPresetButtonDirty()
        {
            _presetButtonDirty = true;
        }

        private void UpdatePresetButtonIfDirty()
        {
            if (!_presetButtonDirty)
            {
                return;
            }

            _presetButtonDirty = false;
            // With no option selected, or one without a display name, the label reads "None".
            _presetButtonText.text = _selectedOption?.DisplayName ?? "None";
        }
    }
}
