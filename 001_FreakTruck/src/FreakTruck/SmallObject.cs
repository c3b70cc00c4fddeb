/*
 * Implements a roadside object that the player's vehicle can hit. On a first player hit it either
 * ends the run, or it scores, turns into a physics body and is launched away. Instances are pooled
 * per prefab: ResetAmbient parks the object, unregisters its colliders and queues it in
 * LevelManager.Current.cachedSmallObjects, and ReuseAmbient rebuilds its body and collider layout
 * from the prefab, mirrored when leftSide is false. EnableColliders and DisableColliders keep
 * LevelManager.Current.colliderObjects in step with the colliders' enabled state, and
 * OnCollisionEnter uses that map to forward contacts to non-ambient objects.
 */
namespace FreakTruck
{
    using System.Collections;
    using System.Collections.Generic;
    using FreakTruck.Base;
    using UnityEngine;

    public class SmallObject : SkinnedAmbient, IPhysical
    {
        #region IPhysical API

        /// <summary>
        /// Each explicit IPhysical member forwards to the matching internal virtual member, so
        /// subclass overrides also take effect through the interface.
        /// </summary>
        PhysicalObjectType IPhysical.ObjectType => this.ObjectType;

        float IPhysical.ScoreBonus => this.scoreBonus;

        bool IPhysical.ComboEnabled => this.ComboEnabled;

        GameTag IPhysical.GameTags => this.GameTags;

        List<string> IPhysical.GameTagStrings => this.GameTagStrings;

        List<string> IPhysical.InternalCombo 
        {
            get => this.InternalCombo;
            set => this.InternalCombo = value;
        }

        List<string> IPhysical.ExternalCombo 
        {
            get => this.ExternalCombo;
            set => this.ExternalCombo = value;
        }

        bool IPhysical.CheckCombo(IPhysical otherObject)
        {
            return this.CheckCombo(otherObject);
        }

        bool IPhysical.CollidersEnabled => this.CollidersEnabled;

        void IPhysical.DisableColliders() => this.DisableColliders();

        void IPhysical.EnableColliders() => this.EnableColliders();

        /// <summary>
        /// Every contact is reported as Body, whichever collider, point or normal is involved.
        /// </summary>
        TypeElement IPhysical.GetCollisionElement(Collider thisCollider, Vector3 point, Vector3 normal)
        {
            return TypeElement.Body;
        }

        void IPhysical.OnStartCollision(Collider thisCollider, Collider otherCollider, Vector3 point, Vector3 normal, Vector3 impule, IPhysical otherObject)
        {            
            this.OnStartCollision(thisCollider, otherCollider, point, normal, impule, otherObject);
        }

        #endregion

        [SerializeField]
        internal BoxCollider[] colliders;
        [SerializeField]
        internal Transform[] collidersTransforms;
        [SerializeField]
        internal Transform corpusTransform;
        [SerializeField]
        internal DelayEffect damageEffectPref;
        [SerializeField]
        internal Vector3 damageEffectOffset;

        #region Property

        internal virtual PhysicalObjectType ObjectType => PhysicalObjectType.SmallObject;

        /// <summary>
        /// Flags value that Awake expands into gameTagSet and gameTagStrings; the two collections
        /// are filled only there.
        /// </summary>
        [HideInInspector, SerializeField]
        protected GameTag gameTags;
        protected HashSet<GameTag> gameTagSet = new HashSet<GameTag>();
        protected List<string> gameTagStrings = new List<string>();
        /// <summary>
        /// A plain SmallObject has combos disabled, and CheckCombo below also returns false.
        /// </summary>
        internal virtual bool ComboEnabled => false;
        internal virtual GameTag GameTags => this.gameTags;
        internal virtual HashSet<GameTag> GameTagList => this.gameTagSet;
        internal virtual List<string> GameTagStrings => this.gameTagStrings;

        protected List<string> internalCombo = new List<string>();
        protected List<string> externalCombo = new List<string>();
        internal virtual List<string> InternalCombo
        {
            get => this.internalCombo;
            set => this.internalCombo = value;
        }
        internal virtual List<string> ExternalCombo 
        { 
            get => this.externalCombo;
            set => this.externalCombo = value;
        }

        [SerializeField]
        internal int chance = 100;
        /// <summary>
        /// Base score for a hit; OnStartCollision multiplies it by the player's
        /// roadSignMoneyMultiply, e.g. 2.0 × 1.5 gives 3.0.
        /// </summary>
        [SerializeField]
        internal float scoreBonus = 2.0f;

        /// <summary>
        /// When true, a first player hit ends the run unless one of the checked skills or bonuses
        /// is active or the scene is a script scene.
        /// </summary>
        [SerializeField]
        internal bool isHeavy = true;

