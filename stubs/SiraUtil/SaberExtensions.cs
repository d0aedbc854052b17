// Stand-in for SiraUtil's internal SaberExtensions.SetColor, which recolours a saber model during a
// level: the model's trail takes the colour. The host's part calls it by name, as the mod patches it;
// it is kept from inlining so that a Harmony patch on it runs.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace SiraUtil.Extras
{
    internal static class SaberExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetColor(this SaberModelController saberModelController, Color color)
        {
            saberModelController._saberTrail._color = color;
        }
    }
}
