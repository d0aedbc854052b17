/*
 * Picks storages: the generic base pairs StorageInputContext with StorageField.
 */
using BelbeVo.Storages;

namespace BelbeVo.UI.Attributes
{
    public class SolvarenStorageFieldAttribute : SolvarenContextFieldAttribute<ISelectableOption, StorageInputContext, StorageField>
    {
    }
}
