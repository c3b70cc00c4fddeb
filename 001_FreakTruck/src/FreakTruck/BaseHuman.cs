/*
 * Base component for human objects. It holds walk and panic settings, health, a score bonus and
 * game tags, and takes part in pooling and physics through IReusable and IPhysical. Every
 * interface member is implemented explicitly and forwards to an internal or public virtual member,
 * so subclasses change behaviour by overriding those. Awake expands the tag flags into a set and
 * into their short codes from BaseCombo.tagToString. By default there is no combo check, no
 * collision reaction, and every hit is reported as Body. Enabling or disabling colliders also adds
 * or removes the collider's GameObject in LevelManager.Current.colliderObjects.
 */
using Alnolix.Unity.Core;
using UnityEngine;
using System.Collections.Generic;
using FreakTruck.Base;

namespace FreakTruck
{
    public class BaseHuman : BaseObject, IReusable, IPhysical
    {
        #region public fields
        [SerializeField] internal float walkSpeed;
        [SerializeField] protected float panicSpeed;

        [SerializeField] internal BoxCollider corpusCollider;

        public float baseHealth;
        #endregion

        #region serializable fields
        [SerializeField] internal string walkAnimName = "walk";
        [SerializeField] protected float walkAnimSpeed = 1.0f;

        [SerializeField] protected string panicAnimName = "panic";
        [SerializeField] protected float panicAnimSpeed = 1.0f;

        [SerializeField] internal float scoreBonus = 1.0f;
        /// <summary>
        /// Hidden in the inspector and defaulting to Human; Awake expands these flags into
        /// gameTagSet and gameTagStrings.
        /// </summary>
        [SerializeField, HideInInspector] protected GameTag gameTags = GameTag.Human; 
        #endregion

        #region protected fields
        protected int spawnCount = 0;
        #endregion

        #region internal fields
        /// <summary>
        /// Rebuilt in Awake from gameTags.
        /// </summary>
        protected HashSet<GameTag> gameTagSet = new HashSet<GameTag>();
        protected List<string> gameTagStrings = new List<string>();

        /// <summary>
        /// These chain lists are exposed through IPhysical with setters, so other code can replace
        /// the lists themselves.
        /// </summary>
        protected List<string> internalCombo = new List<string>();
        protected List<string> externalCombo = new List<string>();
        #endregion

        #region private fields
        private bool isActive;
        protected bool collidersEnabled;
        #endregion

        #region Unity methods
        protected override void Awake()
        {
            base.Awake();

            // The material is set only when a level manager exists; otherwise the collider keeps
            // its own material.
            if(LevelManager.Current != null)
                corpusCollider.material = LevelManager.Current.defPhysicMaterial;

            gameTagStrings = new List<string>();
            this.gameTagSet = new HashSet<GameTag>();
            // A value matches when all of its bits are set in gameTags, so combined values whose
            // bits are all present also match, and a value with no bits would always match. Every
            // matching value needs an entry in BaseCombo.tagToString, or the lookup throws.
            foreach(GameTag tag in System.Enum.GetValues(typeof(GameTag)))
            {
                if((this.gameTags & tag) == tag)
                {
                    this.gameTagStrings.Add(BaseCombo.tagToString[tag]);
                    this.gameTagSet.Add(tag);
                }
            }
        }
        #endregion

