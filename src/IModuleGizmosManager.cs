/*
 * A gizmos manager that is set up from a module group and module config.
 */
namespace BelbeVo
{
    public interface IModuleGizmosManager
    {
        void InitializeInternal(ModuleGroupController moduleGroup, IModuleConfig config);
    }
}
