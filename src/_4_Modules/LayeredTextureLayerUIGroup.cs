/*
 * Edits one layer of a LayeredTexture: intensity and falloff as 0 to 1 sliders, plus Vector2
 * fields for center offset, scale and power. Settings builds a new LayerSettings from the fields
 * on each read, and its setter copies the values back. OnValidate passes through to the parent
 * group set by Construct.
 */
using BelbeVo.Rendering.Textures;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;
using UnityEngine;

namespace BelbeVo._4_Modules
{
    public class LayeredTextureLayerUIGroup : AbstractSolvarenUIGroup
    {
        [SolvarenSliderField(Header = "Layer Intensity", Label = "Intensity", MinValue = 0, MaxValue = 1)] 
        private float _intensity;
        
        [SolvarenSliderField(Header = "Layer Falloff", Label = "Falloff", MinValue = 0, MaxValue = 1)] 
        private float _falloff;
        
        /// <summary>
        /// The offset runs from -1 to 1 on each axis, while scale runs from 0 to 1.
        /// </summary>
        [SolvarenVector2Field(Header = "Center Offset", Label = "Center Offset", MinValue = -1, MaxValue = 1)] 
        private Vector2 _centerOffset;
        
        [SolvarenVector2Field(Header = "Scale", Label = "Scale", MinValue = 0, MaxValue = 1)] 
        private Vector2 _scale;
        
        /// <summary>
        /// The power range starts at 0.1, so the UI does not offer zero.
        /// </summary>
        [SolvarenVector2Field(Header = "Power", Label = "Power", MinValue = 0.1f, MaxValue = 10)] 
        private Vector2 _power;

        public LayeredTexture.LayerSettings Settings
        {
            get => new LayeredTexture.LayerSettings
            {
                intensity = _intensity,
                falloff = _falloff,
                centerOffset = _centerOffset,
                scale = _scale,
                power = _power,
            };
            // The setter writes the backing fields only; it does not call OnValidate or notify the
            // parent.
            set
            {
                _intensity = value.intensity;
                _falloff = value.falloff;
                _centerOffset = value.centerOffset;
                _scale = value.scale;
                _power = value.power;
            }
        }
        
        private ISolvarenUIGroup _parent;

        public void Construct(ISolvarenUIGroup parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Does nothing until Construct has supplied a parent.
        /// </summary>
        public override void OnValidate()
        {
            _parent?.OnValidate();
        }
    }
}
