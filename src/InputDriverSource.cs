/*
 * Where an input driver reads from; Auto is zero, the default.
 */
namespace BelbeVo
{
    public enum InputDriverSource
    {
        Auto,
        LeftController,
        RightController
    }
}
