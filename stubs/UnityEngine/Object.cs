// Stand-in for Unity's UnityEngine.Object: names, instance ids, Unity's null semantics (a
// destroyed object equals null), Destroy at the end of the frame, DestroyImmediate at once,
// DontDestroyOnLoad, FindObjectOfType(s) and Instantiate (see Cloning.cs).
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        static int lastInstanceId;

        internal int m_InstanceID;
        internal bool m_Destroyed;
        internal bool m_DestroyPending;
        string m_Name;

        public Object()
        {
            m_InstanceID = NewInstanceId();
        }

        internal static int NewInstanceId() { return Interlocked.Increment(ref lastInstanceId); }

        public string name
        {
            get
            {
                Component component = this as Component;
                if (component != null)
                    return component.m_GameObject != null ? component.m_GameObject.name : "";
                return m_Name ?? "";
            }
            set
            {
                Component component = this as Component;
                if (component != null)
                {
                    if (component.m_GameObject != null) component.m_GameObject.name = value;
                    return;
                }
                m_Name = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return m_InstanceID; }

        internal bool IsAlive { get { return !m_Destroyed; } }

        static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = (object)lhs == null;
            bool rhsNull = (object)rhs == null;
            if (lhsNull && rhsNull) return true;
            if (rhsNull) return !lhs.IsAlive;
            if (lhsNull) return !rhs.IsAlive;
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
        public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
        public static implicit operator bool(Object exists) { return !CompareBaseObjects(exists, null); }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return CompareBaseObjects(this, other as Object);
        }

        public override int GetHashCode() { return m_InstanceID; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        /// <summary>
        /// Destroys the object at the end of the current frame; called between frames (by the
        /// host or a test), it destroys at once, since the last frame has ended.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unity also has Destroy(obj, t) with a delay. This stub destroys only at the end of
            // the frame.
            if ((object)obj == null || obj.m_Destroyed || obj.m_DestroyPending) return;
            if (!Engine.InFrame)
            {
                Engine.DestroyNow(obj);
                return;
            }
            obj.m_DestroyPending = true;
            Engine.pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if ((object)obj == null || obj.m_Destroyed) return;
            Engine.DestroyNow(obj);
        }

        /// <summary>Keeps a root object (or a component's root object) through scene loads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            if ((object)target == null || target.m_Destroyed) return;
            GameObject go = target as GameObject;
            if ((object)go == null)
            {
                Component component = target as Component;
                if ((object)component == null) return;
                go = component.m_GameObject;
            }
            if (go.transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (go.m_SceneHandle != SceneRegistry.AssetHandle)
                go.m_SceneHandle = SceneRegistry.DontDestroyOnLoadHandle;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object found in Engine.FindActive(typeof(T)))
                return (T)found;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object found in Engine.FindActive(typeof(T)))
                result.Add((T)found);
            return result.ToArray();
        }

        /// <summary>
        /// Unity also has overloads that take a parent with worldPositionStays, or a position,
        /// rotation and parent together. This stub has only these three.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloning.Instantiate(original, null, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloning.Instantiate(original, parent, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloning.Instantiate(original, null, true, position, rotation);
        }
    }
}
