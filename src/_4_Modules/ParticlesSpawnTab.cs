/*
 * Edits the emitter count, lifetime and Z-offset ranges, the spawn trigger and the spawn driver.
 * These are spread over mesh, spawn and trigger settings. Construct copies the current values into
 * fields once and adds no listeners. OnValidate converts the fields back and writes all three
 * observables. Percentage and count are converted between their display form and their stored form
 * in both directions.
 */
using BelbeVo.UI.Attributes;
using BelbeVo.ParticleSystems;
using UnityEngine;
using BelbeVo.UI;

namespace BelbeVo._4_Modules
{
    internal class ParticlesSpawnTab : AbstractSettingsList
    {
        [SolvarenHeader(Text = "Emitter")]
        [SolvarenNumberField(Header = "Particles Count", Label = "Particles Count", DecimalsCount = 0, MinValue = 1, MaxValue = 100000)]
        private float _particlesCount;

        [SolvarenVector2Field(Header = "Particle Lifetime", Label = "Particle Lifetime", XLabel = "From", YLabel = "To", Postfix = "<size=70%> s</size>", DecimalsCount = 3, MinValue = 0f)]
        private Vector2 _lifetimeRange;

        [SolvarenVector2Field(Header = "Spawn Z Offset", Label = "Spawn Z Offset", XLabel = "From", YLabel = "To", Postfix = "<size=70%> m</size>", DecimalsCount = 3)]
        private Vector2 _zOffsetRange;

        [SolvarenHeader(Text = "Spawn Trigger")]
        [SolvarenEnumField(Label = "Trigger Type")] private SpawnTriggerType _triggerType;
        [SolvarenNumberField(Header = "Trigger Period", Label = "Trigger Period", Postfix = "<size=70%> s</size>", DecimalsCount = 3, MinValue = 0)] private float _triggerPeriod;


        [SolvarenSliderField(Header = "Spawn Percentage", Label = "Percentage", Postfix = "%", DecimalsCount = 0, MinValue = 0, MaxValue = 100)]
        private float _spawnPercentage;

        [SolvarenSliderField(Header = "Burst Spread", Label = "Burst Spread", MinValue = 0, MaxValue = 1)]
        private float _burstSpread;

        [SolvarenHeader(Text = "Spawn Driver")]
        [SolvarenInclude] private readonly SpawnDriverUIGroup _spawnDriverGroup = new();

        private IObservableValue<VFXMeshSettings> _meshSettings;
        private IObservableValue<VFXSpawnSettings> _spawnSettings;
        private IObservableValue<SpawnTrigger.Settings> _triggerSettings;

        /// <summary>
        /// OnValidate returns early until this is set, because the three observables are assigned
        /// only in Construct.
        /// </summary>
        private bool _constructed = false;

        public void Construct(IObservableValue<VFXMeshSettings> meshSettings, IObservableValue<VFXSpawnSettings> spawnSettings, IObservableValue<SpawnTrigger.Settings> triggerSettings)
        {
            _meshSettings = meshSettings;
            _spawnSettings = spawnSettings;
            _triggerSettings = triggerSettings;

            // The driver group is constructed and filled directly, since it has no observable of
            // its own. Its settings travel inside VFXSpawnSettings.SpawnDriver.
            _spawnDriverGroup.Construct(this);
            _spawnDriverGroup.Settings = _spawnSettings.Value.SpawnDriver;
            _spawnDriverGroup.ReceiveValues();

            _particlesCount = meshSettings.Value.ParticlesCount;
            _lifetimeRange = new(spawnSettings.Value.MinLifetime, spawnSettings.Value.MaxLifetime);
            _zOffsetRange = new(spawnSettings.Value.MinBladeOffset, spawnSettings.Value.MaxBladeOffset);

            _triggerType = triggerSettings.Value.type;
            // Stored as a fraction and shown as a percentage. For example, 0.25 becomes 25, and
            // OnValidate turns it back with 25 * 0.01 = 0.25.
            _spawnPercentage = triggerSettings.Value.percentage * 100;
            _triggerPeriod = triggerSettings.Value.period;
            _burstSpread = triggerSettings.Value.burstSpread;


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

            // Starts from the current mesh settings, so only ParticlesCount changes.
            VFXMeshSettings meshSettings = _meshSettings.Value;
            meshSettings.ParticlesCount = Mathf.RoundToInt(_particlesCount);

            // Starts from the current spawn settings, so fields this tab does not edit, such as
            // masses and velocity, keep their values.
            VFXSpawnSettings spawnSettings = _spawnSettings.Value;
            spawnSettings.MinLifetime = _lifetimeRange.x;
            spawnSettings.MaxLifetime = _lifetimeRange.y;
            spawnSettings.MinBladeOffset = _zOffsetRange.x;
            spawnSettings.MaxBladeOffset = _zOffsetRange.y;
            spawnSettings.SpawnDriver = _spawnDriverGroup.Settings;

            // Built new from the four edited values. Any other trigger setting member takes its
            // default.
            SpawnTrigger.Settings triggerSettings = new()
            {
                type = _triggerType,
                percentage = _spawnPercentage * 0.01f,
                period = _triggerPeriod,
                burstSpread = _burstSpread
            };

            _meshSettings.SetValue(meshSettings, this);
            _spawnSettings.SetValue(spawnSettings, this);
            _triggerSettings.SetValue(triggerSettings, this);
        }
    }
}
