using Pelnelin;
using TMPro;
using UnityEngine;

public class PlayerViewController : MonoBehaviour
{
    /// <summary>
    /// Height above the bottom edge of the view.
    /// </summary>
    private const float BottomOffset = 1.5f;

    public GameCamera gameCamera;
    public Transform gunTransform;
    /// <summary>
    /// The muzzle, a child of the gun.
    /// </summary>
    public Transform shootingPosTransform;
    public TextMeshPro remainingText;
    public SpriteRenderer nextColor;
    public SpriteRenderer afterNextColor;
    public SpriteRenderer nextSpecialityIcon;

    private void LateUpdate()
    {
        // Follows the camera when the ring grows.
        var pos = gameCamera.GetBottomCenter() + Vector2.up * BottomOffset;
        transform.SetXY(pos.x, pos.y);
    }

    public void SetRemainingCircleNumber(int number)
    {
        remainingText.text = number + string.Empty;
    }

    public void SetNextColors(Color next, Color afterNext)
    {
        nextColor.color = next;
        afterNextColor.color = afterNext;
    }

    public void SetNextSpeciality(CircleSpeciality speciality)
    {
        nextSpecialityIcon.gameObject.SetActive(speciality.icon != null);
        nextSpecialityIcon.sprite = speciality.icon;
    }

    /// <summary>
    /// colors[0] leaves the gun; the next two are shown.
    /// </summary>
    public void Shoot(Color[] colors)
    {
        SetNextColors(colors[1], colors[2]);
    }
}
