using System;

namespace Habrador_Computational_Geometry
{
    /// <summary>
    /// A 2D point of the geometry library, kept apart from Unity's Vector2. Two points are equal
    /// when both coordinates are equal.
    /// </summary>
    public struct MyVector2 : IEquatable<MyVector2>
    {
        public float x;
        public float y;

        public MyVector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static MyVector2 operator +(MyVector2 a, MyVector2 b) => new MyVector2(a.x + b.x, a.y + b.y);
        public static MyVector2 operator -(MyVector2 a, MyVector2 b) => new MyVector2(a.x - b.x, a.y - b.y);
        public static MyVector2 operator *(MyVector2 a, float s) => new MyVector2(a.x * s, a.y * s);
        public static MyVector2 operator /(MyVector2 a, float s) => new MyVector2(a.x / s, a.y / s);

        public static float Distance(MyVector2 a, MyVector2 b)
        {
            float dx = a.x - b.x;
            float dy = a.y - b.y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        public bool Equals(MyVector2 other) => x == other.x && y == other.y;
        public override bool Equals(object obj) => obj is MyVector2 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y);
        public override string ToString() => $"({x}, {y})";
    }
}
