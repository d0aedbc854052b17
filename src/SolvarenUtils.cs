using UnityEngine;
using UnityEngine.Rendering;

namespace BelbeVo
{
    public static class SolvarenUtils
    {
        private const int ThreadsPerGroup = 64;
        private const int MaxGroupsPerDimension = 65535;

        /// <summary>
        /// Destroys every child; as with any Destroy, they go at the end of the frame.
        /// </summary>
        public static void Clear(this Transform transform)
        {
            for (var i = transform.childCount - 1; i >= 0; i--)
                Object.Destroy(transform.GetChild(i).gameObject);
        }

        /// <summary>
        /// One thread per item, 64 threads per group; the kernel skips indices past the count.
        /// </summary>
        public static void DispatchComputeX64(CommandBuffer commandBuffer, ComputeShader computeShader, int kernelIndex, int threadsCount)
        {
            commandBuffer.DispatchCompute(computeShader, kernelIndex, GetGroupsCount(threadsCount), 1, 1);
        }

        /// <summary>
        /// Like DispatchComputeX64, for counts that may need more than 65535 groups: those go in rows
        /// of 65535 groups, so the kernel's item index is (group.y * 65535 + group.x) * 64 + thread.x.
        /// </summary>
        public static void DispatchComputeX64Huge(CommandBuffer commandBuffer, ComputeShader computeShader, int kernelIndex, int threadsCount)
        {
            var groupsCount = GetGroupsCount(threadsCount);
            var rowsCount = (groupsCount + MaxGroupsPerDimension - 1) / MaxGroupsPerDimension;
            var groupsPerRow = rowsCount > 1 ? MaxGroupsPerDimension : groupsCount;
            commandBuffer.DispatchCompute(computeShader, kernelIndex, groupsPerRow, rowsCount, 1);
        }

        private static int GetGroupsCount(int threadsCount) => (threadsCount + ThreadsPerGroup - 1) / ThreadsPerGroup;
    }
}
