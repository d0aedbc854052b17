/*
 * A value that can be previewed, set or have its preview cancelled, tracking its state and the
 * last change source. Listeners receive the value with its state, and each listener is registered
 * with a source it ignores.
 */
namespace BelbeVo
{
    public interface IObservableValue<T>
    {
        T Value { get; }
        ObservableValueState State { get; }
        object LastChangeSource { get; }
        
        void SetValue(T newValue, object source);
        void PreviewValue(T newValue, object source);
        void CancelPreview(object source);
        void AddStateListener(StateListenerDelegate<T> listener, object ignoreSource);
        void RemoveStateListener(StateListenerDelegate<T> listener);
    }
}
