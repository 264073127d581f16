// Stand-in for Managed DirectX 9's math types (Microsoft.DirectX), doing the real work as D3DX
// defines it: row vectors, so a point is transformed as v * M. It hands on to System.Numerics where
// that computes the same thing.
namespace Microsoft.DirectX
{
    using System;
    using System.Runtime.InteropServices;
    using N = System.Numerics;

    public struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        private N.Vector3 ToNumerics() { return new N.Vector3(X, Y, Z); }
        private static Vector3 From(N.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }

        public static Vector3 Normalize(Vector3 v) { return From(N.Vector3.Normalize(v.ToNumerics())); }
        public static Vector3 Add(Vector3 a, Vector3 b) { return From(a.ToNumerics() + b.ToNumerics()); }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return From(N.Vector3.Cross(a.ToNumerics(), b.ToNumerics())); }
        public static float Dot(Vector3 a, Vector3 b) { return N.Vector3.Dot(a.ToNumerics(), b.ToNumerics()); }

        /// <summary>Transforms (x, y, z, 1) by m and divides the result by its w.</summary>
        public void TransformCoordinate(Matrix m)
        {
            N.Vector4 r = N.Vector4.Transform(ToNumerics(), m.ToNumerics());
            X = r.X / r.W;
            Y = r.Y / r.W;
            Z = r.Z / r.W;
        }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;
        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }

    public struct Quaternion
    {
        public float X, Y, Z, W;
        public Quaternion(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        internal N.Quaternion ToNumerics() { return new N.Quaternion(X, Y, Z, W); }

        public static Quaternion Identity { get { return new Quaternion(0, 0, 0, 1); } }

        /// <summary>The rotation a followed by the rotation b (Hamilton's product b a).</summary>
        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            N.Quaternion q = N.Quaternion.Concatenate(a.ToNumerics(), b.ToNumerics());
            return new Quaternion(q.X, q.Y, q.Z, q.W);
        }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        internal N.Matrix4x4 ToNumerics()
        {
            return new N.Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24,
                                   M31, M32, M33, M34, M41, M42, M43, M44);
        }

        private static Matrix From(N.Matrix4x4 m)
        {
            return new Matrix {
                M11 = m.M11, M12 = m.M12, M13 = m.M13, M14 = m.M14,
                M21 = m.M21, M22 = m.M22, M23 = m.M23, M24 = m.M24,
                M31 = m.M31, M32 = m.M32, M33 = m.M33, M34 = m.M34,
                M41 = m.M41, M42 = m.M42, M43 = m.M43, M44 = m.M44 };
        }

        public static Matrix operator *(Matrix a, Matrix b) { return From(a.ToNumerics() * b.ToNumerics()); }

        public static Matrix RotationQuaternion(Quaternion q) { return From(N.Matrix4x4.CreateFromQuaternion(q.ToNumerics())); }

        /// <summary>This matrix becomes the transpose of source.</summary>
        public void Transpose(Matrix source) { this = From(N.Matrix4x4.Transpose(source.ToNumerics())); }

        public void Invert()
        {
            N.Matrix4x4 inverse;
            N.Matrix4x4.Invert(ToNumerics(), out inverse);
            this = From(inverse);
        }

        /// <summary>Left-handed view matrix looking from eye towards at.</summary>
        public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(Vector3.Add(at, new Vector3(-eye.X, -eye.Y, -eye.Z)));
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix {
                M11 = x.X, M12 = y.X, M13 = z.X,
                M21 = x.Y, M22 = y.Y, M23 = z.Y,
                M31 = x.Z, M32 = y.Z, M33 = z.Z,
                M41 = -Vector3.Dot(x, eye), M42 = -Vector3.Dot(y, eye), M43 = -Vector3.Dot(z, eye), M44 = 1 };
        }

        /// <summary>Left-handed perspective projection; depth runs from 0 at zn to 1 at zf.</summary>
        public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float zn, float zf)
        {
            float yScale = 1 / (float)Math.Tan(fieldOfViewY / 2);
            return new Matrix {
                M11 = yScale / aspectRatio, M22 = yScale,
                M33 = zf / (zf - zn), M34 = 1, M43 = -zn * zf / (zf - zn) };
        }
    }

    public static class DXHelp
    {
        public static int GetTypeSize(Type type) { return Marshal.SizeOf(type); }
    }
}
