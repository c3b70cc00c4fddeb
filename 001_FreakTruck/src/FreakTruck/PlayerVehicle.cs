using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Alnolix.Unity.Sound;
using Alnolix.Unity.Core;
using FreakTruck.Base;

namespace FreakTruck
{
    public class PlayerVehicle : BaseHealthVehicle
    {
        #region Variable

        #region Public
        [BeginGroup("Parameters", true, true)]
        public string carName;
        /// <summary>
        /// Copied by SetSkin into the static BaseSkill.globalScoreBonus, so it applies to every
        /// skill rather than to one instance.
        /// </summary>
        public float baseSkillScoreBonus;

        [BeginGroup("Wheels", false, true)]
        public string defWheelAddonID;
        /// <summary>
        /// Левое переднее колесо /// the left front wheel
        /// </summary>
        public Transform leftFrontWheel;
        /// <summary>
        /// Правое переднее колесо /// the right front wheel
        /// </summary>
        public Transform rightFrontWheel;
        /// <summary>
        /// Левое заднее колесо /// the left rear wheel
        /// </summary>
        public Transform leftBackWheel;
        /// <summary>
        /// Правое заднее колесо /// the right rear wheel
        /// </summary>
        public Transform rightBackWheel;

        [BeginGroup("Other", false, true)]
        public AnimationController animController;

        public Transform bodyContainer;

        public Transform bodyCorpus;
        /// <summary>
        /// Трансформ в котором создаются все частицы авто /// Transform used for creation all car particles
        /// </summary>
        public Transform particleSpace;

        public Rigidbody rigBody;

        /// <summary>
        /// Second player collider used by the expander addon. SetExpanderEnable and
        /// ForceDisbaleExpander toggle its object, EnableColliders and DisableColliders add it to
        /// and remove it from levelManager.colliderObjects, and GetCollisionElement reports hits on
        /// it as the front bumper.
        /// </summary>
        public BoxCollider expanderCollider;

        public ParticleSystem startSmoke;
        public ParticleSystem simpleSmoke;
        public ParticleSystem nitroSmoke;
        public ParticleSystem warpEffect;
        /// <summary>
        /// Only its shader is used: SetWarpActive and AppleBonusBox give copies of existing
        /// materials this shader, so the originals stay untouched for restoring.
        /// </summary>
        public Material warpTemplateMaterial;

        public ParticleSystem shrinkEffect;

        /// <summary>
        /// The box is shown with the held bonus's texture and glow colour only when no platform
        /// addon exists; otherwise the platform addon displays bonuses itself.
        /// </summary>
        public GameObject bonusBox;
        public Transform bonusEffectPoint;
        public Renderer bonusBoxRenderer;
        public ParticleSystem bonusBoxGlow;
        /// <summary>
        /// Template handed to levelManager.CreateDelayEffect when a held bonus is cancelled; the
        /// spawned effect borrows the box's material.
        /// </summary>
        public DelayEffect cancelBonusEffect;

        /// <summary>
        /// Рэндэреры корпуса /// the corpus renderers
        /// </summary>
        public Renderer[] corpusRenderers;

        /// <summary>
        /// SetSkin replaces this array with one entry per corpus renderer, each holding the skin
        /// texture. SetShellActive uses it to put the normal look back after the shell textures.
        /// </summary>
        public Texture2D[] generalTextures;
        /// <summary>
        /// текстуры шила /// the shell textures
        /// </summary>
        public Texture2D[] shellTextures;

        /// <summary>
        /// Проэктор тени /// The shadow projector
        /// </summary>
        public Projector blobShadowProjector;
        public Transform blobShadowTransform;
        /// <summary>
        /// Позиция тени /// The shadow position
        /// </summary>
        internal Vector3 blobShadowPosition;
        /// <summary>
        /// Изначальный размер тени /// The start shadow size 
        /// </summary>
        internal float blobShadowSize;
        /// <summary>
        /// Изначальная дальность тени /// The start Shadow far plane
        /// </summary>
        internal float blobShadowFarPlane;

        public GameObject dashEffect;

        /// <summary>
        /// Огонь повреждений /// damage fire
        /// </summary>
        public ParticleSystem[] damageFireEffects;
        /// <summary>
        /// Дым повреждений /// damage smoke
        /// </summary>
        public ParticleSystem[] damageSmokeEffects;

        public Transform gameoverWheelLeft;

        public int moneyPrice = 500;

        public int spannerPrice = 5;

        /// <summary>
        /// Copied by SetSkin into regeneration, which each SetAddon then multiplies and adds to.
        /// </summary>
        public float baseRegeneration = 1;

        /// <summary>
        /// Copied by SetSkin into the static BaseSkill.globalChargeBonus, which skill addons marked
        /// forAll then raise.
        /// </summary>
        public float baseSkillCharge = 1f;

        public string startMenuAnim = "menuStart";
        public float startMenuAnimSpeed = 1;
        
        public string garageAnim = "garage";
        public float garageAnimSpeed = 1;
        
        public string startAnim = "start";
        public float startAnimSpeed = 1;
        
        public string defaultAnim = "defaultAnim";
        public string leftCrossroadAnim = "crossroadLeft";
        public string rightCrossroadAnim = "crossroadRight";
        
        public string leftLaneAnim = "leftLane";
        public string rightLaneAnim = "rightLane";
        public string dashAnim = "dash";
        public string gameoverAnim = "gameover";
        /// <summary>
        /// Lane, dash and crossroad speeds are multiplied by levelManager.speedMultiplier when
        /// played; default, start, garage, menu and game-over speeds are used as set.
        /// </summary>
        public float defaultAnimSpeed = 1f;
        public float crossroadAnimSpeed = 1f;
        public float laneAnimSpeed = 0.5f;
        public float dashAnimSpeed = 1f;
        public float gameoverAnimSpeed = 1f;
        public float fireSpeedMultiplierZ = 5f;
        #endregion

        #region Internal

        /// <summary>
        /// Every multiplier below starts at 1, and each SetAddon multiplies in the addon's matching
        /// factor, so addons with 1.5 and 1.2 give 1.8. This class only accumulates them.
        /// </summary>
        internal float moneyMultiply = 1;
        internal float carsMoneyMultiply = 1;
        internal float heavyMoneyMultiply = 1;
        internal float humanMoneyMultiply = 1;
        internal float bikeMoneyMultiply = 1;
        internal float roadSignMoneyMultiply = 1;
        internal float heavySideMoneyMultiply = 1;
        internal float difficultyAccelMultiply = 1;
        internal float bonusTimeMutiply = 1;

        /// <summary>
        /// Applied to the speed passed to SetStartSpeed and ResetSpeed, so all three speed fields
        /// start scaled by the product of the installed addons' factors.
        /// </summary>
        internal float startSpeedMultiply = 1;

        /// <summary>
        /// Set to 1 by every health change that passes OnHealthChange's guards; nothing in this
        /// class counts it down.
        /// </summary>
        internal float regenerationTimer = 0;

        /// <summary>
        /// Добавленные аддоны /// Added addons
        /// </summary>
        internal Dictionary<BaseAddon.AddonPositions, BaseAddon> addedAddons = new Dictionary<BaseAddon.AddonPositions, BaseAddon>();

        /// <summary>
        /// Flag mask of addon positions whose Y-only rotation gets an extra 180 degrees in
        /// SetAddon; membership is tested with a bitwise AND.
        /// </summary>
        private BaseAddon.AddonPositions onlyYaddonPosition = 
            BaseAddon.AddonPositions.FrontBumper | BaseAddon.AddonPositions.Front | BaseAddon.AddonPositions.Back | BaseAddon.AddonPositions.BackBumper | BaseAddon.AddonPositions.Roof;

