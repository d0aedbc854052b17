/*
 * Exposes two sets of module group toggles for the game's default sabers, bound straight to config
 * observables. The first set edits visibility and ignore-smoothing from PluginConfig; the second
 * edits only the global distortion visibility. Edits go directly into those stores, since this
 * class holds no state of its own.
 */
using BeatSaberMarkupLanguage.Attributes;
using BeatSaberMarkupLanguage.Components;
using BeatSaberMarkupLanguage.ViewControllers;
using JetBrains.Annotations;

namespace BelbeVo.UI
{
    public class VanillaSabersPanel : SolvarenUIComponentV2
    {
        [UIValue("SFToggles")]
        [UsedImplicitly]
        private ModuleGroupToggles _sfToggles;

        [UIValue("DistortionToggles")]
        [UsedImplicitly]
        private ModuleGroupToggles _distortionToggles;

        private void Awake()
        {
            // The toggles are created before parsing so the layout can bind them through the
            // UIValue fields.
            _sfToggles = SolvarenUIComponentV2.Instantiate<ModuleGroupToggles>(transform, true);
            _distortionToggles = SolvarenUIComponentV2.Instantiate<ModuleGroupToggles>(transform, true);
        }

        protected override void OnInitialize()
        {
            _sfToggles.SetContexts(
                PluginConfig.Instance.VanillaVisibilityOV,
                PluginConfig.Instance.VanillaIgnoreSmoothingOV
            );
            _distortionToggles.SetContexts(
                MainPluginConfig.Global.DistortionVisibility,
                null
            );
        }
    }
}
