/*
 * Vector3 input context adding a text postfix and a decimal count, defaulting to two.
 */
using UnityEngine;

namespace BelbeVo.UI
{
    public class Vector3InputContext : InputContext<Vector3>
    {
        public string Postfix { get; set; } = string.Empty;
        public int DecimalsCount { get; set; } = 2;
    }
}
