/*
 * Edits SolvarenMaterialMappings: a color gradient, an opacity curve and a scale curve. The
 * Mappings getter always reports a value range of 0 to 1, and its setter ignores any range it is
 * given. SetBlendingMode lets the owner pass a blending mode to the gradient field. OnValidate
 * passes through to the parent group set by Construct.
 */
using JetBrains.Annotations;
using BelbeVo.Rendering;
using BelbeVo.UI;
using BelbeVo.UI.Attributes;
using UnityEngine;

namespace BelbeVo._4_Modules
{
    public class SimpleMappingsUIGroup : AbstractSolvarenUIGroup
    {
        [SolvarenGradientField] 
        private readonly GradientInputContext _colorOverValue = new GradientInputContext
        {
            Header = "Color", Label = "Color"
        };
        
        [SolvarenCurveField] 
        private readonly CurveInputContext _alphaOverValue = new CurveInputContext
        {
            Header = "Opacity", Label = "Opacity"
        };
        
        [SolvarenCurveField] 
        private readonly CurveInputContext _scaleOverValue = new CurveInputContext
        {
            Header = "Scale", Label = "Scale"
        };

        private ISolvarenUIGroup _parent;

        /// <summary>
        /// Returns early on an unchanged mode, so NotifyPropertiesChanged fires only on a real
        /// change.
        /// </summary>
        public void SetBlendingMode(BlendingMode value)
        {
            if (_colorOverValue.BlendingMode == value)
                return;
            _colorOverValue.BlendingMode = value;
            _colorOverValue.NotifyPropertiesChanged();
        }

        public SolvarenMaterialMappings Mappings
        {
            // valueFrom and valueTo are fixed at 0 and 1, whatever the struct held when it was
            // assigned.
            get => new SolvarenMaterialMappings
            {
                colorOverValue = _colorOverValue.Value,
                alphaOverValue = _alphaOverValue.Value,
                scaleOverValue = _scaleOverValue.Value,
                valueFrom = 0,
                valueTo = 1,
            };
            // Only the gradient and the two curves are copied; the incoming valueFrom and valueTo
            // are dropped.
            set
            {
                _colorOverValue.SetValue(value.colorOverValue, this);
                _alphaOverValue.SetValue(value.alphaOverValue, this);
                _scaleOverValue.SetValue(value.scaleOverValue, this);
            }
        }
        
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
