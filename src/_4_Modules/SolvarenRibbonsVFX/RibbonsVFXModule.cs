/*
 * Registers the ribbons effect as a saber module in the Effects category. It ties together its
 * config, manager, UI controller and gizmo types, and creates a new default config.
 */
namespace BelbeVo._4_Modules.SolvarenRibbonsVFX;

internal class RibbonsVFXModule : AbstractSaberModule<RibbonsVFXConfig, RibbonsVFXManager, RibbonsVFXUIController, VFXGizmosManager>
{
	public override string ModuleId => RibbonsVFXConfig.Id;

	public override string Category => "Effects";

	public override string Author => "Ixlanix";

	public override string DisplayName => "Ribbons VFX";

	protected override RibbonsVFXConfig CreateDefaultConfig()
	{
		return new RibbonsVFXConfig();
	}
}
