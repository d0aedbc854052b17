/*
 * A tab that edits values from three config entries: particle size from the material settings,
 * size variation from the spawn settings, and mesh resolutions from the mesh settings. Construct
 * reads each value once, with no listener, so outside changes made while the tab is open are not
 * shown. OnValidate writes all three entries back.
 */
using BelbeVo.ParticleSystems;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;
using UnityEngine;
// ReSharper disable InconsistentNaming

namespace BelbeVo._4_Modules.SolvarenPointsVFX
{
    internal class PointsVFXMeshTab : AbstractSettingsList
    {
        [SolvarenNumberField(
            Header = "Particle Size",
            Label = "Particle Size", 
            Postfix = "<size=70%> m</size>",
            DecimalsCount = 4, 
            MinValue = 0)]
        private float _particleSize;
        
        [SolvarenSliderField(
            Header = "Size Variation",
            Label = "Size Variation", 
            Postfix = "<size=70%>%</size>",
            DecimalsCount = 0, 
            MinValue = 0, MaxValue = 100)]
        private float _sizeVariation;
        
        [SolvarenHeader(Text = "Mesh Resolution")]
        [SolvarenNumberField(
            Header = "Vertical Resolution",
            Label = "Vertical", 
            DecimalsCount = 0, 
            MinValue = 1, MaxValue = 100)]
        private float _verticalResolution;
        
        [SolvarenNumberField(
            Header = "Horizontal Resolution",
            Label = "Horizontal", 
            DecimalsCount = 0, 
            MinValue = 1, MaxValue = 100)]
        private float _horizontalResolution;

        private PointsVFXConfig _config;
        /// <summary>
        /// Blocks ReceiveValues and OnValidate until Construct has set _config.
        /// </summary>
        private bool _constructed;

        public void Construct(PointsVFXConfig config)
        {
            _config = config;
            
            var spawn = config.SpawnSettings.Value;
            // Only the x component is shown, as a percentage, so a stored 0.25 reads as 25.
            _sizeVariation = spawn.SizeVariation.x * 100f;
            
            var mesh = config.MeshSettings.Value;
            _verticalResolution = mesh.VerticalResolution;
            _horizontalResolution = mesh.HorizontalResolution;
            
            var material = config.MaterialSettings.Value;
            _particleSize = material.particleSize;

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

            var spawn = _config.SpawnSettings.Value with
            {
                SizeVariation = new Vector2(_sizeVariation / 100f, 0)
            };
            
            var mesh = _config.MeshSettings.Value with
            {
                VerticalResolution = Mathf.RoundToInt(_verticalResolution),
                HorizontalResolution = Mathf.RoundToInt(_horizontalResolution)
            };
            
            var material = _config.MaterialSettings.Value with
            {
                particleSize = _particleSize,
            };

            // All three entries are written even when only one field changed, each with this tab
            // as the source.
            _config.SpawnSettings.SetValue(spawn, this);
            _config.MeshSettings.SetValue(mesh, this);
            _config.MaterialSettings.SetValue(material, this);
        }
    }
}
