using System;

namespace BelbeVo.UI.Dialogs
{
    /// <summary>
    /// A modal opened through SolvarenModalSystem. Its context is the state it was opened with, and
    /// Close hands it back to the modal system.
    /// </summary>
    public abstract class AbstractSolvarenDialog<TC> : SolvarenUIComponentV2, ISolvarenModal
    {
        private Action? _closeAction;

        /// <summary>
        /// Null until the dialog is opened.
        /// </summary>
        protected TC Context { get; private set; } = default!;

        /// <summary>
        /// Shows the dialog; OnContextChanged runs only when the state is not the current context, so
        /// resuming after a nested modal keeps the dialog's edits.
        /// </summary>
        public void Resume(object? state, Action closeAction)
        {
            _closeAction = closeAction;
            gameObject.SetActive(true);
            if (!ReferenceEquals(state, Context))
            {
                ChangeContext((TC)state!);
            }

            OnResume();
        }

        public void Pause()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// The modal system is closing the dialog from outside, without Close.
        /// </summary>
        public virtual void Interrupt() {}

        private protected virtual void ChangeContext(TC context)
        {
            Context = context;
            OnContextChanged();
        }

        protected void Close()
        {
            _closeAction?.Invoke();
        }

        protected virtual void OnContextChanged() {}

        protected virtual void OnResume() {}
    }
}
