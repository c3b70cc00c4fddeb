/*
 * A pooled pickup box. ReuseAmbient rolls a bonus by weighted chance. If the bonus is a kit, it
 * shows a kit model and generates the kit's contents; otherwise it shows a textured box with a
 * coloured glow. It then turns on the collider and adds the box to the level's spawned lists. On
 * collision, OnStartCollision hands the kit or bonus over and calls ResetAmbient. ResetAmbient
 * removes the box from those lists, destroys the kit model, restores the prefab's pose and queues
 * the box in the cache keyed by its prefab. UpdateAI marks the box for removal once the player has
 * passed it.
 */
using FreakTruck.Base;
using System.Collections.Generic;
using UnityEngine;

namespace FreakTruck
{
    /// <summary>
    /// Инкаспулирует логику бонус ящика.
    /// </summary>
    public class BonusBox : SkinnedAmbient, IPhysical
    {
        public BoxCollider boxCollider;
        public ParticleSystem glow;
        public ParticleSystem skyGlow;
        public Texture2D defTexture;

        /// <summary>
        /// The bonus rolled in ReuseAmbient. ResetAmbient reads it again to decide whether the box
        /// must leave the undead list.
        /// </summary>
        internal BaseBonus baseBonus;
        /// <summary>
        /// Set only when the rolled bonus is a KitBonus. It decides which branch of
        /// OnStartCollision runs, and ResetAmbient clears it.
        /// </summary>
        internal BaseBonusKit bonusKit;
        /// <summary>
        /// The key under which ResetAmbient queues this instance in cachedBonusBoxes. Its transform
        /// supplies the pose the box returns to.
        /// </summary>
        internal BonusBox prefab;
        /// <summary>
        /// The instantiated kit model, parented under the renderer. ResetAmbient destroys it so the
        /// next reuse does not stack a second model.
        /// </summary>
        private BonusKitComponent bonusKitComponent;

        /// <summary>
        /// Cached once in Awake. The other methods also read LevelManager.Current directly.
        /// </summary>
        protected LevelManager levelManager;
        protected bool collidersEnabled;

        [SerializeField, HideInInspector]
        protected GameTag gameTags;

        protected List<string> gameTagStrings = new List<string>();
        protected List<string> internalCombo = new List<string>();
        protected List<string> externalCombo = new List<string>();

        protected override void Awake()
        {
            base.Awake();
            levelManager = LevelManager.Current;
        }

        internal override void ResetAmbient()
        {
            // Resetting an inactive box would remove it from the lists and enqueue it in the cache
            // twice.
            if (!IsActive)
            {
                return;
            }

            base.ResetAmbient();

            // Disabling the collider also removes it from the level's colliderObjects registry.
            DisableColliders();
            if (bonusKitComponent != null) Destroy(bonusKitComponent.gameObject);
            bonusKit = null;

            SelfTransform.position = new Vector3(0f, 0f, -1000f);
            glow.Stop();
            skyGlow.Stop();

            // The box takes back the prefab's stored position and rotation, so every reuse starts
            // from the same pose.
            SelfTransform.position = prefab.SelfTransform.position;
            SelfTransform.rotation = prefab.SelfTransform.rotation;

            LevelManager.Current.spawnedBonusBoxes.Remove(this);
            // This removal mirrors the add at the end of ReuseAmbient, which happens only for
            // undead bonus types.
            if (LevelManager.undeadBonusTypes.Contains(baseBonus.type))
            {
                LevelManager.Current.spawnedUndeadBonusBoxes.Remove(this);
            }

            // Each prefab's queue is created the first time one of its instances is returned.
            if (!LevelManager.Current.cachedBonusBoxes.TryGetValue(prefab, out var queue))
            {
                queue = new Queue<BonusBox>();
                LevelManager.Current.cachedBonusBoxes.Add(prefab, queue);
            }
            queue.Enqueue(this);
        }

