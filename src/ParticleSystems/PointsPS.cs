/*
 * Point particle component that keeps serialized material settings and an HSB transform, forwards
 * each change to a PointParticleMaterialManager and flags material properties dirty. The manager's
 * values reach the material only in UpdateMaterialProperties. Setting either property to its
 * current value does nothing.
 */
using UnityEngine;

namespace BelbeVo.ParticleSystems
{
    internal class PointsPS : AbstractPointsParticleSystem
    {
        [SerializeField]
        private PointParticleMaterialManager.Settings materialSettings;
        public PointParticleMaterialManager.Settings MaterialSettings
        {
            get => materialSettings;
            set {
                // The new settings are applied only when the tracker's TrySetValue returns true;
                // otherwise the setter returns with no further effect.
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

        private void ApplyMaterialSettings(PointParticleMaterialManager.Settings value)
        {
            _materialManager.ApplySettings(value);
            
            // Distortion is enabled only for the Distortion material type, the same test the
            // manager makes when it writes properties.
            SetDistortionEnabled(value.materialType == Rendering.MaterialType.Distortion);
            SetDrivers(value.maskSettings.drivers);

            // Every path that changes the manager's state ends with this mark.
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
            // The base class always receives the tweaks; the material is marked dirty only when
            // the manager reports a changed distortion tweak.
            if (!_materialManager.ApplyTweaks(in value)) return;
            MarkMaterialPropertiesDirty();
        }

        protected override void UpdateMaterialProperties(Material materialInstance)
        {
            // Base properties are set first and the manager's after, so a property both write ends
            // with the manager's value.
            base.UpdateMaterialProperties(materialInstance);
            
            _materialManager.SetMaterialProperties(materialInstance);
        }

        private readonly EqualityTracker<PointParticleMaterialManager.Settings> _settingsTracker
            = new EqualityTracker<PointParticleMaterialManager.Settings>(default);

        private readonly PointParticleMaterialManager _materialManager = new PointParticleMaterialManager();
    }
}
