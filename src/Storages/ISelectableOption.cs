/*
 * An option that can be selected, with an id and a display name.
 */
namespace BelbeVo.Storages
{
    public interface ISelectableOption
    {
        string Id { get; }
        string DisplayName { get; }
    }
}
