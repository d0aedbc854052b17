/*
 * The two hands; Left is zero, the default value.
 */
namespace BelbeVo
{
    public enum Hand
    {
        Left,
        Right
    }
}
