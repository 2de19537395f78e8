// Stand-in for the Unity engine (UnityEngine, .UI, .Rendering): objects and components, a frame loop
// run by GameHost, and the value types the plug-in calls. There is no renderer: images and textures
// only keep their data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;
        private string m_name = "";
        public virtual string name { get => m_name; set => m_name = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o is not null && !o.m_destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        /// <summary>
        /// The copy keeps the original's name, where Unity appends "(Clone)", and copied behaviours
        /// get no Awake or OnEnable call, unlike in Unity.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original);

        /// <summary>
        /// Destruction takes effect at once and no OnDestroy is called, whereas Unity waits until
        /// the end of the frame and then calls OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToList()) Destroy(child.gameObject);
                foreach (Component c in go.m_components) if (c is not null) c.m_destroyed = true;
            }
            else if (obj is Component c) c.gameObject.m_components.Remove(c);
            if (obj is not null) obj.m_destroyed = true;
        }

        /// <summary>
        /// Does nothing in this stub; in Unity it keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    /// <summary>Instantiate: a deep copy. Lists and nested data are the copy's own; references to
    /// other assets are shared; a GameObject is copied with its components and children.</summary>
    internal static class Cloner
    {
        public static Object Clone(Object original)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var owned = new List<Object>();
            if (original is GameObject root) Collect(root, owned); else owned.Add(original);
            foreach (Object o in owned) map[o] = RuntimeHelpers.GetUninitializedObject(o.GetType());
            foreach (Object o in owned) CopyFields(o, map[o], map);
            foreach (Object o in owned) if (map[o] is MonoBehaviour mb) MonoBehaviour.s_live.Add(mb);
            return (Object)map[original];
        }

        private static void Collect(GameObject go, List<Object> owned)
        {
            owned.Add(go);
            owned.AddRange(go.m_components.Where(c => c is not null));
            foreach (Transform child in go.transform.m_children) Collect(child.gameObject, owned);
        }

        private static object Copy(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value is Delegate || value is Type || value is Pointer) return value;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum) return value;
            if (t.IsValueType)
            {
                object boxed = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(value, boxed, map);
                return boxed;
            }
            if (map.TryGetValue(value, out object done)) return done;
            if (value is Object) return value;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                map[value] = copy;
                if (array.Rank == 1)
                    for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i);
                return copy;
            }
            object clone = RuntimeHelpers.GetUninitializedObject(t);
            map[value] = clone;
            CopyFields(value, clone, map);
            return clone;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(target, Copy(f.GetValue(source), map));
        }
    }

    public sealed class GameObject : Object
    {
        /// <summary>The first entry is the transform; a null entry is a missing script.</summary>
        internal readonly List<Component> m_components = new();
        internal bool m_active = true;

        public GameObject(string name)
        {
            this.name = name;
            // Every new object gets a RectTransform here, where Unity gives it a plain Transform.
            m_components.Add(new RectTransform { m_gameObject = this });
        }

        public Transform transform => (Transform)m_components[0];
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes; unlike Unity, no OnEnable or OnDisable runs on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => m_active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, nonPublic: true);
            component.m_gameObject = this;
            m_components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.s_live.Add(behaviour);
                // Awake runs here even on an inactive object and OnEnable never runs, whereas
                // Unity holds Awake back until the object is active and then calls OnEnable.
                behaviour.Call("Awake");
            }
            return component;
        }

        internal void AddMissingScript() => m_components.Add(null);

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault(c => c is Component { m_destroyed: false });

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault(c => c != null);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Gather(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Gather<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            bool missingCounts = typeof(T).IsAssignableFrom(typeof(MonoBehaviour));
            foreach (Component c in go.m_components)
                if (c is T t && !c.m_destroyed) found.Add(t);
                else if (c is null && missingCounts) found.Add(default);
            foreach (Transform child in go.transform.m_children) Gather(child.gameObject, includeInactive, found);
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new();
        public Transform parent => m_parent;

        public void SetParent(Transform newParent)
        {
            m_parent?.m_children.Remove(this);
            m_parent = newParent;
            newParent?.m_children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, offsetMin, offsetMax;
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: setting it calls no OnEnable or OnDisable, unlike the Unity property.
        /// </summary>
        public bool enabled = true;
    }

    public class Coroutine { }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> s_live = new();

        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

        /// <summary>Runs the coroutine through to its end, nested coroutines included. As in the engine,
        /// an exception stops the coroutine and is logged, not thrown to the caller.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            try
            {
                while (stack.Count > 0)
                {
                    IEnumerator top = stack.Peek();
                    // A yielded value that is not an IEnumerator, such as null or a web request
                    // operation, is passed over at once, where Unity waits a frame or until the
                    // operation finishes.
                    if (!top.MoveNext()) stack.Pop();
                    else if (top.Current is IEnumerator inner) stack.Push(inner);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return new Coroutine();
        }

        /// <summary>One frame: Update on every live behaviour whose object is active.</summary>
        internal static void UpdateAll()
        {
            s_live.RemoveAll(b => !b);
            foreach (MonoBehaviour b in s_live.ToList())
                if (b && b.enabled && b.gameObject.activeInHierarchy) b.Call("Update");
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Round(float f) => MathF.Round(f);
        public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8);
        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }

    public static class Random
    {
        /// <summary>
        /// NextSingle never returns 1, while Unity's Random.value can return 1.
        /// </summary>
        public static float value => System.Random.Shared.NextSingle();
    }

    public enum KeyCode { None = 0, Return = 13, Escape = 27, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, LeftShift = 304, LeftControl = 306, LeftAlt = 308 }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new(), s_down = new();

        /// <summary>Host side: a key goes down (down for this frame, then held) or up.</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            if (held && s_held.Add(key)) s_down.Add(key);
            if (!held) s_held.Remove(key);
        }

        internal static void EndFrame() => s_down.Clear();
        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0, 0);
        public static Vector2 one => new(1, 1);
        public static float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture2D : Object
    {
        private readonly Color[] m_pixels;
        public int width { get; }
        public int height { get; }
        public TextureWrapMode wrapMode { get; set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => m_pixels[y * width + x] = color;
        /// <summary>
        /// Does nothing in this stub; in Unity it uploads the pixels set by SetPixel to the
        /// graphics card.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot are ignored and the sprite only holds the texture, whereas Unity cuts
        /// the sprite from that rect around the pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture };
    }

    /// <summary>A placeholder bundle: a text file, one prefab a line, its name then the names of its
    /// components. A component name the host doesn't know loads as a missing script.</summary>
    public class AssetBundle : Object
    {
        private readonly List<GameObject> m_assets = new();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            foreach (string line in File.ReadAllLines(path))
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                var prefab = new GameObject(words[0]);
                foreach (string component in words.Skip(1))
                {
                    Type type = typeof(AssetBundle).Assembly.GetType(component) ?? typeof(AssetBundle).Assembly.GetType("UnityEngine." + component);
                    if (type != null && typeof(Component).IsAssignableFrom(type)) prefab.AddComponent(type);
                    else prefab.AddMissingScript();
                }
                bundle.m_assets.Add(prefab);
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => m_assets.OfType<T>().FirstOrDefault(a => a.name == name);
        public T[] LoadAllAssets<T>() where T : Object => m_assets.OfType<T>().ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) m_assets.ForEach(Destroy);
            Destroy(this);
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static void Log(LogType type, string message)
        {
            Console.WriteLine($"[{type}] {message}");
            // Listeners always get an empty stack trace here, and LogException sends the full
            // exception text as the message, whereas Unity passes the trace separately.
            logMessageReceived?.Invoke(message, "", type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Application.Log(LogType.Log, message?.ToString());
        public static void LogWarning(object message) => Application.Log(LogType.Warning, message?.ToString());
        public static void LogError(object message) => Application.Log(LogType.Error, message?.ToString());
        public static void LogException(Exception e) => Application.Log(LogType.Exception, e.ToString());
    }

    public static class SystemInfo
    {
        /// <summary>Null: this host has no graphics device. A host may set another.</summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get; set; } = Rendering.GraphicsDeviceType.Null;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null, OpenGLCore, Vulkan }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
    }

    public class Image : Behaviour
    {
        public enum Type { Simple, Sliced }
        public Sprite sprite;
        public Type type;
        public Color color = new(1f, 1f, 1f, 1f);
        public bool raycastTarget = true;
    }
}
