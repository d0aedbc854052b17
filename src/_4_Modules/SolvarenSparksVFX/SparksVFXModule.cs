/*
 * Registers the sparks effect as a saber module, tying together its config, manager, UI controller
 * and VFXGizmosManager, and lists it under "Effects".
 */
namespace BelbeVo._4_Modules.SolvarenSparksVFX
{
    internal class SparksVFXModule : AbstractSaberModule<SparksVFXConfig, SparksVFXManager, SparksVFXUIController, VFXGizmosManager>
    {
        /// <summary>
        /// Returns a config holding the defaults set in the SparksVFXConfig constructor.
        /// </summary>
        protected override SparksVFXConfig CreateDefaultConfig()
        {
            return new SparksVFXConfig();
        }

        public override string ModuleId => SparksVFXConfig.Id;
        public override string Category => "Effects";
        public override string Author => "Ixlanix";
        public override string DisplayName => "Sparks VFX";
    }
}
