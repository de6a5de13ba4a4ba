// Stand-in for the Unity engine's objects, components and services: only the members that the
// game's scripts and the example start call, doing their plain work. Not the engine; the frame
// loop and scene loading are in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> assets = new List<Object>();

        public Object() {
            if (!(this is GameObject || this is Component)) assets.Add(this);
        }

        internal static IEnumerable<Object> Loaded =>
            assets.Concat(Engine.objects).Concat(Engine.objects.SelectMany(o => o.components));

        public static GameObject Instantiate(GameObject original) => original.Copy(null);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null) {
            GameObject copy = original.Copy(parent);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        public string name;
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name = "New Game Object") {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => active = value;

        /// <summary>
        /// No Awake or OnEnable is called here, unlike Unity; a behaviour's first message is Start,
        /// on the next frame.
        /// </summary>
        public T AddComponent<T>() where T : Component, new() => (T)AddComponent(typeof(T));

        private Component AddComponent(Type type) {
            foreach (RequireComponent required in type.GetCustomAttributes<RequireComponent>(true)) {
                if (!components.Any(required.type.IsInstanceOfType)) AddComponent(required.type);
            }
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // Copies the whole hierarchy with its components and their field values.
        internal GameObject Copy(Transform parent) {
            // The copy keeps the original's name, where Unity's Instantiate appends "(Clone)".
            var copy = new GameObject(name) { tag = tag, active = active };
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in components.Where(c => !(c is Transform))) {
                component.CopyTo(copy);
            }
            foreach (Transform child in transform) {
                child.gameObject.Copy(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>() {
            for (Transform t = transform; t != null; t = t.parent) {
                T component = t.GetComponent<T>();
                if (component != null) return component;
            }
            return default;
        }

        internal void CopyTo(GameObject owner) {
            // A shallow copy: a field that points into the original hierarchy, or at a list or
            // array, is shared with the original, whereas Unity's Instantiate redirects references
            // within the copied hierarchy to the new copies and clones serialized lists.
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            owner.components.Add(copy);
        }
    }

    public class Transform : Component, IEnumerable
    {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        // Keeps the world position and rotation, as the engine's parent setter does.
        public Transform parent {
            get => parentTransform;
            set {
                Vector3 p = position;
                Quaternion r = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = p;
                rotation = r;
            }
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position {
            get => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
            set {
                if (parent == null) { localPosition = value; return; }
                Vector3 s = parent.lossyScale;
                localPosition = Vector3.Scale(Quaternion.Inverse(parent.rotation) * (value - parent.position), new Vector3(1 / s.x, 1 / s.y, 1 / s.z));
            }
        }

        public Quaternion rotation {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        /// <summary>
        /// Matches only a direct child's name: a path such as "A/B" finds nothing, while Unity's
        /// Find follows it.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) {
            var coroutine = new Coroutine(routine);
            if (!coroutine.done) Engine.coroutines.Add(coroutine);
            return coroutine;
        }

        // Calls one of the script's messages (Start, Update, OnTriggerStay2D) where it defines it.
        internal object Call(string message, params object[] args) {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return method?.Invoke(this, args);
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        /// <summary>
        /// The screen is fixed at 1280 by 720, where Unity takes its size from the display.
        /// </summary>
        public int pixelWidth = 1280, pixelHeight = 720;
        private float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>
        /// Does not check that the Camera is enabled, as Unity does.
        /// </summary>
        public static Camera main =>
            Engine.objects.Where(o => o.tag == "MainCamera" && o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault();

        // Orthographic: the view is 2 * orthographicSize high around the camera's position.
        public Vector3 ViewportToWorldPoint(Vector3 p) => transform.position +
            new Vector3((p.x - 0.5f) * 2 * orthographicSize * aspect, (p.y - 0.5f) * 2 * orthographicSize, p.z);

        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z));

        public Vector3 WorldToScreenPoint(Vector3 p) {
            Vector3 d = p - transform.position;
            return new Vector3((d.x / (2 * orthographicSize * aspect) + 0.5f) * pixelWidth, (d.y / (2 * orthographicSize) + 0.5f) * pixelHeight, d.z);
        }
    }

    // A box: size in local units, scaled and moved with its transform.
    public class Collider2D : Behaviour
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;
        public bool isTrigger;

        private Vector3 Center => transform.position + Vector3.Scale(transform.lossyScale, offset);
        private Vector2 Half => new Vector2(Math.Abs(size.x * transform.lossyScale.x) / 2, Math.Abs(size.y * transform.lossyScale.y) / 2);

        internal static List<Collider2D> All() =>
            Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Collider2D>()).Where(c => c.enabled).ToList();

        internal bool Contains(Vector2 p) => Math.Abs(p.x - Center.x) <= Half.x && Math.Abs(p.y - Center.y) <= Half.y;

        internal bool Overlaps(Collider2D other) =>
            Math.Abs(Center.x - other.Center.x) < Half.x + other.Half.x && Math.Abs(Center.y - other.Center.y) < Half.y + other.Half.y;
    }

    public static class Physics2D
    {
        public static Collider2D OverlapPoint(Vector2 point) => Collider2D.All().FirstOrDefault(c => c.Contains(point));

        // Sends OnTriggerStay2D to both sides of every overlapping pair where one is a trigger.
        internal static void Simulate() {
            List<Collider2D> all = Collider2D.All();
            for (int i = 0; i < all.Count; i++) {
                for (int j = i + 1; j < all.Count; j++) {
                    Collider2D a = all[i], b = all[j];
                    // No Rigidbody2D is needed here, where Unity reports trigger contact only when
                    // one side has one, and no OnTriggerEnter2D or OnTriggerExit2D is ever sent.
                    if ((a.isTrigger || b.isTrigger) && a.Overlaps(b)) {
                        foreach (MonoBehaviour m in a.gameObject.components.OfType<MonoBehaviour>().ToList()) m.Call("OnTriggerStay2D", b);
                        foreach (MonoBehaviour m in b.gameObject.components.OfType<MonoBehaviour>().ToList()) m.Call("OnTriggerStay2D", a);
                    }
                }
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// A fixed step, unlike Unity's measured frame time: 50 frames are one second.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static int frameCount { get; internal set; }
        public static float time => frameCount * deltaTime;
    }

    public enum KeyCode { Escape }
    public enum TouchPhase { Began }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }

    // The host sets what is pressed for one frame; the engine clears it after the frame.
    public static class Input
    {
        public static KeyCode? keyDown;
        public static int mouseButtonDown = -1;
        public static Vector3 mousePosition;
        public static readonly List<Touch> touches = new List<Touch>();

        public static bool GetKeyDown(KeyCode key) => keyDown == key;
        public static bool GetMouseButtonDown(int button) => mouseButtonDown == button;
        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];

        internal static void Clear() {
            keyDown = null;
            mouseButtonDown = -1;
            touches.Clear();
        }
    }

    public enum RuntimePlatform { WindowsPlayer, Android }

    public static class Application
    {
        /// <summary>
        /// Always WindowsPlayer, where Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static void Quit() => Engine.quit = true;
    }

    // Kept for the run, in memory.
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        public static int GetInt(string key, int defaultValue) => ints.TryGetValue(key, out int value) ? value : defaultValue;
        public static void SetInt(string key, int value) => ints[key] = value;
        public static void DeleteAll() => ints.Clear();
    }

    public static class Resources
    {
        /// <summary>
        /// Prefabs taken out with Engine.Prefab are not found here, while Unity also returns loaded
        /// prefab assets.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Loaded.OfType<T>().ToArray();
    }

    public class Font : Object { }
    public class Texture : Object { }
    public class RenderTexture : Texture { }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Color color = new Color(1, 1, 1);
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0;
    }

    // Drawing belongs to the renderer, which the stand-in does not have: it draws nothing.
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public class SpriteRenderer : Behaviour
    {
        private Material ownMaterial;
        public Material material => ownMaterial ??= new Material();
    }

    public class Animator : Behaviour
    {
        private Dictionary<string, int> ints;
        public float speed = 1;
        /// <summary>
        /// Only stores the value; no animation state changes, unlike Unity.
        /// </summary>
        public void SetInteger(string name, int value) => (ints ??= new Dictionary<string, int>())[name] = value;
    }

    public class Canvas : Behaviour { }

    public class RectTransform : Component
    {
        public Vector2 sizeDelta;
        public Vector2 pivot;
    }

    public enum TextAnchor { LowerLeft }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }
}
