/*
 * Two trail kinds; Tip is zero and gets the tip default texture.
 */
namespace BelbeVo.Trails
{
    public enum SimpleTrailType
    {
        Tip, Blade
    }
}
