using BelbeVo.Rendering;
using System.Reflection;

namespace BelbeVo.UI.Attributes
{
    public class SolvarenCurveFieldAttribute : SolvarenUIFieldAttribute
    {
        public bool AllowPreview = true;

        /// <summary>
        /// Builds a curve field for a field holding a CurveInputContext, which keeps its own texts,
        /// and registers a listener so the host hears its changes.
        /// </summary>
        public override void CreateUIForField(ISolvarenUIContainer container, ISolvarenUIGroup host, FieldInfo fieldInfo)
        {
            switch (fieldInfo.GetValue(host))
            {
                case CurveInputContext context:
                    host.RegisterStateListener(new AutomaticSolvarenUIListener<FloatGradient>(host, context, fieldInfo, false, AllowPreview));

                    CurveField field = SolvarenUIComponentV2.Instantiate<CurveField>(container.Root);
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
