/*
 * A Harmony prefix on HoverHintController.HideHintInstant that reads the controller's private
 * _hoverHintPanel field through the triple-underscore parameter.
 */
using HarmonyLib;
using HMUI;
using JetBrains.Annotations;

namespace BelbeVo.UIPatches
{
    [HarmonyPatch(typeof(HoverHintController), nameof(HoverHintController.HideHintInstant))]
    internal static class HoverHintControllerPatch
    {
        [UsedImplicitly]
        private static bool Prefix(HoverHintPanel ____hoverHintPanel)
        {
            // Returning false makes Harmony skip the original method, so HideHintInstant runs only
            // while the panel is not null.
            return ____hoverHintPanel != null;
        }
    }
}
