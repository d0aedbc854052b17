/*
 * Input context for picking an ISelectableOption. It carries the IStorage to browse, which callers
 * must assign.
 */
using JetBrains.Annotations;
using BelbeVo.Storages;

namespace BelbeVo.UI
{
	public class StorageInputContext : InputContext<ISelectableOption>
	{
		public IStorage Storage = null!;

		public StorageInputContext()
		{}

		public StorageInputContext(ISelectableOption initialValue) : base(initialValue)
		{}
		public StorageInputContext(IObservableValue<ISelectableOption> value) : base(value)
		{}
	}
}