        #region Game methods
        public virtual void OnHealthChange(float health, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
        {
            // Changes baseHealth itself, so the starting value is not kept; the other arguments
            // are ignored here.
            this.baseHealth += health;
        }
        #endregion

        #region [Explicit interface] IReusable
        bool IReusable.IsActive
        {
            get
            { 
                return IsActive;
            }
        }

        int IReusable.SpawnCount
        {
            get
            { 
                return SpawnCount;
            }
        }

        /// <summary>
        /// Pool reset and reuse only toggle isActive here.
        /// </summary>
        void IReusable.Reset()
        {
            ResetHuman();
        }

        void IReusable.Reuse()
        {
            ReuseHuman();
        }
        #endregion

        #region internal properties&methods
        internal virtual bool IsActive
        {
            get
            {
                return isActive;
            }
        }

        internal virtual int SpawnCount
        {
            get
            {
                return this.spawnCount;
            }
        }

        internal virtual void ResetHuman()
        {
            isActive = false;
        }

        internal virtual void ReuseHuman()
        {
            isActive = true;
        }
        #endregion


        #region [Explicit interface] IPhysical
        PhysicalObjectType IPhysical.ObjectType
        {
            get
            { 
                return this.ObjectType;
            }
        }

        float IPhysical.ScoreBonus
        {
            get
            { 
                return scoreBonus;
            }
        }

        bool IPhysical.ComboEnabled
        {
            get
            { 
                return ComboEnabled;
            }
        }

        GameTag IPhysical.GameTags
        {
            get
            { 
                return GameTags;
            }
        }

        List<string> IPhysical.GameTagStrings
        {
            get
            { 
                return GameTagStrings;
            }
        }

        List<string> IPhysical.InternalCombo
        {
            get
            { 
                return InternalCombo;
            }
            set
            { 
                InternalCombo = value;
            }
        }

        List<string> IPhysical.ExternalCombo
        {
            get
            { 
                return ExternalCombo;
            }
            set
            { 
                ExternalCombo = value;
            }
        }

        bool IPhysical.CheckCombo(IPhysical otherObject)
        {
            return CheckCombo(otherObject);
        }

        void IPhysical.OnStartCollision(Collider thisCollider, Collider otherCollider, Vector3 point, Vector3 normal, Vector3 impule, IPhysical otherObject)
        {
            OnStartCollision(thisCollider, otherCollider, point, normal, impule, otherObject);
        }

        TypeElement IPhysical.GetCollisionElement(Collider thisCollider, Vector3 point, Vector3 normal)
        {
            return GetCollisionElement(thisCollider, point, normal);
        }

        bool IPhysical.CollidersEnabled
        {
            get
            {
                return CollidersEnabled;
            }
        }

        void IPhysical.DisableColliders()
        {
            DisableColliders();
        }

        void IPhysical.EnableColliders()
        {
            EnableColliders();
        }
        #endregion

        #region internal virtual properties&methods
        internal virtual PhysicalObjectType ObjectType
        {
            get
            {
                return PhysicalObjectType.Human;
            }
        }

        internal virtual bool ComboEnabled
        {
            get
            {
                return true;
            }
        }

        internal virtual GameTag GameTags
        {
            get
            {
                return gameTags;
            }
        }

        internal virtual HashSet<GameTag> GameTagList
        {
            get
            {
                return gameTagSet;
            }
        }

        internal virtual List<string> GameTagStrings
        {
            get
            {
                return gameTagStrings;
            }
        }

        internal virtual List<string> InternalCombo
        {
            get
            {
                return internalCombo;
            }
            set
            {
                internalCombo = value;
            }
        }

        internal virtual List<string> ExternalCombo
        {
            get
            {
                return externalCombo;
            }
            set
            {
                externalCombo = value;
            }
        }

        /// <summary>
        /// By default there is no combo check, no reaction to collisions, and every hit is reported
        /// as Body.
        /// </summary>
        internal virtual bool CheckCombo(IPhysical otherObject)
        { 
            return false;
        }

        internal virtual void OnStartCollision(Collider thisCollider, Collider otherCollider, Vector3 point, Vector3 normal, Vector3 impule, IPhysical otherObject)
        {
            
        }

        internal virtual TypeElement GetCollisionElement(Collider thisCollider, Vector3 point, Vector3 normal)
        {
            return TypeElement.Body;
        }

        internal virtual bool CollidersEnabled
        {
            get
            {
                return collidersEnabled;
            }
        }
        
        /// <summary>
        /// Keeps the collider's enabled state, the LevelManager.Current.colliderObjects registry
        /// and collidersEnabled in step. EnableColliders registers this object under the collider's
        /// GameObject, and this method removes it.
        /// </summary>
        public virtual void DisableColliders()
        {
            corpusCollider.enabled = false;
            LevelManager.Current.colliderObjects.Remove(corpusCollider.gameObject);
            collidersEnabled = false;
        }

        public virtual void EnableColliders()
        {
            corpusCollider.enabled = true;
            LevelManager.Current.colliderObjects.Add(corpusCollider.gameObject, this);
            collidersEnabled = true;
        } 
        #endregion
    }
}
