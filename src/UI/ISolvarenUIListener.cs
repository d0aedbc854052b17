namespace BelbeVo.UI
{
    /// <summary>
    /// ISolvarenUIGroup.RegisterStateListener accepts listeners of this type.
    /// </summary>
    public interface ISolvarenUIListener
    {
        void ReceiveValue();
        void InitializeUIListener();
        void DisposeUIListener();
    }
}
