// Stand-in for Unity's UnityEngine.GameObject: a named, layered, tagged node owning a Transform and
// components, with activeSelf/activeInHierarchy and the activation messages that follow from them.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal int m_SceneHandle;
        int m_Layer;
        string m_Tag = "Untagged";
        internal Transform m_Transform;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, SceneRegistry.ActiveHandle, false) { }

        /// <summary>
        /// sceneHandle AssetHandle makes an object outside every scene (an asset, or a clone being
        /// built): it gets no messages until it is moved into a scene and activated.
        /// </summary>
        internal GameObject(string name, int sceneHandle, bool rectTransform)
        {
            this.name = name;
            m_SceneHandle = sceneHandle;
            Engine.gameObjects.Add(this);
            m_Transform = (Transform)Engine.CreateComponent(this, rectTransform ? typeof(RectTransform) : typeof(Transform));
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }

        public int layer
        {
            get { return m_Layer; }
            set
            {
                if (value < 0 || value > 31)
                {
                    Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                    return;
                }
                m_Layer = value;
            }
        }

        /// <summary>
        /// Any string is stored as the tag in this stub, while Unity throws a UnityException when
        /// the tag is not defined in the project's tag list.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                Transform t = m_Transform;
                while (true)
                {
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                    if (t.m_Parent == null) return t.m_GameObject.m_SceneHandle != SceneRegistry.AssetHandle;
                    t = t.m_Parent;
                }
            }
        }

        internal int RootSceneHandle
        {
            get
            {
                Transform t = m_Transform;
                while (t.m_Parent != null) t = t.m_Parent;
                return t.m_GameObject.m_SceneHandle;
            }
        }

        public Scene scene { get { return SceneRegistry.Get(RootSceneHandle); } }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            Engine.ActivationChanged(this, wasActive);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return Engine.AddComponent(this, componentType, true);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T && !c.m_Destroyed) return (T)(object)c;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            foreach (Component c in m_Components)
                if (c is T && !c.m_Destroyed) result.Add((T)(object)c);
            return result.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components)
                if (c is T && !c.m_Destroyed) result.Add((T)(object)c);
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                CollectInChildren(child.m_GameObject, includeInactive, result);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.activeInHierarchy) continue;
                T found = t.m_GameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        /// <summary>
        /// Calls the named method on every MonoBehaviour of this object (disabled ones too), as
        /// Unity does; nothing happens when the object is inactive. This is also how a test raises
        /// the physics messages (OnCollisionEnter, OnTriggerEnter, ...) that no physics engine
        /// sends here.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (Component c in m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed) continue;
                if (Messages.Send(mb, methodName, value, true)) received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }
    }
}
