// Stand-in for the game engine's object model (UnityEngine): objects, the GameObject/Transform tree,
// behaviours and a frame loop that the start program drives. No rendering; only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;

        public string name { get; set; } = "";

        public int GetInstanceID() => id;

        // The engine's null check: a destroyed object compares equal to null and converts to false.
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => id;
        /// <summary>
        /// Gives the name alone, where Unity's Object.ToString adds the type in brackets after the
        /// name.
        /// </summary>
        public override string ToString() => name;

        /// <summary>
        /// Destroys at once and calls OnDestroy during this call, like Unity's DestroyImmediate;
        /// Unity's Destroy waits until the end of the current frame, so the object stays alive
        /// until then.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            EngineLoop.roots.Add(transform);
            foreach (Type type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        /// <summary>
        /// Only sets the flag; Unity also calls OnEnable or OnDisable on the object's enabled
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            // Awake runs here even on an inactive object, where Unity waits until the object is
            // activated; Start and OnEnable are never called in this stub, while Unity calls both.
            EngineLoop.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components)
                if (c is T t) return t;
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive) where T : class
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive, true);
            return found.Count > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive, false);
            return found.ToArray();
        }

        // Depth first, this object before its children, as the engine searches.
        void Collect<T>(List<T> found, bool includeInactive, bool firstOnly) where T : class
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
                if (c is T t) { found.Add(t); if (firstOnly) return; }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(found, includeInactive, firstOnly);
                if (firstOnly && found.Count > 0) return;
            }
        }

        internal void RemoveComponent(Component c)
        {
            EngineLoop.Call(c, "OnDestroy");
            c.destroyed = true;
            components.Remove(c);
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyTree();
            foreach (Component c in components.ToArray())
                if (!(c is Transform)) RemoveComponent(c);
            transform.SetParent(null, false);
            EngineLoop.roots.Remove(transform);
            transform.destroyed = true;
            destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public new string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) where T : class => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class => gameObject.GetComponentsInChildren<T>(includeInactive);

        public bool TryGetComponent<T>(out T component) where T : class
        {
            component = GetComponent<T>();
            return component != null;
        }

        public override string ToString() => gameObject.name;
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag: setting it calls no OnEnable or OnDisable, as Unity does.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 position;

        public Transform parent { get; private set; }
        public int childCount => children.Count;
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
        public virtual Vector3 localPosition { get => position; set => position = value; }

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Matches only the exact name of a direct child; Unity's Transform.Find also takes a
        /// slash-separated path into deeper children.
        /// </summary>
        public Transform Find(string childName)
        {
            foreach (Transform child in children)
                if (child.gameObject.name == childName) return child;
            return null;
        }

        // Local position, scale and size are kept; the engine stand-in has no rotation.
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // worldPositionStays is ignored here, while in Unity true changes local position and
            // scale so that the world position stays.
            if (parent != null) parent.children.Remove(this);
            else EngineLoop.roots.Remove(this);
            parent = newParent;
            if (parent != null) parent.children.Add(this);
            else EngineLoop.roots.Add(this);
        }

        public int GetSiblingIndex() => parent != null ? parent.children.IndexOf(this) : EngineLoop.roots.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            List<Transform> list = parent != null ? parent.children : EngineLoop.roots;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            return parent != null ? parent.TransformPoint(local) : local;
        }

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 p = (parent != null ? parent.InverseTransformPoint(world) : world) - localPosition;
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }
    }

    // A rectangle laid out in its parent's rectangle by anchors (fractions of the parent), a pivot,
    // an anchored position and a size delta, as the engine's UI does.
    public sealed class RectTransform : Transform
    {
        float z;

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = pr.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float h = pr.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        // Offsets of the lower-left and upper-right corners from their anchors.
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 max = offsetMax;
                sizeDelta = max - value;
                anchoredPosition = value + Vector2.Scale(sizeDelta, pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 min = offsetMin;
                sizeDelta = value - min;
                anchoredPosition = min + Vector2.Scale(sizeDelta, pivot);
            }
        }

        // The pivot's place in the parent: the anchor point between anchorMin and anchorMax, plus anchoredPosition.
        Vector2 AnchorPoint()
        {
            Rect pr = ParentRect;
            Vector2 a = anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot);
            return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
        }

        public override Vector3 localPosition
        {
            get { Vector2 p = AnchorPoint() + anchoredPosition; return new Vector3(p.x, p.y, z); }
            set { anchoredPosition = new Vector2(value.x, value.y) - AnchorPoint(); z = value.z; }
        }

        // Bottom-left, top-left, top-right, bottom-right, in world space.
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            corners[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
            corners[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
            corners[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        // Set by the start program, standing in for the mouse.
        public static Vector3 mousePosition { get; set; }

        // True only during the frame in which the key was pressed.
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    /// <summary>
    /// The frame loop the start program drives: each frame advances the unscaled time, calls Update
    /// and then LateUpdate on every enabled behaviour of an active object, then releases the keys
    /// pressed for that frame.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public const float FrameTime = 1f / 60f;

        // The key counts as pressed during the next frame only.
        public static void Press(KeyCode key) => pressed.Add(key);

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Input.down.Clear();
                Input.down.UnionWith(pressed);
                pressed.Clear();
                Time.unscaledTime += FrameTime;
                foreach (string phase in new[] { "Update", "LateUpdate" })
                    foreach (Behaviour b in ActiveBehaviours())
                        if (b && b.enabled) Call(b, phase);
                Input.down.Clear();
            }
        }

        static List<Behaviour> ActiveBehaviours()
        {
            var list = new List<Behaviour>();
            foreach (Transform root in roots.ToArray()) Walk(root, list);
            return list;
        }

        static void Walk(Transform t, List<Behaviour> list)
        {
            if (!t.gameObject.activeSelf) return;
            foreach (Component c in t.gameObject.components)
                if (c is Behaviour b) list.Add(b);
            foreach (Transform child in t.children) Walk(child, list);
        }

        // Calls a message method (Awake, Update, LateUpdate, OnDestroy) that the component declares.
        // An exception is logged and the loop goes on, as in the engine.
        internal static void Call(Component c, string method)
        {
            Type type = c.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo m))
            {
                for (Type t = type; m == null && t != null && t != typeof(Component); t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[(type, method)] = m;
            }
            if (m == null) return;
            try { m.Invoke(c, null); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(type.Name + "." + method + ": " + e.InnerException); }
        }
    }
}
