/*
 * Uses the base automatic UI controller unchanged for error configs.
 */
using BelbeVo.UI;

namespace BelbeVo._4_Modules.SolvarenErrorModule
{
    internal class ErrorModuleUIController : AbstractAutomaticUIController<ErrorModuleConfig>
    {
    }
}
