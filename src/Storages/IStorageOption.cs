/*
 * A selectable option that can try to load a value of type T.
 */
namespace BelbeVo.Storages
{
    public interface IStorageOption<T> : ISelectableOption
    {
        bool TryLoad(out T result, out string failReason);
    }
}
