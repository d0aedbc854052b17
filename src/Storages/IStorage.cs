/*
 * A storage that lists its options, optionally refreshing them first.
 */
using System.Collections.Generic;

namespace BelbeVo.Storages
{
    public interface IStorage
    {
        IReadOnlyList<ISelectableOption> GetAllOptionsAbstract(bool refresh);
        void Refresh();
    }
}
