/*
 * Lists the four color transform choices; Original is zero, the default value.
 */
namespace BelbeVo
{
    public enum ColorTransformType
    {
        Original,
        HueOverride,
        HueShift,
        NotesColor
    }
}
