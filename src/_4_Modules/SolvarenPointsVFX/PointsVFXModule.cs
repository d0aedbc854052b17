namespace BelbeVo._4_Modules.SolvarenPointsVFX
{
    internal class PointsVFXModule : AbstractSaberModule<PointsVFXConfig, PointsVFXManager, PointsVFXUIController, VFXGizmosManager>
    {
        /// <summary>
        /// Must stay equal to PointsVFXConfig.Id.
        /// </summary>
        public override string ModuleId => "ixlanix.points-vfx";
        public override string Category => "Effects";
        public override string Author => "Ixlanix";
        public override string DisplayName => "Points VFX";
        protected override PointsVFXConfig CreateDefaultConfig() => new();
    }
}
