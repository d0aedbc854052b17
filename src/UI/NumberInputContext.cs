using System;
using System.Globalization;

namespace BelbeVo.UI
{
    /// <summary>
    /// Infinite bounds mean no bound. Numbers are written with a dot and at most DecimalsCount
    /// decimals, without trailing zeros.
    /// </summary>
    public class NumberInputContext : InputContext<float>
    {
        public int DecimalsCount { get; set; } = 2;
        public float MinValue { get; set; } = float.NegativeInfinity;
        public float MaxValue { get; set; } = float.PositiveInfinity;
        public string Postfix { get; set; } = string.Empty;

        public IFormatProvider FormatInfo => NumberFormatInfo.InvariantInfo;

        public NumberInputContext()
        {}

        public NumberInputContext(IObservableValue<float> value) : base(value)
        {}

        public string FormatNumber(float value)
        {
            var format = DecimalsCount > 0 ? "0." + new string('#', DecimalsCount) : "0";
            return value.ToString(format, FormatInfo);
        }
    }
}
