// Plain stand-in for Unity's UnityEvent (UnityEngine.Events): runtime listeners added, removed and invoked in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only runtime listeners are kept; persistent listeners set in the Inspector, which
        /// Unity's UnityEvent also invokes, have no counterpart here.
        /// </summary>
        [NonSerialized] List<Delegate> listeners;

        protected void Add(Delegate call) { if (call != null) (listeners ??= new List<Delegate>()).Add(call); }
        protected void Remove(Delegate call) => listeners?.RemoveAll(d => d.Equals(call));
        public void RemoveAllListeners() => listeners?.Clear();
        protected Delegate[] Calls() => listeners == null ? Array.Empty<Delegate>() : listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (Delegate d in Calls()) ((UnityAction)d)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (Delegate d in Calls()) ((UnityAction<T0>)d)(arg0); }
    }
}
