/*
 * A listener callback that receives a value together with its observable state.
 */
namespace BelbeVo
{
    public delegate void StateListenerDelegate<in T>(T value, ObservableValueState state);
}
