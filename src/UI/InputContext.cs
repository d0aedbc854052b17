/*
 * Forwards every observable member to a wrapped IObservableValue and adds Header and Label texts
 * on top. The parameterless and value constructors each make their own ObservableValue. The third
 * constructor shares an existing observable, so several contexts can edit and hear one value.
 */
using System;

namespace BelbeVo.UI
{
    /// <summary>
    /// An observable value with the texts a field shows for it. It either owns its value or wraps
    /// another observable; NotifyPropertiesChanged tells fields to read the texts again.
    /// </summary>
    public class InputContext<T> : IObservableValue<T>
    {
        private readonly IObservableValue<T> _value;

        public string Header { get; set; } = string.Empty;
        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// Setting Header or Label does not raise this; only NotifyPropertiesChanged does.
        /// </summary>
        public event Action PropertiesChanged;

        public InputContext()
        {
            _value = new ObservableValue<T>();
        }

        public InputContext(T initialValue)
        {
            _value = new ObservableValue<T>(initialValue);
        }

        public InputContext(IObservableValue<T> value)
        {
            _value = value;
        }

        public void NotifyPropertiesChanged()
        {
            PropertiesChanged?.Invoke();
        }

        /// <summary>
        /// The one-argument form names this context as the change source; a caller that needs
        /// another source uses the two-argument overload.
        /// </summary>
        public void SetValue(T newValue) => _value.SetValue(newValue, this);

        #region IObservableValue

        public T Value => _value.Value;
        public ObservableValueState State => _value.State;
        public object LastChangeSource => _value.LastChangeSource;

        public void SetValue(T newValue, object source) => _value.SetValue(newValue, source);
        public void PreviewValue(T newValue, object source) => _value.PreviewValue(newValue, source);
        public void CancelPreview(object source) => _value.CancelPreview(source);
        public void AddStateListener(StateListenerDelegate<T> listener, object ignoreSource) => _value.AddStateListener(listener, ignoreSource);
        public void RemoveStateListener(StateListenerDelegate<T> listener) => _value.RemoveStateListener(listener);

        #endregion
    }
}
