/*
 * Binds one reflected field of a group to an InputContext of T. Once initialized it subscribes to
 * the context, copies each incoming value into the field when useFieldValue is set and then calls
 * the host's OnValidate. ReceiveValue goes the other way and writes the field's current value into
 * the context.
 */
using System.Reflection;

namespace BelbeVo.UI
{
    internal class AutomaticSolvarenUIListener<T> : ISolvarenUIListener
    {
        private readonly ISolvarenUIGroup _host;
        private readonly FieldInfo _fieldInfo;
        private readonly InputContext<T> _context;
        private readonly bool _useFieldValue;
        private readonly bool _allowPreview;


        public AutomaticSolvarenUIListener(ISolvarenUIGroup host, InputContext<T> context, FieldInfo fieldInfo, bool useFieldValue, bool allowPreview)
        {
            _host = host;
            _fieldInfo = fieldInfo;
            _context = context;
            _useFieldValue = useFieldValue;
            _allowPreview = allowPreview;
        }

        public void InitializeUIListener() => _context.AddStateListener(Listener, _host);
        public void DisposeUIListener() => _context.RemoveStateListener(Listener);
        public void ReceiveValue()
        {
            // The cast throws InvalidCastException if the field's value is not a T.
            if (_useFieldValue) _context.SetValue((T)_fieldInfo.GetValue(_host), _host);
        }

        private void Listener(T value, ObservableValueState state)
        {
            // Preview states are dropped unless allowPreview is set; all other states pass
            // through.
            if (!_allowPreview && state == ObservableValueState.Preview) return;

            if (_useFieldValue) _fieldInfo.SetValue(_host, value);
            // OnValidate runs even when useFieldValue is false, so the host is notified either
            // way.
            _host.OnValidate();
        }
    }
}
