using UnityEngine;

/// <summary>
/// Angles on the ring in degrees, measured clockwise from the ring's up direction; returned angles
/// lie in 0 (inclusive) to 360 (exclusive).
/// </summary>
public static class LoopMath
{
    public static float AnglePos(Vector2 localPos)
    {
        return Mathf.Repeat(Mathf.Atan2(localPos.x, localPos.y) * Mathf.Rad2Deg, 360);
    }

    public static Vector2 AngleToLocalPos(float angle, float radius)
    {
        var rad = angle * Mathf.Deg2Rad;
        return new Vector2(Mathf.Sin(rad), Mathf.Cos(rad)) * radius;
    }

    /// <summary>
    /// The shorter way round, 0 to 180.
    /// </summary>
    public static float MinDistance(float a, float b)
    {
        var distance = ClockwiseDistance(a, b);
        return Mathf.Min(distance, 360 - distance);
    }

    public static float ClockwiseDistance(float from, float to)
    {
        return Mathf.Repeat(to - from, 360);
    }

    public static float CounterclockwiseDistance(float from, float to)
    {
        return Mathf.Repeat(from - to, 360);
    }

    /// <summary>
    /// True when b lies ahead of a clockwise, less than half a turn away.
    /// </summary>
    public static bool IsFrontClockwise(float a, float b)
    {
        return ClockwiseDistance(a, b) < 180;
    }
}
