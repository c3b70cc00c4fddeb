// Stand-in for the Unity player's object runtime: it keeps every live object, sends MonoBehaviour
// messages in Unity's order (Awake when created active, OnEnable/OnDisable, Start before the
// first Update, FixedUpdate at a fixed step, Update, LateUpdate, OnDestroy), destroys objects at
// the end of the frame, and runs one frame at a time for UnityEngine.StandIn.Player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    internal static class Engine
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> fixedUpdates = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> updates = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> lateUpdates = new List<MonoBehaviour>();

        internal static bool InFrame;

        [ThreadStatic] static Stack<GameObject> constructingOwners;

        internal static GameObject TakeConstructingOwner()
        {
            if (constructingOwners == null || constructingOwners.Count == 0) return null;
            return constructingOwners.Pop();
        }

        /// <summary>Constructs a component whose constructor already sees its GameObject.</summary>
        internal static Component CreateComponent(GameObject owner, Type type)
        {
            if (constructingOwners == null) constructingOwners = new Stack<GameObject>();
            int depth = constructingOwners.Count;
            constructingOwners.Push(owner);
            try
            {
                return (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            finally
            {
                while (constructingOwners.Count > depth) constructingOwners.Pop();
            }
        }

        internal static Component AddComponent(GameObject go, Type type, bool sendMessages)
        {
            if (go.m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
            {
                Debug.LogError("AddComponent asking for invalid type " + (type == null ? "null" : type.FullName));
                return null;
            }
            if (type == typeof(RectTransform)) return MakeRectTransform(go);

            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && FindComponent(go, required) == null)
                        AddComponent(go, required, sendMessages);
                }
            }

            Component component = CreateComponent(go, type);
            component.m_GameObject = go;
            go.m_Components.Add(component);
            MonoBehaviour mb = component as MonoBehaviour;
            if (mb != null)
            {
                Register(mb);
                if (sendMessages && go.activeInHierarchy) Awaken(mb);
            }
            return component;
        }

        internal static Component FindComponent(GameObject go, Type type)
        {
            foreach (Component c in go.m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        /// <summary>Adding a RectTransform replaces the plain Transform, keeping its place in the tree.</summary>
        static RectTransform MakeRectTransform(GameObject go)
        {
            Transform old = go.m_Transform;
            RectTransform rect = old as RectTransform;
            if (rect != null) return rect;
            rect = (RectTransform)CreateComponent(go, typeof(RectTransform));
            rect.m_GameObject = go;
            rect.m_LocalPosition = old.m_LocalPosition;
            rect.m_LocalRotation = old.m_LocalRotation;
            rect.m_LocalScale = old.m_LocalScale;
            rect.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rect;
            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = rect;
                rect.m_Children.Add(child);
            }
            old.m_Children.Clear();
            old.m_Destroyed = true;
            go.m_Components[go.m_Components.IndexOf(old)] = rect;
            go.m_Transform = rect;
            return rect;
        }

        internal static void Register(MonoBehaviour mb)
        {
            behaviours.Add(mb);
            Type type = mb.GetType();
            if (Messages.Find(type, "FixedUpdate", false) != null) fixedUpdates.Add(mb);
            if (Messages.Find(type, "Update", false) != null) updates.Add(mb);
            if (Messages.Find(type, "LateUpdate", false) != null) lateUpdates.Add(mb);
        }

        /// <summary>Awake once, then OnEnable if enabled; Start waits for the next Start pass.</summary>
        internal static void Awaken(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.Send(mb, "Awake", null, false);
            }
            if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) return;
            if (mb.m_Enabled && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                Messages.Send(mb, "OnEnable", null, false);
            }
            if (!mb.m_Started && !pendingStart.Contains(mb)) pendingStart.Add(mb);
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (!wasActive && isActive) Activate(go);
            else if (wasActive && !isActive) Deactivate(go);
        }

        static void Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed) continue;
                if (!go.activeInHierarchy) return;
                Awaken(mb);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.activeInHierarchy) Activate(child.m_GameObject);
            }
        }

        /// <summary>OnDisable for enabled scripts; their coroutines stop, as when Unity deactivates.</summary>
        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed) continue;
                Coroutines.StopAll(mb);
                if (mb.m_OnEnableCalled)
                {
                    mb.m_OnEnableCalled = false;
                    Messages.Send(mb, "OnDisable", null, false);
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (child.m_GameObject.m_ActiveSelf) Deactivate(child.m_GameObject);
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.m_Awoken || mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) return;
            if (mb.m_Enabled && !mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = true;
                Messages.Send(mb, "OnEnable", null, false);
                if (!mb.m_Started && !pendingStart.Contains(mb)) pendingStart.Add(mb);
            }
            else if (!mb.m_Enabled && mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Messages.Send(mb, "OnDisable", null, false);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Transform transform = obj as Transform;
            if (transform != null)
            {
                if (!transform.m_GameObject.m_Destroyed)
                    Debug.LogError("Destroying the transform component is not allowed.");
                return;
            }
            Component component = obj as Component;
            if (component != null)
            {
                DestroyComponent(component);
                return;
            }
            if (obj is ScriptableObject)
            {
                Messages.Send(obj, "OnDisable", null, false);
                Messages.Send(obj, "OnDestroy", null, false);
            }
            obj.m_Destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            List<GameObject> all = new List<GameObject>();
            CollectHierarchy(go, all);
            foreach (GameObject g in all) g.m_DestroyPending = true;
            if (go.activeInHierarchy) Deactivate(go);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.m_Awoken && !mb.m_Destroyed) Messages.Send(mb, "OnDestroy", null, false);
                }
            }
            Transform t = go.m_Transform;
            if (t.m_Parent != null)
            {
                t.m_Parent.m_Children.Remove(t);
                t.m_Parent = null;
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components)
                {
                    c.m_Destroyed = true;
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null)
                    {
                        Coroutines.StopAll(mb);
                        Invokes.Cancel(mb, null);
                    }
                }
                g.m_Destroyed = true;
            }
        }

        static void CollectHierarchy(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.m_Transform.m_Children)
                CollectHierarchy(child.m_GameObject, all);
        }

        static void DestroyComponent(Component component)
        {
            MonoBehaviour mb = component as MonoBehaviour;
            if (mb != null)
            {
                component.m_DestroyPending = true;
                if (mb.m_OnEnableCalled)
                {
                    mb.m_OnEnableCalled = false;
                    Messages.Send(mb, "OnDisable", null, false);
                }
                if (mb.m_Awoken) Messages.Send(mb, "OnDestroy", null, false);
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
            }
            component.m_Destroyed = true;
            if (component.m_GameObject != null) component.m_GameObject.m_Components.Remove(component);
        }

        /// <summary>Components (and GameObjects) of the type on objects active in a scene.</summary>
        internal static IEnumerable<Object> FindActive(Type type)
        {
            foreach (GameObject go in gameObjects.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        /// <summary>One frame of the player loop.</summary>
        internal static void Frame()
        {
            if (InFrame) throw new InvalidOperationException("A frame is already running.");
            InFrame = true;
            try
            {
                Time.BeginFrame(Player.FrameTime);
                Compact();
                SceneRegistry.ProcessPendingLoad();
                Resources.CompletePending();
                Input.BeginFrame();

                RunPendingStarts();
                while (Time.BeginFixedStep())
                {
                    RunPendingStarts();
                    CallAll(fixedUpdates, "FixedUpdate");
                    Coroutines.ResumeFixed();
                    Time.EndFixedStep();
                }
                RunPendingStarts();
                CallAll(updates, "Update");
                Coroutines.ResumeAfterUpdate();
                Invokes.Run();
                CallAll(lateUpdates, "LateUpdate");
                ProcessPendingDestroys();
                Coroutines.ResumeEndOfFrame();
                ProcessPendingDestroys();
            }
            finally
            {
                InFrame = false;
            }
        }

        static void RunPendingStarts()
        {
            foreach (MonoBehaviour mb in pendingStart.ToArray())
            {
                if (mb.m_Destroyed || mb.m_Started)
                {
                    pendingStart.Remove(mb);
                    continue;
                }
                if (!mb.isActiveAndEnabled) continue;
                pendingStart.Remove(mb);
                mb.m_Started = true;
                Messages.Send(mb, "Start", null, false);
            }
        }

        static void CallAll(List<MonoBehaviour> list, string message)
        {
            foreach (MonoBehaviour mb in list.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_Started || !mb.m_Enabled || !mb.m_GameObject.activeInHierarchy) continue;
                Messages.Send(mb, message, null, false);
            }
        }

        static void ProcessPendingDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object obj in batch) DestroyNow(obj);
            }
        }

        static void Compact()
        {
            gameObjects.RemoveAll(go => go.m_Destroyed);
            behaviours.RemoveAll(mb => mb.m_Destroyed);
            fixedUpdates.RemoveAll(mb => mb.m_Destroyed);
            updates.RemoveAll(mb => mb.m_Destroyed);
            lateUpdates.RemoveAll(mb => mb.m_Destroyed);
        }

        /// <summary>OnApplicationPause/Focus/Quit go to every awake script on an active object.</summary>
        internal static void SendApplicationMessage(string message, object value, bool hasValue)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.m_Destroyed || !mb.m_Awoken || !mb.m_GameObject.activeInHierarchy) continue;
                Messages.Send(mb, message, value, hasValue);
            }
        }

        /// <summary>Destroys every object, in every scene and outside them, and forgets all state.</summary>
        internal static void Reset()
        {
            bool inFrame = InFrame;
            InFrame = false;
            foreach (GameObject go in gameObjects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
            foreach (GameObject go in gameObjects.ToArray())
                if (!go.m_Destroyed) DestroyNow(go);
            gameObjects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            pendingStart.Clear();
            fixedUpdates.Clear();
            updates.Clear();
            lateUpdates.Clear();
            Coroutines.Reset();
            Invokes.Reset();
            InFrame = inFrame;
        }
    }
}
