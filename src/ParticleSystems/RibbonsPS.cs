/*
 * Ribbon particle component that keeps serialized trail material settings and an HSB transform,
 * passes changes to a TrailParticleMaterialManager and flags material properties dirty. The
 * manager writes its values into the material instance only when UpdateMaterialProperties runs.
 * Assigning an unchanged value to either property is a no-op.
 */
using UnityEngine;

namespace BelbeVo.ParticleSystems
{
    internal class RibbonsPS : AbstractRibbonsParticleSystem
    {
        [SerializeField]
        private TrailParticleMaterialManager.Settings materialSettings;
        public TrailParticleMaterialManager.Settings MaterialSettings
        {
            get => materialSettings;
            set {
                // Nothing is applied unless the tracker's TrySetValue returns true.
                if (!_settingsTracker.TrySetValue(ref materialSettings, value)) return;
                ApplyMaterialSettings(value);
            }
        }

        [SerializeField] private HsbTransform hsbTransform = HsbTransform.Identity;
        public HsbTransform HsbTransform
        {
            get => hsbTransform;
            set {
                if (hsbTransform.Equals(value)) return;
                hsbTransform = value;

                ApplyHsbTransform(value);
            }
        }

        private void ApplyMaterialSettings(TrailParticleMaterialManager.Settings value)
        {
            _materialManager.ApplySettings(value);

            // Only the Distortion material type turns distortion on, as in the manager's own
            // check.
            SetDistortionEnabled(value.materialType == Rendering.MaterialType.Distortion);
            // The driver list reaches the base class here and the mask renderer through the
            // manager above.
            SetDrivers(value.maskSettings.drivers);

            MarkMaterialPropertiesDirty();
        }

        private void ApplyHsbTransform(HsbTransform value)
        {
            _materialManager.ApplyHsbTransform(value);
            MarkMaterialPropertiesDirty();
        }

        public override void ApplyTweaks(in TweaksConfig value)
        {
            base.ApplyTweaks(in value);
            // The base always receives the tweaks; a dirty mark follows only when the distortion
            // tweak changed.
            if (!_materialManager.ApplyTweaks(in value)) return;
            MarkMaterialPropertiesDirty();
        }

        protected override void UpdateMaterialProperties(Material materialInstance)
        {
            // The manager writes after the base, so its values win for any property both set.
            base.UpdateMaterialProperties(materialInstance);
            
            _materialManager.SetMaterialProperties(materialInstance);
        }

        private readonly EqualityTracker<TrailParticleMaterialManager.Settings> _settingsTracker
            = new EqualityTracker<TrailParticleMaterialManager.Settings>(default);

        private readonly TrailParticleMaterialManager _materialManager = new TrailParticleMaterialManager();
    }
}
