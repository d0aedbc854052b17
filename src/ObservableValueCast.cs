/*
 * Exposes an IObservableValue<TA> as an IObservableValue<TB>, where TA is or derives from TB.
 * Reads and state pass straight through with an implicit upcast. Writes are cast back down to TA,
 * and listeners are wrapped so they receive TA values as TB.
 */
using System.Collections.Generic;

namespace BelbeVo
{
    public class ObservableValueCast<TA, TB> : IObservableValue<TB> where TA : TB
    {
        private readonly IObservableValue<TA> _originalValue;
        private readonly Dictionary<StateListenerDelegate<TB>, StateListenerDelegate<TA>> _stateListeners = new Dictionary<StateListenerDelegate<TB>, StateListenerDelegate<TA>>();

        public ObservableValueCast(IObservableValue<TA> originalValue)
        {
            _originalValue = originalValue;
        }
        
        public TB Value => _originalValue.Value;
        
        public ObservableValueState State => _originalValue.State;
        
        public object LastChangeSource => _originalValue.LastChangeSource;
        
        public void SetValue(TB newValue, object source)
        {
            // The value must really be a TA, otherwise the cast throws.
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
            // The original gets a wrapper, kept by listener so that removal can pass the same one.
            StateListenerDelegate<TA> wrapper = (TA value, ObservableValueState state) =>
            {
                listener(value, state);
            };
            _stateListeners[listener] = wrapper;
            _originalValue.AddStateListener(wrapper, ignoreSource);
        }
        
        public void RemoveStateListener(StateListenerDelegate<TB> listener)
        {
            // A listener that was never added, or is already removed, is ignored.
            if (!_stateListeners.TryGetValue(listener, out var wrapper))
                return;
            _stateListeners.Remove(listener);
            _originalValue.RemoveStateListener(wrapper);
        }
    }
}
