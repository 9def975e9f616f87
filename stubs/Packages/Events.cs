// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent): plain delegate lists, runtime listeners only.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not serialized, so an instantiated copy starts without them (as in Unity).
        [NonSerialized] List<Delegate> calls;
        List<Delegate> Calls => calls ??= new List<Delegate>();
        protected void Add(Delegate d) => Calls.Add(d);
        protected void Remove(Delegate d) => Calls.RemoveAll(c => c.Equals(d));
        public void RemoveAllListeners() => Calls.Clear();
        // A snapshot, so listeners added or removed while invoking take effect from the next Invoke.
        protected Delegate[] Snapshot() => Calls.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }
}
