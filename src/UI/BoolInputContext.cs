/*
 * A bool input context, built empty or around an existing observable value.
 */
namespace BelbeVo.UI
{
    public class BoolInputContext : InputContext<bool>
    {
        public BoolInputContext()
        {}

        public BoolInputContext(IObservableValue<bool> value) : base(value)
        {}
    }
}
