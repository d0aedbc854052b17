/*
 * Button field that shows the selected option's display name, or "none", and opens a
 * StorageBrowser on the same context.
 */
using JetBrains.Annotations;
using BelbeVo.Storages;

namespace BelbeVo.UI
{
	public class StorageField : AbstractButtonField<ISelectableOption, StorageInputContext>
	{
		#region Callbacks
		protected override void OnEditButtonWasClicked()
		{
			SolvarenModalSystem.OpenModal<StorageBrowser>(RootNode, Context);
		}
		#endregion

		protected override string FormatValue(ISelectableOption? value) => value?.DisplayName ?? "none";
	}
}
