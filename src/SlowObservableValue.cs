/*
 * Observable value that decides whether a write is a change by comparing a hash of the new value,
 * from HashCodeGen, together with the state, rather than comparing values directly. Final writes
 * also record LastFinalValue so CancelPreview can restore it. Every real change notifies each
 * listener whose ignore source differs from the writer. A nested converter stores just the inner
 * value in JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BelbeVo
{
    [JsonObject]
    public class SlowObservableValue<T> : IObservableValue<T>
    {
        [JsonIgnore]
        private int _valueHashCode = -1;
        [JsonIgnore]
        private readonly Dictionary<StateListenerDelegate<T>, StateListener> _stateListeners = new Dictionary<StateListenerDelegate<T>, StateListener>();

        public SlowObservableValue() {}

        public SlowObservableValue(T initialValue)
        {
            // With the object itself as change source, listeners later added with any other ignore
            // source get this value replayed at once.
            SetValue(initialValue, this);
        }

        #region IObservableValue

        public T Value { get; private set; }

        [JsonIgnore]
        public ObservableValueState State { get; private set; }
        [JsonIgnore]
        public T LastFinalValue { get; private set; }
        [JsonIgnore]
        public object LastChangeSource { get; private set; }


        public void SetValue(T newValue, object source) => SetValue(newValue, ObservableValueState.Final, source);
        public void PreviewValue(T newValue, object source) => SetValue(newValue, ObservableValueState.Preview, source);
        /// <summary>
        /// Restores the last final value as final; if no final write has happened yet, that is
        /// default(T).
        /// </summary>
        public void CancelPreview(object source) => SetValue(LastFinalValue, ObservableValueState.Final, source);

        public void SetValue(T newValue, ObservableValueState newState, object source)
        {
            // For example, with state Final and a stored hash of 42, a Final write of a value that
            // also hashes to 42 returns here and notifies no one, while the same value written as
            // Preview counts as a change.
            if (EqualsSlow(newValue, newState))
                return;

            LastChangeSource = source;
            Value = newValue;
            State = newState;
            if (newState == ObservableValueState.Final)
                LastFinalValue = newValue;
            NotifyStateChanged();
        }

        private bool EqualsSlow(T newValue, ObservableValueState newState)
        {
            var hash = HashCodeGen.Generate(newValue);
            var isEqual = State == newState && _valueHashCode == hash;
            _valueHashCode = hash;
            return isEqual;
        }
        
        public void AddStateListener(StateListenerDelegate<T> listener, object ignoreSource)
        {
            var stateListener = new StateListener(listener, ignoreSource);
            _stateListeners[listener] = stateListener;
            // A listener added after the value is set hears the current value and state straight
            // away, unless its ignore source is the last writer.
            InvokeIfNecessary(stateListener);
        }

        public void RemoveStateListener(StateListenerDelegate<T> listener)
        {
            if (!_stateListeners.ContainsKey(listener))
                return;
            _stateListeners.Remove(listener);
        }
        #endregion

        private void NotifyStateChanged()
        {
            foreach (var stateListener in _stateListeners.Values)
            {
                InvokeIfNecessary(stateListener);
            }
        }

        private void InvokeIfNecessary(StateListener listener)
        {
            // Uninitialized means that value SHOULDN'T initialized
            if (State == ObservableValueState.Uninitialized || listener.Source == LastChangeSource)
                return;
            
            listener.Action?.Invoke(Value, State);
        }

        public class Converter : JsonConverter<SlowObservableValue<T>>
        {
            public override void WriteJson(JsonWriter writer, SlowObservableValue<T> value, JsonSerializer serializer)
            {
                serializer.Serialize(writer, value.Value);
            }

            public override SlowObservableValue<T> ReadJson(JsonReader reader, System.Type objectType, SlowObservableValue<T> existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                var value = serializer.Deserialize<T>(reader);
                if (!hasExistingValue)
                    return new SlowObservableValue<T>(value);
                
                // When the target already holds an instance, the read value is written into it, so
                // listeners already attached to it are notified of a change.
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
