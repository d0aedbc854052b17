/*
 * A UI container with a root transform that registers UI groups, then initializes and disposes
 * them.
 */
using UnityEngine;

namespace BelbeVo.UI
{
    public interface ISolvarenUIContainer
    {
        Transform Root { get; }
        
        void RegisterUIGroup(ISolvarenUIGroup group);
        void InitializeUIGroups();
        void DisposeUIGroups();
    }
}
