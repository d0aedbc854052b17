/*
 * A module manager that is set up from a module group and module config.
 */
namespace BelbeVo
{
    public interface IModuleManager
    {
        void InitializeInternal(ModuleGroupController moduleGroup, IModuleConfig config);
    }
}