        internal virtual bool CheckCombo(IPhysical otherObject)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Pool key and layout template: ReuseAmbient copies body and collider values from it, and
        /// ResetAmbient queues this instance under it, so it must be set before either runs.
        /// </summary>
        internal SmallObject prefab;
        /// <summary>
        /// Picks the mirrored or unmirrored layout in ReuseAmbient and the sign of the damage
        /// effect's x offset in AddRigidBody.
        /// </summary>
        internal bool leftSide;
        internal Rigidbody rigBody;
        /// <summary>
        /// Set by AddRigidBody on the first non-fatal player hit; OnStartCollision scores, launches
        /// and notifies only while it is false, and missions receive its negation as a first-hit
        /// flag.
        /// </summary>
        internal bool hasRigBody;

        protected bool collidersEnabled;

        protected override void Awake()
        {
            base.Awake();

            // The collections are rebuilt on each Awake, so tags come only from the serialized
            // gameTags.
            this.gameTagStrings = new List<string>();
            this.gameTagSet = new HashSet<GameTag>();
            // An enum value is kept when all of its bits are set in gameTags; a zero-valued
            // member, if the enum has one, always passes because x & 0 == 0.
            foreach (GameTag gameTag in System.Enum.GetValues(typeof(GameTag)))
            {
                if ((this.gameTags & gameTag) == gameTag)
                {
                    this.gameTagStrings.Add(BaseCombo.tagToString[gameTag]);
                    this.gameTagSet.Add(gameTag);
                }
            }
        }

        internal override void ResetAmbient()
        {
            if (!this.IsActive)
            {
                return;
            }

            // A pending ignore window is stopped and player collisions are restored before
            // pooling, so a reused instance does not start out ignoring the player.
            if (this.ignorePlayer)
            {
                this.EndAction(this.ignorePlayerCollision);
                this.ignorePlayerCollision = null;
                this.ignorePlayer = false;
                this.IgnorePlayerColliders(false);
            }

            base.ResetAmbient();

            // The Rigidbody added on a hit is destroyed so the pooled object is static again;
            // hasRigBody is cleared so AddRigidBody adds a fresh one after the next hit.
            if (this.hasRigBody)
            {
                Object.Destroy(this.rigBody);
            }
            this.hasRigBody = false;

            this.DisableColliders();

            // Parked at z = -1000 and detached from any parent while it waits in the pool.
            this.SelfTransform.position = new Vector3(0.0f, 0.0f, -1000.0f);
            this.SelfTransform.SetParent(null);
            LevelManager.Current.RemoveScoreObject(this.gameObject);

            // The prefab's queue is created on first use, and this instance is then enqueued on
            // it.
            if (!LevelManager.Current.cachedSmallObjects.TryGetValue(this.prefab, out Queue<SmallObject> cachedObjects))
            {
                cachedObjects = new Queue<SmallObject>();
                LevelManager.Current.cachedSmallObjects.Add(this.prefab, cachedObjects);
            }
            cachedObjects.Enqueue(this);
        }

        internal override void ReuseAmbient()
        {
            base.ReuseAmbient();

            // Right side: the corpus scale x, corpus local x, each collider centre x and each
            // collider transform's local x are negated, e.g. a prefab centre of (0.4, 1, 0)
            // becomes (-0.4, 1, 0). Values always come from the prefab, so repeated reuse never
            // flips twice. The colliders and collidersTransforms arrays must match the prefab's
            // arrays index for index.
            if (!this.leftSide)
            {
                Vector3 mirrored = this.prefab.corpusTransform.localScale;
                mirrored.x *= -1.0f;
                this.corpusTransform.localScale = mirrored;
                mirrored = this.prefab.corpusTransform.localPosition;
                mirrored.x *= -1.0f;
                this.corpusTransform.localPosition = mirrored;
                for (int i = 0; i < this.colliders.Length; i++)
                {
                    mirrored = this.prefab.colliders[i].center;
                    mirrored.x *= -1.0f;
                    this.colliders[i].center = mirrored;

                    mirrored = this.prefab.collidersTransforms[i].localPosition;
                    mirrored.x *= -1.0f;
                    this.collidersTransforms[i].localPosition = mirrored;
                }
            }
            else
            {
                // Left side: prefab values are copied unchanged, which undoes any mirroring left
                // from an earlier right-side use.
                this.corpusTransform.localScale = this.prefab.corpusTransform.localScale;
                this.corpusTransform.localPosition = this.prefab.corpusTransform.localPosition;
                for (int i = 0; i < this.colliders.Length; i++)
                {
                    this.colliders[i].center = this.prefab.colliders[i].center;
                    this.collidersTransforms[i].localPosition = this.prefab.collidersTransforms[i].localPosition;
                }
            }
        }

