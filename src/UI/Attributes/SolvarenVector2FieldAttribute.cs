/*
 * Turns a Vector2 member of a UI group into a two-number field. GetInputContext reuses a
 * Vector2InputContext stored in the field, or wraps a plain Vector2 in a new context built from
 * this attribute's texts, postfix, decimals and bounds. Either way it pairs the context with a
 * listener, which CreateUIForField registers on the host before the field is built under the
 * container's root.
 */
using System.Reflection;
using UnityEngine;

namespace BelbeVo.UI.Attributes
{
    public class SolvarenVector2FieldAttribute : SolvarenUIFieldAttribute
    {
        public string Header = null;
        public string Label = null;
        public string XLabel = "X";
        public string YLabel = "Y";
        public string Postfix = string.Empty;
        public int DecimalsCount = 2;
        /// <summary>
        /// There is one scalar bound per side: MinValue 0 and MaxValue 10 become (0, 0) and (10,
        /// 10), so the two components cannot be bounded differently from here.
        /// </summary>
        public float MinValue = float.NegativeInfinity;
        public float MaxValue = float.PositiveInfinity;
        public bool AllowPreview = true;

        /// <summary>
        /// Builds a two-number field for a field holding a Vector2InputContext or a plain Vector2,
        /// and registers a listener so the field is updated. The bounds apply to both numbers.
        /// </summary>
        public override void CreateUIForField(ISolvarenUIContainer container, ISolvarenUIGroup host, FieldInfo fieldInfo)
        {
            GetInputContext(host, fieldInfo, out Vector2InputContext context, out ISolvarenUIListener stateListener);
            host.RegisterStateListener(stateListener);

            Vector2Field field = SolvarenUIComponentV2.Instantiate<Vector2Field>(container.Root);
            field.ManualInit(container.Root);
            field.SetContext(context);
        }

        private void GetInputContext(ISolvarenUIGroup host, FieldInfo fieldInfo, out Vector2InputContext context, out ISolvarenUIListener stateListener)
        {
            // Matching is on the runtime value; a boxed Vector2 is never null, so the null case is
            // reached only when a reference-typed field holds null.
            switch (fieldInfo.GetValue(host))
            {
                // An existing context keeps its own texts and bounds; the attribute's settings are
                // ignored.
                case Vector2InputContext inputContext:
                    context = inputContext;
                    stateListener = new AutomaticSolvarenUIListener<Vector2>(host, context, fieldInfo, false, AllowPreview);
                    break;
                case Vector2 value:
                    context = new Vector2InputContext()
                    {
                        Header = Header ?? fieldInfo.Name,
                        Label = Label ?? fieldInfo.Name,
                        XLabel = XLabel,
                        YLabel = YLabel,
                        Postfix = Postfix,
                        DecimalsCount = DecimalsCount,
                        MinValue = new Vector2(MinValue, MinValue),
                        MaxValue = new Vector2(MaxValue, MaxValue)
                    };
                    // The initial value is set once the context exists, naming the host as its
                    // source.
                    context.SetValue(value, host);
                    stateListener = new AutomaticSolvarenUIListener<Vector2>(host, context, fieldInfo, true, AllowPreview);
                    break;
                case null:
                    throw new System.NullReferenceException("field value is null: " + fieldInfo.Name);
                default:
                    throw new System.Exception("Unsupported field type: " + fieldInfo.FieldType.Name);
            }
        }
    }
}
