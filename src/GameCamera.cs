/*
 * Frames the play area by tweening the camera's position and orthographic size. UpdateSizeAndPos
 * and UpdateSizeAndPosImmediate share one formula: half a radius below the platform centre, with
 * size three times the radius. CompleteEffect stops that tween and zooms toward a given point.
 * Each tween starts from the camera's current position and size, so an interrupted tween continues
 * from wherever it stopped.
 */
using Pelnelin;
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    public Camera gameCamera;

    private Coroutine updateSizeRoutine;

    public void UpdateSizeAndPos(Vector2 platformCenter, float platformRadius)
    {
        // Example: centre (0,0) and radius 2 give position (0,-1) and size 6.
        var newPos = platformCenter + Vector2.down * platformRadius * .5f;
        if (updateSizeRoutine != null)
        {
            // Stopping the old tween first prevents two coroutines from writing position and size
            // at the same time.
            StopCoroutine(updateSizeRoutine);
            updateSizeRoutine = null;
        }

        updateSizeRoutine = StartCoroutine(CUpdateSizeAndPos(newPos, platformRadius * 3f));
    }

    public void UpdateSizeAndPosImmediate(Vector2 platformCenter, float platformRadius)
    {
        var newPos = platformCenter + Vector2.down * platformRadius * .5f;
        var newSize = platformRadius * 3f;
        transform.SetXY(newPos.x, newPos.y);
        gameCamera.orthographicSize = newSize;
    }

    private System.Collections.IEnumerator CUpdateSizeAndPos(Vector2 newPos, float newSize)
    {
        DalInterpolationV2 posInter = new DalInterpolationV2(transform.position, newPos,
            DalEasing.SmoothStop2);
        DalInterpolation sizeInter =
            new DalInterpolation(gameCamera.orthographicSize, newSize, DalEasing.SmoothStop2);
        // Passes 1f and a callback that applies both interpolations at nTime. The callback always
        // returns true.
        yield return DalCoroutines.PlayAnimationLoop(1f, nTime =>
        {
            var pos = posInter.Interpolate(nTime);
            var size = sizeInter.Interpolate(nTime);
            transform.SetXY(pos.x, pos.y);
            gameCamera.orthographicSize = size;
            return true;
        });
    }

    public void CompleteEffect(Vector2 monsterFace)
    {
        if (updateSizeRoutine != null)
        {
            StopCoroutine(updateSizeRoutine);
        }

        StartCoroutine(CCompleteEffect(monsterFace));
    }

    private System.Collections.IEnumerator CCompleteEffect(Vector2 monsterFace)
    {
        var newSize = 4f;
        // Targets size 4, centred one unit below monsterFace. The coroutine is not stored in
        // updateSizeRoutine.
        var finalPos = monsterFace + Vector2.down;
        DalInterpolationV2 posInter = new DalInterpolationV2(transform.position, finalPos,
            DalEasing.SmoothStop2);
        DalInterpolation sizeInter =
            new DalInterpolation(gameCamera.orthographicSize, newSize, DalEasing.SmoothStop2);
        yield return DalCoroutines.PlayAnimationLoop(0.5f, nTime =>
        {
            var pos = posInter.Interpolate(nTime);
            var size = sizeInter.Interpolate(nTime);
            transform.SetXY(pos.x, pos.y);
            gameCamera.orthographicSize = size;
            return true;
        });
    }

    public Vector2 GetBottomCenter()
    {
        // Combines the camera's x with the y from gameCamera.DalBottomLeft().
        var botLeft = gameCamera.DalBottomLeft();
        var posX = transform.position.x;
        return new Vector2(posX, botLeft.y);
    }
}
