/*
 * After GameplayCoreInstaller.InstallBindings runs, this Harmony postfix installs
 * OnGameplayCoreInstaller into that installer's container; exceptions are logged as critical with
 * their stack trace and then swallowed.
 */
using System;
using HarmonyLib;
using JetBrains.Annotations;
using Zenject;

namespace BelbeVo;

/// <summary>
///     Zenject common game bindings importer
/// </summary>
[HarmonyPatch(typeof(GameplayCoreInstaller), nameof(GameplayCoreInstaller.InstallBindings))]
public static class GameInstallerPatch
{
    [UsedImplicitly]
    private static void Postfix(GameplayCoreInstaller __instance)
    {
        try {
            Installer<OnGameplayCoreInstaller>.Install(__instance.Container);
        } catch (Exception e) {
            Plugin.Log.Critical("---\nGameInstaller exception: " + e.Message + "\n" + e.StackTrace + "\n---");
        }
    }
}
