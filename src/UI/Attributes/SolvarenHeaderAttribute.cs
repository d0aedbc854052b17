using System.Reflection;

namespace BelbeVo.UI.Attributes
{
    /// <summary>
    /// Puts a header above the UI of the attributes that follow it on the same field.
    /// </summary>
    public class SolvarenHeaderAttribute : SolvarenUIFieldAttribute
    {
        public string Text = string.Empty;

        public override void CreateUIForField(ISolvarenUIContainer container, ISolvarenUIGroup host, FieldInfo fieldInfo)
        {
            Header header = SolvarenUIComponentV2.Instantiate<Header>(container.Root);
            header.ManualInit(container.Root);
            header.SetText(Text);
        }
    }
}
