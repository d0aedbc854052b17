/*
 * Harmony postfix that runs after PCAppInit.InstallBindings and installs OnAppInstaller into the
 * same Zenject container, logging any exception as critical instead of letting it propagate into
 * the game's setup.
 */
using System;
using HarmonyLib;
using JetBrains.Annotations;
using Zenject;

namespace BelbeVo;

/// <summary>
/// Zenject app bindings importer
/// </summary>
[HarmonyPatch(typeof(PCAppInit), nameof(PCAppInit.InstallBindings))]
public static class AppInstallerPatch
{
    [UsedImplicitly]
    private static void Postfix(PCAppInit __instance)
    {
        try {
            Installer<OnAppInstaller>.Install(__instance.Container);
        } catch (Exception e) {
            Plugin.Log.Critical("---\nAppInstaller exception: " + e.Message + "\n" + e.StackTrace + "\n---");
        }
    }
}
