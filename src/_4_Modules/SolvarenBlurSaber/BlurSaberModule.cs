/*
 * Registers the blur saber under the "Sabers" category, binding its config, manager, UI controller
 * and gizmos types and reusing the config's Id.
 */
namespace BelbeVo._4_Modules.SolvarenBlurSaber
{
    internal class BlurSaberModule : AbstractSaberModule<BlurSaberConfig, BlurSaberManager, BlurSaberUIController, BlurSaberGizmosManager>
    {
        public override string ModuleId => BlurSaberConfig.Id;
        public override string Category => "Sabers";
        public override string Author => "Ixlanix";
        public override string DisplayName => "Blur Saber";
        protected override BlurSaberConfig CreateDefaultConfig() => new();
    }
}
