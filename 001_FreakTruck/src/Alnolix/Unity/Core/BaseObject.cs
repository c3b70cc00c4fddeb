/*
 * Base component for objects whose per-frame work is driven by UpdateManager instead of Unity's
 * own messages and coroutines. Awake caches the Transform through InitComponents, registers the
 * object for each update phase whose serialized autoRegister flag is set, and then marks it awake.
 * Start switches the component off. Subclasses override the empty On* methods and use the
 * per-phase enable flags; AnimationController does both. Coroutine members are hidden and throw,
 * so timed actions go through BeginAction and EndAction, which hand the enumerator to
 * UpdateManager.
 */
using System;
using UnityEngine;
using System.Collections;

namespace Alnolix.Unity.Core
{
    public class BaseObject : EditableObject, IUpdatable, IEquatable<IUpdatable>
    {
        [HideInInspector]
        public object extraData;

        [HideInInspector, SerializeField]
        Transform selfTransform;
        public Transform SelfTransform { get { return selfTransform; } }

        /// <summary>
        /// Serialized, so it can already be true when the object is loaded; once true, Awake no
        /// longer calls InitComponents.
        /// </summary>
        [HideInInspector, SerializeField]
        bool componentsInitiated;
        public bool ComponentsInitiated { get { return componentsInitiated; } }

        /// <summary>
        /// Caches components and reports whether any cached reference changed. Only the Transform
        /// is compared here, so a repeat call on an unchanged object returns false, but
        /// componentsInitiated is still set.
        /// </summary>
        protected virtual bool InitComponents()
        {
            bool changed = false;

            Transform transform = GetComponent<Transform>();
            if (selfTransform != transform)
            {
                selfTransform = transform;
                changed = true;
            }

            componentsInitiated = true;
            return changed;
        }

        /// <summary>
        /// In this class these flags are read only by Awake, and each one registers the object for
        /// one UpdateManager phase.
        /// </summary>
        [HideInInspector, SerializeField]
        protected bool autoRegisterUpdate;
        [HideInInspector, SerializeField]
        protected bool autoRegisterFixedUpdate;
        [HideInInspector, SerializeField]
        protected bool autoRegisterLateUpdate;
        [HideInInspector, SerializeField]
        protected bool autoRegisterLateFixedUpdate;
        [HideInInspector, SerializeField]
        protected bool autoRegisterEndOfFrame;

        protected bool isAwaked;
        public bool IsAwaked { get { return isAwaked; } }

        /// <summary>
        /// This event occurs when the object is about to be destroyed
        /// <para>public void OnDestroy(BaseObject sender, bool mayBeReused);</para>
        /// </summary>
        public Action<BaseObject, bool> onDestroy;

        /// <summary>
        /// Components are initialised before any registration, so the Transform is cached by the
        /// time UpdateManager knows the object; AnimationController calls this first and then does
        /// its own setup.
        /// </summary>
        protected virtual void Awake()
        {
            // This enables use of components before the object becomes active for the first time
            if (!componentsInitiated)
                InitComponents();

            if (autoRegisterUpdate)
                UpdateManager.Current.RegisterUpdate(this);

            if (autoRegisterFixedUpdate)
                UpdateManager.Current.RegisterFixedUpdate(this);

            if (autoRegisterLateUpdate)
                UpdateManager.Current.RegisterLateUpdate(this);

            if (autoRegisterLateFixedUpdate)
                UpdateManager.Current.RegisterLateFixedUpdate(this);

            if (autoRegisterEndOfFrame)
                UpdateManager.Current.RegisterEndOfFrame(this);

            isAwaked = true;
        }

        /// <summary>
        /// Disables this component as soon as Unity starts it; the GameObject and its other
        /// components stay active.
        /// </summary>
        protected virtual void Start() { this.enabled = false; }

        /// <summary>
        /// Handlers receive mayBeReused as true here, and false from DestroySelf, which removes
        /// only this component. Unity carries out Destroy later in the frame, so handlers still see
        /// a live object.
        /// </summary>
        public virtual void DestroyGameObject()
        {
            // Call event
            if (onDestroy != null)
                onDestroy(this, true);

            // Destroy game object
            Destroy(gameObject);
        }

