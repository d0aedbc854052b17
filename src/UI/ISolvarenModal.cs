/*
 * A modal that can be resumed with optional state and a close callback, paused, or interrupted.
 */
using System;

namespace BelbeVo.UI
{
    public interface ISolvarenModal
    {
        void Resume(object? state, Action closeAction);
        void Pause();
        void Interrupt();
    }
}
