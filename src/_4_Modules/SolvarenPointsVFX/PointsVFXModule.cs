/*
 * Registers the points effect as a saber module in the Effects category, linking its config,
 * manager, UI controller and gizmos types and building a new default config on request.
 */
namespace BelbeVo._4_Modules.SolvarenPointsVFX
{
    internal class PointsVFXModule : AbstractSaberModule<PointsVFXConfig, PointsVFXManager, PointsVFXUIController, VFXGizmosManager>
    {
        public override string ModuleId => PointsVFXConfig.Id;
        public override string Category => "Effects";
        public override string Author => "Ixlanix";
        public override string DisplayName => "Points VFX";
        protected override PointsVFXConfig CreateDefaultConfig() => new();
    }
}
