/*
 * Harmony postfix on the main settings menu's view-controller installer. Once the original
 * bindings are in, it installs OnMenuInstaller into the same Zenject container, and it logs any
 * exception as critical rather than rethrowing it.
 */
using System;
using HarmonyLib;
using JetBrains.Annotations;
using Zenject;

namespace BelbeVo;

/// <summary>
///     Zenject menu bindings importer
/// </summary>
[HarmonyPatch(typeof(MainSettingsMenuViewControllersInstaller), nameof(
    MainSettingsMenuViewControllersInstaller.InstallBindings))]
public static class MenuInstallerPatch
{
    [UsedImplicitly]
    private static void Postfix(MainSettingsMenuViewControllersInstaller __instance)
    {
        try {
            Installer<OnMenuInstaller>.Install(__instance.Container);
        } catch (Exception e) {
            Plugin.Log.Critical("---\nMenuInstaller exception: " + e.Message + "\n" + e.StackTrace + "\n---");
        }
    }
}
