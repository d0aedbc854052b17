using System.Reflection;

namespace BelbeVo.UI.Attributes
{
    /// <summary>
    /// Builds the UI of a group held in the field into the same container and registers the group
    /// there.
    /// </summary>
    public class SolvarenIncludeAttribute : SolvarenUIFieldAttribute
    {
        public override void CreateUIForField(ISolvarenUIContainer container, ISolvarenUIGroup host, FieldInfo fieldInfo)
        {
            SolvarenAutoUI.Populate(container, (ISolvarenUIGroup)fieldInfo.GetValue(host));
        }
    }
}
