/*
 * Spawns a copy of the game's standard saber model under this module object and switches its trail
 * on or off from config. SpawnSaber uses IPA field accessors to read private fields of the
 * SaberModelContainer: the model prefab and its Zenject DiContainer. It then instantiates the
 * prefab through that container and caches the model's trail. If any step throws, the error is
 * logged and the trail listener is never added.
 */
using IPA.Utilities;
using BelbeVo.UI;
using UnityEngine;
using UnityEngine.XR;
using Zenject;

namespace BelbeVo._4_Modules.SolvarenVanillaSaber
{
    internal class VanillaSaberManager : AbstractModuleManager<VanillaSaberConfig>
    {
        private SaberModelController _saberModel;
        private SaberTrail _saberTrail;

        private bool SpawnSaber()
        {
            try
            {
                // Finds the saber among the parents, then the model container inside that saber.
                var saber = gameObject.GetComponentInParent<Saber>();
                var modelContainer = saber.GetComponentInChildren<SaberModelContainer>();
                var prefab = modelContainer.GetField<SaberModelController, SaberModelContainer>("_saberModelControllerPrefab");
                var container = modelContainer.GetField<DiContainer, SaberModelContainer>("_container");
                // Instantiating through the Zenject container lets it inject the prefab's
                // dependencies.
                _saberModel = container.InstantiatePrefab(prefab).GetComponent<SaberModelController>();
                // Attaches the model to this module's transform.
                _saberModel.Init(transform, saber);
                _saberTrail = _saberModel.GetField<SaberTrail, SaberModelController>("_saberTrail");
                return true;
            }
            catch (System.Exception ex)
            {
                Plugin.Log.Error($"Unable to initialize vanilla saber! {ex}");
                return false;
            }
        }

        protected override void OnInitialize()
        {
            // On failure, no listener is added and _saberTrail stays unset.
            if (!SpawnSaber())
                return;
            Config.WithTrail.AddStateListener(OnWithTrailChanged, this);
        }

        protected override void OnDispose()
        {
            Config.WithTrail.RemoveStateListener(OnWithTrailChanged);
        }

        private void OnWithTrailChanged(bool value, ObservableValueState state)
        {
            // Sets the trail's enabled flag to match the value; the state argument is not used.
            if (value)
            {
                _saberTrail.enabled = true;
            }
            else
            {
                _saberTrail.enabled = false;
            }
        }
    }
}
