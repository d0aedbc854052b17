/*
 * Editor field for DriverSettings values in a DriverSettingsInputContext.
 */
using BelbeVo.Rendering;

namespace BelbeVo.UI.Attributes
{
    public class SolvarenDriverFieldAttribute : SolvarenContextFieldAttribute<DriverSettings, DriverSettingsInputContext, DriverSettingsField>
    {
    }
}
