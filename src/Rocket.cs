using UnityEngine;

public class Rocket : MonoBehaviour
{
    [SerializeField]
    private Rigidbody2D rocketRigidBody;

    [System.NonSerialized]
    public Circle targetCircle;

    [System.NonSerialized]
    public bool contactedWithCircle;

    [System.NonSerialized]
    public bool clockwiseDir;

    /// <summary>
    /// Marks the target; its collider is a trigger, so the circles it passes see OnTriggerEnter2D.
    /// </summary>
    public SpriteRenderer targetSprite;

    public Vector2 Velocity
    {
        get => rocketRigidBody.velocity;
        set => rocketRigidBody.velocity = value;
    }
}
