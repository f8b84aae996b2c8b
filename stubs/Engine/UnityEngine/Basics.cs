// Stand-in for UnityEngine's small types: Transform, Vector3, Quaternion, Color, Animator,
// Canvas, Debug (to the console), Time and the inspector attributes.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum Space { World, Self }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new Vector3(0, 1, 0);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            double half = angle * Math.PI / 360;
            float s = (float)Math.Sin(half);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        /// <summary>
        /// Only rotation exists on this Transform, with no position, scale or parent.
        /// </summary>
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2}, {w:F2})";
    }

    public class Transform : Component
    {
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            rotation = relativeTo == Space.World ? turn * rotation : rotation * turn;
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c) => $"{Byte(c.r):X2}{Byte(c.g):X2}{Byte(c.b):X2}";
        private static int Byte(float v) => (int)Math.Round(Math.Max(0, Math.Min(1, v)) * 255);
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// This only prints the state name and changes no animation state, unlike Unity's Animator.
        /// </summary>
        public void Play(string stateName) => Console.WriteLine($"[{gameObject.name}] plays {stateName}");
    }

    public class Canvas : Behaviour
    {
        /// <summary>
        /// The body is empty, whereas Unity rebuilds canvas layouts here.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine($"Warning: {message}");
        public static void LogError(object message) => Console.WriteLine($"Error: {message}");
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        /// <summary>
        /// Reads a running stopwatch, so the value keeps rising within one Frame call, unlike
        /// Unity, which fixes it at the start of each frame.
        /// </summary>
        public static float unscaledTime => (float)Clock.Elapsed.TotalSeconds;
    }

    public class SerializeField : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}
