/*
 * Holds a value and calls its registered listeners whenever the value or its state changes. A
 * Preview state covers tentative edits, and LastFinalValue keeps the value to fall back to. Each
 * change records its source, and a listener is skipped for changes made by the source it named
 * when it was added. Converter writes only the value and, on reading, fills the existing instance
 * so its listeners stay attached.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BelbeVo
{
    /// <summary>
    /// Observable value that detects changes with Equals. Only Value is serialized, through
    /// Converter.
    /// </summary>
    public class ObservableValue<T> : IObservableValue<T>
    {
        /// <summary>
        /// Keyed by delegate, so adding the same delegate again replaces its ignored source rather
        /// than registering a second call.
        /// </summary>
        private readonly Dictionary<StateListenerDelegate<T>, StateListener> _stateListeners = new Dictionary<StateListenerDelegate<T>, StateListener>();

        public ObservableValue() {}

        public ObservableValue(T initialValue)
        {
            // The instance itself is the source here, so a listener added later with this instance
            // as ignoreSource is not called when it is added.
            SetValue(initialValue, this);
        }

        #region IObservableValue

        public T Value { get; private set; }
        public ObservableValueState State { get; private set; }
        public T LastFinalValue { get; private set; }
        public object LastChangeSource { get; private set; }

        public void SetValue(T newValue, object source) => SetValue(newValue, ObservableValueState.Final, source);
        public void PreviewValue(T newValue, object source) => SetValue(newValue, ObservableValueState.Preview, source);
        /// <summary>
        /// This sets LastFinalValue back as Final. After a final set with no preview since, it does
        /// nothing, because the state and value already match.
        /// </summary>
        public void CancelPreview(object source) => SetValue(LastFinalValue, ObservableValueState.Final, source);

        public void SetValue(T newValue, ObservableValueState newState, object source)
        {
            // Same state and an equal value do nothing. Going from Preview to Final with the same
            // value still notifies, so listeners see the preview committed.
            if (State == newState && EqualityComparer<T>.Default.Equals(Value, newValue))
                return;

            LastChangeSource = source;
            Value = newValue;
            State = newState;
            if (newState == ObservableValueState.Final)
                LastFinalValue = newValue;
            NotifyStateChanged();
        }

        public void AddStateListener(StateListenerDelegate<T> listener, object ignoreSource)
        {
            var stateListener = new StateListener(listener, ignoreSource);
            _stateListeners[listener] = stateListener;
            // A new listener is called at once with the current value, unless the value is
            // uninitialized or was last set by the listener's ignored source.
            InvokeIfNecessary(stateListener);
        }

        public void RemoveStateListener(StateListenerDelegate<T> listener)
        {
            _stateListeners.Remove(listener);
        }

        #endregion

        private void NotifyStateChanged()
        {
            // A listener may add or remove listeners while it runs.
            foreach (var stateListener in new List<StateListener>(_stateListeners.Values))
            {
                InvokeIfNecessary(stateListener);
            }
        }

        private void InvokeIfNecessary(StateListener listener)
        {
            if (State == ObservableValueState.Uninitialized || listener.Source == LastChangeSource)
                return;

            listener.Action?.Invoke(Value, State);
        }

        public class Converter : JsonConverter<ObservableValue<T>>
        {
            public override void WriteJson(JsonWriter writer, ObservableValue<T> value, JsonSerializer serializer)
            {
                serializer.Serialize(writer, value.Value);
            }

            /// <summary>
            /// Fills the existing instance, so its listeners survive the load.
            /// </summary>
            public override ObservableValue<T> ReadJson(JsonReader reader, System.Type objectType, ObservableValue<T> existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                var value = serializer.Deserialize<T>(reader);
                if (!hasExistingValue)
                    return new ObservableValue<T>(value);

                existingValue.SetValue(value, existingValue);
                return existingValue;
            }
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
    }
}