        public virtual void DestroySelf()
        {
            // Call event
            if (onDestroy != null)
                onDestroy(this, false);

            // Destroy component
            Destroy(this);
        }

        /// <summary>
        /// The enumerator is passed to UpdateManager together with this object as owner, and
        /// UpdateManager's return value is handed back unchanged.
        /// </summary>
        public IEnumerator BeginAction(IEnumerator enumerator) { return UpdateManager.Current.BeginAction(this, enumerator); }
        public void EndAction(IEnumerator enumerator) { UpdateManager.Current.EndAction(enumerator); }

        /// <summary>
        /// The new modifier hides these only for calls made through a BaseObject-typed reference; a
        /// call through a MonoBehaviour reference still reaches Unity's own coroutine methods.
        /// </summary>
        public new Coroutine StartCoroutine(IEnumerator routine) { throw new Exception("You can not use this method in the class \"BaseObject\"."); }
        public new Coroutine StartCoroutine(string methodName) { throw new Exception("You can not use this method in the class \"BaseObject\"."); }
        public new Coroutine StartCoroutine(string methodName, object value) { throw new Exception("You can not use this method in the class \"BaseObject\"."); }
        public new void StopCoroutine(Coroutine routine) { throw new Exception("You can not use this method in the class \"BaseObject\"."); }
        public new void StopCoroutine(IEnumerator routine) { throw new Exception("You can not use this method in the class \"BaseObject\"."); }
        public new void StopCoroutine(string methodName) { throw new Exception("You can not use this method in the class \"BaseObject\"."); }
        public new void StopAllCoroutines() { throw new Exception("You can not use this method in the class \"BaseObject\"."); }

        /// <summary>
        /// Nothing in this class reads these switches. AnimationController sets updateEnable and
        /// fixedUpdateEnable together to the opposite of its pause state.
        /// </summary>
        [HideInInspector, SerializeField]
        protected bool updateEnable;
        [HideInInspector, SerializeField]
        protected bool lateUpdateEnable;
        [HideInInspector, SerializeField]
        protected bool fixedUpdateEnable;
        [HideInInspector, SerializeField]
        protected bool lateFixedUpdateEnable;
        [HideInInspector, SerializeField]
        protected bool endOfFrameEnable;

        public bool UpdateEnable
        {
            get { return updateEnable; }
            set { updateEnable = value; }
        }
        public bool LateUpdateEnable
        {
            get { return lateUpdateEnable; }
            set { lateUpdateEnable = value; }
        }
        public bool FixedUpdateEnable
        {
            get { return fixedUpdateEnable; }
            set { fixedUpdateEnable = value; }
        }
        public bool LateFixedUpdateEnable
        {
            get { return lateFixedUpdateEnable; }
            set { lateFixedUpdateEnable = value; }
        }
        public bool EndOfFrameEnable
        {
            get { return endOfFrameEnable; }
            set { endOfFrameEnable = value; }
        }

        /// <summary>
        /// A null argument counts as equal when this object has been destroyed, because Unity's
        /// overloaded == reports destroyed objects as null. Otherwise the cast to object forces
        /// plain reference equality.
        /// </summary>
        public bool Equals(IUpdatable other)
        {
            if (other == null)
                return (this as UnityEngine.Object) == null;

            return (object)this == other;
        }

        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }

        public virtual void OnFixedUpdate() { }
        public virtual void OnLateFixedUpdate() { }

        public virtual void OnEndOfFrame() { }

        /// <summary>
        /// Depth-first: the layer is set on obj and then on each child recursively, so the whole
        /// hierarchy below obj gets the same layer.
        /// </summary>
        public static void SetLayerWithChildren(GameObject obj, int layer)
        {
            obj.layer = layer;
            foreach (Transform child in obj.transform)
                SetLayerWithChildren(child.gameObject, layer);
        }
    }
}
