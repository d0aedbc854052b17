/*
 * Registers the vanilla saber as a module under "Sabers", tying together its config, manager,
 * automatic UI controller and DummyGizmosManager.
 */
namespace BelbeVo._4_Modules.SolvarenVanillaSaber
{
    internal class VanillaSaberModule : AbstractSaberModule<VanillaSaberConfig, VanillaSaberManager,
        VanillaSaberUIController, DummyGizmosManager>
    {
        /// <summary>
        /// Returns a config with WithTrail set to false.
        /// </summary>
        protected override VanillaSaberConfig CreateDefaultConfig()
        {
            return new VanillaSaberConfig();
        }

        public override string ModuleId => VanillaSaberConfig.Id;
        public override string Category => "Sabers";
        public override string Author => "Ixlanix";
        public override string DisplayName => "Vanilla Saber";
    }
}
