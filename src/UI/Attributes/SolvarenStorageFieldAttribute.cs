using BelbeVo.Storages;
using System.Reflection;

namespace BelbeVo.UI.Attributes
{
    public class SolvarenStorageFieldAttribute : SolvarenUIFieldAttribute
    {
        public bool AllowPreview = true;

        /// <summary>
        /// Builds a storage field for a field holding a StorageInputContext, which keeps its own
        /// texts, and registers a listener so the host hears its changes.
        /// </summary>
        public override void CreateUIForField(ISolvarenUIContainer container, ISolvarenUIGroup host, FieldInfo fieldInfo)
        {
            switch (fieldInfo.GetValue(host))
            {
                case StorageInputContext context:
                    host.RegisterStateListener(new AutomaticSolvarenUIListener<ISelectableOption>(host, context, fieldInfo, false, AllowPreview));

                    StorageField field = SolvarenUIComponentV2.Instantiate<StorageField>(container.Root);
                    field.ManualInit(container.Root);
                    field.SetContext(context);
                    break;
                case null:
                    throw new System.NullReferenceException("field value is null: " + fieldInfo.Name);
                default:
                    throw new System.Exception("Unsupported field type: " + fieldInfo.FieldType.Name);
            }
        }
    }
}
