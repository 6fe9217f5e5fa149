// Stand-in for Unity's built-in components (not Unity itself): 2D physics, the orthographic
// camera and a fixed portrait screen, mouse input, renderers that only hold their values, UI
// buttons with their events, and TextMeshPro text. Nothing is drawn; the start program reads the
// values to show the screen as text.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1;
    }

    public class Collider2D : Component
    {
        public bool isTrigger;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public class Collision2D
    {
        public GameObject gameObject { get; internal set; }
    }

    public static class Physics2D
    {
        private static HashSet<(Collider2D, Collider2D)> overlapping = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>
        /// Moves the bodies by their velocity, then reports the circle pairs that began to overlap.
        /// No gravity and no collision response.
        /// </summary>
        public static void Simulate(float step)
        {
            foreach (var body in Object.FindObjectsOfType<Rigidbody2D>())
            {
                body.transform.position += (Vector3) (body.velocity * step);
            }

            var colliders = Object.FindObjectsOfType<CircleCollider2D>();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (var i = 0; i < colliders.Length; i++)
            {
                for (var j = i + 1; j < colliders.Length; j++)
                {
                    var (a, b) = (colliders[i], colliders[j]);
                    // Only CircleCollider2D pairs are tested, and neither side needs a
                    // Rigidbody2D, whereas Unity needs one on at least one of the two before it
                    // sends contact messages.
                    if (Vector2.Distance(a.transform.position, b.transform.position) >= a.radius + b.radius) continue;
                    now.Add((a, b));
                    // Only enter messages are sent, and only once per new overlap; Unity also
                    // sends the Stay and Exit messages, which this stub never does.
                    if (overlapping.Contains((a, b))) continue;
                    if (a.isTrigger || b.isTrigger)
                    {
                        EngineLoop.SendTo(a.gameObject, "OnTriggerEnter2D", b);
                        EngineLoop.SendTo(b.gameObject, "OnTriggerEnter2D", a);
                    }
                    else
                    {
                        EngineLoop.SendTo(a.gameObject, "OnCollisionEnter2D", new Collision2D {gameObject = b.gameObject});
                        EngineLoop.SendTo(b.gameObject, "OnCollisionEnter2D", new Collision2D {gameObject = a.gameObject});
                    }
                }
            }

            overlapping = now;
        }
    }

    public static class Screen
    {
        public static int width => 1080;
        public static int height => 1920;
    }

    /// <summary>Orthographic, looking along z without rotation.</summary>
    public class Camera : Component
    {
        public float orthographicSize = 5;
        public float aspect => (float) Screen.width / Screen.height;
        /// <summary>
        /// Returns the first active camera found, unlike Unity, which picks an enabled camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            var p = transform.position;
            return new Vector3(p.x + (v.x - .5f) * 2 * orthographicSize * aspect,
                p.y + (v.y - .5f) * 2 * orthographicSize, p.z + v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            var p = transform.position;
            return new Vector3((w.x - p.x) / (2 * orthographicSize * aspect) + .5f,
                (w.y - p.y) / (2 * orthographicSize) + .5f, w.z - p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s) =>
            ViewportToWorldPoint(new Vector3(s.x / Screen.width, s.y / Screen.height, s.z));

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            var v = WorldToViewportPoint(w);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }

    public static class Input
    {
        private static bool held, down, up;
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only button 0 can read true here; Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;

        /// <summary>Stand-in only: presses or releases button 0 for the next frame.</summary>
        public static void SetMouseButton(bool pressed, Vector3 position)
        {
            down = pressed && !held;
            up = !pressed && held;
            held = pressed;
            mousePosition = position;
        }

        internal static void EndFrame() => down = up = false;
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Component
    {
        public int positionCount;
        public Color startColor, endColor;
        public Vector3[] positions = new Vector3[0];

        public void SetPositions(Vector3[] points) => positions = (Vector3[]) points.Clone();
    }

    public class Canvas : Component
    {
        public int sortingOrder;
    }

    public class ParticleSystem : Component
    {
        public Color startColor = Color.white;
        public bool isPaused;

        public void Pause() => isPaused = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (var call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.MonoBehaviour
    {
        public string text = "";
        public int sortingOrder;
    }
}
