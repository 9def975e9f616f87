// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject.
//
// Lifecycle (driven by Engine in Engine.cs): messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
// OnDestroy, OnApplicationQuit, ...) are found by reflection on any Component, public or private, so a
// built-in stand-in component may declare e.g. a private `void OnEnable()` and get it like a script.
//
// Per-frame hook for built-in components (for the other stand-in files, e.g. NavMeshAgent):
//   override `internal virtual void StandInUpdate()` on a Behaviour subclass. The engine calls it once per
//   frame for every awoken, active and enabled Behaviour, after the scripts' Update and coroutines and before
//   LateUpdate. Engine.FrameStarting (static Action) runs at the very start of StandIn.Frame (e.g. to latch
//   input "this frame" state); Engine.Resetting runs in StandIn.Reset (to forget static state).
// Instantiate copies fields of built-in (stand-in assembly) components all, except [NonSerialized] ones;
// of game scripts only Unity-serialized ones (public or [SerializeField], not [NonSerialized]).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        static int nextId;
        internal readonly int instanceId = ++nextId;
        string m_Name = "";
        // A component's name is its GameObject's name.
        public string name
        {
            get => this is Component c && c.gameObject is not null ? c.gameObject.name : m_Name;
            set { if (this is Component c && c.gameObject is not null) c.gameObject.name = value; else m_Name = value ?? ""; }
        }
        public override string ToString() => destroyed ? "null" : $"{name} ({GetType().FullName})";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceId;

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (b is null) return IsNull(a);
            if (a is null) return IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, true, (position, rotation));

        /// <summary>Deferred to the end of the current (or next) frame.</summary>
        public static void Destroy(Object obj) { if (obj) Engine.DestroyLater(obj); }

        /// <summary>
        /// sortMode is ignored in this stub and results come in Engine.Find's order, unlike Unity,
        /// which sorts them by instance ID when given FindObjectsSortMode.InstanceID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object => Engine.Find<T>(findObjectsInactive == FindObjectsInactive.Include).ToArray();
        public static T FindAnyObjectByType<T>() where T : Object => Engine.Find<T>(false).FirstOrDefault();
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => Engine.Find<T>(findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool m_Active = true, isAsset;
        public Transform transform { get; internal set; }
        public string tag { get; set; } = "Untagged";

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && components.Contains(typeof(RectTransform));
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Engine.Register(this);
            if (components != null) foreach (var t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        internal bool IsAsset => transform.root.gameObject.isAsset;
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool was = activeInHierarchy;
            m_Active = value;
            bool now = activeInHierarchy;
            if (!was && now) Engine.Activate(this);
            else if (was && !now) Engine.Deactivate(this);
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform)) return transform is RectTransform r ? r : Engine.SwapToRectTransform(this);
            if (Attribute.IsDefined(type, typeof(DisallowMultipleComponent), true) && GetComponent(type)) return null;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!GetComponent(req.m_Type0)) AddComponent(req.m_Type0);
            var c = AddComponentRaw(type);
            Engine.ActivateComponent(c);
            return c;
        }
        internal Component AddComponentRaw(Type type)
        {
            if (type == typeof(RectTransform) && !(transform is RectTransform)) return Engine.SwapToRectTransform(this);
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => transform.GetComponent<T>();
        public Component GetComponent(Type type) => transform.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
    }

    public class Component : Object
    {
        GameObject m_GameObject;
        // Lifecycle bookkeeping (Engine).
        internal bool awoken, enabledNotified, started;
        public GameObject gameObject { get => m_GameObject; internal set => m_GameObject = value; }
        public Transform transform => m_GameObject?.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        internal virtual bool EnabledForMessages => true;

        public T GetComponent<T>()
        {
            foreach (var c in gameObject.components) if (c is T t && !c.destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in gameObject.components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && !o); }
        public T[] GetComponents<T>() => gameObject.components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.components) if (c is T x && !c.destroyed) list.Add(x);
            foreach (var child in t.children) Collect(child, includeInactive, list);
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.components) if (c is T x && !c.destroyed) return x;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (value) Engine.ActivateComponent(this);
                else Engine.DisableComponent(this);
            }
        }
        public bool isActiveAndEnabled => enabledNotified;
        internal override bool EnabledForMessages => m_Enabled;
        internal void SetEnabledRaw(bool value) => m_Enabled = value;
        /// <summary>Per-frame hook for built-in stand-in components (see the header of this file).</summary>
        internal virtual void StandInUpdate() { }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject || !gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!", this);
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// This stub only constructs the object and sends it no Awake or OnEnable, unlike Unity,
        /// which calls both on a new ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }
}
