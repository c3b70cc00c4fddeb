// Stand-in for Unity's UnityEngine.MonoBehaviour: a script component. The stand-in's runtime calls
// its messages (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy,
// OnApplicationPause/Focus/Quit) by reflection at any access level, and runs its coroutines and
// Invoke timers (Engine.cs, Coroutines.cs).
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_OnEnableCalled;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (Coroutine c in m_Coroutines.ToArray())
                if (c.m_Routine == routine) Coroutines.Stop(c);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null || routine.m_Owner != this) return;
            Coroutines.Stop(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_Coroutines.ToArray()) Coroutines.Stop(c);
        }

        public void Invoke(string methodName, float time)
        {
            Invokes.Add(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Invokes.Add(this, methodName, time, repeatRate);
        }

        public void CancelInvoke() { Invokes.Cancel(this, null); }

        public void CancelInvoke(string methodName) { Invokes.Cancel(this, methodName); }

        public bool IsInvoking(string methodName) { return Invokes.IsInvoking(this, methodName); }
    }
}
