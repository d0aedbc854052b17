using BelbeVo.Rendering;
using System.Reflection;

namespace BelbeVo.UI.Attributes
{
    public class SolvarenDriverFieldAttribute : SolvarenUIFieldAttribute
    {
        public bool AllowPreview = true;

        /// <summary>
        /// Builds a driver settings field for a field holding a DriverSettingsInputContext, which
        /// keeps its own texts, and registers a listener so the host hears its changes.
        /// </summary>
        public override void CreateUIForField(ISolvarenUIContainer container, ISolvarenUIGroup host, FieldInfo fieldInfo)
        {
            switch (fieldInfo.GetValue(host))
            {
                case DriverSettingsInputContext context:
                    host.RegisterStateListener(new AutomaticSolvarenUIListener<DriverSettings>(host, context, fieldInfo, false, AllowPreview));

                    DriverSettingsField field = SolvarenUIComponentV2.Instantiate<DriverSettingsField>(container.Root);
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
