// Stand-in for the Unity engine: UnityEngine.Events (UnityAction, UnityEvent) with runtime listeners only.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        // Listeners pile up in order, duplicates included, until removed.
        internal readonly List<System.Delegate> m_Calls = new List<System.Delegate>();

        internal void Add(System.Delegate d) { if (d != null) m_Calls.Add(d); }
        internal void Remove(System.Delegate d) => m_Calls.RemoveAll(c => c.Equals(d));
        // Listeners added or removed during an Invoke take effect from the next Invoke, as in Unity.
        internal System.Delegate[] Snapshot() => m_Calls.ToArray();

        public void RemoveAllListeners() => m_Calls.Clear();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);
        public void Invoke() { foreach (UnityAction a in Snapshot()) a(); }
    }

    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in Snapshot()) a(arg0); }
    }
}
