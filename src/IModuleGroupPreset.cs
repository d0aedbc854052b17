/*
 * A preset made of a read-only list of module configs and a local transform.
 */
using System.Collections.Generic;

namespace BelbeVo
{
    public interface IModuleGroupPreset
    {
        IReadOnlyList<IModuleConfig> Modules { get; }
        LocalTransformConfig LocalTransform { get; }
    }
}
