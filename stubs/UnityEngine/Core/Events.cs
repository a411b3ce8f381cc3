// Stand-in for UnityEngine.Events: UnityEvent with 0, 1 and 2 arguments, and its listener delegates.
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
        [NonSerialized] internal List<Delegate> listeners = new List<Delegate>();

        protected void Add(Delegate d) => listeners.Add(d);
        protected void Remove(Delegate d) => listeners.Remove(d);
        protected IEnumerable<Delegate> Snapshot() => listeners.ToArray();
        public void RemoveAllListeners() => listeners.Clear();

        /// <summary>A copy whose listeners on copied objects call the copies, as Instantiate gives.</summary>
        internal UnityEventBase Clone(IDictionary<object, object> copies)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            // Every listener is copied and retargeted here; Unity's clone gets only listeners set
            // in the inspector, not those added by AddListener.
            copy.listeners = listeners.ConvertAll(d => d.Target != null && copies.TryGetValue(d.Target, out var to)
                ? Delegate.CreateDelegate(d.GetType(), to, d.Method) : d);
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (UnityAction a in Snapshot()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in Snapshot()) a(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> a in Snapshot()) a(arg0, arg1);
        }
    }
}
