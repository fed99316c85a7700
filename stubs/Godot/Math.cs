// Stand-in for the Godot engine's C# API (GodotSharp): math and colour value types.
using System;
using System.Globalization;

namespace Godot
{
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero => new(0, 0);
        public static Vector2 One => new(1, 1);
        public static Vector2 Up => new(0, -1);
        public static Vector2 Down => new(0, 1);

        public readonly float Length() => MathF.Sqrt(X * X + Y * Y);
        public readonly float Angle() => MathF.Atan2(Y, X);
        public readonly float DistanceTo(Vector2 to) => (to - this).Length();
        public readonly Vector2 DirectionTo(Vector2 to) => (to - this).Normalized();
        public readonly Vector2 Lerp(Vector2 to, float weight) => new(X + (to.X - X) * weight, Y + (to.Y - Y) * weight);

        public readonly Vector2 Normalized()
        {
            float length = Length();
            return length == 0 ? Zero : new Vector2(X / length, Y / length);
        }

        public static Vector2 operator +(Vector2 left, Vector2 right) => new(left.X + right.X, left.Y + right.Y);
        public static Vector2 operator -(Vector2 left, Vector2 right) => new(left.X - right.X, left.Y - right.Y);
        public static Vector2 operator *(Vector2 left, Vector2 right) => new(left.X * right.X, left.Y * right.Y);
        public static Vector2 operator *(Vector2 vec, float scale) => new(vec.X * scale, vec.Y * scale);
        public static bool operator ==(Vector2 left, Vector2 right) => left.Equals(right);
        public static bool operator !=(Vector2 left, Vector2 right) => !left.Equals(right);

        public readonly bool Equals(Vector2 other) => X == other.X && Y == other.Y;
        public override readonly bool Equals(object obj) => obj is Vector2 v && Equals(v);
        public override readonly int GetHashCode() => HashCode.Combine(X, Y);
        public override readonly string ToString() => $"({X.ToString(CultureInfo.InvariantCulture)}, {Y.ToString(CultureInfo.InvariantCulture)})";
    }

    public struct Vector2I : IEquatable<Vector2I>
    {
        public int X;
        public int Y;

        public Vector2I(int x, int y) { X = x; Y = y; }

        public readonly bool Equals(Vector2I other) => X == other.X && Y == other.Y;
        public override readonly bool Equals(object obj) => obj is Vector2I v && Equals(v);
        public override readonly int GetHashCode() => HashCode.Combine(X, Y);
        public override readonly string ToString() => $"({X}, {Y})";
    }

    public struct Color : IEquatable<Color>
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public Color(float r, float g, float b, float a = 1) { R = r; G = g; B = b; A = a; }

        /// <summary>An HTML colour code: "#rgb", "rgb", "rrggbb" or "rrggbbaa", with or without '#'.</summary>
        public Color(string code)
        {
            string hex = code.TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            // A colour name such as "red" throws here (or fails in int.Parse on non-hex letters),
            // while Godot's Color(string) falls back to a named colour when the text is not a
            // valid HTML code.
            if (hex.Length != 6 && hex.Length != 8)
                throw new ArgumentException($"Invalid color code: {code}");
            float Part(int i) => int.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber) / 255f;
            R = Part(0);
            G = Part(1);
            B = Part(2);
            A = hex.Length == 8 ? Part(3) : 1;
        }

        public static Color operator *(Color color, float scale) => new(color.R * scale, color.G * scale, color.B * scale, color.A * scale);
        public static bool operator ==(Color left, Color right) => left.Equals(right);
        public static bool operator !=(Color left, Color right) => !left.Equals(right);

        public readonly bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
        public override readonly bool Equals(object obj) => obj is Color c && Equals(c);
        public override readonly int GetHashCode() => HashCode.Combine(R, G, B, A);
        public override readonly string ToString() => $"({R}, {G}, {B}, {A})";
    }

    public static class Colors
    {
        public static Color White => new(1, 1, 1);
    }

    public static class Mathf
    {
        public const float Pi = MathF.PI;
        public static float Exp(float s) => MathF.Exp(s);
        public static float Min(float a, float b) => MathF.Min(a, b);
        public static float Pow(float x, float y) => MathF.Pow(x, y);
    }

    public class RandomNumberGenerator : RefCounted
    {
        private Random random = new();
        private ulong seed;

        public ulong Seed
        {
            get => seed;
            // The 64-bit seed is folded into an int to seed System.Random, whereas Godot drives a
            // PCG32 generator, so a given seed does not reproduce Godot's number sequence.
            set { seed = value; random = new Random((int)(value ^ (value >> 32))); }
        }

        public void Randomize() => Seed = (ulong)Random.Shared.NextInt64();
    }
}
