/*
 * Presents a derived view of another observable. Reads map the source value through a read
 * transform. Writes go through a write transform that merges the new output value into the current
 * source value before storing it. Listeners are recorded with a wrapper that applies the read
 * transform, and the source can be set or replaced later. When that happens, the wrappers move to
 * the new source and current values are replayed, as ObservableValueLink does.
 */
using System.Collections.Generic;

namespace BelbeVo
{
    public class ObservableValueTransform<TIn, TOut> : IObservableValue<TOut>
    {
        public delegate TOut ReadTransformDelegate(TIn original);
        /// <summary>
        /// Receives the source's current value as well as the new output value, so it can build the
        /// new TIn from the current one.
        /// </summary>
        public delegate TIn WriteTransformDelegate(TIn original, TOut value);
        
        private readonly ReadTransformDelegate _readTransform;
        private readonly WriteTransformDelegate _writeTransform;
        private IObservableValue<TIn> _source;
        private readonly Dictionary<StateListenerDelegate<TOut>, StateListener> _stateListeners = new Dictionary<StateListenerDelegate<TOut>, StateListener>();

        /// <summary>
        /// Without a source the view reads as default with state Uninitialized and ignores writes
        /// until SetSource is called.
        /// </summary>
        public ObservableValueTransform(ReadTransformDelegate readTransform, WriteTransformDelegate writeTransform)
        {
            _readTransform = readTransform;
            _writeTransform = writeTransform;
        }
        
        public ObservableValueTransform(IObservableValue<TIn> source, ReadTransformDelegate readTransform, WriteTransformDelegate writeTransform)
            : this(readTransform, writeTransform)
        {
            SetSource(source);
        }

        public void SetSource(IObservableValue<TIn> value)
        {
            ClearSource();
            _source = value;

            var newOutValue = _readTransform(_source.Value); // State doesn't matter in this method
            // The output value is computed once and shared by all replays.
            foreach (var stateListener in _stateListeners.Values)
            {
                _source.AddStateListener(stateListener.SourceAction, stateListener.Source);
                // If original value is already initialized, we need to trigger state change manually
                // If we trigger sender's state changed, we already triggered it in stateListener
                if (State != ObservableValueState.Uninitialized && stateListener.Source != _source.LastChangeSource)
                    stateListener.Action?.Invoke(newOutValue, _source.State);
            }
        }

        private void ClearSource()
        {
            if (_source == null)
                return;
            
            foreach (var stateListener in _stateListeners.Values)
            {
                _source.RemoveStateListener(stateListener.SourceAction);
            }
            
            _source = null;
        }

        #region IObservableValue

        /// <summary>
        /// The read transform runs on every read; nothing is cached.
        /// </summary>
        public TOut Value => _source == null ? default(TOut) : _readTransform(_source.Value);

        public ObservableValueState State => _source == null ? ObservableValueState.Uninitialized : _source.State;

        public object LastChangeSource => _source?.LastChangeSource;

        public void SetValue(TOut newValue, object source)
        {
            // For instance, take read c => c.X and write (c, v) => c with X set to v: a source
            // holding X 1 and Y 2, given SetValue(5), receives X 5 and Y 2.
            _source?.SetValue(_writeTransform(_source.Value, newValue), source);
        }

        public void PreviewValue(TOut newValue, object source)
        {
            _source?.PreviewValue(_writeTransform(_source.Value, newValue), source);
        }

        public void CancelPreview(object source)
        {
            _source?.CancelPreview(source);
        }

        public void AddStateListener(StateListenerDelegate<TOut> listener, object ignoreSource)
        {
            var stateListener = new StateListener(listener, _readTransform, ignoreSource);
            _stateListeners[listener] = stateListener;
            // The source receives the wrapper, whose delegate is kept in the record so ClearSource
            // and RemoveStateListener can detach it.
            _source?.AddStateListener(stateListener.SourceAction, ignoreSource);
        }

        public void RemoveStateListener(StateListenerDelegate<TOut> listener)
        {
            if (!_stateListeners.ContainsKey(listener))
                return;
            var stateListener = _stateListeners[listener];
            _stateListeners.Remove(listener);
            _source?.RemoveStateListener(stateListener.SourceAction);
        }

        private readonly struct StateListener
        {
            public readonly StateListenerDelegate<TOut> Action;
            public readonly StateListenerDelegate<TIn> SourceAction;
            public readonly object Source;

            public StateListener(StateListenerDelegate<TOut> action, ReadTransformDelegate readTransform, object source)
            {
                Action = action;
                // Captures the read transform, so each notification is converted from TIn to TOut
                // at the time it fires.
                SourceAction = (TIn vIn, ObservableValueState state) =>
                {
                    action(readTransform(vIn), state);
                };
                Source = source;
            }
        }

        #endregion
    }
}
