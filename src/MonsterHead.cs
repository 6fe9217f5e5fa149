/*
 * Positions a head object beside the ring's pivot and pulses its scale while generating.
 */
using UnityEngine;

public class MonsterHead : MonoBehaviour
{
    private const float Distance = 1;
    private const float FollowSpeed = 10;
    private const float PulseScale = 0.2f;

    /// <summary>
    /// Eases the head toward a point just outside the ring at the pivot's angle.
    /// </summary>
    public void InterpolatePos(Transform pivot, float platformRadius, float deltaTime)
    {
        var angle = LoopMath.AnglePos(pivot.localPosition);
        // The point is built in the pivot's parent space and then moved to world space, so the
        // pivot must have a parent.
        var target = pivot.parent.TransformPoint(LoopMath.AngleToLocalPos(angle, platformRadius + Distance));
        transform.position = Vector2.Lerp(transform.position, target, deltaTime * FollowSpeed);
    }

    public void UpdateGenerateAnimation(float normalizedTime, bool generating)
    {
        // At normalizedTime 0.5 the sine peaks and the scale is 1.2; at 0 and 1 it is back to 1.
        var scale = generating ? 1 + PulseScale * Mathf.Sin(normalizedTime * Mathf.PI) : 1;
        transform.localScale = Vector3.one * scale;
    }
}