        internal override void ReuseAmbient()
        {
            // A box that is already active is not rolled again, so its bonus and list entries stay
            // as they are.
            if (IsActive)
            {
                return;
            }

            isActive = true;

            var level = LevelManager.Current;
            // If an undead-type box is already out, or the bonus in use is an undead type, the
            // roll uses notUndeadBonusList instead of bonusList.
            var undeadIgnore = level.spawnedUndeadBonusBoxes.Count > 0 || (BaseBonus.usedBonus != null && LevelManager.undeadBonusTypes.Contains(BaseBonus.usedBonus.type));
            baseBonus = ChanceOfBonus(undeadIgnore ? level.notUndeadBonusList : level.bonusList);
            
            if (baseBonus is KitBonus kitBonus)
            {
                BonusKitComponent kitComponent;

                if (kitBonus.kitType == BonusKitType.Simple)
                {
                    kitComponent = Instantiate(GameManager.Current.simpleKitPrefab);
                    bonusKit = SimpleBonusKit.GenerateKit();
                }
                else
                {
                    kitComponent = Instantiate(GameManager.Current.metalKitPrefab);
                    bonusKit = MetalBonusKit.GenerateKit(false);
                }

                // The model is first parented to the box root so that the local position, scale
                // and rotation are relative to it. It is then moved under the renderer's
                // transform; SetParent with one argument keeps the world pose, so the kit stays
                // where it was placed.
                kitComponent.SelfTransform.SetParent(SelfTransform);
                kitComponent.SelfTransform.localPosition = Vector3.zero;
                kitComponent.SelfTransform.localScale = Vector3.one * 3f;
                kitComponent.SelfTransform.localRotation = Quaternion.identity;
                kitComponent.SelfTransform.SetParent(selfRenderer.transform);
                kitComponent.anim.IsPlaying = false;
                bonusKitComponent = kitComponent;
                
                var main = glow.main;
                main.startColor = Color.cyan;

                main = skyGlow.main;
                main.startColor = Color.white;
                
                skyGlow.Play();
                glow.Stop();
                // In the kit branch the box mesh is hidden and only the kit model and the sky glow
                // show.
                selfRenderer.enabled = false;
            }
            else
            {
                // One material is made per bonus texture and shared by every box that uses that
                // texture. It is built from defMaterial the first time that texture appears.
                if (!level.cachedMaterials.TryGetValue(baseBonus.bonusBoxTexture, out Material material))
                {
                    material = new Material(levelManager.defMaterial);
                    material.mainTexture = baseBonus.bonusBoxTexture;
                    level.cachedMaterials.Add(baseBonus.bonusBoxTexture, material);
                }

                selfRenderer.material = material;
                selfRenderer.enabled = true;
                skyGlow.Stop();
                glow.Play();

                var main = glow.main;
                main.startColor = baseBonus.glowColor;
            }

            // Enabling the collider registers the box in colliderObjects, which collision lookups
            // go through.
            EnableColliders();
            if (LevelManager.undeadBonusTypes.Contains(baseBonus.type))
            {
                level.spawnedUndeadBonusBoxes.Add(this);
            }
            level.spawnedBonusBoxes.Add(this);
        }
        #region IPhysical

        /// <summary>
        /// The explicit interface members forward to internal virtual members, so subclasses can
        /// override the behaviour.
        /// </summary>
        PhysicalObjectType IPhysical.ObjectType { get => ObjectType; }
        float IPhysical.ScoreBonus { get => 0; }
        bool IPhysical.ComboEnabled { get => ComboEnabled; }
        GameTag IPhysical.GameTags { get => GameTags; }
        List<string> IPhysical.GameTagStrings { get => GameTagStrings; }
        List<string> IPhysical.InternalCombo { get => InternalCombo; set => InternalCombo = value; }
        List<string> IPhysical.ExternalCombo { get => ExternalCombo; set => ExternalCombo = value; }
        bool IPhysical.CheckCombo(IPhysical otherObject) => CheckCombo(otherObject);
        bool IPhysical.CollidersEnabled { get => CollidersEnabled; }
        void IPhysical.DisableColliders() => DisableColliders();
        void IPhysical.EnableColliders() => EnableColliders();