        /// <summary>
        /// Non-null while the health warning sound plays. OnHealthChange starts it only when this
        /// is null, and Regenerate destroys and clears it once health climbs above 40%.
        /// </summary>
        internal Alnolix.Unity.Sound.GameSound playingHealthWarning;

        /// <summary>
        /// The fire and smoke pair currently emitting for the damage tier; both are null while
        /// health is at 80% or more. SetDamageFire compares against it to switch tiers.
        /// </summary>
        internal ParticleSystem lastDamageFire;
        internal ParticleSystem lastDamageSmoke;

        /// <summary>
        /// The bonus held in the bonus box. It is used only while there is no platform addon, and
        /// at most one is held at a time.
        /// </summary>
        internal BaseBonus currentBonus;

        /// <summary>
        /// Filled by SetStartSpeed with every renderer under bodyContainer, inactive ones included,
        /// and the material each had then. The two arrays are index-aligned, so SetWarpActive can
        /// restore material i to renderer i.
        /// </summary>
        internal Renderer[] allRenderers;
        internal Material[] allMaterials;

        /// <summary>
        /// The first instantiated addon that carries a PlatformAddon component. Once it is set,
        /// bonus boxes, bonus cancelling and warp materials are delegated to it.
        /// </summary>
        internal PlatformAddon platformAddon;

        /// <summary>
        /// граница игнорирования препятствий /// The ignoring obstacles boarder
        /// </summary>
        internal float frontZ;

        /// <summary>
        /// Cached by SetStartSpeed. Grow scales it to widen the corpus collider, so SetStartSpeed
        /// must run before a grow bonus.
        /// </summary>
        internal Transform corpusColliderTransform;

        /// <summary>
        /// Assigned in SetSkin and still null before that, which SetAddon treats as being outside a
        /// level.
        /// </summary>
        protected LevelManager levelManager;

        #endregion

        #region Private
        /// <summary>
        /// Reset to vehicleHealth by SetSkin and raised or scaled by each SetAddon. Health
        /// fractions for warnings and damage fire are baseHealth divided by this.
        /// </summary>
        internal float maxHealth;

        internal float regeneration;

        /// <summary>
        /// Sum of every installed addon's freeResurrection value.
        /// </summary>
        internal float freeResurrection;

        /// <summary>
        /// Once any addon sets it true it stays true; later addons cannot turn it off.
        /// </summary>
        internal bool bonusBreaker;

        internal WheelsAddon wheelsAddon;

        internal CustomAddon customAddon;

        /// <summary>
        /// Speed last given to the animation controller, kept in step with each animation started
        /// here except the menu intro.
        /// </summary>
        internal float currentAnimSpeed = 1;
        /// <summary>
        /// Активирован ли изначальный спец. анимация /// Whether it is the original special animation
        /// </summary>
        internal bool firstAnimComplete = false;

        /// <summary>
        /// Speed set by SetStartSpeed or ResetSpeed, already multiplied by startSpeedMultiply, and
        /// exposed through StartPlayerSpeed.
        /// </summary>
        private float startPlayerSpeed;

        /// <summary>
        /// Lane animation picked by Turn and played by DoTurn.
        /// </summary>
        private string nextAnim;

        /// <summary>
        /// Lane index with 0 as the centre. It ranges from -2 to 2, or from -1 to 1 while GrowBonus
        /// is current, and is multiplied by levelManager.laneWidth to get an X position.
        /// </summary>
        internal int lane;

        /// <summary>
        /// The running street-light scan, or null. Turn starts one only when none is running, and
        /// the scan clears this itself when it ends.
        /// </summary>
        private IEnumerator streetLightWarning;

        /// <summary>
        /// Progress of the current lane change from 0 to 1, fed through
        /// levelManager.changeLaneCurve.
        /// </summary>
        private float turnTimer;

        /// <summary>
        /// Lateral position that DoTurn interpolates between the old and new lane centres and snaps
        /// to the new one at the end.
        /// </summary>
        internal float playerPosX;

        /// <summary>
        /// Handle of the running DoTurn, kept so StopTurn can end it before another turn or a
        /// scripted animation starts.
        /// </summary>
        private IEnumerator doTurnAction;

        /// <summary>
        /// True from the start of DoTurn until it finishes or StopTurn cancels it.
        /// </summary>
        private bool inChangeLaneProcess;

        #endregion

        #endregion

        #region Function

        #region Health
        /// <summary>
        /// Регенерация игрока //// regeneration player
        /// </summary>
        /// <param name="health">регенерированное здоровье /// regenerated health</param>
        public void Regenerate(float health)
        {
            // Nitro triples the amount, so 2 becomes 6. While GrowBonus is current, regeneration
            // is dropped entirely. Nitro is checked first, so with both current, health still
            // rises.
            if (NitroBonus.current != null)
            {
                health *= 3;
            }
            else if (GrowBonus.current != null)
            {
                return;
            }

            // Calls the base handler directly, skipping this class's override. There is no guard
            // for dash, shell, grow or script scenes, no warning start, no regenerationTimer reset
            // and no game-over check.
            base.OnHealthChange(health, null, null, null);

            // Turns the low-health warning off once the fraction exceeds 0.4. Example: with
            // maxHealth 100 and health 35 the warning is on; regenerating 10 reaches 45, and 0.45
            // > 0.4, so the sound is destroyed and a playing alarm is hidden. The test runs before
            // the clamp below, so an overshoot still counts.
            if (playingHealthWarning != null && baseHealth / maxHealth > 0.4f)
            {
                playingHealthWarning.DestroyGameSound();
                playingHealthWarning = null;

                if (levelManager.healthAlarm.IsPlaying)
                {
                    levelManager.healthAlarm.IsPlaying = false;
                    levelManager.healthAlarm.gameObject.SetActive(false);
                }
            }

            // Clamps overshoot: 98 plus 6 becomes 100.
            if (baseHealth > maxHealth)
            {
                baseHealth = maxHealth;
            }

            // Missions get the applied amount, tripled under nitro, and the clamped health.
            if (LevelManager.Current.freeMode)
            {
                foreach (var mission in LevelManager.dailyMissions)
                {
                    mission.OnPlayerHealthChanged(health, baseHealth, maxHealth);
                }
            }
            else
            {
                LevelManager.campaignMission.OnPlayerHealthChanged(health, baseHealth, maxHealth);
            }
        }

