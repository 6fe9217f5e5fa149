// Stand-in for the Unity engine's core (not Unity itself): objects, GameObjects, components,
// transforms, messages, coroutines, scenes, resources and the frame loop, with no renderer and no
// editor. EngineLoop, SceneManager.Register, Resources.Register and Input.SetMouseButton are
// stand-in-only entries through which the start program (host/) does Unity's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        private static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static T Instantiate<T>(T original) where T : Object => (T) Clone(original, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T) Clone(original, parent, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent)
            where T : Object => (T) Clone(original, parent, (position, rotation));

        public static void Destroy(Object o) => EngineLoop.destroyQueue.Add(o);

        public static void DontDestroyOnLoad(Object o)
        {
            var root = (o as GameObject ?? ((Component) o).gameObject).transform;
            while (root.parent != null) root = root.parent;
            root.gameObject.keep = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            EngineLoop.objects.Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<T>()).ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        private static Object Clone(Object original, Transform parent, (Vector3, Quaternion)? place)
        {
            var map = new Dictionary<Object, Object>();
            // An Object that is neither GameObject nor Component, such as a ScriptableObject,
            // fails this cast here, whereas Unity clones it.
            var copy = CopyTree(original as GameObject ?? ((Component) original).gameObject, map);
            copy.name += "(Clone)";
            copy.transform.SetParent(parent, false);
            if (place != null)
            {
                copy.transform.position = place.Value.Item1;
                copy.transform.rotation = place.Value.Item2;
            }

            foreach (var pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, pair.Value, map);
                }
            }

            EngineLoop.Wake(copy);
            return map[original];
        }

        private static GameObject CopyTree(GameObject from, Dictionary<Object, Object> map)
        {
            var to = new GameObject(from.name) {layer = from.layer, active = from.active};
            map[from] = to;
            map[from.transform] = to.transform;
            to.transform.localPosition = from.transform.localPosition;
            to.transform.localRotation = from.transform.localRotation;
            to.transform.localScale = from.transform.localScale;
            foreach (var c in from.components.Where(c => !(c is Transform)))
            {
                var copy = (Component) Activator.CreateInstance(c.GetType(), true);
                to.Attach(copy);
                map[c] = copy;
            }

            foreach (var child in from.transform.children)
            {
                CopyTree(child.gameObject, map).transform.SetParent(to.transform, false);
            }

            return to;
        }

        // Copies what Unity serializes (public or [SerializeField] fields, not [NonSerialized]);
        // references into the copied hierarchy lead to the copies. Other fields keep their
        // initial values, as in a freshly made component.
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                              BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly)
                    {
                        f.SetValue(to, Map(f.GetValue(from), map, f.GetValue(to)));
                    }
                }
            }
        }

        private static object Map(object value, Dictionary<Object, Object> map, object keep)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var copy) ? copy : o;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (var i = 0; i < a.Length; i++) array.SetValue(Map(a.GetValue(i), map, null), i);
                    return array;
                case IList l:
                    var list = (IList) Activator.CreateInstance(l.GetType());
                    foreach (var item in l) list.Add(Map(item, map, null));
                    return list;
                case string _:
                case ValueType _:
                    return value;
                // Other reference values, such as instances of [Serializable] classes, keep the
                // fresh component's initial value here; Unity copies them by value.
                default:
                    return keep;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, keep;
        internal readonly bool isAsset = EngineLoop.buildingAssets;
        public int layer;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            if (!isAsset) EngineLoop.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => active;

        public bool activeInHierarchy =>
            active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public void SetActive(bool value)
        {
            // Only Awake follows activation here; the stub sends no OnEnable or OnDisable, which
            // Unity calls when an object is activated or deactivated.
            active = value;
            EngineLoop.Wake(this);
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (T) Activator.CreateInstance(typeof(T), true);
            Attach(c);
            EngineLoop.Wake(this);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.stopped = true;
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentTransform;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var (pos, rot) = (position, rotation);
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 point)
        {
            var inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? inParent : parent.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var inParent = parent == null ? point : parent.InverseTransformPoint(point);
            var p = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        /// <summary>
        /// Empty in this stub; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0)
        {
        }

        /// <summary>
        /// Does nothing here; Unity pauses the editor.
        /// </summary>
        public static void Break()
        {
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Fixed at 0.02 and read-only here, while Unity lets code set it.
        /// </summary>
        public static float fixedDeltaTime { get; } = 0.02f;
        public static float unscaledTime { get; internal set; }
    }

    public static class Application
    {
        /// <summary>
        /// A save folder beside the program, not Unity's per-platform user data folder.
        /// </summary>
        public static string persistentDataPath => Path.Combine(AppContext.BaseDirectory, "save");
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static Object Load(string path) => assets.TryGetValue(path, out var asset) ? asset : null;

        /// <summary>Stand-in only: the start program registers the assets.</summary>
        public static void Register(string path, Object asset) => assets[path] = asset;
    }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }

    public class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal AsyncOperation waitingFor;
        internal bool stopped;
        internal int startFrame;

        // Runs until the next yield; false when the routine has ended.
        internal bool Resume()
        {
            while (stack.Count > 0 && !stopped)
            {
                if (waitingFor != null && !waitingFor.isDone) return true;
                waitingFor = null;
                var top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }

                // Any other yielded value, such as a Coroutine or a wait object, is skipped at
                // once and the routine goes on in the same frame; Unity waits a frame for an
                // unknown value and waits for a yielded Coroutine to finish.
                if (top.Current is IEnumerator nested) stack.Push(nested);
                else if (top.Current is AsyncOperation || top.Current == null)
                {
                    waitingFor = top.Current as AsyncOperation;
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Stand-in only: the frame loop that Unity runs, called by the start program.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static bool buildingAssets;
        private static bool buildingScene;
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        private static float fixedTime;
        private static int frameCount;
        internal static (string, AsyncOperation)? sceneToLoad;
        internal static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();

        /// <summary>Objects made inside build are assets (prefabs, Resources): they get no messages.</summary>
        public static void Assets(Action build)
        {
            buildingAssets = true;
            try
            {
                build();
            }
            finally
            {
                buildingAssets = false;
            }
        }

        public static void Frame(float deltaTime)
        {
            frameCount++;
            if (sceneToLoad != null) LoadScene();
            Time.unscaledTime += deltaTime;
            fixedTime += deltaTime;
            Time.deltaTime = Time.fixedDeltaTime;
            while (fixedTime >= Time.fixedDeltaTime)
            {
                fixedTime -= Time.fixedDeltaTime;
                Send("FixedUpdate");
            }

            Time.deltaTime = deltaTime;
            Send("Update");
            foreach (var c in coroutines.ToArray())
            {
                if (c.startFrame == frameCount) continue;
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy || !Run(c)) coroutines.Remove(c);
            }

            Send("LateUpdate");
            Input.EndFrame();
            foreach (var o in destroyQueue.ToArray()) DestroyNow(o);
            destroyQueue.Clear();
        }

        private static void LoadScene()
        {
            var (name, operation) = sceneToLoad.Value;
            sceneToLoad = null;
            foreach (var go in objects.Where(g => g.transform.parent == null && !g.keep).ToArray()) DestroyNow(go);
            buildingScene = true;
            try
            {
                if (sceneBuilders.TryGetValue(name, out var build)) build();
            }
            finally
            {
                buildingScene = false;
            }

            SceneManagement.SceneManager.activeSceneName = name;
            foreach (var go in objects.Where(g => g.transform.parent == null).ToArray()) Wake(go);
            operation.isDone = true;
        }

        private static void DestroyNow(Object o)
        {
            o.destroyed = true;
            if (o is GameObject go)
            {
                objects.Remove(go);
                go.transform.parent?.children.Remove(go.transform);
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components) c.destroyed = true;
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
            }
        }

        // Sends Awake to the behaviours that have not had it, where the object is live and active.
        internal static void Wake(GameObject go)
        {
            if (go.isAsset || buildingScene || go.destroyed || !go.activeInHierarchy) return;
            foreach (var mb in go.components.OfType<MonoBehaviour>().Where(m => !m.awoken).ToArray())
            {
                mb.awoken = true;
                Invoke(mb, "Awake");
            }

            foreach (var child in go.transform.children.ToArray()) Wake(child.gameObject);
        }

        private static void Send(string message)
        {
            foreach (var go in objects.ToArray())
            {
                if (!go.destroyed && go.activeInHierarchy) SendTo(go, message);
            }
        }

        internal static void SendTo(GameObject go, string message, object argument = null)
        {
            // There is no Behaviour.enabled flag here, so each awoken behaviour on an active
            // object gets every message; Unity skips disabled behaviours.
            foreach (var mb in go.components.OfType<MonoBehaviour>().Where(m => m.awoken).ToArray())
            {
                if (!mb.started)
                {
                    mb.started = true;
                    Invoke(mb, "Start");
                }

                Invoke(mb, message, argument);
            }
        }

        private static void Invoke(MonoBehaviour target, string message, object argument = null)
        {
            var key = (target.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = key.Item1; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
                                                  BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                }

                messages[key] = method;
            }

            try
            {
                method?.Invoke(target, method.GetParameters().Length == 0 ? null : new[] {argument});
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine {owner = owner, startFrame = frameCount};
            c.stack.Push(routine);
            if (Run(c)) coroutines.Add(c);
            return c;
        }

        private static bool Run(Coroutine c)
        {
            try
            {
                return c.Resume();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return false;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Stand-in only: the name of the scene loaded last.</summary>
        public static string activeSceneName { get; internal set; }

        /// <summary>Stand-in only: the start program builds the scene registered under a name.</summary>
        public static void Register(string sceneName, Action build) => EngineLoop.sceneBuilders[sceneName] = build;

        // The scene is replaced at the start of the next frame.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            EngineLoop.sceneToLoad = (sceneName, operation);
            return operation;
        }
    }
}
