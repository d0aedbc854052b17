/*
 * Owns a single Harmony instance that the first ApplyPatches call creates; it applies every
 * [HarmonyPatch] class in this assembly, such as the installer postfixes. RemovePatches does
 * nothing before that first call, and afterwards it removes only this instance's patches.
 */
using System.Reflection;
using HarmonyLib;

namespace BelbeVo;

internal static class HarmonyHelper
{
    private static Harmony _harmony;
    private static bool _initialized;


    private static void LazyInit()
    {
        if (_initialized) return;

        _harmony = new Harmony("Ixlanix.BelbeVo");
        _initialized = true;
    }

    public static void ApplyPatches()
    {
        LazyInit();

        _harmony.PatchAll(Assembly.GetExecutingAssembly());
    }

    public static void RemovePatches()
    {
        if (!_initialized) return;

        _harmony.UnpatchSelf();
    }
}