        /// <summary>
        /// The whole box counts as one body element, whatever point is hit.
        /// </summary>
        TypeElement IPhysical.GetCollisionElement(Collider thisCollider, Vector3 point, Vector3 normal) => TypeElement.Body;
        void IPhysical.OnStartCollision(Collider thisCollider, Collider otherCollider, Vector3 point, Vector3 normal, Vector3 impule, IPhysical otherObject)
        {
            // A kit is recorded as found and reported to the daily missions in free mode, or to
            // the campaign mission otherwise; the player gets no bonus from it. A normal box gives
            // its bonus unless the player's bonusBreaker is set. In every case the box goes back
            // to the pool.
            if (bonusKit != null)
            {
                LevelManager.Current.AddFoundBonusKit(bonusKit);
                if (LevelManager.Current.freeMode)
                {
                    foreach (var item in LevelManager.dailyMissions)
                    {
                        item.OnCrateFound(bonusKit.KitType, bonusKit.IsOpened);
                    }
                }
                else
                {
                    LevelManager.campaignMission.OnCrateFound(bonusKit.KitType, bonusKit.IsOpened);
                }
            }
            else if (!LevelManager.Current.player.bonusBreaker)
            {
                LevelManager.Current.player.AddBonus(baseBonus);
            }
            
            ResetAmbient();
        }

        internal virtual PhysicalObjectType ObjectType { get => PhysicalObjectType.BonusBox; }
        internal virtual bool ComboEnabled { get => false; }
        internal virtual GameTag GameTags { get => gameTags; }
        internal virtual List<string> GameTagStrings { get => gameTagStrings; }
        internal virtual List<string> InternalCombo { get => internalCombo; set => internalCombo = value; }
        internal virtual List<string> ExternalCombo { get => externalCombo; set => externalCombo = value; }
        internal virtual bool CheckCombo(IPhysical otherObject) => false;

        internal virtual bool CollidersEnabled { get => collidersEnabled; }
        public virtual void DisableColliders()
        {
            boxCollider.enabled = false;
            collidersEnabled = false;
            LevelManager.Current.colliderObjects.Remove(boxCollider.gameObject);
        }
        public virtual void EnableColliders()
        {
            boxCollider.enabled = true;
            collidersEnabled = true;
            LevelManager.Current.colliderObjects.Add(boxCollider.gameObject, this);
        }
        #endregion

        public void UpdateAI()
        {
            // The test uses the distance along z only. For example, with the player at z 120, the
            // box at z 80 and backCarRemovePoint 30, the gap of 40 is more than 30, so the box is
            // queued.
            if (levelManager.playerPos.z - SelfTransform.position.z > levelManager.backCarRemovePoint)
            {
                levelManager.bonusesToDestroy.Add(this);
            }
        }

        /// <summary>
        /// Weighted pick. The total chance is scaled by Random.value, then entries are removed from
        /// the end until the remaining sum no longer exceeds the roll. For chances [50, 30, 20] and
        /// a value of 0.6, the roll is 60 and the sums go 100, 80, 50, so args[1] is returned. The
        /// list must be non-empty and have a positive total; otherwise the final index equals the
        /// count.
        /// </summary>
        internal static BaseBonus ChanceOfBonus(IList<BaseBonus> args)
        {
            int bonusCount = args.Count;
            int chancesSum = 0;
            for (int i = 0; i < bonusCount; i++)
            {
                chancesSum += args[i].chance;
            }

            var random01 = Random.value;
            float random = chancesSum * random01;
            // Random.value can be exactly 1. Then the roll equals the full sum, and this second
            // clause still removes entries. For the example above it returns args[2] instead of an
            // index past the end.
            while (chancesSum > random || (random01 >= 1f && chancesSum >= random))
            {
                chancesSum -= args[bonusCount - 1].chance;
                bonusCount--;
            }

            return args[bonusCount];
        }
    }
}
