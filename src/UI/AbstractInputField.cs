using BeatSaberMarkupLanguage.Attributes;
using JetBrains.Annotations;
using TMPro;

namespace BelbeVo.UI
{
    /// <summary>
    /// A field showing one input context: its label (id LabelText) and value, with an edit action
    /// (EditOnClick). The context may be set before the field is parsed; it is bound once it is.
    /// </summary>
    public abstract class AbstractInputField<TV, TC> : SolvarenUIComponentV2 where TC : InputContext<TV>
    {
        [UIComponent("LabelText"), UsedImplicitly]
        private protected TextMeshProUGUI LabelText = null!;

        protected TC Context { get; private set; } = null!;

        public void SetContext(TC context)
        {
            Unsubscribe();
            Context = context;
            Subscribe();
        }

        protected override void OnInitialize()
        {
            Subscribe();
        }

        protected override void OnDispose()
        {
            Unsubscribe();
        }

        private void Subscribe()
        {
            if (!IsParsed || Context == null)
            {
                return;
            }

            Context.PropertiesChanged += OnContextChanged;
            OnContextChanged();
            Context.AddStateListener(OnValueChanged, this);
        }

        private void Unsubscribe()
        {
            if (!IsParsed || Context == null)
            {
                return;
            }

            Context.PropertiesChanged -= OnContextChanged;
            Context.RemoveStateListener(OnValueChanged);
        }

        /// <summary>
        /// Runs when the context is set and whenever its texts change.
        /// </summary>
        protected virtual void OnContextChanged()
        {
            LabelText.text = Context.Label;
        }

        /// <summary>
        /// Changes of the context's value made by anyone but this field.
        /// </summary>
        protected virtual void OnValueChanged(TV value, ObservableValueState state) {}

        protected abstract void OnEditButtonWasClicked();

        /// <summary>
        /// Sets the context's value, or only previews it.
        /// </summary>
        protected void ApplyValue(TV value, bool preview)
        {
            if (preview)
            {
                Context.PreviewValue(value, this);
            }
            else
            {
                Context.SetValue(value, this);
            }
        }

        [UIAction("EditOnClick"), UsedImplicitly]
        private protected void EditOnClick()
        {
            OnEditButtonWasClicked();
        }
    }
}
