// Stand-in for GTA IV and its .NET ScriptHook: its vectors.
using System;

namespace GTA {
    public struct Vector2 {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
        public float Length() => (float)Math.Sqrt(X * X + Y * Y);
        public static Vector2 Normalize(Vector2 v) => v.Length() == 0 ? v : new Vector2(v.X / v.Length(), v.Y / v.Length());
    }

    public struct Vector3 {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public Vector3(Vector2 v, float z) : this(v.X, v.Y, z) { }

        public static readonly Vector3 Zero = new Vector3(0, 0, 0), WorldUp = new Vector3(0, 0, 1), WorldNorth = new Vector3(0, 1, 0);

        public float Length() => (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        public static Vector3 Normalize(Vector3 v) => v.Length() == 0 ? v : v * (1 / v.Length());
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
        public static Vector3 operator -(Vector3 v) => new Vector3(-v.X, -v.Y, -v.Z);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.X * f, v.Y * f, v.Z * f);
        public override string ToString() => $"({X:0.0}, {Y:0.0}, {Z:0.0})";
    }
}
