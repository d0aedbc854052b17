/*
 * Holds one saber's ordered list of module groups and converts it to and from a JSON array, with
 * one object per group in list order. The list instance is fixed once the object is constructed.
 */
using Newtonsoft.Json.Linq;

namespace BelbeVo;

public class HandConfig
{
    public SolvarenObservableList<ModuleGroupConfig> PresetGroups { get; }

    public HandConfig()
    {
        PresetGroups = new SolvarenObservableList<ModuleGroupConfig>();
    }

    private HandConfig(SolvarenObservableList<ModuleGroupConfig> presetGroups)
    {
        PresetGroups = presetGroups;
    }

    public JArray Serialize()
    {
        var json = new JArray();
        foreach (var presetConfig in PresetGroups.Items)
        {
            json.Add(presetConfig.Serialize());
        }

        return json;
    }

    /// <summary>
    /// Non-object entries are skipped, so [{...}, 5, null] yields one group; the private
    /// constructor then adopts the filled list.
    /// </summary>
    public static HandConfig Deserialize(JArray source)
    {
        var presetGroups = new SolvarenObservableList<ModuleGroupConfig>();
        foreach (var token in source)
        {
            if (token is JObject jObject)
                presetGroups.AddItem(ModuleGroupConfig.Deserialize(jObject));
        }

        return new HandConfig(presetGroups);
    }
}
