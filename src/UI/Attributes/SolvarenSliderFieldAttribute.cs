using UnityEngine;

namespace BelbeVo.UI.Attributes
{
    /// <summary>
    /// The number field attribute's contexts, shown as a slider.
    /// </summary>
    public class SolvarenSliderFieldAttribute : SolvarenNumberFieldAttribute
    {
        protected override void CreateField(Transform root, NumberInputContext context)
        {
            SliderField field = SolvarenUIComponentV2.Instantiate<SliderField>(root);
            field.ManualInit(root);
            field.SetContext(context);
        }
    }
}
