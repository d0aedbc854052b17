/*
 * A storage that can check whether an option may be removed and remove it.
 */
namespace BelbeVo.Storages
{
    public interface IMutableStorage
    {
        bool CanRemoveOption(ISelectableOption option);
        bool TryRemoveOption(ISelectableOption option, out string failReason);
    }
}
