// Stand-in for Unity's math types (Vector2, Vector3, Quaternion, Mathf, Ray): a plain stand-in, with the
// arithmetic that the plug-in and the host use. A Quaternion holds its euler angles (pitch, yaw, roll).
using System.Globalization;

namespace UnityEngine;

public struct Vector2(float x, float y)
{
    public float x = x;
    public float y = y;

    public static Vector2 zero => new(0f, 0f);

    public readonly float sqrMagnitude => x * x + y * y;

    public void Normalize()
    {
        var length = MathF.Sqrt(sqrMagnitude);
        if (length > 1e-5f)
        {
            x /= length;
            y /= length;
        }
        else
        {
            x = y = 0f;
        }
    }

    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);

    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);

    public static Vector2 operator *(float d, Vector2 a) => a * d;

    public override readonly string ToString() => string.Create(CultureInfo.InvariantCulture, $"({x:F2}, {y:F2})");
}

public struct Vector3(float x, float y, float z)
{
    public float x = x;
    public float y = y;
    public float z = z;

    public static Vector3 zero => new(0f, 0f, 0f);

    public static Vector3 up => new(0f, 1f, 0f);

    public readonly float magnitude => MathF.Sqrt(x * x + y * y + z * z);

    public readonly Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);

    public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);

    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);

    public static Vector3 operator *(float d, Vector3 a) => a * d;

    public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);

    public override readonly string ToString() =>
        string.Create(CultureInfo.InvariantCulture, $"({x:F2}, {y:F2}, {z:F2})");
}

/// <summary>
/// This stub's Quaternion keeps only euler angles, unlike Unity's, which stores x, y, z and w
/// components and computes eulerAngles from them.
/// </summary>
public struct Quaternion
{
    public Vector3 eulerAngles;
}

public static class Mathf
{
    /// <summary>Unlike Math.Clamp, a minimum above the maximum is allowed: the value is first raised to min.</summary>
    public static float Clamp(float value, float min, float max) =>
        value < min ? min : value > max ? max : value;

    public static bool Approximately(float a, float b) =>
        MathF.Abs(b - a) < MathF.Max(1e-6f * MathF.Max(MathF.Abs(a), MathF.Abs(b)), float.Epsilon * 8f);

    public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
}

public struct Ray(Vector3 origin, Vector3 direction)
{
    public Vector3 origin = origin;
    public Vector3 direction = direction.normalized;

    public readonly Vector3 GetPoint(float distance) => origin + direction * distance;
}

public struct RaycastHit
{
    public float distance;
    public Vector3 point;
}
