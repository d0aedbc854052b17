/*
 * Adds nothing to the base manager for error configs.
 */
namespace BelbeVo._4_Modules.SolvarenErrorModule
{
    internal class ErrorModuleManager : AbstractModuleManager<ErrorModuleConfig>
    {
    }
}
