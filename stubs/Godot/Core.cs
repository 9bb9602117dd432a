// A stand-in for the Godot engine (not Godot's code): the plain values, math and helpers that src/ uses,
// with GodotSharp's names and the math that Godot gives them.
using System;
using System.Collections.ObjectModel;

namespace Godot
{
    [AttributeUsage(AttributeTargets.Delegate)]
    public sealed class SignalAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ExportAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class GlobalClassAttribute : Attribute { }

    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 Zero => new(0, 0);
        public static Vector2 One => new(1, 1);
        public static Vector2 Up => new(0, -1);

        public static Vector2 FromAngle(float angle) => new(MathF.Cos(angle), MathF.Sin(angle));
        public float Length() => MathF.Sqrt(X * X + Y * Y);
        public float LengthSquared() => X * X + Y * Y;
        public float Angle() => MathF.Atan2(Y, X);
        public float DistanceTo(Vector2 to) => (to - this).Length();

        public Vector2 Normalized()
        {
            float length = Length();
            return length == 0 ? Zero : this / length;
        }

        public Vector2 Rotated(float angle)
        {
            float sin = MathF.Sin(angle), cos = MathF.Cos(angle);
            return new Vector2(X * cos - Y * sin, X * sin + Y * cos);
        }

        public Vector2 MoveToward(Vector2 to, float delta)
        {
            Vector2 step = to - this;
            float length = step.Length();
            return length <= delta ? to : this + step / length * delta;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator -(Vector2 v) => new(-v.X, -v.Y);
        public static Vector2 operator *(Vector2 v, float s) => new(v.X * s, v.Y * s);
        public static Vector2 operator /(Vector2 v, float s) => new(v.X / s, v.Y / s);
    }

    public struct Rect2
    {
        public Vector2 Position;
        public Vector2 Size;

        public Rect2(Vector2 position, Vector2 size)
        {
            Position = position;
            Size = size;
        }

        public Vector2 End => Position + Size;
        public Vector2 GetCenter() => Position + Size / 2;
    }

    /// <summary>Columns X and Y are the basis, Origin the translation, as in Godot.</summary>
    public struct Transform2D
    {
        public Vector2 X;
        public Vector2 Y;
        public Vector2 Origin;

        public Transform2D(float rotation, Vector2 scale, Vector2 origin)
        {
            X = Vector2.FromAngle(rotation) * scale.X;
            Y = Vector2.FromAngle(rotation + MathF.PI / 2) * scale.Y;
            Origin = origin;
        }

        public static Vector2 operator *(Transform2D t, Vector2 v) => t.X * v.X + t.Y * v.Y + t.Origin;

        public static Transform2D operator *(Transform2D a, Transform2D b) => new()
        {
            X = a.X * b.X.X + a.Y * b.X.Y,
            Y = a.X * b.Y.X + a.Y * b.Y.Y,
            Origin = a * b.Origin,
        };

        public Transform2D AffineInverse()
        {
            float det = X.X * Y.Y - X.Y * Y.X;
            var inverse = new Transform2D
            {
                X = new Vector2(Y.Y, -X.Y) / det,
                Y = new Vector2(-Y.X, X.X) / det,
            };
            inverse.Origin = -(inverse.X * Origin.X + inverse.Y * Origin.Y);
            return inverse;
        }
    }

    public struct Color
    {
        public float R, G, B, A;

        public Color(float r, float g, float b, float a = 1f)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }

    public static class Colors
    {
        public static Color White => new(1, 1, 1);
    }

    public static class Mathf
    {
        public const float Pi = MathF.PI;
        public const float Tau = MathF.PI * 2;

        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Floor(float s) => MathF.Floor(s);
        public static float DegToRad(float deg) => deg * Pi / 180f;
        public static float Lerp(float from, float to, float weight) => from + (to - from) * weight;
        /// <summary>
        /// Math.Clamp throws an ArgumentException when min is greater than max, unlike Godot's
        /// Mathf.Clamp, which does not throw.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);

        public static int PosMod(int a, int b)
        {
            int c = a % b;
            return (c < 0 && b > 0) || (c > 0 && b < 0) ? c + b : c;
        }

        public static float PosMod(float a, float b)
        {
            float c = a % b;
            return (c < 0 && b > 0) || (c > 0 && b < 0) ? c + b : c;
        }
    }

    public static class GD
    {
        private static readonly Random Random = new();

        /// <summary>Scenes are not kept, so a loaded resource is a new empty one of that type.</summary>
        public static T Load<T>(string path) where T : class => Activator.CreateInstance<T>();

        public static double RandRange(double from, double to) => from + Random.NextDouble() * (to - from);

        /// <summary>Both ends are included, as in Godot.</summary>
        public static int RandRange(int from, int to) => Random.Next(from, to + 1);
    }

    /// <summary>Compared by text, as Godot's interned names are.</summary>
    public sealed class StringName : IEquatable<StringName>
    {
        private readonly string _name;

        public StringName(string name) => _name = name;

        public static implicit operator StringName(string name) => new(name);
        public static implicit operator string(StringName name) => name._name;

        public bool Equals(StringName? other) => other is not null && other._name == _name;
        public override bool Equals(object? obj) => obj is StringName other && Equals(other);
        public override int GetHashCode() => _name.GetHashCode();
        public override string ToString() => _name;
    }

    /// <summary>Holds any value passed to a signal, a deferred call or a deferred property.</summary>
    public readonly struct Variant
    {
        public readonly object? Obj;

        private Variant(object? obj) => Obj = obj;

        /// <summary>
        /// Only bool and int convert to a Variant in this stub, while GodotSharp's Variant also
        /// converts from floats, strings, vectors, objects and many other types.
        /// </summary>
        public static implicit operator Variant(bool value) => new(value);
        public static implicit operator Variant(int value) => new(value);

        /// <summary>Converts the held value to a parameter or property of the given type.</summary>
        internal object? As(Type type) =>
            Obj is null || type.IsInstanceOfType(Obj) ? Obj : Convert.ChangeType(Obj, type);
    }

    public enum Key
    {
        Space = 32,
        Key1 = 49,
        Key2,
        Key3,
        A = 65,
        D = 68,
        P = 80,
        R = 82,
        W = 87,
        Escape = 4194305,
        Enter = 4194309,
        KpEnter,
        Left = 4194319,
        Up,
        Right,
        Down,
        Kp1 = 4194439,
        Kp2,
        Kp3,
    }
}

namespace Godot.Collections
{
    /// <summary>
    /// This stub keeps a plain managed list, while Godot.Collections.Array&lt;T&gt; wraps an engine
    /// array.
    /// </summary>
    public class Array<T> : Collection<T> { }
}
