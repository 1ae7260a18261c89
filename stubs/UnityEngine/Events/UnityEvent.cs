// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityEvent<T>, UnityAction delegates): working,
// listeners added at run time are kept in order and called by Invoke; an exception in a listener goes on
// to the caller of Invoke. As in Unity, listeners added at run time are not copied by Instantiate.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // The run-time listeners of one event.
    internal sealed class InvokableCallList
    {
        private readonly List<Delegate> m_Calls = new List<Delegate>();

        public void Add(Delegate d) { if (d != null) m_Calls.Add(d); }

        public void Remove(Delegate d)
        {
            int i = m_Calls.LastIndexOf(d);
            if (i >= 0) m_Calls.RemoveAt(i);
        }

        public void Clear() { m_Calls.Clear(); }

        public Delegate[] Snapshot() { return m_Calls.ToArray(); }
    }

    public abstract class UnityEventBase
    {
        internal InvokableCallList m_Calls = new InvokableCallList();

        public void RemoveAllListeners() { m_Calls.Clear(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { m_Calls.Add(call); }
        public void RemoveListener(UnityAction call) { m_Calls.Remove(call); }
        public void Invoke()
        {
            foreach (Delegate d in m_Calls.Snapshot())
                ((UnityAction)d)();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { m_Calls.Add(call); }
        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in m_Calls.Snapshot())
                ((UnityAction<T0>)d)(arg0);
        }
    }
}
