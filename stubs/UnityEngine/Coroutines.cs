// Stand-in for Unity's coroutine scheduler and MonoBehaviour.Invoke timers. A coroutine runs its
// first step at once; afterwards it resumes as its yield asks: null (or any other value) after
// the next frame's Update, WaitForSeconds after that much scaled time, WaitForFixedUpdate after
// the next FixedUpdate, WaitForEndOfFrame at the end of the frame, a Coroutine when that one ends,
// an AsyncOperation when it is done, and an IEnumerator (CustomYieldInstruction and WWW included)
// runs nested until it ends. Coroutines stop when their script is destroyed or its object is
// deactivated; an exception ends the coroutine and is logged.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal static class Coroutines
    {
        internal enum Wait { NextFrame, Seconds, FixedUpdate, EndOfFrame, Coroutine, Async }

        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine routine is null.");
                return null;
            }
            if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine();
            c.m_Owner = owner;
            c.m_Routine = routine;
            c.m_Stack.Push(routine);
            owner.m_Coroutines.Add(c);
            running.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy)
                {
                    Stop(c);
                    return;
                }
                IEnumerator top = c.m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(c);
                    return;
                }
                if (c.m_Done) return;
                if (!more)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                IEnumerator nested = yielded as IEnumerator;
                if (nested != null)
                {
                    c.m_Stack.Push(nested);
                    continue;
                }
                SetWait(c, yielded);
                return;
            }
        }

        static void SetWait(Coroutine c, object yielded)
        {
            c.m_WaitFrame = Time.frameCount;
            c.m_WaitTarget = yielded;
            if (yielded is WaitForSeconds)
            {
                c.m_Wait = Wait.Seconds;
                c.m_WaitUntil = Time.s_Time + ((WaitForSeconds)yielded).m_Seconds;
            }
            else if (yielded is WaitForFixedUpdate) c.m_Wait = Wait.FixedUpdate;
            else if (yielded is WaitForEndOfFrame) c.m_Wait = Wait.EndOfFrame;
            else if (yielded is Coroutine) c.m_Wait = ((Coroutine)yielded).m_Done ? Wait.NextFrame : Wait.Coroutine;
            else if (yielded is AsyncOperation) c.m_Wait = Wait.Async;
            else c.m_Wait = Wait.NextFrame;
        }

        static void Finish(Coroutine c)
        {
            Stop(c);
            foreach (Coroutine waiting in running.ToArray())
            {
                if (!waiting.m_Done && waiting.m_Wait == Wait.Coroutine && waiting.m_WaitTarget == c)
                    Step(waiting);
            }
        }

        internal static void Stop(Coroutine c)
        {
            c.m_Done = true;
            running.Remove(c);
            c.m_Owner.m_Coroutines.Remove(c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in owner.m_Coroutines.ToArray()) Stop(c);
        }

        internal static void ResumeFixed() { Resume(Wait.FixedUpdate); }

        internal static void ResumeEndOfFrame() { Resume(Wait.EndOfFrame); }

        internal static void ResumeAfterUpdate()
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.m_Done || c.m_WaitFrame >= Time.frameCount) continue;
                bool ready;
                switch (c.m_Wait)
                {
                    case Wait.NextFrame: ready = true; break;
                    case Wait.Seconds: ready = Time.s_Time + 1e-6 >= c.m_WaitUntil; break;
                    case Wait.Async: ready = ((AsyncOperation)c.m_WaitTarget).isDone; break;
                    default: ready = false; break;
                }
                if (ready) Step(c);
            }
        }

        static void Resume(Wait wait)
        {
            foreach (Coroutine c in running.ToArray())
                if (!c.m_Done && c.m_Wait == wait) Step(c);
        }

        internal static void Reset() { running.Clear(); }
    }

    /// <summary>MonoBehaviour.Invoke and InvokeRepeating timers, in scaled time, after Update.</summary>
    internal static class Invokes
    {
        class Entry
        {
            internal MonoBehaviour owner;
            internal string method;
            internal double time;
            internal float repeatRate;
        }

        static readonly List<Entry> entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string method, float delay, float repeatRate)
        {
            if (repeatRate == 0f)
            {
                Debug.LogError("Invoke repeat rate has to be larger than 0.00001F");
                return;
            }
            entries.Add(new Entry { owner = owner, method = method, time = Time.s_Time + delay, repeatRate = repeatRate });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            entries.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return entries.Exists(e => e.owner == (object)owner && e.method == method);
        }

        internal static void Run()
        {
            foreach (Entry e in entries.ToArray())
            {
                if (!entries.Contains(e)) continue;
                if (e.owner.m_Destroyed)
                {
                    entries.Remove(e);
                    continue;
                }
                if (Time.s_Time < e.time) continue;
                if (e.repeatRate < 0f) entries.Remove(e);
                else e.time += e.repeatRate;
                if (!Messages.Send(e.owner, e.method, null, false))
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
            }
        }

        internal static void Reset() { entries.Clear(); }
    }
}