        /// <summary>
        /// Оброботка получения/потери жизней /// Processing of gain / loss of life
        /// </summary>
        /// <param name="health">количество /// Count</param>
        /// <param name="from">за счёт кого /// Which is due to</param>
        /// <param name="usedSkill">какой скилл /// that which skill</param>
        public override void OnHealthChange(float health, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
        {
            // Damage and healing are ignored entirely in script scenes and while a dash skill or
            // the shell or grow bonus is current. Nothing below runs then: no warning, no mission
            // report and no game over.
            if(levelManager.IsScriptScene || DashSkill.current != null || ShellBonus.current != null || GrowBonus.current != null)
            {
                return;
            }

            base.OnHealthChange(health, from, usedBonus, usedSkill);
            // At 40% or less, e.g. 40 of 100, the warning sound starts once and the alarm
            // animation is shown from its start. Both stay on until Regenerate lifts the fraction
            // above 0.4.
            if (baseHealth / maxHealth <= 0.4f)
            {
                if (playingHealthWarning == null)
                {
                    playingHealthWarning = GameManager.Current.PlayUISoundEffect(levelManager.healthWarningSound, -1, false);
                }

                if (!levelManager.healthAlarm.IsPlaying)
                {
                    levelManager.healthAlarm.gameObject.SetActive(true);

                    levelManager.healthAlarm.SetNormalizedTime(0);
                    levelManager.healthAlarm.IsPlaying = true;
                }
            }

            if (LevelManager.Current.freeMode)
            {
                foreach(var mission in LevelManager.dailyMissions)
                {
                    mission.OnPlayerHealthChanged(health, baseHealth, maxHealth);
                }
            }
            else
            {
                LevelManager.campaignMission.OnPlayerHealthChanged(health, baseHealth, maxHealth);
            }

            // Marks the regeneration timer and re-picks the damage fire tier for the new health.
            regenerationTimer = 1;
            SetDamageFire();
            
            // Health at or below zero asks the level manager to run its game-over routine;
            // missions have already been told of the change by then.
            if (baseHealth <= 0)
            {
                levelManager.BeginAction(levelManager.GameOver(false));
            }
        }

        /// <summary>
        /// Chooses a fire and smoke pair by health fraction in 20% steps: below 0.2 uses index 1,
        /// below 0.4 index 2, below 0.6 index 3, below 0.8 index 4, and 0.8 or above uses none.
        /// Index 0 is kept for the game-over fire, so both arrays need at least five entries.
        /// Example: 50 of 100 gives 0.5 and index 3.
        /// </summary>
        internal void SetDamageFire()
        {
            ParticleSystem lastFire = null;
            ParticleSystem lastSmoke = null;
            var healthFraction = baseHealth / maxHealth;
            if (healthFraction < 0.2f)
            {
                lastFire = damageFireEffects[1];
                lastSmoke = damageSmokeEffects[1];
            }
            else if (healthFraction < 0.4f)
            {
                lastFire = damageFireEffects[2];
                lastSmoke = damageSmokeEffects[2];
            }
            else if (healthFraction < 0.6f)
            {
                lastFire = damageFireEffects[3];
                lastSmoke = damageSmokeEffects[3];
            }
            else if (healthFraction < 0.8f)
            {
                lastFire = damageFireEffects[4];
                lastSmoke = damageSmokeEffects[4];
            }

            // The old pair is muted only when the tier actually changes, so repeated hits within
            // one tier leave the emitting pair running without a restart.
            if (lastDamageFire != null && lastDamageFire != lastFire)
            {
                var em = lastDamageFire.emission;
                em.enabled = false;

                em = lastDamageSmoke.emission;
                em.enabled = false;
            }

            if (lastFire != null)
            {
                var em = lastFire.emission;
                em.enabled = true;

                em = lastSmoke.emission;
                em.enabled = true;
            }

            // Stored even when null, so the next call can tell a tier change from a repeat.
            lastDamageFire = lastFire;
            lastDamageSmoke = lastSmoke;
        }

        /// <summary>
        /// Drives the index 0 fire and smoke pair, which SetDamageFire never selects.
        /// </summary>
        internal void SetGameoverFireEnabled(bool enabled)
        {
            var em = damageFireEffects[0].emission;
            em.enabled = enabled;

            em = damageSmokeEffects[0].emission;
            em.enabled = enabled;
        }
        #endregion

        #region Bonus
        /// <summary>
        /// Добавить бонус /// Add a bonus
        /// </summary>
        /// <param name="bonus"></param>
        internal void AddBonus(BaseBonus bonus)
        {
            // Without a platform addon only one bonus can be held, and a new one is dropped while
            // another is held. With a platform addon the bonus is always passed on to it.
            if (platformAddon == null)
            {
                if (currentBonus != null)
                {
                    return;
                }

                currentBonus = bonus;

                AppleBonusBox(bonus, bonusBoxRenderer, bonusBoxGlow, bonusBox);
            }
            else
            {
                platformAddon.AddBonusBox(bonus);
            }
        }

        /// <summary>
        /// Box materials are cached per texture in LevelManager.Current.cachedMaterials, so every
        /// box showing the same bonus shares one material built from the first box's material.
        /// During warp the box gets a fresh copy with the warp shader, which leaves the cached
        /// material unchanged for when warp ends.
        /// </summary>
        internal void AppleBonusBox(BaseBonus bonus, Renderer boxRenderer, ParticleSystem boxGlow, GameObject box)
        {
            if (!LevelManager.Current.cachedMaterials.TryGetValue(bonus.bonusBoxTexture, out Material boxMaterial))
            {
                boxMaterial = new Material(boxRenderer.material);
                boxMaterial.mainTexture = bonus.bonusBoxTexture;
                LevelManager.Current.cachedMaterials.Add(bonus.bonusBoxTexture, boxMaterial);
            }

            if (WarpBonus.current != null)
            {
                var mt = new Material(boxMaterial);
                mt.shader = warpTemplateMaterial.shader;
                boxRenderer.material = mt;
            }
            else
            {
                boxRenderer.material = boxMaterial;
            }

            // The glow colour comes from the bonus, and the box is shown last, after its material
            // is set.
            var main = boxGlow.main;
            main.startColor = bonus.glowColor;

            box.SetActive(true);
        }

        /// <summary>
        /// Empties the bonus box. With cancel false the bonus is used: the held bonus must accept
        /// TryUseBonus, otherwise the box keeps it and nothing happens. With cancel true it is
        /// discarded and counted in statistics and missions. pos is passed on only to the platform
        /// addon, and with a platform addon that addon decides everything and this routine ends at
        /// once.
        /// </summary>
        internal IEnumerator CancelBonus(bool cancel, Vector3 pos)
        {
            if (platformAddon != null)
            {
                platformAddon.TryCancelBonus(cancel, pos);
            }
            else
            {
                if (currentBonus == null)
                {
                    yield break;
                }

                if (!cancel)
                {
                    if (!currentBonus.TryUseBonus())
                    {
                        yield break;
                    }

                    GameStatistic.AddUsedBonus(currentBonus.type);
                }
                else
                {
                    GameStatistic.AddCancelBonus(currentBonus.type);
                    
                    if (LevelManager.Current.freeMode)
                    {
                        foreach (var mission in LevelManager.dailyMissions)
                        {
                            mission.OnBonusCancel(currentBonus);
                        }
                    }
                    else
                    {
                        LevelManager.campaignMission.OnBonusCancel(currentBonus);
                    }
                }

                // Cleared before the box animation, so a new bonus can be added while the cancel
                // effect still plays.
                currentBonus = null;

                // Runs the box routine as a nested enumerator through whatever runner is driving
                // this one.
                yield return CancelBonus(cancel, bonusBoxRenderer, bonusBox.transform, bonusBox);
            }
        }

        /// <summary>
        /// A used bonus just hides the box, while a cancelled one plays the cancel effect, which
        /// hides the box itself. It takes the box parts as arguments instead of reading the fields,
        /// so it works for any box.
        /// </summary>
        internal IEnumerator CancelBonus(bool cancel, Renderer boxRenderer, Transform boxTransform, GameObject box)
        {
            if (cancel)
            {
                yield return (CancelBonus(boxRenderer, boxTransform, box));
            }
            else
            {
                box.SetActive(false);
            }
        }

        /// <summary>
        /// The spawned effect is first parented to the box with a zero local pose, so it takes the
        /// box's exact world pose, then moved under bodyContainer. SetParent keeps world pose by
        /// default, so the effect starts where the box was but afterwards travels with the vehicle
        /// body.
        /// </summary>
        private IEnumerator CancelBonus(Renderer boxRenderer, Transform boxTransform, GameObject box)
        {
            var effect = levelManager.CreateDelayEffect(cancelBonusEffect);

            effect.SelfTransform.SetParent(boxTransform);
            effect.SelfTransform.localPosition = Vector3.zero;
            effect.SelfTransform.localRotation = Quaternion.identity;
            effect.SelfTransform.localScale = Vector3.one;

            effect.SelfTransform.SetParent(bodyContainer);

            var spawnPos = effect.SelfTransform.position;
            var spawnRotation = effect.SelfTransform.rotation;

            var ps = effect.particles[0];
            var pr = ps.GetComponent<ParticleSystemRenderer>();
            // The first particle system gets a copy of the box's material, so the burst looks like
            // the box, warp shader included when warp is on.
            pr.material = new Material(boxRenderer.material);

            effect.ReuseEffect();
            
            // Read after ReuseEffect. If the count changes, the loop treats the effect as spawned
            // again elsewhere and stops moving it.
            float spawnCount = effect.SpawnCount;

            box.SetActive(false);

            // Each frame after the update step, the effect's world X and rotation are pinned to
            // their spawn values while Y and Z keep following bodyContainer, so a lane change does
            // not drag the burst sideways.
            while (effect.IsActive && effect.SpawnCount == spawnCount)
            {
                yield return UpdateManager.AfterUpdate;

                var pos = effect.SelfTransform.position;
                pos.x = spawnPos.x;

                effect.SelfTransform.position = pos;
                effect.SelfTransform.rotation = spawnRotation;
            }
        }
        #endregion

        #region Unity
        protected override void Awake()
        {
            base.Awake();

            // Shadow size and far plane are captured once here as the scale-1 values that
            // ScaleShadow multiplies.
            blobShadowSize = blobShadowProjector.orthographicSize;
            blobShadowFarPlane = blobShadowProjector.farClipPlane;
            // Local Z of the collider's front face: transform Z plus box centre Z plus half the
            // box depth. Example: 0.5 + 0.2 + 4 / 2 = 2.7. The scale and rotation of the collider
            // transform are not applied, and FrontPoint adds this to the vehicle's world Z.
            frontZ = corpusCollider.transform.localPosition.z + corpusCollider.center.z + corpusCollider.size.z / 2;
        }

        protected override void Start()
        {
            base.Start();

            // Smoke and damage particles simulate in particleSpace instead of world or local
            // space, so OnUpdate's per-frame pinning of that transform decides how existing
            // particles move with the truck.
            var m = simpleSmoke.main;
            m.simulationSpace = ParticleSystemSimulationSpace.Custom;
            m.customSimulationSpace = particleSpace;

            m = nitroSmoke.main;
            m.simulationSpace = ParticleSystemSimulationSpace.Custom;
            m.customSimulationSpace = particleSpace;

            foreach (var ef in damageFireEffects)
            {
                m = ef.main;
                m.simulationSpace = ParticleSystemSimulationSpace.Custom;
                m.customSimulationSpace = particleSpace;
            }

            foreach (var ef in damageSmokeEffects)
            {
                m = ef.main;
                m.simulationSpace = ParticleSystemSimulationSpace.Custom;
                m.customSimulationSpace = particleSpace;
            }
        }

        public override void OnUpdate()
        {
            // Keeps particleSpace at world X 0 with no rotation while it still follows the vehicle
            // along Y and Z. Particles already emitted therefore move forward with the truck but
            // do not slide sideways with lane changes or tilt with the body.
            var pos = particleSpace.position;
            pos.x = 0;
            particleSpace.position = pos;

            particleSpace.rotation = Quaternion.identity;
        }

        /// <summary>
        /// Scales from the Awake values rather than the current ones, so calls do not compound:
        /// scale 0.2 gives a fifth of the original size and far plane, and scale 1 restores it.
        /// </summary>
        public void ScaleShadow(float scale)
        {
            blobShadowProjector.orthographicSize = blobShadowSize * scale;
            blobShadowProjector.farClipPlane = blobShadowFarPlane * scale;
        }

        #endregion

        #region Skin

        public void SetSkin(BaseSkin skin)
        {
            // levelManager is assigned here, so anything that uses it needs SetSkin first.
            levelManager = LevelManager.Current;
            this.skin = skin;

            // Replaces the array with one slot per corpus renderer, all holding the skin texture,
            // and applies that texture to each renderer's own material.
            generalTextures = new Texture2D[corpusRenderers.Length];
            for (int i = 0; i < corpusRenderers.Length; i++)
            {
                var rend = corpusRenderers[i];
                var tex = generalTextures[i] = skin.texture;
                rend.material.mainTexture = tex;
            }

            // Resets the stats that SetAddon builds on. Calling SetSkin after addons would discard
            // their health and regeneration effects, so the skin goes first.
            maxHealth = vehicleHealth;
            regeneration = baseRegeneration;

            // These fields are static, so the values are shared by every skill and overwrite
            // whatever an earlier vehicle or addon set.
            BaseSkill.globalChargeBonus = baseSkillCharge;
            BaseSkill.globalChargeMult = 1;
            BaseSkill.globalScoreBonus = baseSkillScoreBonus;
        }
        #endregion

        #region Addon

        /// <summary>
        /// Installs an addon at a position. It folds the addon's modifiers into this vehicle's and
        /// the level's stats, then, if the position has a container, instantiates the prefab there
        /// and places it. Dictionary.Add throws ArgumentException for a position already in
        /// addedAddons, so DeleteAddon must come first when replacing.
        /// </summary>
        public void SetAddon(BaseAddon.AddonPositions addonPosition, BaseAddon addon)
        {
            addedAddons.Add(addonPosition, addon);

            // Regeneration is multiplied before the flat bonus is added, and health works the same
            // way: maxHealth 100 with healthMultiply 1.2 and addedHealth 10 gives 130, not 132.
            regeneration *= addon.regenerationMultiply;
            maxHealth *= addon.healthMultiply;
            maxHealth += addon.addedHealth;
            regeneration += addon.addedRegeneration;
            moneyMultiply *= addon.moneyMultiply;
            carsMoneyMultiply *= addon.carsMoneyMultiply;
            heavyMoneyMultiply *= addon.heavyMoneyMultiply;
            humanMoneyMultiply *= addon.humanMoneyMultiply;
            bikeMoneyMultiply *= addon.bikeMoneyMultiply;
            roadSignMoneyMultiply *= addon.roadSignMoneyMultiply;
            heavySideMoneyMultiply *= addon.heavySideMoneyMultiply;
            freeResurrection += addon.freeResurrection;
            difficultyAccelMultiply *= addon.difficultyAccelMultiply;

            if(!bonusBreaker)
            {
                bonusBreaker = addon.bonusBreaker;
            }

            bonusTimeMutiply *= addon.bonusTimeMutiply;
            startSpeedMultiply *= addon.startSpeedMultiply;

            bool needSkill = false;
            // With no level manager only needSkill is worked out; level-wide values such as time
            // slowdown, score-to-money and skill charges are left untouched.
            if (levelManager != null)
            {
                levelManager.timeSlowdownDefault *= addon.timeSlowdown;

                // Only values above 1 apply. Example: 1.3 adds 0.3 to fromScoreToMoney, money per
                // metre at the end of the run.
                if (addon.fromScoreToMoney > 1)
                {
                    levelManager.fromScoreToMoney += addon.fromScoreToMoney - 1;
                }

                // Each added skill boosts either the static BaseSkill globals (forAll) or the
                // named skill's own charge multiplier and bonus. The skill lookup is done for
                // every entry, even when forAll is set.
                foreach (var addSkill in addon.addedSkills)
                {
                    var skill = levelManager.playerSkills.skillsDict[addSkill.skillType];

                    if (addSkill.forAll)
                    {
                        BaseSkill.globalChargeMult *= addSkill.chargeMultiply;
                        BaseSkill.globalChargeBonus += addSkill.addedCount;
                    }
                    else
                    {
                        skill.chargeMult *= addSkill.chargeMultiply;
                        skill.chargeBonus += addSkill.addedCount;
                    }

                    // openSkill makes the skill the current one and adds addedFullCharge full
                    // charges, sized by levelManager.currentSkill.oneCharge as it stands after
                    // ApplySkillType. Example: addedFullCharge 2 with oneCharge 50 adds 100.
                    if (addSkill.openSkill)
                    {
                        levelManager.ApplySkillType(addSkill.skillType);

                        if (addSkill.forAll)
                        {
                            BaseSkill.globalChargeBonus += addSkill.addedFullCharge * levelManager.currentSkill.oneCharge;
                        }
                        else
                        {
                            skill.chargeBonus += addSkill.addedFullCharge * levelManager.currentSkill.oneCharge;
                        }

                        needSkill = true;
                    }
                }
            }
            else
            {
                foreach (var addSkill in addon.addedSkills)
                {
                    if (addSkill.openSkill)
                    {
                        needSkill = true;
                    }
                }
            }

            // Positions without a registered container apply their stats but spawn nothing.
            if (addonLocationsDict.TryGetValue(addonPosition, out BaseAddon.AddonContainer container))
            {
                var obj = Instantiate(addon.prefab);

                // Only the first skill-opening addon's prefab becomes customAddon. Its particles
                // switch to the player's particleSpace only inside a level, and their emission is
                // enabled in both cases.
                if (needSkill && customAddon == null)
                {
                    customAddon = obj.GetComponent<CustomAddon>();
                    if (customAddon != null && customAddon.addonParticles != null)
                    {
                        foreach (var aps in customAddon.addonParticles)
                        {
                            if (levelManager != null)
                            {
                                var main = aps.main;
                                main.simulationSpace = ParticleSystemSimulationSpace.Custom;
                                main.customSimulationSpace = LevelManager.Current.player.particleSpace;
                            }

                            var emis = aps.emission;
                            emis.enabled = true;
                        }
                    }
                }

                // Outside a level a trail addon is switched off; inside one it simulates in
                // particleSpace like the vehicle's own smoke.
                var trail = obj.GetComponent<TrailAddon>();
                if (trail != null)
                {
                    if (levelManager == null)
                    {
                        trail.DisableAddon();
                    }
                    else
                    {
                        trail.SetSimulationSpace(particleSpace);
                    }
                }

                if (platformAddon == null)
                {
                    platformAddon = obj.GetComponent<PlatformAddon>();
                }

                Transform objTransform = obj.transform;
                // SetParent keeps world pose, so position is zeroed afterwards. Rotation stays as
                // instantiated unless the branch below resets it, and scale is forced to 1 at the
                // end.
                objTransform.SetParent(container.container);
                objTransform.localPosition = Vector3.zero;

                // FrontRight is the wheel slot. Its prefab must carry a WheelsAddon, whose four
                // wheels are positioned against this vehicle's wheel transforms instead of being
                // rotated.
                if (addonPosition != BaseAddon.AddonPositions.FrontRight)
                {
                    if (addon.useContainerRotation)
                    {
                        if (addon.onlyRotationY)
                        {
                            Vector3 rotatePlayer = container.container.eulerAngles;
                            Vector3 rotateObj = objTransform.eulerAngles;

                            // Y-only addons take the container's world Y, and those in the
                            // onlyYaddonPosition mask get 180 degrees more, so a container at Y 10
                            // gives 190. X and Z keep the prefab's values.
                            if ((onlyYaddonPosition & addonPosition) != 0)
                            {
                                objTransform.eulerAngles = new Vector3(rotateObj.x, rotatePlayer.y + 180f, rotateObj.z);
                            }
                            else
                            {
                                objTransform.eulerAngles = new Vector3(rotateObj.x, rotatePlayer.y, rotateObj.z);
                            }
                        }
                        else
                        {
                            objTransform.localEulerAngles = Vector3.zero;
                        }
                    }
                }
                else
                {
                    wheelsAddon = obj.GetComponent<WheelsAddon>();
                    wheelsAddon.SetWheelPosition(wheelsAddon.leftFrontWheel, leftFrontWheel);
                    wheelsAddon.SetWheelPosition(wheelsAddon.rightFrontWheel, rightFrontWheel);
                    wheelsAddon.SetWheelPosition(wheelsAddon.leftBackWheel, leftBackWheel);
                    wheelsAddon.SetWheelPosition(wheelsAddon.rightBackWheel, rightBackWheel);
                }

                objTransform.localScale = Vector3.one;

                // Runs for every placed addon while customAddon exists, not only for the addon
                // that set it.
                if (customAddon != null)
                {
                    customAddon.PlaceStaticObject(this);
                }
            }

            // Each installation refills health to the new maximum.
            baseHealth = maxHealth;
        }
        
        /// <summary>
        /// Removes a position's entry, with no error if it is absent, and destroys every object
        /// under its container.
        /// </summary>
        public void DeleteAddon(BaseAddon.AddonPositions addonPosition)
        {
            addedAddons.Remove(addonPosition);
            
            if (addonLocationsDict.TryGetValue(addonPosition, out BaseAddon.AddonContainer container))
            {
                // Destroy takes effect only at the end of the frame, so the child is unparented
                // first to make childCount drop; without that, the loop would see the same child
                // forever. SetActive(false) hides it right away.
                while (container.container.childCount > 0)
                {
                    Transform objTransform = container.container.GetChild(0);
                    // customAddon is released only when the front bumper is cleared and the child
                    // is that addon's own transform.
                    if (addonPosition == BaseAddon.AddonPositions.FrontBumper)
                    {
                        if (customAddon != null && objTransform == customAddon.SelfTransform)
                        {
                            customAddon.RemoveStaticObject();
                            customAddon = null;
                        }
                    }

                    objTransform.gameObject.SetActive(false);
                    objTransform.SetParent(null);

                    Destroy(objTransform.gameObject);
                }
            }
        }

        #endregion

        #region Collicion

        public override void DisableColliders()
        {
            expanderCollider.gameObject.SetActive(false);
            // The expander is registered and unregistered together with its activation.
            // Dictionary.Add in EnableColliders throws if the object is already registered, so
            // enable and disable calls have to alternate.
            levelManager.colliderObjects.Remove(expanderCollider.gameObject);
            base.DisableColliders();
        }

        public override void EnableColliders()
        {
            expanderCollider.gameObject.SetActive(true);
            levelManager.colliderObjects.Add(expanderCollider.gameObject, this);

            base.EnableColliders();
        }

        public void SetPlayerWarpPhysics(bool hiden)
        {
            // Switches the corpus and expander colliders to a separate layer while warping; the
            // small variant below does the same for shrink. Each bonus resets to Player only when
            // the other is not current.
            var layer = LayerMask.NameToLayer(hiden ? "PlayerWarp" : "Player");
            corpusCollider.gameObject.layer = layer;
            expanderCollider.gameObject.layer = layer;
        }

        /// <summary>
        /// Смена слоёв для зменьшения /// Changing the layers to diminish
        /// </summary>
        public void SetPlayerSmallPhysics(bool hiden)
        {
            var layer = LayerMask.NameToLayer(hiden ? "PlayerSmall" : "Player");
            corpusCollider.gameObject.layer = layer;
            expanderCollider.gameObject.layer = layer;
        }
        /// <summary>
        /// Принудительно выключить расширитель /// forced to turn off the extender
        /// </summary>
        public void ForceDisbaleExpander()
        {
            // Hides the expander collider at once and tells an ExpanderAddon to stop as well; any
            // other custom addon is left alone.
            expanderCollider.gameObject.SetActive(false);
            if (customAddon as ExpanderAddon != null)
            {
                ((ExpanderAddon)customAddon).ForceDisbaleExpander();
            }
        }

        /// <summary>
        /// Включить/Выключить расширитель /// Turn on / off the expander
        /// </summary>
        /// <param name="enable"></param>
        public IEnumerator SetExpanderEnable(bool enable)
        {
            // Switching on shows the collider before the addon's expand routine runs, and
            // switching off hides it only after that routine has finished, so the collider exists
            // for the whole time the addon is extended. Without an ExpanderAddon only the collider
            // changes.
            if (enable)
            {
                expanderCollider.gameObject.SetActive(enable);
            }

            ExpanderAddon addon = customAddon as ExpanderAddon;
            if(addon != null)
            {
                yield return addon.SetExpandEnable(enable);
            }

            if (!enable)
            {
                expanderCollider.gameObject.SetActive(enable);
            }
        }

        /// <summary>
        /// Использование аддона киллера /// Use killer addon
        /// </summary>
        public void UseKillerAddon()
        {
            // Starts the killer addon's routine on this vehicle's runner and does nothing when the
            // custom addon is of another kind.
            var killer = customAddon as KillerAddon;
            if (killer != null)
            {
                BeginAction(killer.UseAddon());
            }
        }
        #endregion

        #region ShotAddon
        /// <summary>
        /// Returns the custom addon as a ShotAddon. When it has an animation, wait holds a routine
        /// the caller must run to fire the shot effects; otherwise wait is null.
        /// </summary>
        public ShotAddon SpawnSkillBullet(out IEnumerator wait)
        {
            var shot = customAddon as ShotAddon;
            if (shot.anim != null)
            {
                wait = WaitShotMoment(shot, shot.animShotMoment);
            }
            else
            {
                wait = null;
            }

            return shot;
        }

        /// <summary>
        /// Restarts the shot animation and polls once per frame until its normalized time reaches
        /// shotMoment, then plays every shot effect. Example: shotMoment 0.6 fires 60% of the way
        /// through the clip.
        /// </summary>
        private IEnumerator WaitShotMoment(ShotAddon addon, float shotMoment)
        {
            addon.anim.SetNormalizedTime(0);
            addon.anim.IsPlaying = true;
            while (addon.anim.NormalizedTime < shotMoment)
            {
                yield return null;
            }

            foreach(var effect in addon.shotEffect)
            {
                effect.Play();
            }
        }
        #endregion

        #region Info
        internal override TypeElement GetCollisionElement(Collider thisCollider, Vector3 point, Vector3 normal)
        {
            // Hits on the expander count as the front bumper; all other colliders are classified
            // by the base class.
            if(thisCollider == expanderCollider)
            {
                return TypeElement.BumperFront;
            }
            return base.GetCollisionElement(thisCollider, point, normal);
        }
        #endregion

        #region Bonus
        /// <summary>
        /// Активировать бонус шила /// Activate bonus shell
        /// </summary>
        /// <param name="active"></param>
        internal void SetShellActive(bool active)
        {
            // Refills health and calls SetDamageFire, which at full health mutes any damage fire.
            baseHealth = maxHealth;
            SetDamageFire();

            if (active)
            {
                // Only renderers with an index below the shell texture count are swapped, in both
                // directions, so renderers beyond that count keep their current texture
                // throughout.
                for (int i = 0; i < corpusRenderers.Length; i++)
                {
                    if (i >= shellTextures.Length)
                    {
                        break;
                    }

                    var rend = corpusRenderers[i];
                    var tex = shellTextures[i];
                    rend.material.mainTexture = tex;
                }
            }
            else
            {
                for(int i = 0; i < corpusRenderers.Length; i++)
                {
                    if(i >= shellTextures.Length)
                    {
                        break;
                    }

                    var rend = corpusRenderers[i];
                    var tex = generalTextures[i];
                    rend.material.mainTexture = tex;
                }
            }
        }

        /// <summary>
        /// Needs allRenderers and allMaterials from SetStartSpeed. Entering warp gives every
        /// renderer a copy of its saved material with the warp shader; leaving reassigns the saved
        /// materials, and the copies are simply dropped.
        /// </summary>
        internal void SetWarpActive(bool active)
        {
            if (active)
            {
                SetPlayerWarpPhysics(true);

                var em = warpEffect.emission;
                em.enabled = true;

                for (int i = 0; i < allRenderers.Length; i++)
                {
                    var rend = allRenderers[i];
                    var mat = new Material(allMaterials[i]);

                    mat.shader = warpTemplateMaterial.shader;
                    rend.material = mat;
                }

                if (platformAddon == null)
                {
                    var mat = new Material(bonusBoxRenderer.material);

                    mat.shader = warpTemplateMaterial.shader;
                    bonusBoxRenderer.material = mat;
                }
                else
                {
                    platformAddon.SetWarpEnable(warpTemplateMaterial.shader);
                }
            }
            else
            {
                // Layers go back to Player only when shrink is not also current.
                if (ShrinkBonus.current == null)
                {
                    SetPlayerWarpPhysics(false);
                }

                var em = warpEffect.emission;
                em.enabled = false;

                for (int i = 0; i < allRenderers.Length; i++)
                {
                    var rend = allRenderers[i];
                    rend.material = allMaterials[i];
                }

                // Without a platform addon, a held bonus gets its cached box material back, built
                // and cached if missing. With no held bonus the box material is left as it is.
                if (platformAddon == null)
                {
                    if (currentBonus != null)
                    {
                        var bonusBoxTexture = currentBonus.bonusBoxTexture;

                        if (!levelManager.cachedMaterials.TryGetValue(bonusBoxTexture, out Material boxMaterial))
                        {
                            boxMaterial = new Material(bonusBoxRenderer.material);
                            boxMaterial.mainTexture = bonusBoxTexture;
                            levelManager.cachedMaterials.Add(bonusBoxTexture, boxMaterial);
                        }

                        bonusBoxRenderer.material = boxMaterial;
                    }
                }
                else
                {
                    platformAddon.SetWarpDisable();
                }
            }
        }

        /// <summary>
        /// Refills health, switches layers, then lerps bodyContainer toward 0.2, or back to 1, over
        /// several frames and scales the shadow by the X scale. timer gains five times the frame
        /// time, so the change takes about 0.2 s; at 60 fps that is 12 frames of about 0.083 each.
        /// Vector3.Lerp clamps at 1, so the last frame lands exactly on the target.
        /// </summary>
        internal IEnumerator SetShrinkActive(bool active)
        {
            baseHealth = maxHealth;
            SetDamageFire();

            var startScale = bodyContainer.localScale;
            float timer = 0;

            if (active)
            {
                SetPlayerSmallPhysics(true);

                Vector3 endScale = new Vector3(0.2f, 0.2f, 0.2f);

                while (timer < 1)
                {
                    yield return null;
                    timer += Time.deltaTime * 5;
                    bodyContainer.localScale = Vector3.Lerp(startScale, endScale, timer);
                    ScaleShadow(bodyContainer.localScale.x);
                }
            }
            else
            {
                // Leaving shrink restores the Player layer only when warp is not current.
                if (WarpBonus.current == null)
                {
                    SetPlayerSmallPhysics(false);
                }

                Vector3 endScale = new Vector3(1f, 1f, 1f);

                while (timer < 1)
                {
                    yield return null;
                    timer += Time.deltaTime * 5;
                    bodyContainer.localScale = Vector3.Lerp(startScale, endScale, timer);
                    ScaleShadow(bodyContainer.localScale.x);
                }
            }
        }

        /// <summary>
        /// Ends shrink at once without animation: normal scale and shadow, and the Player layer
        /// unless warp is current.
        /// </summary>
        internal void ForceShrinkDeactivate()
        {
            if (WarpBonus.current == null)
            {
                SetPlayerSmallPhysics(false);
            }

            var scale = new Vector3(1f, 1f, 1f);

            bodyContainer.localScale = scale;
            ScaleShadow(bodyContainer.localScale.x);
        }

        /// <summary>
        /// Starts from the current camera, skybox and body values and lerps to the targets over
        /// about 0.2 s, the same timing as shrink; the caller supplies the camera targets. The
        /// corpus collider's X scale jumps to 1.5, or back to 1, immediately rather than following
        /// the animation. Health is not refilled here, unlike shell and shrink.
        /// </summary>
        internal IEnumerator SetGrowActive(bool active,
            float cameraDistance, float cameraHeight, float cameraAngle)
        {
            var startScale = bodyContainer.localScale;

            var start_skyAngle = levelManager.skyboxXAngle;

            var start_distance = levelManager.cameraDistance;
            var start_height = levelManager.cameraHeight;
            var start_angleX = levelManager.cameraAngle.x;

            float timer = 0;

            Vector3 endScale; 
            float endSkyBoxAngle;
            if (active)
            {
                endScale = new Vector3(2f, 2f, 2f);
                endSkyBoxAngle = levelManager.skyBoxGrowXAngle;

                corpusColliderTransform.localScale = new Vector3(1.5f, 1F, 1F);
            }
            else
            {
                endScale = new Vector3(1f, 1f, 1f);
                endSkyBoxAngle = levelManager.skyBoxNormXAngle;

                corpusColliderTransform.localScale = new Vector3(1F, 1F, 1F);
            }

            while (timer < 1)
            {
                yield return null;
                timer += Time.deltaTime * 5;

                levelManager.cameraDistance = Mathf.Lerp(start_distance, cameraDistance, timer);
                levelManager.cameraHeight = Mathf.Lerp(start_height, cameraHeight, timer);
                levelManager.cameraAngle.x = Mathf.Lerp(start_angleX, cameraAngle, timer);
                levelManager.skyboxXAngle = Mathf.Lerp(start_skyAngle, endSkyBoxAngle, timer);
                bodyContainer.localScale = Vector3.Lerp(startScale, endScale, timer);

                ScaleShadow(bodyContainer.localScale.x);
            }
        }

        /// <summary>
        /// Ends grow instantly, writing the given camera values and the normal skybox angle
        /// directly.
        /// </summary>
        internal void ForceGrowDeactivate(
            float cameraDistance, float cameraHeight, float cameraAngle
           )
        {
            var scale = new Vector3(1f, 1f, 1f);
            var skyAngle = levelManager.skyBoxNormXAngle;

            corpusColliderTransform.localScale = new Vector3(1F, 1F, 1F);

            levelManager.cameraDistance = cameraDistance;
            levelManager.cameraHeight = cameraHeight;
            levelManager.cameraAngle.x = cameraAngle;
            levelManager.skyboxXAngle = skyAngle;

            bodyContainer.localScale = scale;

            ScaleShadow(bodyContainer.localScale.x);
        }
        #endregion

        #region Move

        public float StartPlayerSpeed
        {
            get
            {
                return startPlayerSpeed;
            }
        }

        /// <summary>
        /// Sets all three speeds to speed times startSpeedMultiply, so 20 with a 1.1 factor gives
        /// 22. It also caches the renderers, their current materials and the corpus collider
        /// transform. Reading Renderer.material gives each renderer its own material instance, and
        /// those instances are what warp later restores.
        /// </summary>
        internal void SetStartSpeed(float speed)
        {
            startPlayerSpeed = towardSpeed = backwardSpeed = speed * startSpeedMultiply;
            allRenderers = bodyContainer.GetComponentsInChildren<Renderer>(true);
            allMaterials = new Material[allRenderers.Length];
            for (int i = 0; i < allRenderers.Length; i++)
            {
                allMaterials[i] = allRenderers[i].material;
            }

            corpusColliderTransform = corpusCollider.GetComponent<Transform>();
        }

        /// <summary>
        /// Same speed setup as SetStartSpeed, without re-caching renderers.
        /// </summary>
        internal void ResetSpeed(float startSpeed)
        {
            startPlayerSpeed = towardSpeed = backwardSpeed = startSpeed * startSpeedMultiply;
        }
        #endregion

        #region Turn

        /// <summary>
        /// Смена полос /// change lanes
        /// </summary>
        /// <param name="side">-1 - left; 1 - right</param>
        internal void Turn(int side, bool fromHeavyCar = false)
        {
            // lastLane is kept so DoTurn can start from the old lane's X and check the near miss
            // against the lane being left.
            var lastLane = lane;

            if (side > 0)
            {
                nextAnim = rightLaneAnim;
            }
            else
            {
                nextAnim = leftLaneAnim;
            }

            // Grow narrows the road to lanes -1 to 1. Hitting the edge clamps lane and returns
            // without animation or movement: at lane 2, turning right gives 3, which becomes 2
            // again.
            var maxLane = GrowBonus.current == null ? 2 : 1;

            lane += side;
            if (lane > maxLane)
            {
                lane = maxLane;
                return;
            }
            else if (lane < -maxLane)
            {
                lane = -maxLane;
                return;
            }

            // Any turn still in progress is cancelled, and the new DoTurn starts from lastLane's
            // centre, not from the interrupted position.
            StopTurn();

            // Entering an outer lane starts the street-light scan if none is running.
            if (streetLightWarning == null)
            {
                if (lane == 2 || lane == -2)
                {
                    streetLightWarning = BeginAction(StreetLightWarning());
                }
            }

            doTurnAction = BeginAction(DoTurn(lastLane, fromHeavyCar));
        }

        /// <summary>
        /// Cancels the running turn and clears the completion callback, so the cancelled lane
        /// animation does not later switch the controller to the default loop. Does nothing when no
        /// turn runs.
        /// </summary>
        private void StopTurn()
        {
            if (doTurnAction != null)
            {
                EndAction(doTurnAction);
                doTurnAction = null;

                inChangeLaneProcess = false;

                animController.AnimationCompleted = null;
            }
        }

        /// <summary>
        /// While the vehicle is in an outer lane, this repeatedly finds the closest street light
        /// ahead, by positive Z distance, whose X is within one lane width of the vehicle or that
        /// spans the full road, and shows its warning sign while hiding the previous one. When the
        /// vehicle leaves the outer lanes it hides the sign, ends, and clears streetLightWarning so
        /// Turn can start a new scan.
        /// </summary>
        private IEnumerator StreetLightWarning()
        {
            StreetLight lastLight = null;
            StreetLight currentLight = null;
            float lastDistance = 0;
            while (true)
            {
                if (lane == 2 || lane == -2)
                {
                    lastDistance = float.MaxValue;
                    foreach (var road in levelManager.spawnedRoads)
                    {
                        foreach (var light in road.spawnedLights)
                        {
                            var distance = light.SelfTransform.position - SelfTransform.position;
                            if (distance.z > 0 && distance.z < lastDistance)
                            {
                                if (Mathf.Abs(distance.x) <= levelManager.laneWidth || light.isFullRoad)
                                {
                                    lastDistance = distance.z;
                                    lastLight = light;
                                }
                            }
                        }
                    }

                    if (currentLight != null && currentLight.IsActive)
                    {
                        currentLight.warningSign.gameObject.SetActive(false);
                        currentLight = null;
                    }

                    if (lastLight != null && lastLight.IsActive)
                    {
                        currentLight = lastLight;
                        currentLight.warningSign.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if(currentLight != null && currentLight.IsActive)
                    {
                        currentLight.warningSign.gameObject.SetActive(false);
                        currentLight = null;
                    }
                    break;
                }

                // Yields 0.1f to the runner between scans.
                yield return 0.1f;
            }

            streetLightWarning = null;
        }

        internal bool InChangeLaneProcess
        {
            get
            {
                return inChangeLaneProcess;
            }
        }
        /// <summary>
        /// Минимальная граница коллизии /// Minimum boundary collisions
        /// </summary>
        internal float FrontPoint
        {
            get
            {
                // World Z of the collider front: the vehicle's Z plus frontZ from Awake.
                return SelfTransform.position.z + frontZ;
            }
        }

        private IEnumerator DoTurn(int lastLane, bool fromHeavyCar)
        {
            inChangeLaneProcess = true;
            // The near miss is decided at the start. It never applies to turns caused by a heavy
            // car, and otherwise only when the level's nearHeavyPosition entry for the lane being
            // left, minus frontZ, is below nearMissDistance. Example: 5 - 2.7 = 2.3 against a
            // distance of 3 counts.
            bool nearMiss = !fromHeavyCar && (levelManager.nearHeavyPosition[lastLane] - frontZ) < levelManager.nearMissDistance;

            // The level's change-lane interval shrinks at higher speed: an interval of 0.5 at
            // speed multiplier 2 gives 0.25.
            levelManager.changeLaneTimer = levelManager.levelOptions.changeLaneInterval / (levelManager.speedMultiplier);

            animController.SetNormalizedTime(nextAnim, 0);
            // The lane animation runs once, faster at higher speed, and OnStopLaneAnim returns to
            // the default loop when it ends.
            animController.Speed = currentAnimSpeed = laneAnimSpeed * levelManager.speedMultiplier;
            animController.IsLoop = false;
            animController.AnimationCompleted = OnStopLaneAnim;
            animController.IsPlaying = true;

            turnTimer = 0;

            float startX = lastLane * levelManager.laneWidth;
            float nextX = lane * levelManager.laneWidth;

            // A turn forced by a heavy car starts halfway along the curve, covering only the
            // remaining half of its progress.
            if (fromHeavyCar)
            {
                turnTimer = 0.5f;
            }

            while (turnTimer < 1)
            {
                // Progress per frame grows with changeLaneSpeed, the speed multiplier and
                // playerSlowdown, and the curve maps it to a blend of the start and end X.
                turnTimer += levelManager.changeLaneSpeed * Time.deltaTime * levelManager.speedMultiplier * levelManager.playerSlowdown;
                playerPosX = Mathf.Lerp(startX, nextX, levelManager.changeLaneCurve.Evaluate(turnTimer));

                yield return null;
            }

            // Snaps exactly to the new lane centre, whatever the curve gave on the last frame.
            playerPosX = nextX;
            //Nearmiss
            if (nearMiss)
            {
                //Messege
                var point = levelManager.playerPos;
                // The score popup appears at the player's position moved to the old lane's X.
                point.x = startX;
                levelManager.AddPlayerScores(levelManager.nearMissScores, Color.red, point, false);
                var message = levelManager.CreateGameMessage(levelManager.comboMessagePrefab, BaseCombo.blueColor, $"NEAR MISS!");
                message.startPosition = levelManager.comboMessagePrefab.selfRectTransform.anchoredPosition;
                message.ReuseEffect();

                if (LevelManager.Current.freeMode)
                {
                    foreach (var mission in LevelManager.dailyMissions)
                    {
                        mission.OnNearMiss();
                    }
                }
                else
                {
                    LevelManager.campaignMission.OnNearMiss();
                }
            }

            inChangeLaneProcess = false;
            doTurnAction = null;
        }

        /// <summary>
        /// Returns to the looping default animation at normal speed and clears the callback. It
        /// serves as the completion of the lane, dash and first animations.
        /// </summary>
        internal void OnStopLaneAnim(AnimationController anim)
        {
            animController.SetNormalizedTime(defaultAnim, 0);
            animController.Speed = currentAnimSpeed = defaultAnimSpeed;
            animController.IsLoop = true;
            animController.AnimationCompleted = null;
            animController.IsPlaying = true;
        }

        /// <summary>
        /// Completion of the menu intro: loops the garage animation.
        /// </summary>
        internal void OnStartGarageAnim(AnimationController anim)
        {
            animController.SetNormalizedTime(garageAnim, 0);
            animController.Speed = currentAnimSpeed = garageAnimSpeed;
            animController.IsLoop = true;
            animController.AnimationCompleted = null;
            animController.IsPlaying = true;
        }

        /// <summary>
        /// Plays the menu intro once and chains into the garage loop; currentAnimSpeed is not
        /// updated here.
        /// </summary>
        internal void StartMenuFirstAnim()
        {
            animController.SetNormalizedTime(startMenuAnim, 0);
            animController.Speed = startMenuAnimSpeed;
            animController.AnimationCompleted = OnStartGarageAnim;
            animController.IsLoop = false;
            animController.IsPlaying = true;
        }

        internal void StartFirstAnim()
        {
            // Collision detection on the rigidbody stays off for the whole opening animation.
            // OnFirstAnimComplete turns it back on, marks firstAnimComplete and starts the default
            // loop.
            rigBody.detectCollisions = false;
            animController.SetNormalizedTime(startAnim, 0);
            animController.Speed = currentAnimSpeed = startAnimSpeed;
            animController.IsLoop = false;
            animController.AnimationCompleted = OnFirstAnimComplete;
            animController.IsPlaying = true;
        }

        internal void OnFirstAnimComplete(AnimationController anim)
        {
            rigBody.detectCollisions = true;
            firstAnimComplete = true;
            OnStopLaneAnim(null);
        }

        internal void StartGameOverAnim()
        {
            // Clears the callback before StopTurn, so it is gone even when no turn runs, then
            // plays the game-over animation once.
            animController.AnimationCompleted = null;
            StopTurn();
            animController.SetNormalizedTime(gameoverAnim, 0);
            animController.Speed = currentAnimSpeed = gameoverAnimSpeed;
            animController.IsLoop = false;
            animController.IsPlaying = true;
        }

        internal void StopGameOverAnim(AnimationController anim = null)
        {
            // Loads the default animation at time 0 but leaves the controller stopped.
            animController.SetNormalizedTime(defaultAnim, 0);
            animController.Speed = currentAnimSpeed = defaultAnimSpeed;
            animController.IsLoop = true;
            animController.AnimationCompleted = null;
            animController.IsPlaying = false;
        }

        internal void StartDashAnim()
        {
            // Dash speed scales with the level speed, and the default loop resumes afterwards.
            animController.SetNormalizedTime(dashAnim, 0);
            animController.Speed = currentAnimSpeed = dashAnimSpeed * levelManager.speedMultiplier;
            animController.AnimationCompleted = OnStopLaneAnim;
            animController.IsLoop = false;
            animController.IsPlaying = true;
        }

        internal void StartCrossroadAnim(string animName)
        {
            // Cancels any turn and plays the given crossroad animation once with no completion
            // callback, so nothing here resumes the default loop afterwards.
            animController.AnimationCompleted = null;
            StopTurn();

            animController.SetNormalizedTime(animName, 0);
            animController.Speed = currentAnimSpeed = crossroadAnimSpeed * levelManager.speedMultiplier;
            animController.IsLoop = false;
            animController.IsPlaying = true;
        }
        #endregion

        internal override PhysicalObjectType ObjectType
        {
            get
            {
                // The flags combine, so checks with a bitwise AND see this object both as Player
                // and as Vehicle.
                return PhysicalObjectType.Player | PhysicalObjectType.Vehicle;
            }
        }

        internal override void OnStartCollision(Collider thisCollider, Collider otherCollider, Vector3 point,
            Vector3 normal, Vector3 impule, IPhysical otherObject)
        {
            // Collisions are ignored after game over. Otherwise the other object handles the hit,
            // with the colliders swapped and this vehicle as its partner.
            if (levelManager.isGameOver)
            {
                return;
            }

            otherObject.OnStartCollision(otherCollider, thisCollider, point, normal, impule, this);
        }

        #endregion

        private void OnCollisionEnter(Collision coll)
        {
            // Takes the last contact point. Colliders not in levelManager.colliderObjects are
            // ignored. Registered objects flagged WithPlayer get the collision routed, and any
            // other registered object ends the game unless a script scene is running.
            var contact = coll.contacts[coll.contacts.Length - 1];
            var otherCollider = contact.otherCollider;

            if (levelManager.colliderObjects.ContainsKey(otherCollider.gameObject))
            {
                var other = levelManager.colliderObjects[otherCollider.gameObject];

                if ((other.ObjectType & PhysicalObjectType.WithPlayer) != 0)
                {
                    OnStartCollision(contact.thisCollider, otherCollider, contact.point, 
                        contact.normal, coll.impulse, other);
                }
                else if(!levelManager.IsScriptScene)
                {
                    levelManager.BeginAction(levelManager.GameOver(false));
                }
            }
        }
    }
}
