// Stand-in for UnityEngine.Matrix4x4: a column-major 4x4 matrix with the engine's field names.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public float this[int row, int column]
        {
            get => this[row + column * 4];
            set => this[row + column * 4] = value;
        }

        public float this[int index]
        {
            get => index switch
            {
                0 => m00, 1 => m10, 2 => m20, 3 => m30, 4 => m01, 5 => m11, 6 => m21, 7 => m31,
                8 => m02, 9 => m12, 10 => m22, 11 => m32, 12 => m03, 13 => m13, 14 => m23, 15 => m33,
                _ => throw new IndexOutOfRangeException()
            };
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
                    case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
                    case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
                    case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            var right = rotation * Vector3.right * scale.x;
            var up = rotation * Vector3.up * scale.y;
            var forward = rotation * Vector3.forward * scale.z;
            return new Matrix4x4
            {
                m00 = right.x, m10 = right.y, m20 = right.z,
                m01 = up.x, m11 = up.y, m21 = up.z,
                m02 = forward.x, m12 = forward.y, m22 = forward.z,
                m03 = position.x, m13 = position.y, m23 = position.z,
                m33 = 1f
            };
        }

        public Vector3 MultiplyPoint3x4(Vector3 point) => new Vector3(
            m00 * point.x + m01 * point.y + m02 * point.z + m03,
            m10 * point.x + m11 * point.y + m12 * point.z + m13,
            m20 * point.x + m21 * point.y + m22 * point.z + m23);

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            var result = new Matrix4x4();
            for (var row = 0; row < 4; row++)
            for (var column = 0; column < 4; column++)
            {
                var sum = 0f;
                for (var k = 0; k < 4; k++) sum += a[row, k] * b[k, column];
                result[row, column] = sum;
            }
            return result;
        }

        /// <summary>
        /// General inverse by Gauss-Jordan elimination; a singular matrix gives zero.
        /// </summary>
        public Matrix4x4 inverse
        {
            get
            {
                var work = this;
                var result = identity;
                for (var column = 0; column < 4; column++)
                {
                    var pivot = column;
                    for (var row = column + 1; row < 4; row++)
                        if (Mathf.Abs(work[row, column]) > Mathf.Abs(work[pivot, column])) pivot = row;
                    if (Mathf.Abs(work[pivot, column]) < 1E-12f) return new Matrix4x4();
                    for (var k = 0; k < 4; k++)
                    {
                        (work[column, k], work[pivot, k]) = (work[pivot, k], work[column, k]);
                        (result[column, k], result[pivot, k]) = (result[pivot, k], result[column, k]);
                    }
                    var divisor = work[column, column];
                    for (var k = 0; k < 4; k++)
                    {
                        work[column, k] /= divisor;
                        result[column, k] /= divisor;
                    }
                    for (var row = 0; row < 4; row++)
                    {
                        if (row == column) continue;
                        var factor = work[row, column];
                        for (var k = 0; k < 4; k++)
                        {
                            work[row, k] -= factor * work[column, k];
                            result[row, k] -= factor * result[column, k];
                        }
                    }
                }
                return result;
            }
        }
    }
}
