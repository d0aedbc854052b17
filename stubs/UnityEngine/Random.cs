// Stand-in for UnityEngine.Random: a plain seeded generator.
namespace UnityEngine
{
    public static class Random
    {
        private static readonly System.Random Generator = new System.Random(0);

        /// <summary>
        /// Both bounds are inclusive, as in the engine.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            lock (Generator)
            {
                return minInclusive + (float)Generator.NextDouble() * (maxInclusive - minInclusive);
            }
        }
    }
}
