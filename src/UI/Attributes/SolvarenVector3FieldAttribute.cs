/*
 * Turns a Vector3 member of a UI group into a three-number field. GetInputContext reuses a
 * Vector3InputContext stored in the field or wraps a plain Vector3 in a new one. CreateUIForField
 * then registers the paired listener on the host before building the field under the container's
 * root.
 */
using System.Reflection;
using UnityEngine;

namespace BelbeVo.UI.Attributes
{
    public class SolvarenVector3FieldAttribute : SolvarenUIFieldAttribute
    {
        /// <summary>
        /// Only the texts are configurable here; a wrapped Vector3 gets no postfix, decimal count
        /// or bounds from this attribute, so those stay at the new context's defaults.
        /// </summary>
        public string Header = null;
        public string Label = null;
        public bool AllowPreview = true;

        /// <summary>
        /// Builds a three-number field for a field holding a Vector3InputContext or a plain
        /// Vector3, and registers a listener so the field is updated.
        /// </summary>
        public override void CreateUIForField(ISolvarenUIContainer container, ISolvarenUIGroup host, FieldInfo fieldInfo)
        {
            GetInputContext(host, fieldInfo, out Vector3InputContext context, out ISolvarenUIListener stateListener);
            host.RegisterStateListener(stateListener);

            Vector3Field field = SolvarenUIComponentV2.Instantiate<Vector3Field>(container.Root);
            field.ManualInit(container.Root);
            field.SetContext(context);
        }

        private void GetInputContext(ISolvarenUIGroup host, FieldInfo fieldInfo, out Vector3InputContext context, out ISolvarenUIListener stateListener)
        {
            switch (fieldInfo.GetValue(host))
            {
                // An existing context keeps its own texts; the attribute's settings are ignored.
                case Vector3InputContext inputContext:
                    context = inputContext;
                    stateListener = new AutomaticSolvarenUIListener<Vector3>(host, context, fieldInfo, false, AllowPreview);
                    break;
                case Vector3 value:
                    // With Header and Label unset, a field named offset gets offset for both.
                    context = new Vector3InputContext()
                    {
                        Header = Header ?? fieldInfo.Name,
                        Label = Label ?? fieldInfo.Name
                    };
                    context.SetValue(value, host);
                    stateListener = new AutomaticSolvarenUIListener<Vector3>(host, context, fieldInfo, true, AllowPreview);
                    break;
                case null:
                    throw new System.NullReferenceException("field value is null: " + fieldInfo.Name);
                default:
                    // Any other runtime value, such as a Vector2 stored in an object field, throws
                    // with the field's declared type name.
                    throw new System.Exception("Unsupported field type: " + fieldInfo.FieldType.Name);
            }
        }
    }
}
