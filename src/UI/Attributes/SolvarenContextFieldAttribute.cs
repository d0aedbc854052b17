using System.Reflection;

namespace BelbeVo.UI.Attributes
{
    /// <summary>
    /// Builds a TField for a field holding a TC, which keeps its own texts, and registers a listener
    /// so the host hears its changes.
    /// </summary>
    public abstract class SolvarenContextFieldAttribute<TV, TC, TField> : SolvarenUIFieldAttribute
        where TC : InputContext<TV>
        where TField : AbstractInputField<TV, TC>
    {
        public bool AllowPreview = true;

        public override void CreateUIForField(ISolvarenUIContainer container, ISolvarenUIGroup host, FieldInfo fieldInfo)
        {
            switch (fieldInfo.GetValue(host))
            {
                case TC context:
                    host.RegisterStateListener(new AutomaticSolvarenUIListener<TV>(host, context, fieldInfo, false, AllowPreview));

                    TField field = SolvarenUIComponentV2.Instantiate<TField>(container.Root);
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
