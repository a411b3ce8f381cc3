// Stand-in for the Unity engine's player loop, driven by a host (the example program or a test):
// object lifecycle, frames, coroutines, instantiation and scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        int waitFrame;
        float waitTime;
        YieldInstruction waitOn;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        protected internal override bool KeepWaiting => !done;
        internal void Stop() => done = true;
        internal bool Ready => (waitOn == null || !waitOn.KeepWaiting) && Time.frameCount >= waitFrame && Time.time >= waitTime - 1e-4f;

        /// <summary>Runs until the routine yields something to wait for, or ends.</summary>
        internal void Advance()
        {
            waitOn = null;
            while (!done)
            {
                var top = stack.Peek();
                // An exception thrown by the routine is not caught, so it leaves Engine.Step or
                // StartCoroutine; Unity logs it and ends only that coroutine.
                if (!top.MoveNext())
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                waitFrame = Time.frameCount + 1;
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        waitTime = Time.time + w.seconds;
                        return;
                    case YieldInstruction y:
                        waitOn = y;
                        return;
                    default:
                        return;
                }
            }
        }
    }

    public static class Engine
    {
        public static float StepTime = 1f / 60f;
        public static event Action TweenStep;
        public static event Action PhysicsStep;
        public static event Action Resetting;

        const int KeptScene = -1;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> pendingWake = new List<Component>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        static int building;
        static int buildScene;

        // ---- host API ----

        public static void Step()
        {
            Time.frameCount++;
            Time.deltaTime = StepTime;
            Time.time += StepTime;
            Input.BeginFrame();
            SceneManager.Tick();
            foreach (var c in LiveComponents())
            {
                if (!c.started && Alive(c))
                {
                    c.started = true;
                    Call(c, "Start");
                }
            }
            foreach (var c in LiveComponents()) if (c.started && Alive(c)) Call(c, "Update");
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || !co.owner || !co.owner.gameObject.activeInHierarchy) co.done = true;
                else if (co.Ready) co.Advance();
            }
            coroutines.RemoveAll(co => co.done);
            foreach (var c in LiveComponents()) if (c.started && Alive(c)) Call(c, "LateUpdate");
            TweenStep?.Invoke();
            // Physics runs once per step, after LateUpdate and with no fixed timestep; Unity steps
            // physics at a fixed rate before Update, zero or more times a frame.
            PhysicsStep?.Invoke();
            foreach (var o in toDestroy.ToArray()) DestroyNow(o);
            toDestroy.Clear();
            Input.EndFrame();
        }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / StepTime - 1e-3);
            for (int i = 0; i < frames; i++) Step();
        }

        public static void Build(Action build) => Build(build, SceneManager.ActiveHandle);

        internal static void Build(Action build, int scene)
        {
            int outerScene = buildScene;
            building++;
            buildScene = scene;
            try
            {
                build();
            }
            finally
            {
                building--;
                buildScene = outerScene;
            }
            if (building == 0) WakePending();
        }

        public static void RegisterScene(string path, Action build) => SceneManager.buildScenes.Add((path, build));

        public static GameObject Prefab(string name) => new GameObject(name) { prefab = true };

        public static void Reset()
        {
            foreach (var go in objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    try { DestroyNow(go); } catch (Exception) { }
                }
            }
            objects.Clear();
            pendingWake.Clear();
            toDestroy.Clear();
            coroutines.Clear();
            building = 0;
            Time.time = 0;
            Time.frameCount = 0;
            Time.deltaTime = 0;
            Input.Reset();
            PlayerPrefs.Reset();
            Application.QuitRequested = false;
            SceneManager.Reset();
            Resetting?.Invoke();
        }

        public static void Set(object target, string field, object value)
        {
            var m = Member(target.GetType(), field);
            if (m is FieldInfo f) f.SetValue(target, value);
            else ((PropertyInfo)m).SetValue(target, value);
        }

        public static T Get<T>(object target, string field)
        {
            var m = Member(target.GetType(), field);
            return (T)(m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target));
        }

        static MemberInfo Member(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var m = t.GetMember(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x is FieldInfo || x is PropertyInfo);
                if (m != null) return m;
            }
            throw new MissingMemberException(type.Name, name);
        }

        // ---- lifecycle ----

        internal static IEnumerable<T> Live<T>() => objects.Where(go => !go.destroyed && !go.IsPrefab && go.activeInHierarchy)
            .SelectMany(go => go.components).Where(c => !c.destroyed && c.awoken).OfType<T>();

        static List<Component> LiveComponents() => Live<Component>().Where(c => c.IsEnabled).OrderBy(Order).ToList();

        static bool Alive(Component c) => !c.destroyed && c.IsEnabled && !c.gameObject.pendingDestroy && c.gameObject.activeInHierarchy;

        static int Order(Component c)
        {
            var type = c.GetType();
            if (!orders.TryGetValue(type, out int order)) orders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
            return order;
        }

        internal static void Created(GameObject go)
        {
            objects.Add(go);
            go.scene = building > 0 && buildScene != 0 ? buildScene : SceneManager.ActiveHandle;
        }

        internal static void Added(Component c)
        {
            InitSerialized(c, c.GetType(), 0);
            if (building > 0) pendingWake.Add(c);
            else Wake(new[] { c });
        }

        static void WakePending()
        {
            var list = pendingWake.OrderBy(Order).ToList();
            pendingWake.Clear();
            Wake(list);
        }

        static void Wake(IEnumerable<Component> list)
        {
            foreach (var c in list)
            {
                var go = c.gameObject;
                if (c.destroyed || go.IsPrefab || !go.activeInHierarchy) continue;
                if (!c.awoken)
                {
                    c.awoken = true;
                    Call(c, "Awake");
                }
                if (c.IsEnabled && !c.enabledCalled && !c.destroyed && go.activeInHierarchy)
                {
                    c.enabledCalled = true;
                    Call(c, "OnEnable");
                }
            }
        }

        static void Disable(Component c)
        {
            if (!c.enabledCalled) return;
            c.enabledCalled = false;
            Call(c, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool before)
        {
            bool after = go.activeInHierarchy;
            if (before == after || go.IsPrefab) return;
            var comps = go.GetComponentsInChildren<Component>(true);
            if (after)
            {
                Wake(comps.Where(c => building == 0 || c.awoken));
                return;
            }
            foreach (var c in comps.Where(c => !c.gameObject.activeInHierarchy)) Disable(c);
            foreach (var co in coroutines) if (!co.owner || !co.owner.gameObject.activeInHierarchy) co.done = true;
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.awoken || !b.gameObject.activeInHierarchy || b.gameObject.IsPrefab) return;
            if (b.enabled) Wake(new[] { b });
            else Disable(b);
        }

        internal static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go) go.pendingDestroy = true;
            toDestroy.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (!obj) return;
            // Destroying a Transform falls through to the code below and removes its whole
            // GameObject; Unity refuses to destroy a Transform component and logs an error
            // instead.
            if (obj is Component comp && !(comp is Transform))
            {
                Disable(comp);
                if (comp.awoken) Call(comp, "OnDestroy");
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
                foreach (var co in coroutines) if (co.owner == (object)comp) co.done = true;
                return;
            }
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go == null)
            {
                obj.destroyed = true;
                return;
            }
            var comps = go.GetComponentsInChildren<Component>(true);
            foreach (var c in comps) Disable(c);
            foreach (var c in comps.Where(c => c.awoken && !(c is Transform))) Call(c, "OnDestroy");
            foreach (var c in comps)
            {
                c.destroyed = true;
                c.gameObject.destroyed = true;
                objects.Remove(c.gameObject);
            }
            foreach (var co in coroutines) if (co.owner != null && co.owner.destroyed) co.done = true;
            go.transform.parent?.children.Remove(go.transform);
        }

        internal static void Keep(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object keeps its whole root here; Unity's DontDestroyOnLoad works only on
            // root objects and warns for any other.
            if (go != null) go.transform.root.gameObject.scene = KeptScene;
        }

        /// <summary>Destroys every object that DontDestroyOnLoad did not keep.</summary>
        internal static void UnloadScenes()
        {
            foreach (var go in objects.Where(o => o.transform.parent == null && o.scene != KeptScene && !o.prefab).ToArray())
            {
                DestroyNow(go);
            }
        }

        // ---- calls by name ----

        /// <summary>Calls the most derived method of that name, whatever its access, as the engine's messages do.</summary>
        internal static void Call(Component c, string name, object arg = null)
        {
            var type = c.GetType();
            if (!methods.TryGetValue((type, name), out var found))
            {
                found = new MethodInfo[2];
                for (var t = type; t != null && t != typeof(Component); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        int n = m.GetParameters().Length;
                        if (m.Name == name && n < 2 && found[n] == null) found[n] = m;
                    }
                }
                methods[(type, name)] = found;
            }
            var method = arg != null && found[1] != null ? found[1] : found[0];
            if (method == null) return;
            try
            {
                var result = method.Invoke(c, method.GetParameters().Length == 1 ? new[] { arg } : null);
                // Any message that returns an enumerator is started as a coroutine, Awake
                // included; in Unity, Awake cannot act as a coroutine.
                if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                // The exception leaves Call, so an exception in one component's Update ends the
                // whole Step; Unity logs an exception from a message and goes on with the other
                // components.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            co.Advance();
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines) if (co.owner == owner && co.root == routine) co.done = true;
        }

        // ---- instantiation and serialized fields ----

        internal static T Instantiate<T>(T original, Vector3? position, Quaternion? rotation, Transform parent, bool world) where T : Object
        {
            var source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone;
            building++;
            try
            {
                clone = CloneTree(source, map);
                clone.name = source.name + "(Clone)";
                foreach (var pair in map.ToArray())
                {
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, from.GetType(), map, 0);
                }
                // The world argument is ignored, so the clone always keeps its local position,
                // rotation and scale under the new parent; Unity with instantiateInWorldSpace true
                // keeps the original's world pose instead.
                clone.transform.SetParent(parent, false);
                if (position.HasValue) clone.transform.position = position.Value;
                if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            }
            finally
            {
                building--;
            }
            if (building == 0) WakePending();
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.SetActive(source.activeSelf);
            if (source.transform is RectTransform rect)
            {
                go.AddComponent<RectTransform>();
                ((RectTransform)go.transform).anchoredPosition = rect.anchoredPosition;
            }
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components)
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                pendingWake.Add(copy);
                if (c is Behaviour b && !b.enabled) ((Behaviour)copy).enabled = false;
                map[c] = copy;
            }
            foreach (var child in source.transform.children) CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool ours = f.DeclaringType.Assembly == typeof(Engine).Assembly;
                    if ((f.Attributes & FieldAttributes.NotSerialized) == 0 && (ours || f.IsPublic || f.IsDefined(typeof(SerializeField)))) yield return f;
                }
            }
        }

        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map, int depth)
        {
            foreach (var f in SerializedFields(type)) f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var mapped)) return mapped;
            var t = v.GetType();
            if (v is Object || v is string || v is Delegate || t.IsValueType || depth > 8) return v;
            if (v is UnityEventBase e) return e.Clone(map);
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            // Dictionaries are copied into the clone here; Unity's serializer skips dictionary
            // fields, so its clones do not get them.
            if (v is IDictionary d && t.IsGenericType)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry kv in d) nd[CopyValue(kv.Key, map, depth + 1)] = CopyValue(kv.Value, map, depth + 1);
                return nd;
            }
            if (v is IList l && t.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var x in l) nl.Add(CopyValue(x, map, depth + 1));
                return nl;
            }
            // A public or SerializeField field holding a class without the Serializable attribute
            // ends up sharing the original's object with the clone; Unity does not serialize such
            // a field, so its clone does not receive that object.
            if (!t.IsDefined(typeof(SerializableAttribute), false)) return v;
            var n = Activator.CreateInstance(t, true);
            // Mapping the copy makes fields that shared one object share one copy; Unity
            // serializes such objects inline, so its clone gets a separate copy for each field.
            map[v] = n;
            CopyFields(v, n, t, map, depth + 1);
            return n;
        }

        /// <summary>As the engine's serializer does, serialized fields of serializable classes, lists,
        /// arrays and strings are never null.</summary>
        static void InitSerialized(object target, Type type, int depth)
        {
            if (depth > 6) return;
            foreach (var f in SerializedFields(type).Where(f => f.DeclaringType.Assembly != typeof(Engine).Assembly || f.IsPublic))
            {
                var ft = f.FieldType;
                var current = f.GetValue(target);
                if (current != null)
                {
                    if (!ft.IsValueType && !(current is Object) && ft.IsDefined(typeof(SerializableAttribute), false)) InitSerialized(current, ft, depth + 1);
                    continue;
                }
                object value = null;
                if (ft == typeof(string)) value = "";
                else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                else if (typeof(Object).IsAssignableFrom(ft) || ft.IsAbstract || ft.IsInterface || typeof(Delegate).IsAssignableFrom(ft)) continue;
                else if (ft.IsGenericType && (typeof(IList).IsAssignableFrom(ft) || typeof(IDictionary).IsAssignableFrom(ft))) value = Activator.CreateInstance(ft);
                else if (ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    value = Activator.CreateInstance(ft);
                    InitSerialized(value, ft, depth + 1);
                }
                if (value != null) f.SetValue(target, value);
            }
        }
    }
}
