// Stand-in for Unity's UnityEngine.Events: listeners added at run time are kept and Invoke calls
// them for real, in the order they were added. A listener added or removed during an Invoke takes
// effect from the next Invoke, as in Unity. As in Unity, a clone (Instantiate) does not get the
// run-time listeners: they are kept in a delegate, which cloning leaves out. A UnityEvent's
// persistent calls (set in the editor; here read from shipped data, Placeholders.cs) are serialized,
// so a clone keeps them on its own targets, and Invoke calls them before the run-time listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>The listeners in order; each change makes a new delegate, so an Invoke keeps its own.</summary>
        protected Delegate calls;

        internal PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();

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

        internal void InvokePersistentCalls()
        {
            foreach (PersistentCall call in m_PersistentCalls.m_Calls)
                call.Invoke();
        }
    }

    [Serializable]
    internal class PersistentCallGroup
    {
        internal List<PersistentCall> m_Calls = new List<PersistentCall>();
    }

    /// <summary>A call set in the editor: the public method of m_Target, with the argument its m_Mode names.</summary>
    [Serializable]
    internal class PersistentCall
    {
        internal Object m_Target;
        internal string m_MethodName = "";
        /// <summary>Unity's PersistentListenerMode: 1 void, 3 int, 4 float, 5 string, 6 bool.</summary>
        internal int m_Mode = 1;
        internal ArgumentCache m_Arguments = new ArgumentCache();

        object[] Arguments()
        {
            switch (m_Mode)
            {
                case 1: return new object[0];
                case 3: return new object[] { m_Arguments.m_IntArgument };
                case 4: return new object[] { m_Arguments.m_FloatArgument };
                case 5: return new object[] { m_Arguments.m_StringArgument };
                case 6: return new object[] { m_Arguments.m_BoolArgument };
                default: return null;
            }
        }

        /// <summary>The method the call names on target, or null.</summary>
        internal MethodInfo Method(Object target)
        {
            object[] arguments = Arguments();
            if (target == null || arguments == null) return null;
            return target.GetType().GetMethod(m_MethodName, BindingFlags.Public | BindingFlags.Instance, null, Type.GetTypeArray(arguments), null);
        }

        /// <summary>Nothing when the target is gone or has no such method.</summary>
        internal void Invoke()
        {
            MethodInfo method = Method(m_Target);
            if (method != null)
                method.Invoke(m_Target, BindingFlags.DoNotWrapExceptions, null, Arguments(), null);
        }
    }

    [Serializable]
    internal class ArgumentCache
    {
        internal int m_IntArgument;
        internal float m_FloatArgument;
        internal string m_StringArgument = "";
        internal bool m_BoolArgument;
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
            InvokePersistentCalls();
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
