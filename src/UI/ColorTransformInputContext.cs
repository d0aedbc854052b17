/*
 * Input context for colour transform settings, created empty, from an initial settings value, or
 * around an existing observable value.
 */
namespace BelbeVo.UI
{
    public class ColorTransformInputContext : InputContext<ColorControllerSettings>
    {
        public ColorTransformInputContext()
        {}

        public ColorTransformInputContext(ColorControllerSettings initialValue) : base(initialValue)
        {}

        public ColorTransformInputContext(IObservableValue<ColorControllerSettings> value) : base(value)
        {}
    }
}
