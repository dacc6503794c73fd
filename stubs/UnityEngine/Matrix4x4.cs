// Stand-in for the Unity engine (not Unity's code): Matrix4x4, a 4x4 transform matrix (column vectors, mRC = row R, column C).
using System;

namespace UnityEngine
{
    public struct Matrix4x4
    {
        // Declared column by column, the engine's memory order.
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        public static Matrix4x4 Scale(Vector3 s) => new Matrix4x4 { m00 = s.x, m11 = s.y, m22 = s.z, m33 = 1f };

        // Translation * rotation * scale.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float x = q.x, y = q.y, z = q.z, w = q.w;
            return new Matrix4x4
            {
                m00 = (1f - 2f * (y * y + z * z)) * s.x, m01 = 2f * (x * y - z * w) * s.y, m02 = 2f * (x * z + y * w) * s.z, m03 = pos.x,
                m10 = 2f * (x * y + z * w) * s.x, m11 = (1f - 2f * (x * x + z * z)) * s.y, m12 = 2f * (y * z - x * w) * s.z, m13 = pos.y,
                m20 = 2f * (x * z - y * w) * s.x, m21 = 2f * (y * z + x * w) * s.y, m22 = (1f - 2f * (x * x + y * y)) * s.z, m23 = pos.z,
                m33 = 1f,
            };
        }

        // OpenGL-style projection: view space looks down -z, clip z runs -1..1.
        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            float f = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad * 0.5f);
            float depth = zNear - zFar;
            return new Matrix4x4
            {
                m00 = f / aspect, m11 = f,
                m22 = (zFar + zNear) / depth, m23 = 2f * zFar * zNear / depth,
                m32 = -1f,
            };
        }

        public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar) => new Matrix4x4
        {
            m00 = 2f / (right - left), m03 = -(right + left) / (right - left),
            m11 = 2f / (top - bottom), m13 = -(top + bottom) / (top - bottom),
            m22 = -2f / (zFar - zNear), m23 = -(zFar + zNear) / (zFar - zNear),
            m33 = 1f,
        };

        // The inverse, or the zero matrix when this one is singular.
        public Matrix4x4 inverse
        {
            get
            {
                double[,] a = new double[4, 8];
                float[] src = ToRows();
                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        a[r, c] = src[r * 4 + c];
                    }
                    a[r, r + 4] = 1.0;
                }
                // Gauss-Jordan elimination with partial pivoting.
                for (int c = 0; c < 4; c++)
                {
                    int p = c;
                    for (int r = c + 1; r < 4; r++)
                    {
                        if (Math.Abs(a[r, c]) > Math.Abs(a[p, c]))
                        {
                            p = r;
                        }
                    }
                    if (Math.Abs(a[p, c]) < 1e-12)
                    {
                        return new Matrix4x4();
                    }
                    for (int k = 0; k < 8; k++)
                    {
                        double t = a[c, k];
                        a[c, k] = a[p, k];
                        a[p, k] = t;
                    }
                    double inv = 1.0 / a[c, c];
                    for (int k = 0; k < 8; k++)
                    {
                        a[c, k] *= inv;
                    }
                    for (int r = 0; r < 4; r++)
                    {
                        if (r != c && a[r, c] != 0.0)
                        {
                            double f = a[r, c];
                            for (int k = 0; k < 8; k++)
                            {
                                a[r, k] -= f * a[c, k];
                            }
                        }
                    }
                }
                float[] res = new float[16];
                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        res[r * 4 + c] = (float)a[r, c + 4];
                    }
                }
                return FromRows(res);
            }
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            float[] x = a.ToRows(), y = b.ToRows(), res = new float[16];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    res[r * 4 + c] = x[r * 4] * y[c] + x[r * 4 + 1] * y[4 + c] + x[r * 4 + 2] * y[8 + c] + x[r * 4 + 3] * y[12 + c];
                }
            }
            return FromRows(res);
        }

        // Full transform of a point, divided by the resulting w.
        public Vector3 MultiplyPoint(Vector3 p)
        {
            float w = 1f / (m30 * p.x + m31 * p.y + m32 * p.z + m33);
            return MultiplyPoint3x4(p) * w;
        }

        // Affine transform of a point (bottom row ignored).
        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);

        // Transform of a direction (no translation).
        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z,
            m10 * v.x + m11 * v.y + m12 * v.z,
            m20 * v.x + m21 * v.y + m22 * v.z);

        private float[] ToRows() => new[] { m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33 };

        private static Matrix4x4 FromRows(float[] v) => new Matrix4x4
        {
            m00 = v[0], m01 = v[1], m02 = v[2], m03 = v[3],
            m10 = v[4], m11 = v[5], m12 = v[6], m13 = v[7],
            m20 = v[8], m21 = v[9], m22 = v[10], m23 = v[11],
            m30 = v[12], m31 = v[13], m32 = v[14], m33 = v[15],
        };
    }
}
