// Stand-in for the way Unity finds and calls script messages: by name, by reflection, at any
// access level, the most derived declaration winning. An exception in a message is logged and the
// caller goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static readonly Dictionary<(Type, string, bool), MethodInfo> cache = new Dictionary<(Type, string, bool), MethodInfo>();

        /// <summary>
        /// The message method on the type or its script bases; with an argument a one-parameter
        /// method is preferred, and a parameterless one also receives the message, as in Unity.
        /// </summary>
        internal static MethodInfo Find(Type type, string name, bool hasArg)
        {
            var key = (type, name, hasArg);
            MethodInfo found;
            lock (cache)
            {
                if (cache.TryGetValue(key, out found)) return found;
            }
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                MethodInfo none = null, one = null;
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int count = m.GetParameters().Length;
                    if (count == 0 && none == null) none = m;
                    else if (count == 1 && one == null) one = m;
                }
                found = hasArg ? (one ?? none) : none;
                if (found != null) break;
            }
            lock (cache)
            {
                cache[key] = found;
            }
            return found;
        }

        static bool IsEngineBase(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component)
                || t == typeof(ScriptableObject) || t == typeof(Object) || t == typeof(object);
        }

        /// <summary>
        /// Calls the message if the object has it; returns whether it had one. A message that
        /// returns an IEnumerator (such as IEnumerator Start) runs as a coroutine.
        /// </summary>
        internal static bool Send(Object target, string name, object arg, bool hasArg)
        {
            MethodInfo method = Find(target.GetType(), name, hasArg);
            if (method == null) return false;
            object[] args = method.GetParameters().Length == 1 ? new[] { arg } : new object[0];
            object result;
            try
            {
                result = method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return true;
            }
            catch (ArgumentException e)
            {
                Debug.LogException(e);
                return true;
            }
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour mb = target as MonoBehaviour;
            if (routine != null && mb != null) mb.StartCoroutine(routine);
            return true;
        }
    }
}
