/*
 * Input context holding a string, seeded with the given starting value.
 */
namespace BelbeVo.UI
{
    public class StringInputContext : InputContext<string>
    {
        public StringInputContext(string initialValue) : base(initialValue)
        {}
    }
}
