/*
 * A MonoBehaviour for one game circle: it holds the circle's color, speciality and remaining-match
 * counter, and draws the circle as an arc on a LineRenderer whose span grows with the collider
 * radius. It also exposes the Rigidbody2D velocity and mass, and the tangent directions around its
 * parent. SetColorAndSpeciality updates the line color, the speciality icon and the counter text
 * together. The physics callbacks only set flags (colliding, explode), and nothing in this class
 * clears them.
 */
using TMPro;
using UnityEngine;

public class Circle : MonoBehaviour
{
    /// <summary>
    /// Radius at which NormalizedRadius reaches 1 and IsExpanding turns false.
    /// </summary>
    public const float MaxCircleRadius = 0.5f;
    public const float CircleInitRadius = 0.1f;

    [SerializeField]
    private TextMeshPro counterText;

    [SerializeField]
    private SpriteRenderer specialityIcon;

    [SerializeField]
    private LineRenderer lineRenderer;

    [SerializeField]
    private CircleCollider2D circleCollider2D;

    [SerializeField]
    private Rigidbody2D circleRigidBody;

    [System.NonSerialized]
    public CircleColor color;

    [System.NonSerialized]
    public CircleSpeciality speciality;

    [System.NonSerialized]
    public float anglePos;

    [System.NonSerialized]
    public bool colliding = false;

    [System.NonSerialized]
    public bool monsterGeneratedExtraSpeed = false;

    public bool explode;

    /// <summary>
    /// Matches still needed. A value of 1 hides counterText, and any other value is shown as a
    /// number.
    /// </summary>
    [System.NonSerialized]
    public int remainingMatchCounter = 1;


    /// <summary>
    /// Stays true until the collider radius is approximately MaxCircleRadius, whether the radius is
    /// below or above it.
    /// </summary>
    public bool IsExpanding => !Mathf.Approximately(Radius, MaxCircleRadius);

    private void Awake()
    {
        counterText.sortingOrder = 1;
        // Builds the arc from the collider radius set in the inspector. After this, only the
        // Radius setter rebuilds it.
        UpdateLineSegment();
    }

    /// <summary>
    /// Lays 11 points on an arc of radius 3.18 centred 3.18 units below the local origin, so the
    /// middle point falls exactly on the origin and the arc curves downward on both sides.
    /// </summary>
    private void UpdateLineSegment()
    {
        const int nSegments = 20;
        const int nPoints = 11;
        var rad = 3.18f;
        var center = Vector2.down * rad;
        const float angle = 375;
        // The arc width scales linearly with radius: at MaxCircleRadius it spans 375/20 = 18.75°,
        // and at CircleInitRadius (0.1, normalized 0.2) it spans 3.75°.
        var angleDelta = angle / nSegments * NormalizedRadius;

        var nextDelta = Quaternion.Euler(0, 0, angleDelta / (nPoints - 1));
        // Starts half the span clockwise from straight up, then steps counterclockwise by span/10
        // per point, so point 5 lands at 0° and the arc is symmetric.
        Vector2 nextRot = Quaternion.Euler(0, 0, -angleDelta / 2) * Vector2.up * rad;
        var points = new Vector3[nPoints];
        for (var i = 0; i < nPoints; i++)
        {
            points[i] = center + nextRot;

            nextRot = nextDelta * nextRot;
        }

        lineRenderer.positionCount = points.Length;
        lineRenderer.SetPositions(points);
    }

    public void SetColorAndSpeciality(CircleColor circleColor, CircleSpeciality circleSpeciality)
    {
        color = circleColor;
        speciality = circleSpeciality;
        lineRenderer.startColor = color.color;
        lineRenderer.endColor = color.color;
        // Only a MultipleMatchSpeciality sets the counter. Any other speciality leaves the
        // previous value in place.
        if (speciality is MultipleMatchSpeciality multipleMatchSpeciality)
        {
            remainingMatchCounter = multipleMatchSpeciality.numberOfMatchNeeded;
        }

        // The icon object is hidden when the speciality has no sprite, so an icon from an earlier
        // speciality is not left showing.
        if (circleSpeciality.icon != null)
        {
            specialityIcon.gameObject.SetActive(true);
            specialityIcon.sprite = speciality.icon;
        }
        else
        {
            specialityIcon.gameObject.SetActive(false);
        }

        // Runs last so the text reflects the counter value set above.
        UpdateMatchCounter();
    }

    public void UpdateRotation()
    {
        transform.localRotation = Quaternion.Euler(new Vector3(0, 0, -LoopMath.AnglePos(transform.localPosition)));
    }

    public void UpdateMatchCounter()
    {
        // Example: numberOfMatchNeeded 3 shows "3", while 1 hides the text. Values of 0 or below
        // are still shown.
        if (remainingMatchCounter == 1)
        {
            counterText.gameObject.SetActive(false);
            return;
        }

        counterText.gameObject.SetActive(true);
        counterText.text = remainingMatchCounter + string.Empty;
    }

    public void SetPivot(bool pivot)
    {
        if (pivot)
        {
            // The counter is reset before the speciality is replaced, so UpdateMatchCounter hides
            // the text, and NoneSpeciality is not a MultipleMatchSpeciality, so it does not
            // overwrite the 1. Passing false does nothing.
            remainingMatchCounter = 1;
            SetColorAndSpeciality(color, CircleSpecialityEnum.NoneSpeciality);
        }
    }

    public void SetFastMode(bool fast)
    {
    }

    public Vector2 Velocity
    {
        get => circleRigidBody.velocity;
        set => circleRigidBody.velocity = value;
    }

    public Vector2 LocalPos
    {
        get => transform.localPosition;
        set => transform.localPosition = value;
    }

    public float Mass
    {
        get => circleRigidBody.mass;
        set => circleRigidBody.mass = value;
    }

    public float Radius
    {
        get => circleCollider2D.radius;
        set
        {
            // Skips near-equal values, so the line is rebuilt only on a real radius change.
            if (Mathf.Approximately(value, circleCollider2D.radius))
            {
                return;
            }

            circleCollider2D.radius = value;
            UpdateLineSegment();
        }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        // Set on any collision and never reset in this class.
        colliding = true;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        var rocket = other.gameObject.GetComponent<Rocket>();
        // Only the rocket aimed at this circle counts. Other rockets entering the trigger change
        // nothing.
        if (rocket != null && rocket.targetCircle == this)
        {
            explode = true;
            rocket.contactedWithCircle = true;
        }
    }

    /// <summary>
    /// Example: 0.1 / 0.5 = 0.2.
    /// </summary>
    public float NormalizedRadius => Radius / MaxCircleRadius;

    /// <summary>
    /// Rotates the direction from the parent's origin to the circle by -90°, giving the clockwise
    /// tangent, then converts it to world space. For example, local position (0,1) gives (1,0). It
    /// needs a parent, and a zero local position yields a zero vector.
    /// </summary>
    public Vector2 ClockwiseDir =>
        transform.parent.TransformDirection(
            Quaternion.Euler(0, 0, -90) * transform.localPosition.normalized);

    public Vector2 CounterClockwiseDir => -ClockwiseDir;
}
