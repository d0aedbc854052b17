/*
 * Builds an enum selector for a host field and registers an automatic listener with the host
 * before the field is created. The field may already hold an EnumInputContext, which is used as it
 * is. It may instead hold a plain enum value, which gets wrapped in a new context whose texts come
 * from this attribute.
 */
using System;
using System.Reflection;

namespace BelbeVo.UI.Attributes
{
    public class SolvarenEnumFieldAttribute : SolvarenUIFieldAttribute
    {
        public string Header = null;
        public string Label = null;
        public bool AllowPreview = true;

        /// <summary>
        /// Builds an enum field for a field holding an EnumInputContext or a plain enum value, and
        /// registers a listener so the field is updated.
        /// </summary>
        public override void CreateUIForField(ISolvarenUIContainer container, ISolvarenUIGroup host, FieldInfo fieldInfo)
        {
            GetInputContext(host, fieldInfo, out EnumInputContext context, out ISolvarenUIListener stateListener);
            host.RegisterStateListener(stateListener);

            EnumField field = SolvarenUIComponentV2.Instantiate<EnumField>(container.Root);
            field.ManualInit(container.Root);
            field.SetContext(context);
        }

        private void GetInputContext(ISolvarenUIGroup host, FieldInfo fieldInfo, out EnumInputContext context, out ISolvarenUIListener stateListener)
        {
            // The current value of the field decides the branch. EnumInputContext is checked
            // before Enum, and null is possible only for a reference-typed field holding null.
            switch (fieldInfo.GetValue(host))
            {
                case EnumInputContext inputContext:
                    context = inputContext;
                    stateListener = new AutomaticSolvarenUIListener<Enum>(host, context, fieldInfo, false, AllowPreview);
                    break;
                // The context takes its members from the field's enum type.
                case Enum value:
                    // A new context is made on each call, and Header and Label fall back to the
                    // field name when unset. For example, a field named blendingMode with no Label
                    // shows "blendingMode".
                    context = new EnumInputContext(value)
                    {
                        Header = Header ?? fieldInfo.Name,
                        Label = Label ?? fieldInfo.Name
                    };
                    stateListener = new AutomaticSolvarenUIListener<Enum>(host, context, fieldInfo, true, AllowPreview);
                    break;
                case null:
                    throw new NullReferenceException("field value is null: " + fieldInfo.Name);
                default:
                    throw new Exception("Unsupported field type: " + fieldInfo.FieldType.Name);
            }
        }
    }
}
