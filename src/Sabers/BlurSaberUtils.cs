/*
 * Finds the point that lies closest, in the least-squares sense, to a set of lines given by
 * positions and directions. It then reports how far along each line that point projects from the
 * line's position. GetClosestPoint builds a 3x3 normal-equation system, and Solve reduces it by
 * Gaussian elimination with partial pivoting.
 */
using UnityEngine;

namespace BelbeVo.Sabers
{
    internal static class BlurSaberUtils
    {
        public static void CalculateZOffsets(Vector3[] positions, Vector3[] directions, float[] zOffsets)
        {
            var closestPoint = GetClosestPoint(positions, directions);
            for (int i = 0; i < zOffsets.Length; i++)
            {
                // Reads positions and directions at the same index, so both arrays must be at
                // least as long as zOffsets.
                zOffsets[i] = GetZOffset(positions[i], directions[i], closestPoint);
            }
        }

        private static float GetZOffset(Vector3 position, Vector3 direction, Vector3 point)
        {
            // A signed distance along the direction; it is in world units only when direction has
            // unit length.
            return Vector3.Dot(point - position, direction);
        }

        public static Vector3 GetClosestPoint(Vector3[] positions, Vector3[] directions)
        {
            var matrix = new[]
            {
                Vector3.zero,
                Vector3.zero,
                Vector3.zero
            };
            var v = Vector3.zero;
            for (int i = 0; i < positions.Length; i++)
            {
                // For a unit direction d and point p, each line adds (d dᵀ − I) to the matrix and
                // d(d·p) − p to v. Solving the sum gives the point minimizing squared distances to
                // all lines.
                float sum = Vector3.Dot(directions[i], positions[i]);
                for (int j = 0; j < 3; j++)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        // Vector3 is a struct, but an array element is a variable, so this indexer
                        // write changes the stored row in place.
                        matrix[j][k] += directions[i][j] * directions[i][k];
                    }

                    matrix[j][j] -= 1f;
                    v[j] += directions[i][j] * sum - positions[i][j];
                }
            }

            return Solve(ref matrix, ref v);
        }

        private static Vector3 Solve(ref Vector3[] m, ref Vector3 b)
        {
            var size = m.Length;
            // Forward elimination
            for (var i = 0; i < size; i++)
            {
                var maxRow = i;
                var maxValue = Mathf.Abs(m[i][i]);

                for (var j = i + 1; j < size; j++)
                {
                    var value = Mathf.Abs(m[j][i]);
                    if (value > maxValue)
                    {
                        maxRow = j;
                        maxValue = value;
                    }
                }

                // The row with the largest magnitude in column i becomes the pivot, which keeps
                // the division below away from small divisors.
                SwapRows(ref m, ref b, i, maxRow);

                for (var j = i + 1; j < size; j++)
                {
                    var factor = m[j][i] / m[i][i];

                    for (var k = i + 1; k < size; k++)
                    {
                        m[j][k] -= factor * m[i][k];
                    }

                    m[j][i] = 0;

                    b[j] -= factor * b[i];
                }
            }

            // Back substitution
            var target = Vector3.zero;
            for (var i = size - 1; i >= 0; --i)
            {
                var value = b[i];

                for (var j = size - 1; j > i; --j)
                {
                    value -= target[j] * m[i][j];
                }

                // Solved from the last row upward, using components already stored in target.
                target[i] = value / m[i][i];
            }

            return target;
        }

        private static void SwapRows(ref Vector3[] m, ref Vector3 v, int r1, int r2)
        {
            if (r1 == r2)
                return;
            for (int i = 0; i < m.Length; i++)
            {
                float tmp = m[r1][i];
                m[r1][i] = m[r2][i];
                m[r2][i] = tmp;
            }

            float tmp0 = v[r1];
            v[r1] = v[r2];
            v[r2] = tmp0;
        }
    }
}
