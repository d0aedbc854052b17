/*
 * Lets consumers bind once to a value whose backing observable can change later. Listener
 * registrations are recorded locally with their ignore sources. SetSource detaches them from the
 * old source, attaches them to the new one and replays its current value, while ClearSource only
 * detaches them. Reads and writes go to the current source when there is one.
 */
using System.Collections.Generic;

namespace BelbeVo
{
    /// <summary>
    /// Forwarding proxy whose source can be swapped. Listeners are kept here so they move to each
    /// new source. With no source, Value is default, State is Uninitialized and writes are dropped;
    /// an initial value gives the link a source of its own that holds it.
    /// </summary>
    public class ObservableValueLink<T> : IObservableValue<T>
    {
        private IObservableValue<T> _source;
        private readonly Dictionary<StateListenerDelegate<T>, StateListener> _stateListeners = new Dictionary<StateListenerDelegate<T>, StateListener>();

        public ObservableValueLink() { }

        public ObservableValueLink(T initialValue)
        {
            // The private ObservableValue becomes the source, so this link behaves as a plain
            // observable until SetSource replaces it.
            SetSource(new ObservableValue<T>(initialValue));
        }
        
        #region Source
        
        public void SetSource(IObservableValue<T> value)
        {
            // Clearing first detaches the listeners from the old source, so setting the same
            // source again does not register them twice.
            ClearSource();
            _source = value;

            foreach (var stateListener in _stateListeners.Values)
            {
                _source.AddStateListener(stateListener.Action, stateListener.Source);
                // If original value is already initialized, we need to trigger state change manually
                if (State != ObservableValueState.Uninitialized && stateListener.Source != _source.LastChangeSource)
                {
                    stateListener.Action?.Invoke(_source.Value, _source.State);
                }
            }
        }

        public void ClearSource()
        {
            if (_source == null)
                return;
            
            foreach (var stateListener in _stateListeners.Keys)
            {
                // The caller's delegate is handed to the source unwrapped, so the same delegate
                // removes it.
                _source.RemoveStateListener(stateListener);
            }
            
            _source = null;
        }

        #endregion

        #region IObservableValue

        public T Value => _source == null ? default(T) : _source.Value;

        public ObservableValueState State => _source == null ? ObservableValueState.Uninitialized : _source.State;

        public object LastChangeSource => _source?.LastChangeSource;

        public void SetValue(T newValue, object source)
        {
            _source?.SetValue(newValue, source);
        }

        public void PreviewValue(T newValue, object source)
        {
            _source?.PreviewValue(newValue, source);
        }

        public void CancelPreview(object source)
        {
            _source?.CancelPreview(source);
        }

        public void AddStateListener(StateListenerDelegate<T> listener, object ignoreSource)
        {
            var stateListener = new StateListener(listener, ignoreSource);
            // Recorded even with no source, so the listener is attached once SetSource is called;
            // adding the same delegate again replaces its ignore source.
            _stateListeners[listener] = stateListener;
            _source?.AddStateListener(listener, ignoreSource);
        }

        public void RemoveStateListener(StateListenerDelegate<T> listener)
        {
            _stateListeners.Remove(listener);
            _source?.RemoveStateListener(listener);
        }

        private readonly struct StateListener
        {
            public readonly StateListenerDelegate<T> Action;
            public readonly object Source;

            public StateListener(StateListenerDelegate<T> action, object source)
            {
                Action = action;
                Source = source;
            }
        }

        #endregion
    }
}
