/*
 * Four interpolation types for curves; Ease is zero, the default.
 */
namespace BelbeVo.Rendering
{
    public enum InterpolationType
    {
        Ease,
        Linear,
        Constant,
        Smooth
    }
}
