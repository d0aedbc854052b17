/*
 * Wraps a module config in two editors. A lazily made bool field is bound to ForceColorOverride. A
 * colour context built from ColorOverride is kept for the colour button, which hands it to the
 * colour transform picker.
 */
using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;

namespace BelbeVo.UI
{
    /// <summary>
    /// Edits a module's own colour and whether it overrides the group colour.
    /// </summary>
    public class ModuleOverridesPanel : SolvarenUIComponentV2
    {
        [UIValue("ForceColorOverrideField"), UsedImplicitly]
        private BoolField _forceColorOverrideField = null!;

        /// <summary>
        /// Null until SetConfig runs; each SetConfig replaces it.
        /// </summary>
        private ColorTransformInputContext? _colorOverrideContext;

        private void Awake()
        {
            _forceColorOverrideField = Instantiate<BoolField>(transform, true);
        }

        public void SetConfig(AbstractModuleConfig config)
        {
            _forceColorOverrideField.SetContext(new BoolInputContext(config.ForceColorOverride)
            {
                Label = "Override Group Color"
            });
            _colorOverrideContext = new ColorTransformInputContext(config.ColorOverride)
            {
                Header = "Module Color"
            };
        }

        [UIAction("ColorOnClick"), UsedImplicitly]
        private void ColorOnClick()
        {
            SolvarenModalSystem.OpenModal<ColorTransformPicker>(RootNode, _colorOverrideContext);
        }
    }
}
