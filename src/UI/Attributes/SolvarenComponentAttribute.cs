using System.Reflection;

namespace BelbeVo.UI.Attributes
{
    /// <summary>
    /// Creates a component of the field's type in the container and stores it in the field, so the
    /// host can hand it what it edits.
    /// </summary>
    public class SolvarenComponentAttribute : SolvarenUIFieldAttribute
    {
        public override void CreateUIForField(ISolvarenUIContainer container, ISolvarenUIGroup host, FieldInfo fieldInfo)
        {
            var component = (SolvarenUIComponentV2)typeof(SolvarenUIComponentV2)
                .GetMethod(nameof(SolvarenUIComponentV2.Instantiate))!
                .MakeGenericMethod(fieldInfo.FieldType)
                .Invoke(null, new object[] { container.Root, false });
            component.ManualInit(container.Root);
            fieldInfo.SetValue(host, component);
        }
    }
}
