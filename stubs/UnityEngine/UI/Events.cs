// Stand-in for Unity's UnityEngine.Events: listeners added at run time are kept and Invoke calls
// them for real, in the order they were added. A listener added or removed during an Invoke takes
// effect from the next Invoke, as in Unity. As in Unity, a clone (Instantiate) does not get the
// run-time listeners: they are kept in a delegate, which cloning leaves out.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>The listeners in order; each change makes a new delegate, so an Invoke keeps its own.</summary>
        protected Delegate calls;

        protected void AddCall(Delegate call)
        {
            calls = Delegate.Combine(calls, call);
        }

        /// <summary>Every entry of that listener goes.</summary>
        protected void RemoveCall(Delegate call)
        {
            calls = Delegate.RemoveAll(calls, call);
        }

        public void RemoveAllListeners()
        {
            calls = null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction call)
        {
            RemoveCall(call);
        }

        public void Invoke()
        {
            UnityAction listeners = (UnityAction)calls;
            if (listeners != null)
                listeners();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            AddCall(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            RemoveCall(call);
        }

        public void Invoke(T0 arg0)
        {
            UnityAction<T0> listeners = (UnityAction<T0>)calls;
            if (listeners != null)
                listeners(arg0);
        }
    }
}
