/*
 * Publishes the linear left and right note colors to PluginState. Start seeds both colors from the
 * injected ColorManager. If the SiraUtil plugin is loaded, Start then patches its
 * SaberExtensions.SetColor with a Harmony prefix, so later color changes are forwarded too, and
 * OnDestroy removes the patch.
 */
using System.Reflection;
using HarmonyLib;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

namespace BelbeVo
{
    /// <summary>
    /// Listens to game's saber color events and publishes the value of saber notes color to the rest of the plugin.
    /// </summary>
    public class GameplayColorSyncManager : MonoBehaviour
    {
        private Harmony _harmony = default!;
        private bool _patched;

        [Inject]
        [UsedImplicitly]
        private ColorManager _colorManager = default!;

        private void ApplyPatches()
        {
            var target = IPA.Loader.PluginManager.GetPluginFromId("SiraUtil")?.Assembly;

            // Without SiraUtil no patch is applied and _patched stays false, so RemovePatches does
            // nothing.
            if (target == null)
                return;

            var originalColorSetterMethod = target.GetType("SiraUtil.Extras.SaberExtensions")
                                                  .GetMethod("SetColor", BindingFlags.Static | BindingFlags.NonPublic);

            var prefixMethod = typeof(GameplayColorSyncManager).GetMethod(nameof(SetColorPrefix), BindingFlags.Static | BindingFlags.NonPublic);

            _harmony = new Harmony($"{nameof(BelbeVo)}.{nameof(GameplayColorSyncManager)}");

            _harmony.Patch(originalColorSetterMethod, new HarmonyMethod(prefixMethod));

            _patched = true;
        }

        private void RemovePatches()
        {
            if (!_patched)
                return;

            _harmony.UnpatchSelf();
        }

        /// <summary>
        /// SaberA maps to the left color and every other saber type maps to the right. The saber
        /// model controller is passed as the source of the change. Being a prefix with no return
        /// value, it runs before the original method and does not stop it.
        /// </summary>
        private static void SetColorPrefix(SaberModelController saberModelController, Color color)
        {
            var saber = saberModelController.GetComponentInParent<Saber>();

            var state = saber.saberType == SaberType.SaberA
                ? PluginState.LeftNotesColor
                : PluginState.RightNotesColor;

            state.SetValue(color.linear, saberModelController);
        }

        /// <summary>
        /// The colors are seeded before patching, so PluginState holds a value even when SiraUtil
        /// is absent.
        /// </summary>
        private void Start()
        {
            PluginState.LeftNotesColor.SetValue(_colorManager.ColorForSaberType(SaberType.SaberA).linear, this);
            PluginState.RightNotesColor.SetValue(_colorManager.ColorForSaberType(SaberType.SaberB).linear, this);

            ApplyPatches();
        }

        private void OnDestroy()
        {
            RemovePatches();
        }
    }
}