        internal virtual bool CollidersEnabled => this.collidersEnabled;

        /// <summary>
        /// Each collider's GameObject is removed from colliderObjects, so lookups in
        /// OnCollisionEnter no longer find this object.
        /// </summary>
        public virtual void DisableColliders()
        {
            foreach (Collider coll in this.colliders)
            {
                coll.enabled = false;

                LevelManager.Current.colliderObjects.Remove(coll.gameObject);
            }

            this.collidersEnabled = false;
        }

        /// <summary>
        /// Maps each collider's GameObject to this object in colliderObjects, which
        /// OnCollisionEnter uses to resolve contacts to an IPhysical.
        /// </summary>
        public virtual void EnableColliders()
        {
            foreach (Collider coll in this.colliders)
            {
                coll.enabled = true;

                LevelManager.Current.colliderObjects.Add(coll.gameObject, this);
            }

            this.collidersEnabled = true;
        }

        /// <summary>
        /// Turns the object into a physics body once; the hasRigBody guard makes later calls do
        /// nothing. Mass is 12, interpolation is on, and a sleepThreshold of 0 keeps the body from
        /// falling asleep.
        /// </summary>
        internal void AddRigidBody()
        {
            if (this.hasRigBody)
            {
                return;
            }

            this.hasRigBody = true;
            this.rigBody = gameObject.AddComponent<Rigidbody>();
            this.rigBody.mass = 12.0f;

            this.rigBody.interpolation = RigidbodyInterpolation.Interpolate;
            this.rigBody.sleepThreshold = 0.0f;

            // The effect sits at the object's position raised by offset.y; offset.x is added on
            // the left side and subtracted on the right, e.g. x = 3 with offset 0.5 gives 3.5 left
            // and 2.5 right.
            Vector3 effectPos = this.SelfTransform.position;
            effectPos.y += this.damageEffectOffset.y;

            if (this.leftSide)
            {
                effectPos.x += this.damageEffectOffset.x;
                LevelManager.Current.ShowDelayEffect(this.damageEffectPref, effectPos);
            }
            else
            {
                effectPos.x -= this.damageEffectOffset.x;
                LevelManager.Current.ShowDelayEffect(this.damageEffectPref, effectPos);
            }
        }

        internal void OnStartCollision(Collider thisCollider, Collider otherCollider, Vector3 point, Vector3 normal, Vector3 impule, IPhysical otherObject)
        {
            // Only contacts with an object whose type has the Player bit are handled. Missions
            // hear of every such hit, including repeat hits, together with a first-hit flag.
            if ((otherObject.ObjectType & PhysicalObjectType.Player) != 0)
            {
                if (LevelManager.Current.freeMode)
                {
                    foreach (BaseMission mission in LevelManager.dailyMissions)
                    {
                        mission.OnPlayerCollisionSmallObject(this, !this.hasRigBody);
                    }
                }
                else
                {
                    LevelManager.campaignMission.OnPlayerCollisionSmallObject(this, !this.hasRigBody);
                }

                PlayerVehicle player = LevelManager.Current.player;

                // A fatal hit needs isHeavy, none of ExpanderSkill, DashSkill, ShellBonus or
                // GrowBonus active, and a non-script scene; even then GameOver starts only while
                // the object has no Rigidbody.
                if (this.isHeavy && ExpanderSkill.current == null && DashSkill.current == null && ShellBonus.current == null && GrowBonus.current == null && !LevelManager.Current.IsScriptScene)
                {
                    if (!this.hasRigBody)
                    {
                        LevelManager.Current.BeginAction(LevelManager.Current.GameOver(false));
                    }
                }
                else
                {
                    if (!this.hasRigBody)
                    {
                        // Counts one destroyed object for each tag in gameTagSet, so an object
                        // with two tags adds to two counters.
                        foreach (GameTag gameTag in this.gameTagSet)
                        {
                            GameStatistic.AddDestroyedObject(gameTag, 1UL);
                        }
                        float score = this.scoreBonus * LevelManager.Current.player.roadSignMoneyMultiply;
                        LevelManager.Current.AddScoreObject(this.gameObject, score, false);
                        LevelManager.Current.AddPlayerScores(score, Color.white, point, false);

                        this.AddRigidBody();
                        this.ApplyStrikeForce(this.SelfTransform.InverseTransformPoint(point));
                        LevelManager.Current.ShakeCamera();
                        // A normal with |x| below 0.2 (e.g. 0.1, a frontal hit) uses the default
                        // clash effect; a more sideways one (e.g. 0.5) shows it at the contact
                        // point.
                        if (Mathf.Abs(normal.x) < 0.2f)
                        {
                            LevelManager.Current.ShowPlayerClashEffect();
                        }
                        else
                        {
                            LevelManager.Current.ShowPlayerClashEffect(point);
                        }

                        // Player collisions are ignored for a moment; the handle is kept so
                        // ResetAmbient can stop it early.
                        this.ignorePlayerCollision = this.BeginAction(this.IgnorePlayerCollision(0.5f));

                        // Missions receive the used bonus and skill only when one of the four is
                        // active at the time of the hit; otherwise they get nulls.
                        if (ExpanderSkill.current != null || DashSkill.current != null || ShellBonus.current != null || GrowBonus.current != null)
                        {
                            if (LevelManager.Current.freeMode)
                            {
                                foreach (BaseMission mission in LevelManager.dailyMissions)
                                {
                                    mission.OnDestroySmallObject(this, player, BaseBonus.usedBonus, BaseSkill.usedSkill);
                                }
                            }
                            else
                            {
                                LevelManager.campaignMission.OnDestroySmallObject(this, player, BaseBonus.usedBonus, BaseSkill.usedSkill);
                            }
                        }
                        else
                        {
                            if (LevelManager.Current.freeMode)
                            {
                                foreach (BaseMission mission in LevelManager.dailyMissions)
                                {
                                    mission.OnDestroySmallObject(this, player, null, null);
                                }
                            }
                            else
                            {
                                LevelManager.campaignMission.OnDestroySmallObject(this, player, null, null);
                            }
                        }
                    }
                }
            }
        }

