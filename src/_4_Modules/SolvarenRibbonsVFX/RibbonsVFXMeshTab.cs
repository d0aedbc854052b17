/*
 * Settings list for the ribbon effect's Mesh tab. It copies values from four observables into
 * attribute-driven UI fields, then writes the edited fields back when validated. Construct must
 * run first, because ReceiveValues and OnValidate do nothing until _constructed is set. Width and
 * length variation appear as percentages from 0 to 100 but are stored as fractions from 0 to 1 in
 * SpawnSettings.SizeVariation.
 */
using UnityEngine;
using BelbeVo.ParticleSystems;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;

namespace BelbeVo._4_Modules.SolvarenRibbonsVFX
{
    internal class RibbonsVFXMeshTab : AbstractSettingsList
    {
        /// <summary>
        /// These attributes set the label, unit suffix, precision and bounds of each UI field.
        /// Width and length have a lower bound of 0 but no upper bound.
        /// </summary>
        [SolvarenNumberField(Header = "Trail Width", Label = "Trail Width", Postfix = "<size=70%> m</size>", DecimalsCount = 4, MinValue = 0)]
        private float _trailWidth;
        [SolvarenNumberField(Header = "Trail Length", Label = "Trail Length", Postfix = "<size=70%> s</size>", DecimalsCount = 3, MinValue = 0)]
        private float _trailLength;

        [SolvarenSliderField(Header = "Width Variation", Label = "Width Variation", Postfix = "<size=70%>%</size>", DecimalsCount = 0, MinValue = 0, MaxValue = 100)]
        private float _widthVariation;
        [SolvarenSliderField(Header = "Length Variation", Label = "Length Variation", Postfix = "<size=70%>%</size>", DecimalsCount = 0, MinValue = 0, MaxValue = 100)]
        private float _lengthVariation;

        [SolvarenNumberField(Header = "Link Duration", Label = "Link Duration", Postfix = "<size=70%> s</size>", DecimalsCount = 3, MinValue = 0)]
        private float _linkDuration;

        [SolvarenHeader(Text = "Mesh Resolution")]
        [SolvarenNumberField(Header = "Vertical Resolution", Label = "Vertical", DecimalsCount = 0, MinValue = 1, MaxValue = 2000)]
        private float _verticalResolution;
        [SolvarenNumberField(Header = "Horizontal Resolution", Label = "Horizontal", DecimalsCount = 0, MinValue = 1, MaxValue = 100)]
        private float _horizontalResolution;


        private IObservableValue<VFXMeshSettings> _meshSettings;
        private IObservableValue<VFXTrailSettings> _trailSettings;
        private IObservableValue<VFXSpawnSettings> _spawnSettings;
        private IObservableValue<TrailParticleMaterialManager.Settings> _materialSettings;

        /// <summary>
        /// This guard stops UI callbacks from reading or writing the observables before Construct
        /// has given them values.
        /// </summary>
        private bool _constructed;
        
        public void Construct(
            IObservableValue<VFXMeshSettings> meshSettings, 
            IObservableValue<VFXTrailSettings> trailSettings,
            IObservableValue<VFXSpawnSettings> spawnSettings,
            IObservableValue<TrailParticleMaterialManager.Settings> materialSettings)
        {
            _meshSettings = meshSettings;
            _trailSettings = trailSettings;
            _spawnSettings = spawnSettings;
            _materialSettings = materialSettings;

            _verticalResolution = meshSettings.Value.VerticalResolution;
            _horizontalResolution = meshSettings.Value.HorizontalResolution;
            _trailWidth = materialSettings.Value.trailWidth;
            _trailLength = trailSettings.Value.Length;
            // SizeVariation.x is the width variation and .y is the length variation. A stored 0.25
            // shows as 25.
            _widthVariation = spawnSettings.Value.SizeVariation.x * 100f;
            _lengthVariation = spawnSettings.Value.SizeVariation.y * 100f;
            _linkDuration = spawnSettings.Value.SpawningPeriod;

            _constructed = true;
            
            // This is called after _constructed is set, because the override would otherwise
            // return early.
            ReceiveValues();
        }

        public override void ReceiveValues()
        {
            if (!_constructed)
                return;
            base.ReceiveValues();
        }

        public override void OnValidate()
        {
            if (!_constructed)
                return;
            var meshSettings = _meshSettings.Value;
            // A typed resolution of 12.6 is stored as 13.
            meshSettings.VerticalResolution = Mathf.RoundToInt(_verticalResolution);
            meshSettings.HorizontalResolution = Mathf.RoundToInt(_horizontalResolution);
            // Mesh, material and spawn settings start from their current values so that only the
            // fields edited here change.
            var materialSettings = _materialSettings.Value;
            materialSettings.trailWidth = _trailWidth;
            var trailSettings = new VFXTrailSettings()
            {
                Length = _trailLength,
            };
            var spawnSettings = _spawnSettings.Value;
            spawnSettings.SpawningPeriod = _linkDuration;
            // Percentages of 50 and 20 become a SizeVariation of (0.5, 0.2).
            spawnSettings.SizeVariation = new Vector2(_widthVariation / 100f, _lengthVariation / 100f);
            // Each observable gets its own SetValue call with this tab as the source, so each one
            // sends its own change.
            _meshSettings.SetValue(meshSettings, this);
            _trailSettings.SetValue(trailSettings, this);
            _spawnSettings.SetValue(spawnSettings, this);
            _materialSettings.SetValue(materialSettings, this);
        }
    }
}
