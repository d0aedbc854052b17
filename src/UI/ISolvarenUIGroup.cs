/*
 * A UI group that registers listeners, is initialized and disposed, validates, and receives
 * values.
 */
namespace BelbeVo.UI
{
    public interface ISolvarenUIGroup
    {
        void RegisterStateListener(ISolvarenUIListener stateListener);
        void InitializeUIGroup();
        void DisposeUIGroup();
        void OnValidate();
        void ReceiveValues();
    }
}