        private void OnCollisionEnter(Collision coll)
        {
            // Only the last contact is used. Its other collider is resolved through
            // colliderObjects, and the call is passed on with the roles swapped, this object as
            // otherObject, and only to objects whose type has the NotAmbient bit.
            ContactPoint closeContact = coll.contacts[coll.contacts.Length - 1];
            Collider otherCollider = closeContact.otherCollider;

            if (LevelManager.Current.colliderObjects.ContainsKey(otherCollider.gameObject))
            {
                IPhysical colliderObject = LevelManager.Current.colliderObjects[otherCollider.gameObject];
                if ((colliderObject.ObjectType & PhysicalObjectType.NotAmbient) != 0)
                {
                    colliderObject.OnStartCollision(otherCollider, closeContact.thisCollider, closeContact.point, closeContact.normal, coll.impulse, this);
                }
            }
        }

        /// <summary>
        /// Velocity is cleared, then force is applied: x is random within ±1000, y is 2000 ×
        /// 0.75–1.25 (1500–2500), and z is 8000 + speedMultiplier × 100 (8150 for 1.5). A random
        /// yaw up to ±5000 is added and 10000 is taken off the x angular velocity.
        /// </summary>
        private void ApplyStrikeForce(Vector3 point)
        {
            this.rigBody.Sleep();
            this.rigBody.velocity = Vector3.zero;
            point.x = this.SelfTransform.position.x - LevelManager.Current.playerPos.x;
            float z = LevelManager.Current.speedMultiplier * 100.0f;
            this.rigBody.AddForce(new Vector3(Random.Range(-1.0f, 1.0f) * 1000.0f, 2000.0f * Random.Range(0.75f, 1.25f), 8000.0f + z));
            Vector3 angular = this.rigBody.angularVelocity;
            angular.y += Random.Range(-1.0f, 1.0f) * 5000.0f;
            angular.x -= 10000.0f;
            this.rigBody.angularVelocity = angular;
        }

        protected IEnumerator ignorePlayerCollision;
        protected bool ignorePlayer;

        /// <summary>
        /// Turns ignoring on, yields ignoreTime to the runner started by BeginAction, then restores
        /// collisions and clears the handle, so ResetAmbient finds nothing left to stop.
        /// </summary>
        protected IEnumerator IgnorePlayerCollision(float ignoreTime)
        {
            this.IgnorePlayerColliders(true);
            this.ignorePlayer = true;

            yield return ignoreTime;

            this.IgnorePlayerColliders(false);
            this.ignorePlayer = false;
            this.ignorePlayerCollision = null;
        }

        /// <summary>
        /// Sets Physics.IgnoreCollision between each collider and the player's corpusCollider, so
        /// LevelManager.Current.player must be set.
        /// </summary>
        protected void IgnorePlayerColliders(bool ignore)
        {
            PlayerVehicle player = LevelManager.Current.player;

            foreach (BoxCollider coll in this.colliders)
            {
                Physics.IgnoreCollision(coll, player.corpusCollider, ignore);
            }
        }
    }
}
