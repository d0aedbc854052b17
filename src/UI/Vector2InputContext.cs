using UnityEngine;

namespace BelbeVo.UI
{
    /// <summary>
    /// XLabel and YLabel name the two numbers; an infinite MinValue or MaxValue component means no
    /// bound.
    /// </summary>
    public class Vector2InputContext : InputContext<Vector2>
    {
        public string XLabel { get; set; } = "X";
        public string YLabel { get; set; } = "Y";
        public string Postfix { get; set; } = string.Empty;
        public int DecimalsCount { get; set; } = 2;
        public Vector2 MinValue { get; set; } = new Vector2(float.NegativeInfinity, float.NegativeInfinity);
        public Vector2 MaxValue { get; set; } = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
    }
}
