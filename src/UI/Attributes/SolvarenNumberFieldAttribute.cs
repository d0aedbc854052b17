/*
 * Turns a float member of a UI group into an editable number field. GetInputContext either reuses
 * a NumberInputContext already stored in the field, or wraps a plain float in a new context built
 * from this attribute's settings, and pairs the context with a listener. CreateUIForField
 * registers that listener on the host, then CreateField builds the visible field under the
 * container's root. CreateField is the only step a subclass changes, so the slider variant reuses
 * the context and listener logic.
 */
using System.Reflection;
using UnityEngine;

namespace BelbeVo.UI.Attributes
{
    public class SolvarenNumberFieldAttribute : SolvarenUIFieldAttribute
    {
        /// <summary>
        /// Header and Label fall back to the field's name when left null: for a field named speed,
        /// both read speed.
        /// </summary>
        public string Header = null;
        public string Label = null;
        public string Postfix = string.Empty;
        public int DecimalsCount = 2;
        public float MinValue = float.NegativeInfinity;
        public float MaxValue = float.PositiveInfinity;
        public bool AllowPreview = true;

        /// <summary>
        /// Builds a number field for a field holding a NumberInputContext or a plain float, and
        /// registers a listener so the field is updated.
        /// </summary>
        public override void CreateUIForField(ISolvarenUIContainer container, ISolvarenUIGroup host, FieldInfo fieldInfo)
        {
            // Runs first, so a null or unsupported field throws before any listener is registered
            // or any UI is created.
            GetInputContext(host, fieldInfo, out NumberInputContext context, out ISolvarenUIListener stateListener);
            host.RegisterStateListener(stateListener);

            CreateField(container.Root, context);
        }

        /// <summary>
        /// Overridable: the slider attribute builds a SliderField from the same context here.
        /// </summary>
        protected virtual void CreateField(Transform root, NumberInputContext context)
        {
            NumberField field = SolvarenUIComponentV2.Instantiate<NumberField>(root);
            field.ManualInit(root);
            field.SetContext(context);
        }

        private void GetInputContext(ISolvarenUIGroup host, FieldInfo fieldInfo, out NumberInputContext context, out ISolvarenUIListener stateListener)
        {
            // The switch matches the field's current runtime value, not its declared type, and
            // tests the context case first.
            switch (fieldInfo.GetValue(host))
            {
                case NumberInputContext inputContext:
                    context = inputContext;
                    stateListener = new AutomaticSolvarenUIListener<float>(host, context, fieldInfo, false, AllowPreview);
                    break;
                case float value:
                    context = new NumberInputContext()
                    {
                        Header = Header ?? fieldInfo.Name,
                        Label = Label ?? fieldInfo.Name,
                        Postfix = Postfix,
                        DecimalsCount = DecimalsCount,
                        MinValue = MinValue,
                        MaxValue = MaxValue
                    };
                    // A plain float is copied into a new context, so the listener writes edits
                    // back into the field.
                    context.SetValue(value, host);
                    stateListener = new AutomaticSolvarenUIListener<float>(host, context, fieldInfo, true, AllowPreview);
                    break;
                case null:
                    throw new System.NullReferenceException("field value is null: " + fieldInfo.Name);
                default:
                    throw new System.Exception("Unsupported field type: " + fieldInfo.FieldType.Name);
            }
        }
    }
}
