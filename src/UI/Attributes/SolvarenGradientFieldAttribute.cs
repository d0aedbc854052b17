using BelbeVo.Rendering;
using System.Reflection;

namespace BelbeVo.UI.Attributes
{
    public class SolvarenGradientFieldAttribute : SolvarenUIFieldAttribute
    {
        public bool AllowPreview = true;

        /// <summary>
        /// Builds a gradient field for a field holding a GradientInputContext, which keeps its own
        /// texts, and registers a listener so the host hears its changes.
        /// </summary>
        public override void CreateUIForField(ISolvarenUIContainer container, ISolvarenUIGroup host, FieldInfo fieldInfo)
        {
            switch (fieldInfo.GetValue(host))
            {
                case GradientInputContext context:
                    host.RegisterStateListener(new AutomaticSolvarenUIListener<ColorGradient>(host, context, fieldInfo, false, AllowPreview));

                    GradientField field = SolvarenUIComponentV2.Instantiate<GradientField>(container.Root);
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
