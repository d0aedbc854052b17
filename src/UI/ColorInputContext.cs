using BelbeVo.Rendering;
using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// BlendingMode tells the color field how the color will be blended where it is used.
    /// </summary>
    public class ColorInputContext : InputContext<Color>
    {
        public BlendingMode BlendingMode { get; set; }

        public ColorInputContext()
        {}

        public ColorInputContext(IObservableValue<Color> value) : base(value)
        {}
    }
}
