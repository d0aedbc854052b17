using Newtonsoft.Json.Linq;

namespace BelbeVo
{
    public interface IModuleConfig
    {
        string ModuleId { get; }
        /// <summary>
        /// DeserializeConfigInternal receives a version alongside the JSON object.
        /// </summary>
        int Version { get; }

        /// <summary>
        /// Do NOT modify this.
        /// Any modification should be done only in module config controller.
        /// </summary>
        string DisplayName { get; set; }
    }
}
