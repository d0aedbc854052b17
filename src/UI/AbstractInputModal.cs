using BeatSaberMarkupLanguage.Attributes;
using BelbeVo.UI.Dialogs;
using JetBrains.Annotations;
using UnityEngine.UI;

namespace BelbeVo.UI
{
    /// <summary>
    /// A dialog that edits its context's value: edits are previewed on the context, Apply commits the
    /// previewed value and Cancel (or an interruption) returns to the value the modal was opened with.
    /// The views of its subclasses carry the Apply button (id ApplyButton, ApplyOnClick) and the
    /// Cancel button (CancelOnClick).
    /// </summary>
    public abstract class AbstractInputModal<TV, TC> : AbstractSolvarenDialog<TC> where TC : InputContext<TV>
    {
        [UIComponent("ApplyButton"), UsedImplicitly]
        protected Selectable ApplyButton = null!;

        private TV _originalValue = default!;

        protected virtual void Awake() {}

        protected override void OnDispose()
        {
            base.OnDispose();
            Context?.RemoveStateListener(OnValueChanged);
        }

        private protected override void ChangeContext(TC context)
        {
            Context?.RemoveStateListener(OnValueChanged);
            base.ChangeContext(context);
            _originalValue = Context.Value;
            Context.AddStateListener(OnValueChanged, this);
        }

        /// <summary>
        /// Changes of the context's value made by anyone but this modal.
        /// </summary>
        protected virtual void OnValueChanged(TV value, ObservableValueState state) {}

        /// <summary>
        /// With overrideOriginalValue the modal also hears the change itself, so its fields show it;
        /// Cancel still returns to the value the modal was opened with.
        /// </summary>
        protected void PreviewValue(TV value, bool overrideOriginalValue = false)
        {
            Context.PreviewValue(value, this);
            if (overrideOriginalValue) OnValueChanged(value, ObservableValueState.Preview);
        }

        public override void Interrupt()
        {
            Context.SetValue(_originalValue, this);
        }

        [UIAction("ApplyOnClick"), UsedImplicitly]
        private protected void ApplyOnClick()
        {
            Context.SetValue(Context.Value, this);
            Close();
        }

        [UIAction("CancelOnClick"), UsedImplicitly]
        private protected void CancelOnClick()
        {
            Context.SetValue(_originalValue, this);
            Close();
        }
    }
}
