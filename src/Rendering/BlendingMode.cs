/*
 * Three blending modes for rendering; Add is zero, the default.
 */
namespace BelbeVo.Rendering
{
    public enum BlendingMode
    {
        Add,
        Subtract,
        AlphaBlend
    }
}
