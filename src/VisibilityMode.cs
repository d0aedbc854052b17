/*
 * Two visibility levels; Simple is zero, the default value.
 */
namespace BelbeVo
{
    public enum VisibilityMode
    {
        Simple,
        Advanced
    }
}
