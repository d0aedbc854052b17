/*
 * Has no members of its own; its UI comes entirely from AbstractAutomaticUIController for
 * VanillaSaberConfig.
 */
using BelbeVo.UI;

namespace BelbeVo._4_Modules.SolvarenVanillaSaber
{
    internal class VanillaSaberUIController : AbstractAutomaticUIController<VanillaSaberConfig>
    {
    }
}
