/*
 * Adds nothing to the base gizmos manager and accepts any module config.
 */
namespace BelbeVo._4_Modules;

internal class DummyGizmosManager : AbstractModuleGizmosManager<AbstractModuleConfig>;
