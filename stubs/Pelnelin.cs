// Stand-in for the maker's helper library (namespace Pelnelin and the Dal* types), written from
// the game's calls to it: singletons loaded from Resources, saved integers, easing and
// interpolation, animation coroutines, finger input and popups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>A list of assets kept on a prefab, read by position.</summary>
public class DalScriptableEnumList<T> : MonoBehaviour
{
    public T[] values;
}

namespace Pelnelin
{
    [AttributeUsage(AttributeTargets.Class)]
    public class UnitySingletonAttribute : Attribute
    {
        public enum Type
        {
            LoadedFromResources
        }

        public readonly bool destroyOnLoad;
        public readonly string resourcesPath;

        public UnitySingletonAttribute(Type type, bool destroyOnLoad, string resourcesPath)
        {
            this.destroyOnLoad = destroyOnLoad;
            this.resourcesPath = resourcesPath;
        }
    }

    public abstract class UnitySingleton<T> : MonoBehaviour where T : UnitySingleton<T>
    {
        private static T instance;

        // Made on first use from the prefab that the class's attribute names.
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    var info = (UnitySingletonAttribute) Attribute.GetCustomAttribute(typeof(T),
                        typeof(UnitySingletonAttribute));
                    var go = (GameObject) Instantiate(Resources.Load(info.resourcesPath));
                    if (!info.destroyOnLoad) DontDestroyOnLoad(go);
                    instance = go.GetComponent<T>();
                }

                return instance;
            }
        }

        private void Awake() => OnAwake();

        protected virtual void OnAwake()
        {
        }
    }

    /// <summary>Integers kept by key; Save writes them to a file that the next run reads.</summary>
    public static class DalDataManager
    {
        private static Dictionary<string, int> values;
        private static string FilePath => Path.Combine(Application.persistentDataPath, "data.txt");

        private static Dictionary<string, int> Values => values ??= File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue) =>
            Values.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class DalEasing
    {
        public static float SmoothStop2(float t) => 1 - (1 - t) * (1 - t);
    }

    public class DalInterpolation
    {
        private readonly float from, to;
        private readonly Func<float, float> easing;

        public DalInterpolation(float from, float to, Func<float, float> easing)
        {
            (this.from, this.to, this.easing) = (from, to, easing);
        }

        public float Interpolate(float t) => from + (to - from) * easing(t);
    }

    public class DalInterpolationV2
    {
        private readonly Vector2 from, to;
        private readonly Func<float, float> easing;

        public DalInterpolationV2(Vector2 from, Vector2 to, Func<float, float> easing)
        {
            (this.from, this.to, this.easing) = (from, to, easing);
        }

        public Vector2 Interpolate(float t) => from + (to - from) * easing(t);
    }

    public static class DalCoroutines
    {
        /// <summary>Calls step each frame with the normalised time, ending on 1 or when step says false.</summary>
        public static IEnumerator PlayAnimationLoop(float duration, Func<float, bool> step)
        {
            var time = 0f;
            while (true)
            {
                time += Time.deltaTime;
                var normalized = Mathf.Min(1, time / duration);
                if (!step(normalized) || normalized >= 1) yield break;
                yield return null;
            }
        }

        public static IEnumerator CallDelayedRealTime(Action action, float seconds)
        {
            var end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end) yield return null;
            action();
        }
    }

    public static class DalInput
    {
        public static bool IsFingerDown() => Input.GetMouseButtonDown(0);
        public static bool IsFingerUp() => Input.GetMouseButtonUp(0);
        public static Vector3 FingerScreenPos() => Input.mousePosition;
    }

    public class DalPopup : MonoBehaviour
    {
        public void Remove() => Destroy(gameObject);
    }

    public static class Extensions
    {
        public static void SetXY(this Transform transform, float x, float y) =>
            transform.position = new Vector3(x, y, transform.position.z);

        public static Vector3 DalBottomLeft(this Camera camera) => camera.ViewportToWorldPoint(Vector3.zero);
    }
}
