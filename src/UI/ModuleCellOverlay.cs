/*
 * Overlays one module list cell with a visibility toggle and a remove button, and ties the cell's
 * text to one module config at a time. The toggle edits a private link value whose source is
 * switched to the current config's Enabled value, so a single input context serves every config
 * the cell is reused for. SetContent detaches from the old config before binding the new one, so a
 * pooled cell can be recycled without an old name listener still writing into it.
 */
using BeatSaberMarkupLanguage.Attributes;
using HMUI;
using JetBrains.Annotations;
using UnityEngine;

namespace BelbeVo.UI
{
    public class ModuleCellOverlay : SolvarenUIComponentV2
    {
        [UIValue("RemoveButton"), UsedImplicitly]
        private IconButton _removeButton = null!;
        [UIValue("EnabledToggle"), UsedImplicitly]
        private IconToggle _enabledToggle = null!;

        /// <summary>
        /// The toggle's context is built over this link once; only the link's source changes from
        /// config to config.
        /// </summary>
        private readonly ObservableValueLink<bool> _enabled;
        private readonly BoolInputContext _enabledContext;
        
        private SimpleTextTableCell? _tableCell;
        private AbstractModuleConfig? _moduleConfig;

        private void Awake()
        {
            _removeButton = Instantiate<IconButton>(transform);
            _enabledToggle = Instantiate<IconToggle>(transform);
        }

        protected override void OnInitialize()
        {
            _enabledToggle.SetContext(_enabledContext);
            _enabledToggle.SetValues(BundleLoader.Textures.ShowIcon,
                BundleLoader.Textures.HideIcon);
            _enabledToggle.Size = new Vector2(4.5f, 4.5f);
            
            _removeButton.SetIcon(BundleLoader.Textures.DeleteIcon);
            _removeButton.SetColor(new Color(1f, 0.3f, 0.3f, 0.5f));
            _removeButton.SetSize(new Vector2(4.5f, 4.5f));
            _removeButton.OnClick += RemoveOnClick;
            
            // Attaches a config only if one was bound before initialization; otherwise Subscribe
            // returns at once.
            Subscribe();
        }

        protected override void OnDispose()
        {
            _removeButton.OnClick -= RemoveOnClick;
            Unsubscribe();
        }

        /// <summary>
        /// Both readonly fields are built here rather than in Awake, so _enabledContext already
        /// exists when OnInitialize hands it to the toggle.
        /// </summary>
        public ModuleCellOverlay()
        {
            _enabled = new ObservableValueLink<bool>();
            _enabledContext = new BoolInputContext(_enabled);
        }

        public void SetContent(IModuleConfig moduleConfig, SimpleTextTableCell tableCell)
        {
            // Only AbstractModuleConfig exposes Enabled and Name. Any other config is ignored, and
            // the cell keeps its previous binding and text.
            AbstractModuleConfig? config = moduleConfig as AbstractModuleConfig;
            if (config == null)
            {
                return;
            }
            
            // This must run while _moduleConfig still holds the old config, or that config's name
            // listener would go on rewriting this reused cell.
            Unsubscribe();
            
            _tableCell = tableCell;
            _moduleConfig = config;
            
            Subscribe();
            
            // Shows DisplayName once. Later renames arrive through OnNameChanged, which writes
            // Name instead.
            UpdateText();
        }

        private void Subscribe()
        {
            if (_moduleConfig == null)
            {
                return;
            }
            
            _enabled.SetSource(_moduleConfig.Enabled);
            _moduleConfig.Name.AddStateListener(OnNameChanged, this);
        }
        
        private void Unsubscribe()
        {
            if (_moduleConfig == null)
            {
                return;
            }
            
            _enabled.ClearSource();
            _moduleConfig.Name.RemoveStateListener(OnNameChanged);
        }

        private void OnNameChanged(string value, ObservableValueState state)
        {
            if (_tableCell == null)
            {
                return;
            }
            
            _tableCell.text = value;
        }
        
        private void RemoveOnClick()
        {
            if (_moduleConfig == null)
            {
                return;
            }
            
            // After removal, PresetEditor also selects the first remaining module.
            PresetEditor.RemoveModule(_moduleConfig);
        }

        private void UpdateText()
        {
            if (_tableCell == null || _moduleConfig == null)
            {
                return;
            }

            _tableCell.text = _moduleConfig.DisplayName;
        }
    }
}
