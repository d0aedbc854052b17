/*
 * Shows a module's name, enabled flag, local transform and overrides panel, all bound to one
 * AbstractModuleConfig. Construct wires the name and enabled observables to listeners that update
 * the fields and refresh. OnValidate writes both fields back. The transform group and overrides
 * panel are handed their parts of the config. Edits are ignored until Construct has set
 * _constructed.
 */
using BelbeVo.UI.Attributes;
using BelbeVo.UI;

namespace BelbeVo._4_Modules
{
    internal class ModuleDefaultTab : AbstractSettingsList
    {
        public const string Label = "Module";

        [SolvarenStringField(Label = "Module Name")] private string _name = string.Empty;
        [SolvarenBoolField(Label = "Enabled")] private bool _enabled;

        [SolvarenHeader(Text = "Local Transform")]
        [SolvarenInclude] private readonly LocalTransformUIGroup _localTransformGroup = new();

        [SolvarenHeader(Text = "Overrides")]
        [SolvarenComponent] private ModuleOverridesPanel _overridesPanel;

        private IObservableValue<bool> _enabledOV;
        private IObservableValue<string> _nameOV;

        /// <summary>
        /// Guards ReceiveValues and OnValidate so neither runs before the observables are assigned
        /// in Construct.
        /// </summary>
        private bool _constructed = false;

        public void Construct(AbstractModuleConfig config)
        {
            // The transform group binds to config.LocalTransform itself, so this tab never reads
            // or writes transform values.
            _localTransformGroup.Construct(config.LocalTransform);

            _enabledOV = config.Enabled;
            _nameOV = config.Name;

            _enabledOV.AddStateListener(OnEnabledChanged, this);
            _nameOV.AddStateListener(OnNameChanged, this);
            // The overrides panel receives the whole config and is expected to be assigned by the
            // time Construct runs.
            _overridesPanel.SetConfig(config);
            _constructed = true;

            ReceiveValues();
        }

        public override void DisposeUIGroup()
        {
            base.DisposeUIGroup();

            // Unlike the other tabs, these removals are not null-conditional, so disposing
            // requires a prior Construct.
            _enabledOV.RemoveStateListener(OnEnabledChanged);
            _nameOV.RemoveStateListener(OnNameChanged);
        }

        private void OnEnabledChanged(bool value, ObservableValueState state)
        {
            _enabled = value;
            ReceiveValues();
        }

        private void OnNameChanged(string value, ObservableValueState state)
        {
            _name = value;
            ReceiveValues();
        }

        public override void ReceiveValues()
        {
            if (!_constructed) return;
            base.ReceiveValues();
        }

        public override void OnValidate()
        {
            if (!_constructed) return;

            // Both values are written back on every validation, whichever one was edited.
            _enabledOV.SetValue(_enabled, this);
            _nameOV.SetValue(_name, this);
        }
    }
}
