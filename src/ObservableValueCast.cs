namespace BelbeVo
{
    /// <summary>
    /// Exposes a value of TA as its base type TB. Reads upcast. Writes cast back through object,
    /// which throws InvalidCastException if the value is not a TA.
    /// </summary>
    public class ObservableValueCast<TA, TB> : IObservableValue<TB> where TA : TB
    {
        private readonly IObservableValue<TA> _originalValue;

        public ObservableValueCast(IObservableValue<TA> originalValue)
        {
            _originalValue = originalValue;
        }
        
        public TB Value => _originalValue.Value;
        
        public ObservableValueState State => _originalValue.State;
        
        public object LastChangeSource => _originalValue.LastChangeSource;
        
        public void SetValue(TB newValue, object source)
        {
            _originalValue.SetValue((TA)(object)newValue, source);
        }
        
        public void PreviewValue(TB newValue, object source)
        {
            _originalValue.PreviewValue((TA)(object)newValue, source);
        }
        
        public void CancelPreview(object source)
        {
            _originalValue.CancelPreview(source);
        }
        
        public void AddStateListener(StateListenerDelegate<TB> listener, object ignoreSource)
        {
            // Each call wraps the listener in a new lambda, so the delegate registered on the
            // original is never the one passed in.
            _originalValue.AddStateListener((TA value, ObservableValueState state) =>
            {
                listener(value, state);
            }, ignoreSource);
        }
        
        public void RemoveStateListener(StateListenerDelegate<TB> listener)
        {
            _originalValue.RemoveStateListener((TA value, ObservableValueState state) =>
            {
                listener(value, state);
            });
        }
    }
}
