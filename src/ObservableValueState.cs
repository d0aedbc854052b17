/*
 * The states of an observable value; Uninitialized is zero, the default.
 */
namespace BelbeVo
{
    public enum ObservableValueState
    {
        Uninitialized,
        Preview,
        Final
    }
}
