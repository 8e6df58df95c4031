// Stand-in for Managed DirectX (Microsoft.DirectX), whose renderer is not available here.
// Math types that compute for real with the usual Direct3D conventions (row vectors, v' = v * M):
// Vector2, Vector3, Vector4, Matrix, Plane; plus GraphicsStream (a memory stream).
// Devices in the other files of this stand-in draw nothing.
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.DirectX.Direct3D;

namespace Microsoft.DirectX
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public float Length() { return (float)Math.Sqrt(LengthSq()); }
        public float LengthSq() { return X * X + Y * Y; }

        // (x, y, 0, 1) * m, divided by the resulting w.
        public void TransformCoordinate(Matrix m)
        {
            Vector3 v = Vector3.TransformCoordinate(new Vector3(X, Y, 0), m);
            X = v.X;
            Y = v.Y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
    }

    [Serializable]
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Empty { get { return new Vector3(); } }

        public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }

        public void Normalize() { this = Normalize(this); }
        public void Scale(float s) { this = Scale(this, s); }
        public void Multiply(float s) { this = Scale(this, s); }
        public void Add(Vector3 v) { this = this + v; }
        public void Subtract(Vector3 v) { this = this - v; }
        public void TransformCoordinate(Matrix m) { this = TransformCoordinate(this, m); }
        public void Project(Viewport viewport, Matrix projection, Matrix view, Matrix world) { this = Project(this, viewport, projection, view, world); }
        public void Unproject(Viewport viewport, Matrix projection, Matrix view, Matrix world) { this = Unproject(this, viewport, projection, view, world); }

        public static Vector3 Add(Vector3 a, Vector3 b) { return a + b; }
        public static Vector3 Subtract(Vector3 a, Vector3 b) { return a - b; }
        public static Vector3 Scale(Vector3 v, float s) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }
        public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        public static Vector3 Normalize(Vector3 v)
        {
            float len = v.Length();
            return len > 0 ? Scale(v, 1 / len) : new Vector3();
        }

        // (x, y, z, 1) * m, divided by the resulting w.
        public static Vector3 TransformCoordinate(Vector3 v, Matrix m)
        {
            float x = v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41;
            float y = v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42;
            float z = v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43;
            float w = v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44;
            return new Vector3(x / w, y / w, z / w);
        }

        public static Vector3[] TransformCoordinate(Vector3[] vs, Matrix m)
        {
            var result = new Vector3[vs.Length];
            for (int i = 0; i < vs.Length; i++)
            {
                result[i] = TransformCoordinate(vs[i], m);
            }
            return result;
        }

        // Object space to screen space: world * view * projection, then the viewport mapping.
        public static Vector3 Project(Vector3 v, Viewport viewport, Matrix projection, Matrix view, Matrix world)
        {
            Vector3 c = TransformCoordinate(v, world * view * projection);
            return new Vector3(
                viewport.X + (1 + c.X) * viewport.Width / 2,
                viewport.Y + (1 - c.Y) * viewport.Height / 2,
                viewport.MinZ + c.Z * (viewport.MaxZ - viewport.MinZ));
        }

        // Screen space back to object space, the inverse of Project.
        public static Vector3 Unproject(Vector3 v, Viewport viewport, Matrix projection, Matrix view, Matrix world)
        {
            var c = new Vector3(
                (v.X - viewport.X) * 2 / viewport.Width - 1,
                1 - (v.Y - viewport.Y) * 2 / viewport.Height,
                (v.Z - viewport.MinZ) / (viewport.MaxZ - viewport.MinZ));
            return TransformCoordinate(c, Matrix.Invert(world * view * projection));
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.X, -a.Y, -a.Z); }
        public static Vector3 operator *(Vector3 a, float s) { return Scale(a, s); }
        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Vector3 v && v == this; }
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() << 1) ^ (Z.GetHashCode() << 2); }
    }

    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity
        {
            get { return new Matrix { M11 = 1, M22 = 1, M33 = 1, M44 = 1 }; }
        }

        public static Matrix Translation(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M41 = x; m.M42 = y; m.M43 = z;
            return m;
        }

        public static Matrix Translation(Vector3 v) { return Translation(v.X, v.Y, v.Z); }

        public static Matrix Scaling(float x, float y, float z)
        {
            return new Matrix { M11 = x, M22 = y, M33 = z, M44 = 1 };
        }

        public static Matrix Scaling(Vector3 v) { return Scaling(v.X, v.Y, v.Z); }

        public static Matrix RotationX(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            Matrix m = Identity;
            m.M22 = c; m.M23 = s; m.M32 = -s; m.M33 = c;
            return m;
        }

        public static Matrix RotationY(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            Matrix m = Identity;
            m.M11 = c; m.M13 = -s; m.M31 = s; m.M33 = c;
            return m;
        }

        public static Matrix RotationZ(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            Matrix m = Identity;
            m.M11 = c; m.M12 = s; m.M21 = -s; m.M22 = c;
            return m;
        }

        // Right-handed view matrix: the camera looks along -z.
        public static Matrix LookAtRH(Vector3 eye, Vector3 at, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(eye - at);
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix
            {
                M11 = x.X, M12 = y.X, M13 = z.X,
                M21 = x.Y, M22 = y.Y, M23 = z.Y,
                M31 = x.Z, M32 = y.Z, M33 = z.Z,
                M41 = -Vector3.Dot(x, eye), M42 = -Vector3.Dot(y, eye), M43 = -Vector3.Dot(z, eye), M44 = 1
            };
        }

        // Right-handed perspective projection, depth mapped to 0..1.
        public static Matrix PerspectiveFovRH(float fieldOfViewY, float aspectRatio, float znear, float zfar)
        {
            float yScale = (float)(1 / Math.Tan(fieldOfViewY / 2));
            return new Matrix
            {
                M11 = yScale / aspectRatio,
                M22 = yScale,
                M33 = zfar / (znear - zfar), M34 = -1,
                M43 = znear * zfar / (znear - zfar)
            };
        }

        /// <summary>
        /// Multiply is internal here, and so is the static Invert below. Managed DirectX exposes
        /// both Matrix.Multiply and Matrix.Invert as public static methods.
        /// </summary>
        internal static Matrix Multiply(Matrix a, Matrix b)
        {
            return new Matrix
            {
                M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41,
                M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42,
                M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43,
                M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44,
                M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41,
                M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42,
                M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43,
                M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44,
                M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41,
                M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42,
                M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43,
                M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44,
                M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41,
                M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42,
                M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43,
                M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44
            };
        }

        public static Matrix operator *(Matrix a, Matrix b) { return Multiply(a, b); }

        public void Invert() { this = Invert(this); }
        public void RotateY(float angle) { this = RotationY(angle); }
        public void RotateZ(float angle) { this = RotationZ(angle); }

        // Gauss-Jordan elimination with partial pivoting; a singular matrix throws.
        internal static Matrix Invert(Matrix m)
        {
            double[,] a = ToArray(m);
            double[,] inv = ToArray(Identity);
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                {
                    if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col])) { pivot = r; }
                }
                if (a[pivot, col] == 0) { throw new InvalidOperationException("Matrix is singular."); }
                for (int c = 0; c < 4; c++)
                {
                    double t = a[col, c]; a[col, c] = a[pivot, c]; a[pivot, c] = t;
                    t = inv[col, c]; inv[col, c] = inv[pivot, c]; inv[pivot, c] = t;
                }
                double d = a[col, col];
                for (int c = 0; c < 4; c++) { a[col, c] /= d; inv[col, c] /= d; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == col) { continue; }
                    double f = a[r, col];
                    for (int c = 0; c < 4; c++) { a[r, c] -= f * a[col, c]; inv[r, c] -= f * inv[col, c]; }
                }
            }
            return FromArray(inv);
        }

        private static double[,] ToArray(Matrix m)
        {
            return new double[,]
            {
                { m.M11, m.M12, m.M13, m.M14 }, { m.M21, m.M22, m.M23, m.M24 },
                { m.M31, m.M32, m.M33, m.M34 }, { m.M41, m.M42, m.M43, m.M44 }
            };
        }

        private static Matrix FromArray(double[,] a)
        {
            return new Matrix
            {
                M11 = (float)a[0, 0], M12 = (float)a[0, 1], M13 = (float)a[0, 2], M14 = (float)a[0, 3],
                M21 = (float)a[1, 0], M22 = (float)a[1, 1], M23 = (float)a[1, 2], M24 = (float)a[1, 3],
                M31 = (float)a[2, 0], M32 = (float)a[2, 1], M33 = (float)a[2, 2], M34 = (float)a[2, 3],
                M41 = (float)a[3, 0], M42 = (float)a[3, 1], M43 = (float)a[3, 2], M44 = (float)a[3, 3]
            };
        }
    }

    // The plane a*x + b*y + c*z + d = 0.
    public struct Plane
    {
        public float A;
        public float B;
        public float C;
        public float D;

        private Plane(float a, float b, float c, float d) { A = a; B = b; C = c; D = d; }

        public static Plane Empty { get { return new Plane(); } }

        public static Plane FromPointNormal(Vector3 point, Vector3 normal)
        {
            return new Plane(normal.X, normal.Y, normal.Z, -Vector3.Dot(point, normal));
        }

        // The point where the line through v1 and v2 meets the plane; Empty for a parallel line.
        public static Vector3 IntersectLine(Plane p, Vector3 v1, Vector3 v2)
        {
            var n = new Vector3(p.A, p.B, p.C);
            Vector3 dir = v2 - v1;
            float denom = Vector3.Dot(n, dir);
            if (denom == 0) { return Vector3.Empty; }
            return v1 + dir * (-(Vector3.Dot(n, v1) + p.D) / denom);
        }
    }

    // Data handed out by the loaders (e.g. an encoded image).
    public class GraphicsStream : MemoryStream
    {
        /// <summary>
        /// The stream lives in managed memory. Managed DirectX's GraphicsStream wraps native memory
        /// handed out by the library.
        /// </summary>
        internal GraphicsStream() { }
        internal GraphicsStream(byte[] data) : base(data, false) { }

        // Reads one value of the given struct type at the current position.
        public object Read(Type returnType)
        {
            var buffer = new byte[Marshal.SizeOf(returnType)];
            Read(buffer, 0, buffer.Length);
            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try { return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), returnType); }
            finally { handle.Free(); }
        }
    }
}
