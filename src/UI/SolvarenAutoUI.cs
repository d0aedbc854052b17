/*
 * Reflects over the host's public and non-public instance fields, lets each
 * SolvarenUIFieldAttribute on a field build UI in the container for that field, then registers the
 * host as a group with the container so its listeners can be initialized.
 */
using System.Reflection;

namespace BelbeVo.UI
{
    static class SolvarenAutoUI
    {
        public static void Populate(ISolvarenUIContainer container, ISolvarenUIGroup host)
        {
            var fields = host.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (FieldInfo field in fields)
            {
                var attributes = field.GetCustomAttributes<SolvarenUIFieldAttribute>();
                // A field may carry several attributes, each producing its own UI.
                foreach (SolvarenUIFieldAttribute attribute in attributes)
                {
                    attribute.CreateUIForField(container, host, field);
                }
            }
            container.RegisterUIGroup(host);
        }
    }
}
