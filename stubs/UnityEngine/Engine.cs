// Stand-in for Unity's player loop: lifecycle messages, frames, coroutines, deferred Destroy, scene loading,
// and Instantiate's cloning (Cloner). Internal; the host and tests drive it through StandIn (StandIn.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        /// <summary>Live GameObjects in creation order (scene and asset ones).</summary>
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static int building, cloning;
        static bool Suppressed => building > 0 || cloning > 0;
        internal static bool inFrame, initDone, quitSent;
        internal static Scene activeScene;
        internal static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static string pendingScene;
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        /// <summary>Raised at the very start of each frame (other stand-ins latch per-frame state here).</summary>
        internal static Action FrameStarting;
        /// <summary>Raised by StandIn.Reset so other stand-ins can forget their static state.</summary>
        internal static Action Resetting;

        internal static void Register(GameObject go) => objects.Add(go);

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        /// <summary>The parameterless instance method of that name, public or private, on the type or a base type.</summary>
        static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }
        static bool Has(Object o, string message) => FindMethod(o.GetType(), message) != null;
        /// <summary>Calls the message if the object has it; an exception is logged (as Unity does) and the caller goes on.
        /// A Start that returns IEnumerator runs as a coroutine.</summary>
        static void Send(Object target, string message)
        {
            var m = FindMethod(target.GetType(), message);
            if (m == null) return;
            try
            {
                var result = m.Invoke(target, null);
                // Any message whose method returns an IEnumerator runs as a coroutine here, not
                // only Start. Unity allows this for Start but not for messages such as Awake or
                // Update.
                if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, target); }
        }

        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        static int Order(Component c)
        {
            var t = c.GetType();
            if (!orders.TryGetValue(t, out var o))
                orders[t] = o = (t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order) ?? 0;
            return o;
        }

        // ---- activation ----
        internal static void ActivateComponent(Component c)
        {
            if (Suppressed || c.destroyed) return;
            var go = c.gameObject;
            if (go.IsAsset || !go.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
                if (c.destroyed || !go.activeInHierarchy) return;
            }
            if (!c.enabledNotified && c.EnabledForMessages)
            {
                c.enabledNotified = true;
                Send(c, "OnEnable");
            }
        }
        internal static void Activate(GameObject go)
        {
            if (Suppressed || go.IsAsset || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray()) ActivateComponent(c);
            foreach (var child in go.transform.children.ToArray()) if (child.gameObject.activeSelf) Activate(child.gameObject);
        }
        internal static void DisableComponent(Component c)
        {
            if (!c.enabledNotified) return;
            c.enabledNotified = false;
            Send(c, "OnDisable");
        }
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                DisableComponent(c);
                if (c is MonoBehaviour mb) StopAllCoroutines(mb);
            }
            foreach (var child in go.transform.children.ToArray()) Deactivate(child.gameObject);
        }
        /// <summary>After a scene build: Awake/OnEnable of every waiting component, in execution order then creation order.</summary>
        internal static void Sweep()
        {
            var list = objects.Where(g => !g.destroyed && !g.IsAsset && g.activeInHierarchy)
                .SelectMany(g => g.components).ToList();
            foreach (var c in list.OrderBy(Order)) ActivateComponent(c);
        }

        internal static RectTransform SwapToRectTransform(GameObject go)
        {
            var old = go.transform;
            var r = new RectTransform { gameObject = go };
            r.CopyLocal(old);
            r.m_Parent = old.m_Parent;
            if (old.m_Parent is not null) old.m_Parent.children[old.m_Parent.children.IndexOf(old)] = r;
            r.children.AddRange(old.children);
            foreach (var c in r.children) c.m_Parent = r;
            go.components[0] = r;
            go.transform = r;
            old.destroyed = true;
            return r;
        }

        // ---- queries ----
        internal static IEnumerable<GameObject> Live() => objects.Where(g => !g.destroyed && !g.IsAsset);
        internal static IEnumerable<T> Find<T>(bool includeInactive) where T : Object
        {
            foreach (var go in Live().ToArray())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) { yield return g; continue; }
                foreach (var c in go.components) if (c is T t && !c.destroyed) yield return t;
            }
        }
        static bool Running(Component c) => !c.destroyed && c.awoken && c.EnabledForMessages && c.gameObject.activeInHierarchy && !c.gameObject.IsAsset;
        static List<Component> RunningComponents(Func<Component, bool> filter) =>
            Live().Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(c => Running(c) && filter(c)).OrderBy(Order).ToList();

        // ---- frame ----
        internal static void Frame(float dt)
        {
            if (inFrame) throw new InvalidOperationException("StandIn.Frame is already running");
            inFrame = true;
            // The engine's thread is the main thread: awaits resume inline where their task completes (the
            // services answer during FrameStarting), never on another thread, as Unity's main-thread context keeps them.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                Time.unscaledDeltaTime = dt;
                // The scaled step is not capped. Unity limits Time.deltaTime to
                // Time.maximumDeltaTime, so a long frame (dt of 2 s at scale 1) gives 2 s here but
                // a clamped value in Unity.
                Time.deltaTime = dt * Time.timeScale;
                Time.time += Time.deltaTime;
                Time.frameCount++;
                FrameStarting?.Invoke();
                // Start before the first Update; repeated for components that Start itself brings in.
                for (int pass = 0; pass < 10; pass++)
                {
                    var todo = RunningComponents(c => !c.started);
                    if (todo.Count == 0) break;
                    foreach (var c in todo) if (!c.started && Running(c)) { c.started = true; Send(c, "Start"); }
                }
                foreach (var c in RunningComponents(c => c.started && Has(c, "Update"))) if (Running(c)) Send(c, "Update");
                RunCoroutines();
                foreach (var c in RunningComponents(c => c is Behaviour))
                    if (Running(c))
                        try { ((Behaviour)c).StandInUpdate(); } catch (Exception ex) { Debug.LogException(ex, c); }
                foreach (var c in RunningComponents(c => c.started && Has(c, "LateUpdate"))) if (Running(c)) Send(c, "LateUpdate");
                FlushDestroys();
                if (pendingScene != null) { var s = pendingScene; pendingScene = null; LoadSceneNow(s); }
                // Application.Quit takes effect at the end of the frame: OnApplicationQuit once to active components.
                if (StandIn.QuitRequested && !quitSent)
                {
                    quitSent = true;
                    foreach (var c in RunningComponents(_ => true)) Send(c, "OnApplicationQuit");
                }
            }
            finally { inFrame = false; }
        }

        // ---- destroy ----
        internal static void DestroyLater(Object o) { if (!pendingDestroy.Contains(o)) pendingDestroy.Add(o); }
        internal static void FlushDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            switch (o)
            {
                case GameObject go:
                    Deactivate(go);
                    DestroyTree(go);
                    go.transform.m_Parent?.children.Remove(go.transform);
                    go.transform.m_Parent = null;
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed.", t);
                    break;
                case Component c:
                    DisableComponent(c);
                    if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                    if (c.awoken) Send(c, "OnDestroy");
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }
        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) if (c.awoken && !c.destroyed) Send(c, "OnDestroy");
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.gameObject);
            foreach (var c in go.components) c.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }
        static void Step(Coroutine co)
        {
            co.steppedFrame = Time.frameCount;
            co.wait = null;
            while (co.stack.Count > 0)
            {
                var e = co.stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, co.owner); break; }
                if (!moved) { co.stack.Pop(); continue; }
                var y = e.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                // Every other yielded value, null included, only makes the coroutine wait one
                // frame, and it resumes after the next Update pass. Unity gives some yield
                // instructions their own timing, such as waiting for the end of the frame, which
                // this loop does not reproduce.
                co.wait = y;
                return;
            }
            Finish(co);
        }
        static void Finish(Coroutine co) { co.done = true; co.stack.Clear(); coroutines.Remove(co); }
        static void RunCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.steppedFrame == Time.frameCount) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                bool ready = co.wait switch
                {
                    WaitForSeconds _ => Time.time >= co.resumeAt,
                    Coroutine other => other.done,
                    _ => true,
                };
                if (ready) Step(co);
            }
        }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.ToArray()) if (ReferenceEquals(co.owner, owner)) Finish(co);
        }

        // ---- scenes ----
        internal static void LoadScene(string name)
        {
            if (inFrame) pendingScene = name;
            else LoadSceneNow(name);
        }
        internal static void LoadSceneNow(string name)
        {
            int index = scenes.FindIndex(s => s.name == name);
            if (index < 0) { Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings."); return; }
            if (!initDone) RunInitializeMethods();
            foreach (var go in objects.ToArray())
                if (!go.destroyed && go.transform.parent is null && !go.isAsset) DestroyNow(go);
            activeScene = new Scene(name);
            building++;
            try { scenes[index].build(); }
            finally { building--; }
            Sweep();
            SceneManager.RaiseSceneLoaded(activeScene, LoadSceneMode.Single);
        }

        static readonly Dictionary<Assembly, List<MethodInfo>> initMethods = new Dictionary<Assembly, List<MethodInfo>>();
        /// <summary>Static [RuntimeInitializeOnLoadMethod] methods of the game (a new play session).</summary>
        internal static void RunInitializeMethods()
        {
            initDone = true;
            var found = new List<MethodInfo>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!initMethods.TryGetValue(asm, out var list))
                {
                    initMethods[asm] = list = new List<MethodInfo>();
                    if (asm == typeof(Object).Assembly || asm.GetReferencedAssemblies().Any(a => a.Name == typeof(Object).Assembly.GetName().Name))
                    {
                        Type[] types;
                        try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
                        foreach (var t in types)
                            foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                                if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)) && m.GetParameters().Length == 0)
                                    list.Add(m);
                    }
                }
                found.AddRange(list);
            }
            foreach (var m in found)
                try { m.Invoke(null, null); } catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }

        internal static void Reset()
        {
            foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parent is null) DestroyNow(go);
            objects.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            scenes.Clear();
            pendingScene = null;
            activeScene = default;
            building = cloning = 0;
            quitSent = false;
            Time.Reset();
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Resetting?.Invoke();
            RunInitializeMethods();
        }
    }

    // ---- coroutine types ----
    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal int steppedFrame;
        internal bool done;
    }
    /// <summary>Waits in scaled time (Time.time).</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // ---- Instantiate ----
    internal static class Cloner
    {
        static readonly Assembly standIn = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 pos, Quaternion rot)? pose)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                var src = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                GameObject root;
                Engine.cloning++;
                try
                {
                    root = CloneTree(src, map);
                    foreach (var pair in map.ToArray())
                        if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, 0);
                    root.name = src.name + "(Clone)";
                    if (pose is { } p) { root.transform.position = p.pos; root.transform.rotation = p.rot; }
                    else if (parent is null) { root.transform.position = src.transform.position; root.transform.rotation = src.transform.rotation; }
                    if (parent is not null) root.transform.SetParent(parent, worldPositionStays);
                }
                finally { Engine.cloning--; }
                Engine.Activate(root);
                return original is GameObject ? root : (Object)map[original];
            }
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<object, object>(), 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            go.m_Active = src.m_Active;
            go.tag = src.tag;
            go.transform.CopyLocal(src.transform);
            if (src.transform is RectTransform sr) ((RectTransform)go.transform).CopyRect(sr);
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var d = go.AddComponentRaw(c.GetType());
                if (c is Behaviour b) ((Behaviour)d).SetEnabledRaw(b.enabled);
                map[c] = d;
            }
            foreach (var child in src.transform.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.m_Parent = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        static bool EngineBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(object) || t == typeof(ValueType);

        /// <summary>Unity's serializer: public or [SerializeField] fields, not [NonSerialized], of a type it can serialize.
        /// Stand-in (built-in) types copy every field but [NonSerialized] ones.</summary>
        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            for (var t = src.GetType(); t != null && !EngineBase(t); t = t.BaseType)
            {
                bool builtIn = t.Assembly == standIn;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly) continue;
                    if (!builtIn && (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !Serializable(f.FieldType))) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
                }
            }
        }
        internal static bool UserSerializable(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System") && !typeof(Delegate).IsAssignableFrom(t);
        internal static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            // Nested containers are accepted here: a jagged array such as int[][] and a list of
            // lists both pass. Unity's serializer does not serialize such multilevel types, so
            // Instantiate would leave those fields at their defaults there.
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.Assembly == standIn || UserSerializable(t);
        }
        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var r) ? r : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && t.Assembly == standIn)) return v;
            if (v is Array a && t.GetArrayRank() == 1)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) n.Add(CopyValue(e, map, depth));
                return n;
            }
            if (depth < 10 && (UserSerializable(t) || (t.Assembly == standIn && !typeof(Delegate).IsAssignableFrom(t))))
            {
                var n = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                    ? (t.IsValueType ? Activator.CreateInstance(t) : RuntimeHelpers.GetUninitializedObject(t))
                    : Activator.CreateInstance(t, true);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return v;
        }
    }
}
