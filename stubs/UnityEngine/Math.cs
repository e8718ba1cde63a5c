// Stand-in for the Unity engine's math types (Unity is not rebuilt); the math hands on to
// System.Numerics.
using System;
using N = System.Numerics;

namespace UnityEngine {
    public struct Vector2 {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }
        /// <summary>
        /// Compares exactly. Unity's Vector2 equality is approximate and treats vectors within a
        /// tiny squared distance as equal.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public string ToString(string format) => "(" + x.ToString(format) + ", " + y.ToString(format) + ")";
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);

        /// <summary>
        /// Any index other than 0 or 1 reads and writes z, while Unity throws
        /// IndexOutOfRangeException for an index outside 0 to 2.
        /// </summary>
        public float this[int i] {
            get { return i == 0 ? x : i == 1 ? y : z; }
            set { if (i == 0) x = value; else if (i == 1) y = value; else z = value; }
        }

        public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
        public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => N.Vector3.Add(a, b);
        public static Vector3 operator -(Vector3 a, Vector3 b) => N.Vector3.Subtract(a, b);
        public static Vector3 operator *(Vector3 a, float f) => N.Vector3.Multiply(a, f);
        public static float Dot(Vector3 a, Vector3 b) => N.Vector3.Dot(a, b);
        public static Vector3 Cross(Vector3 a, Vector3 b) => N.Vector3.Cross(a, b);
        public static float Distance(Vector3 a, Vector3 b) => N.Vector3.Distance(a, b);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => N.Vector3.Lerp(a, b, Mathf.Clamp(t, 0, 1));
        public override string ToString() => ToString("f2");
        public string ToString(string format) => "(" + x.ToString(format) + ", " + y.ToString(format) + ", " + z.ToString(format) + ")";
    }

    public struct Quaternion {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
        public static implicit operator N.Quaternion(Quaternion q) => new N.Quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator Quaternion(N.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);

        // Rotates z degrees around z, then x around x, then y around y.
        public static Quaternion Euler(float x, float y, float z) => N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad);
        public static Quaternion operator *(Quaternion a, Quaternion b) => N.Quaternion.Multiply(a, b);
        public static Vector3 operator *(Quaternion q, Vector3 v) => N.Vector3.Transform(v, q);
        /// <summary>
        /// Compares components exactly, while Unity calls two rotations equal when their dot
        /// product lies within a small epsilon of 1.
        /// </summary>
        public static bool operator ==(Quaternion a, Quaternion b) => a.x == b.x && a.y == b.y && a.z == b.z && a.w == b.w;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public Vector3 eulerAngles => new Vector3(
            Degrees(MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1))),
            Degrees(MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
            Degrees(MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));

        static float Degrees(float radians) => (radians / Mathf.Deg2Rad % 360 + 360) % 360;
    }

    public struct Matrix4x4 {
        public N.Matrix4x4 m;

        public Matrix4x4(N.Matrix4x4 m) { this.m = m; }
        public float m00 => m.M11;
        // Unity's matrices act on column vectors, System.Numerics' on rows, so products swap.
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4(b.m * a.m);
        public static Matrix4x4 Scale(Vector3 v) => new Matrix4x4(N.Matrix4x4.CreateScale(v));
        public Vector3 MultiplyPoint(Vector3 p) => N.Vector3.Transform(p, m);
    }

    public struct Color {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1, 0, 0, 1);
        public static Color white => new Color(1, 1, 1, 1);
        public override string ToString() => "RGBA(" + r.ToString("f3") + ", " + g.ToString("f3") + ", " + b.ToString("f3") + ", " + a.ToString("f3") + ")";
    }

    public struct Rect {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        /// <summary>
        /// Writes the numbers with default formatting, so 1640 prints as 1640, while Unity's Rect
        /// prints each with two decimals, as 1640.00.
        /// </summary>
        public override string ToString() => "(x:" + x + ", y:" + y + ", width:" + width + ", height:" + height + ")";
    }

    public static class Mathf {
        public const float Deg2Rad = MathF.PI / 180;
        public static float Floor(float f) => MathF.Floor(f);
        public static float Abs(float f) => MathF.Abs(f);
        public static float Tan(float f) => MathF.Tan(f);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
        /// <summary>
        /// Gives a result in [-180, 180), so a difference of exactly 180 yields -180. Unity's
        /// DeltaAngle gives 180 there, since its range is (-180, 180].
        /// </summary>
        public static float DeltaAngle(float current, float target) => ((target - current) % 360 + 540) % 360 - 180;
    }
}
