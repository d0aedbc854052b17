/*
 * Turns a string member of a UI group into a text field. GetInputContext reuses a
 * StringInputContext stored in the field, or wraps a plain string in a new one titled from this
 * attribute, and pairs the context with a listener. CreateUIForField registers that listener
 * before building the field under the container's root.
 */
using System.Reflection;

namespace BelbeVo.UI.Attributes
{
    public class SolvarenStringFieldAttribute : SolvarenUIFieldAttribute
    {
        public string Header = null;
        public string Label = null;
        public bool AllowPreview = true;

        /// <summary>
        /// Builds a text field for a field holding a StringInputContext or a plain string, and
        /// registers a listener so the field is updated.
        /// </summary>
        public override void CreateUIForField(ISolvarenUIContainer container, ISolvarenUIGroup host, FieldInfo fieldInfo)
        {
            GetInputContext(host, fieldInfo, out StringInputContext context, out ISolvarenUIListener stateListener);
            host.RegisterStateListener(stateListener);

            StringField field = SolvarenUIComponentV2.Instantiate<StringField>(container.Root);
            field.ManualInit(container.Root);
            field.SetContext(context);
        }

        private void GetInputContext(ISolvarenUIGroup host, FieldInfo fieldInfo, out StringInputContext context, out ISolvarenUIListener stateListener)
        {
            // A null string field lands in the null case and throws, so a string member needs a
            // value, even an empty one, before the UI is built.
            switch (fieldInfo.GetValue(host))
            {
                case StringInputContext inputContext:
                    context = inputContext;
                    stateListener = new AutomaticSolvarenUIListener<string>(host, context, fieldInfo, false, AllowPreview);
                    break;
                case string value:
                    // Unlike the number attribute, the plain value goes in through the constructor
                    // rather than through SetValue.
                    context = new StringInputContext(value)
                    {
                        Header = Header ?? fieldInfo.Name,
                        Label = Label ?? fieldInfo.Name
                    };
                    stateListener = new AutomaticSolvarenUIListener<string>(host, context, fieldInfo, true, AllowPreview);
                    break;
                case null:
                    throw new System.NullReferenceException("field value is null: " + fieldInfo.Name);
                default:
                    throw new System.Exception("Unsupported field type: " + fieldInfo.FieldType.Name);
            }
        }
    }
}
