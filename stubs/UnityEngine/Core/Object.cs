// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;

        string nameField;

        /// <summary>A component's name is its object's name.</summary>
        public string name
        {
            get => this is Component c && c.gameObject != null ? c.gameObject.name : nameField;
            set
            {
                if (this is Component c && c.gameObject != null) c.gameObject.name = value;
                else nameField = value;
            }
        }

        public int GetInstanceID() => id;

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object other && this == other;
        public override int GetHashCode() => id;
        /// <summary>
        /// Gives the bare name, unlike Unity, which appends the type in brackets, as "Cube
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name;

        public static void Destroy(Object obj) => Engine.Destroy(obj);
        public static void DontDestroyOnLoad(Object target) => Engine.Keep(target);

        public static T Instantiate<T>(T original) where T : Object => Engine.Instantiate(original, null, null, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Instantiate(original, null, null, parent, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Engine.Instantiate(original, position, rotation, null, true);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Engine.Instantiate(original, position, rotation, parent, true);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool prefab;
        internal bool pendingDestroy;
        internal int scene;
        bool active = true;

        public Transform transform { get; internal set; }
        /// <summary>
        /// Any string is accepted as a tag here. Unity throws when the tag is not defined in the
        /// tag manager, and logs an error for a layer outside 0 to 31.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.Attach(this);
            Engine.Created(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsPrefab => transform.root.gameObject.prefab;

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool before = activeInHierarchy;
            active = value;
            Engine.ActiveChanged(this, before);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { req.m_Type0, req.m_Type1 })
                {
                    if (t != null && GetComponent(t) == null) AddComponent(t);
                }
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!type.IsInstanceOfType(transform)) transform.Replace((Transform)Activator.CreateInstance(type, true));
                return transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        internal IEnumerable<Component> All => components.Prepend(transform);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => All.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            void Walk(GameObject go)
            {
                if (!includeInactive && !go.activeInHierarchy) return;
                list.AddRange(go.All.Where(c => !c.destroyed).OfType<T>());
                foreach (var child in go.transform.children) Walk(child.gameObject);
            }
            Walk(this);
            return list.ToArray();
        }

        /// <summary>
        /// Checks inactive objects as well. Unity's GetComponentInParent without includeInactive
        /// looks only at active game objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>Calls the method on every component of this object, as the engine's SendMessage.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var c in All.ToList())
            {
                if (!c.destroyed) Engine.Call(c, methodName, value);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        internal bool awoken, started, enabledCalled;
        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
        internal virtual bool IsEnabled => true;
    }

    public class Behaviour : Component
    {
        bool enabledField = true;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                Engine.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
        internal override bool IsEnabled => enabledField;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object. Unity's CreateInstance also calls Awake and OnEnable on the
        /// new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    /// <summary>Placeholder art: it has only a name, as nothing is drawn.</summary>
    public class Texture : Object { }

    public class Texture2D : Texture
    {
        /// <summary>
        /// The width and height are dropped, unlike Unity, where the texture is created at that
        /// size.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class PropertyAttribute : Attribute { }

    public class HeaderAttribute : PropertyAttribute
    {
        /// <summary>
        /// The header text is dropped, unlike Unity, which keeps it in the attribute's header
        /// field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    public class RangeAttribute : PropertyAttribute
    {
        /// <summary>
        /// The limits are dropped, unlike Unity, which keeps them in the attribute's min and max
        /// fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type type) { m_Type0 = type; }
        public RequireComponent(Type type, Type type2) { m_Type0 = type; m_Type1 = type2; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public int order;
        public DefaultExecutionOrder(int order) { this.order = order; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace AYellowpaper.SerializedCollections
{
    /// <summary>Stand-in for Serialized Collections: a plain Dictionary.</summary>
    public class SerializedDictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> { }
}
