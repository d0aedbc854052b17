/*
 * Edits particle spawn physics and air physics, reading the values once in Construct and writing
 * them back in OnValidate. No listeners are added, so later changes made to the observables
 * elsewhere are not shown here. Mass is edited as one Vector2 range, with x as the minimum and y
 * as the maximum. Nothing is read or written until Construct sets _constructed.
 */
using BelbeVo.UI.Attributes;
using BelbeVo.ParticleSystems;
using UnityEngine;
using BelbeVo.UI;

namespace BelbeVo._4_Modules
{
    internal class ParticlesBehaviorTab : AbstractSettingsList
    {
        [SolvarenHeader(Text = "Particle Physics")]
        [SolvarenVector2Field(Header = "Particle Mass", Label = "Particle Mass", XLabel = "From", YLabel = "To", DecimalsCount = 3, MinValue = 0.1f)]
        private Vector2 _particleMassRange;

        [SolvarenNumberField(Header = "Blade Inertia multiplier", Label = "Blade Inertia")]
        private float _bladeInertiaMultiplier;

        [SolvarenNumberField(Header = "Random Velocity", Label = "Random Velocity", Postfix = "<size=70%> m/s</size>", MinValue = 0f)]
        private float _randomSpawnVelocity;

        [SolvarenVector3Field(Header = "Gravity", Label = "Gravity")]
        private Vector3 _gravity;

        [SolvarenHeader(Text = "Air Physics")]
        [SolvarenNumberField(Header = "Air Density", Label = "Air Density", MinValue = 0.01f)]
        private float _dampingCoefficient;

        [SolvarenNumberField(Header = "Turbulence Power", Label = "Turbulence Power")]
        private float _turbulencePower;

        [SolvarenNumberField(Header = "Turbulence Scale", Label = "Turbulence Scale")]
        private float _turbulenceScale;

        [SolvarenNumberField(Header = "Change Rate", Label = "Change Rate")]
        private float _turbulenceTimeScale;

        private IObservableValue<VFXSpawnSettings> _spawnSettings;
        private IObservableValue<VFXPhysicsSettings> _physicsSettings;

        /// <summary>
        /// Guards OnValidate, which would otherwise read the null _spawnSettings before Construct.
        /// </summary>
        private bool _constructed = false;

        public void Construct(IObservableValue<VFXSpawnSettings> spawnSettings, IObservableValue<VFXPhysicsSettings> physicsSettings)
        {
            _spawnSettings = spawnSettings;
            _physicsSettings = physicsSettings;

            // Packs the min and max mass into x and y. OnValidate unpacks them in the same order.
            _particleMassRange = new(spawnSettings.Value.MinParticleMass, spawnSettings.Value.MaxParticleMass);
            _bladeInertiaMultiplier = spawnSettings.Value.BladeInertiaMultiplier;
            _randomSpawnVelocity = spawnSettings.Value.RandomSpawnVelocity;

            _gravity = physicsSettings.Value.Gravity;
            _dampingCoefficient = physicsSettings.Value.DampingCoefficient;
            _turbulencePower = physicsSettings.Value.TurbulencePower;
            _turbulenceScale = physicsSettings.Value.TurbulenceScale;
            _turbulenceTimeScale = physicsSettings.Value.TurbulenceTimeScale;

            _constructed = true;

            ReceiveValues();
        }

        public override void ReceiveValues()
        {
            if (!_constructed) return;
            base.ReceiveValues();
        }

        public override void OnValidate()
        {
            if (!_constructed) return;

            // Starts from the current spawn settings, so fields this tab does not edit, such as
            // lifetimes and offsets, are kept.
            VFXSpawnSettings spawnSettings = _spawnSettings.Value;
            spawnSettings.MinParticleMass = _particleMassRange.x;
            spawnSettings.MaxParticleMass = _particleMassRange.y;
            spawnSettings.BladeInertiaMultiplier = _bladeInertiaMultiplier;
            spawnSettings.RandomSpawnVelocity = _randomSpawnVelocity;

            // Built fresh from the five edited values. Any other VFXPhysicsSettings member takes
            // its default instead of the previous value.
            VFXPhysicsSettings physicsSettings = new()
            {
                Gravity = _gravity,
                DampingCoefficient = _dampingCoefficient,
                TurbulencePower = _turbulencePower,
                TurbulenceScale = _turbulenceScale,
                TurbulenceTimeScale = _turbulenceTimeScale
            };

            // Spawn settings are written before physics settings.
            _spawnSettings.SetValue(spawnSettings, this);
            _physicsSettings.SetValue(physicsSettings, this);
        }
    }
}
