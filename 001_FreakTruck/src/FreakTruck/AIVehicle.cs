/*
 * Runs one pooled traffic car: each frame UpdateAI moves it along z or lets its rigidbody fly,
 * keeps its blob shadow on the curved road, tracks the nearest heavy car ahead of the player, and
 * queues it for removal once exploded or left behind. Collisions arrive through OnCollisionEnter
 * or another object's handler and reach OnStartCollision, which scores hits, knocks the car into
 * physics and applies damage. OnHealthChange then runs the explosion chain reaction against nearby
 * humans and cars. ResetVehicle returns the car to LevelManager's queue keyed by its prefab, and
 * ReuseVehicle takes it back out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FreakTruck.Base;
using Alnolix.Unity.Core;
using static FreakTruck.SkinnedAmbient;
using VacuumShaders.CurvedWorld;

namespace FreakTruck {
    public class AIVehicle : BaseHealthVehicle {
        #region Variables

        /// <summary>
        /// Pool key for cachedCars and cachedCarsParts, and the source of starting health and
        /// transform that ResetVehicle restores.
        /// </summary>
        internal AIVehicle prefab;

        public int chance = 100;

        /// <summary>
        /// Health taken from the player when this car is first knocked off its lane with no bonus
        /// or skill active.
        /// </summary>
        public float playerDamage = 10.0f;

        /// <summary>
        /// Every renderer here gets the same shared material picked in ReuseVehicle.
        /// </summary>
        public Renderer[] selfRenderer;
        public ColorScheme[] coloredTextures;

        public AnimationController animController;

        public Transform corpusTransform;

        public GameObject leftLight, rightLight;

        public AudioSource[] beepSignals;

        public float turnAnimSpeed = 1;

        public bool isHeavy = false;

        /// <summary>
        /// Offset from the car's position to its shadow, before the curved-world transform.
        /// </summary>
        public Vector3 blobShadowPosition = new Vector3(0, 2, 0);

        public Transform blobShadowTransform;

        /// <summary>
        /// Parts attached to this car; TrySpawnParts hides them and launches copies, and
        /// ReuseVehicle shows them again.
        /// </summary>
        public AIVehiclePart[] destroableParts;

        protected LevelManager levelManager;

        /// <summary>
        /// Exists only while hasRigBody is true; AddRigidBody creates it and ResetVehicle destroys
        /// it.
        /// </summary>
        internal Rigidbody rigBody;

        /// <summary>
        /// Lane index, compared with the player's lane and used to index nearHeavyPosition and
        /// nearHeavyVehicle.
        /// </summary>
        internal int lane;

        /// <summary>
        /// hasRigBody marks that physics has taken over from the scripted movement in UpdateAI;
        /// exploded makes the explosion in OnHealthChange run at most once per use.
        /// </summary>
        internal bool hasRigBody, exploded;

        /// <summary>
        /// Chooses towardSpeed (forward) or backwardSpeed (back) for movement and for the turn
        /// animation speed.
        /// </summary>
        internal bool moveTowards;

        /// <summary>
        /// Set the first time the car comes within carTurnDistance in the player's lane, so the
        /// turn-signal roll happens once per use.
        /// </summary>
        internal bool turnChecked;

        internal bool hightFlyChecked;

        /// <summary>
        /// Local z of the front face of the corpus collider, computed once in Awake.
        /// </summary>
        internal float frontZ;

        /// <summary>
        /// Handle of a running DoTurn action, so it can be ended when physics takes over or the car
        /// is pooled.
        /// </summary>
        protected IEnumerator doTurnAction;

        protected float updateShadowTimer;
        protected float updateShadowDistance = 40.0f;
        protected float updateShadowOffset = 40.0f;
        /// <summary>
        /// Computed in UpdateAI from the distance to the player.
        /// </summary>
        protected float updateShadowIntreval;

        protected Vector3 shadowPos;

        /// <summary>
        /// Handles of delayed actions; each clears its own field when it finishes, and ResetVehicle
        /// ends any still running.
        /// </summary>
        protected IEnumerator destroyDelay, ignoreCollision;
        protected bool ignorePlayer;
        protected IEnumerator ignorePlayerCollision;

        /// <summary>
        /// Objects that have already scored a combo with this car; cleared on reset.
        /// </summary>
        internal HashSet<IPhysical> comboCheckedObjects = new HashSet<IPhysical>();

        #endregion

        #region Methods

        /// <summary>
        /// Launches a pooled or new copy of each attached part, each with a 90% chance, and hides
        /// the attached original. A copy is looked up by this car's prefab and the part index. If
        /// none is queued, a new one is instantiated and given the same two keys through Init. The
        /// local prefab here is the attached part, which hides the field of the same name.
        /// </summary>
        internal virtual void TrySpawnParts(int partsCount) {
            for (int i = 0; i < destroableParts.Length; i++) {
                if (UnityEngine.Random.value < 0.9f) {
                    AIVehiclePart prefab = destroableParts[i];

                    AIVehiclePart part;
                    Dictionary<int, Queue<AIVehiclePart>> typeQueue;
                    if (levelManager.cachedCarsParts.TryGetValue(this.prefab, out typeQueue)) {
                        Queue<AIVehiclePart> partQueue;
                        if (typeQueue.TryGetValue(i, out partQueue)) {
                            if (partQueue.Count > 0) {
                                part = partQueue.Dequeue();
                            }
                            else {
                                part = UnityEngine.Object.Instantiate(prefab);
                                part.Init(i, this.prefab);
                            }
                        }
                        else {
                            part = UnityEngine.Object.Instantiate(prefab);
                            part.Init(i, this.prefab);
                        }
                    }
                    else {
                        part = UnityEngine.Object.Instantiate(prefab);
                        part.Init(i, this.prefab);
                    }

                    part.SelfTransform.position = prefab.SelfTransform.position;
                    part.ReusePart();
                    part.InitForce(1);
                    // The launched copy takes over visually, so the attached original is hidden
                    // until ReuseVehicle shows it again.
                    prefab.gameObject.SetActive(false);
                }
            }
        }

        #region Monobehavior funcs

        protected override void Awake() {
            base.Awake();

            levelManager = LevelManager.Current;

            // Example: corpus at local z 1, collider center z 0.5 and size z 4 give a front at 1 +
            // 0.5 + 2 = 3.5.
            frontZ = corpusTransform.localPosition.z + corpusCollider.center.z + corpusCollider.size.z / 2f;
        }

        #endregion

        #region Reuse funcs

        /// <summary>
        /// Returns an active car to the pool. The IsActive guard stops a second reset from queuing
        /// the same car twice. Pending actions are ended first so none of them runs against a
        /// pooled car.
        /// </summary>
        internal override void ResetVehicle() {
            if (!IsActive) return;

            base.ResetVehicle();

            if (destroyDelay != null) {
                EndAction(destroyDelay);
                destroyDelay = null;
            }

            if (ignoreCollision != null) {
                EndAction(ignoreCollision);
                ignoreCollision = null;
            }

            // An interrupted IgnorePlayerCollision would leave the player and this car passing
            // through each other, so the ignore is undone here.
            if (ignorePlayer) {
                EndAction(ignorePlayerCollision);
                ignorePlayerCollision = null;
                ignorePlayer = false;
                IgnorePlayerColliders(false);
            }

            if (hasRigBody) {
                Destroy(rigBody);
            }

            DisableColliders();

            comboCheckedObjects.Clear();
            internalCombo.Clear();
            externalCombo.Clear();

            leftLight.SetActive(false);
            rightLight.SetActive(false);

            SelfTransform.position = new Vector3(0, 0, -1000);
            levelManager.spawnedCars.Remove(this);
            levelManager.spawnedCarsDict.Remove(this);
            levelManager.RemoveScoreObject(gameObject);

            // Health parts are matched to the prefab's by position in the two collections.
            baseHealth = prefab.vehicleHealth;
            int i = 0;
            foreach (BaseAttachment part in healthParts) {
                part.SetHealth(prefab.healthParts[i].Health);
                part.ReuseAttachment();
                i++;
            }

            // Only clears the lane's nearest-heavy distance when this car is the one recorded, so
            // UpdateAI can pick a new nearest car.
            if (isHeavy && levelManager.nearHeavyVehicle[lane] == this) {
                levelManager.nearHeavyPosition[lane] = float.MaxValue;
            }

            hightFlyChecked = false;
            hasRigBody = false;
            exploded = false;
            moveTowards = false;
            // A turn action can only be running after the turn check, so it is ended only in that
            // case.
            if (turnChecked) {
                if (doTurnAction != null) {
                    EndAction(doTurnAction);
                    doTurnAction = null;
                }
            }
            turnChecked = false;
            SelfTransform.position = prefab.SelfTransform.position;
            SelfTransform.rotation = prefab.SelfTransform.rotation;

            Queue<AIVehicle> typeQueue;
            // The queue for a prefab is created the first time a car of that type is pooled.
            if (!levelManager.cachedCars.TryGetValue(prefab, out typeQueue)) {
                typeQueue = new Queue<AIVehicle>();
                levelManager.cachedCars.Add(prefab, typeQueue);
            }
            typeQueue.Enqueue(this);
        }

        /// <summary>
        /// Takes a pooled car back into play. The guard skips a car that is already active.
        /// </summary>
        internal override void ReuseVehicle() {
            if (IsActive) return;

            base.ReuseVehicle();

            if (coloredTextures != null && coloredTextures.Length > 0) {
                Texture2D tex = coloredTextures[UnityEngine.Random.Range(0, coloredTextures.Length)].texture;
                Material cachedMaterial;
                // Materials are cached per texture in LevelManager, so all cars with the same
                // color scheme share one material instead of creating a new one on each reuse.
                if (!levelManager.cachedMaterials.TryGetValue(tex, out cachedMaterial)) {
                    cachedMaterial = new Material(levelManager.defMaterial);
                    cachedMaterial.mainTexture = tex;
                    levelManager.cachedMaterials.Add(tex, cachedMaterial);
                }

                foreach (Renderer renderer in selfRenderer) {
                    renderer.material = cachedMaterial;
                }
            }

            UpdateBlobShadow(SelfTransform.position, levelManager.curvedWorldController);

            for (int i = 0; i < destroableParts.Length; i++) {
                destroableParts[i].gameObject.SetActive(true);
            }

            levelManager.spawnedCars.Add(this);
            levelManager.spawnedCarsDict.Add(this, this);
        }

        #endregion

        /// <summary>
        /// The road offset is bent through the curved-world controller, but the unbent height is
        /// kept. This stops the curve from lifting or sinking the shadow. The result is stored for
        /// UpdateAI to apply.
        /// </summary>
        public void UpdateBlobShadow(Vector3 selfPos, CurvedWorld_Controller curvedWorldController) {
            Vector3 shadowPrePos = selfPos + blobShadowPosition;
            Vector3 shadowPos = curvedWorldController.TransformPoint(shadowPrePos);
            shadowPos.y = shadowPrePos.y;

            this.shadowPos = shadowPos;
        }

        #region Simple funcs

        /// <summary>
        /// Slides the car sideways to nextpos while playing nextAnim at a speed scaled by its
        /// current travel speed. Each frame lerps from the current x by a growing factor, so the
        /// car eases in and ends exactly on nextpos once the factor reaches 1. Example:
        /// changeLaneSpeed 2 at 50 fps adds 0.04 per frame, reaching 1 after 25 frames.
        /// </summary>
        protected IEnumerator DoTurn(float nextpos, string nextAnim) {
            animController.SetNormalizedTime(nextAnim, 0);
            animController.Speed = moveTowards ? turnAnimSpeed * towardSpeed : turnAnimSpeed * backwardSpeed;
            animController.IsPlaying = true;
            float turnTimer = 0;
            while (Mathf.Abs(nextpos - SelfTransform.position.x) > 0.001f) {
                turnTimer += levelManager.changeLaneSpeed * Time.deltaTime;
                Vector3 pos = SelfTransform.position;
                pos.x = Mathf.Lerp(SelfTransform.position.x, nextpos, turnTimer);
                SelfTransform.position = pos;
                yield return null;
            }

            doTurnAction = null;
        }

        /// <summary>
        /// Per-frame update; positions are compared along z with the player, and playerDist is
        /// positive while the car is ahead.
        /// </summary>
        public void UpdateAI() {
            if (!hasRigBody) {
                if (moveTowards) {
                    SelfTransform.Translate(Vector3.forward * (towardSpeed * Time.deltaTime), Space.World);
                }
                else {
                    SelfTransform.Translate(Vector3.back * (backwardSpeed * Time.deltaTime), Space.World);
                }
            }
            else if (!hightFlyChecked) {
                // A car in physics flight scores the high-fly combo the first time it rises above
                // the combo's height; hightFlyChecked stops repeat awards.
                if (SelfTransform.position.y > BaseCombo.highFlyCar.Key) {
                    float scores = BaseCombo.highFlyCar.Value.ApplyCombo();
                    levelManager.AddScoreObject(gameObject, scores);
                    levelManager.AddPlayerScores(scores, Color.white, corpusTransform.position);
                    hightFlyChecked = true;
                }
            }

            float playerDist = SelfTransform.position.z - levelManager.playerPos.z;

            // Lerp clamps its factor to 0..1. With both settings at 40 and timeSlowdown 1, a car
            // up to 40 ahead gets 0.02, one 60 ahead gets 0.51, and one 80 or more ahead gets 1.
            updateShadowIntreval = Mathf.Lerp(0.02f, 1f, (playerDist * levelManager.timeSlowdown - updateShadowOffset) / updateShadowDistance);

            UpdateBlobShadow(SelfTransform.position, levelManager.curvedWorldController);

            // Lays the shadow flat and turns it to follow the car's heading.
            blobShadowTransform.eulerAngles = new Vector3(90, SelfTransform.eulerAngles.y + 90, 0);
            blobShadowTransform.position = shadowPos;

            if (isHeavy) {
                if (lane == levelManager.player.lane) {
                    // Distance from the player to this car's front. Only positive values count,
                    // and the smallest in the lane wins, so the lane keeps its nearest heavy car
                    // ahead.
                    float dist = playerDist - frontZ;

                    if (dist > 0 && dist < levelManager.nearHeavyPosition[lane]) {
                        levelManager.nearHeavyPosition[lane] = dist;
                        levelManager.nearHeavyVehicle[lane] = this;
                    }
                }
            }

            if (collidersEnabled && !turnChecked && lane == levelManager.player.lane) {
                // Cars already behind the player have a negative playerDist, so they also pass
                // this check.
                if (playerDist < levelManager.carTurnDistance) {
                    // Set before the roll so each car rolls the turn chance only once.
                    turnChecked = true;
                    if (UnityEngine.Random.value < levelManager.carTurnChance) {
                        leftLight.SetActive(true);
                        rightLight.SetActive(true);

                        AudioSource beepSignal = beepSignals[UnityEngine.Random.Range(0, beepSignals.Length)];
                        // Random pitch of plus or minus 5% so repeated beeps do not sound
                        // identical.
                        beepSignal.pitch = UnityEngine.Random.Range(0.95f, 1.05f);
                        beepSignal.volume = GameManager.EffectsVolume;
                        beepSignal.Play();
                    }
                }
            }

            // An exploded car is queued on every update that reaches here.
            if (exploded) {
                levelManager.carsToDestroy.Add(this);
            }
            else {
                // Example: with backCarRemovePoint 20, a car 25 behind the player gives 25 > 20
                // and is queued. A car with a pending DestroyDelay is left to explode first.
                if ((-playerDist) > levelManager.backCarRemovePoint) {
                    if (destroyDelay == null) {
                        levelManager.carsToDestroy.Add(this);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when any spawned car still on scripted movement in checkLane overlaps the
        /// given corpus along z. The gap must be smaller than the larger of the two half-lengths.
        /// Example: half-lengths 2 and 3 with centers 2.5 apart are within 3, so the lane is taken.
        /// Cars flying on physics are ignored, and with no spawned cars the lane is free.
        /// </summary>
        internal static bool CheckFreeLane(BoxCollider corpusCollider, Transform corpusTransform, int checkLane) {
            float boxSize = corpusCollider.size.z;
            float halfBoxSize = boxSize / 2;

            foreach (AIVehicle car in LevelManager.Current.spawnedCars) {
                if (car.collidersEnabled && car.lane == checkLane && !car.hasRigBody) {
                    if (Mathf.Abs(corpusTransform.position.z - car.corpusTransform.position.z) < Mathf.Max(halfBoxSize, (car.corpusCollider.size.z / 2))) {
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        #region Override funcs

        public override void OnHealthChange(float health, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill) {
            // Gold cars ignore damage from non-player sources unless a bonus or skill is
            // attributed. A null source, as used by DestroyDelay, still passes.
            if ((gameTags & GameTag.Gold) != 0) {
                if (usedBonus == null && usedSkill == null && from != null && (from.ObjectType & PhysicalObjectType.Player) == 0) return;
            }

            base.OnHealthChange(health, from, usedBonus, usedSkill);

            // The explosion runs only on the first drop to zero or below; later hits while
            // exploded only change health.
            if (baseHealth <= 0 && !exploded) {
                if (from != null) {
                    List<string> tagsCombo = BaseCombo.AddTagsToCombos(from.GameTagStrings, gameTagStrings);
                    float destroyScores = BaseCombo.CheckSimpleDestroyCombo(tagsCombo);
                    if (destroyScores > 0) {
                        levelManager.AddScoreObject(gameObject, destroyScores);
                        levelManager.AddPlayerScores(destroyScores, Color.white, corpusTransform.position);
                    }
                }

                if (isHeavy) {
                    foreach (GameTag gameTag in gameTagSet) {
                        GameStatistic.AddDestroyedObject(gameTag);
                    }
                    // Heavy cars pay their score bonus times the player's heavy multiplier, and
                    // gold heavy cars also grant a bonus kit.
                    float moneyBonus = scoreBonus * levelManager.player.heavyMoneyMultiply;
                    levelManager.AddScoreObject(gameObject, moneyBonus, false);
                    levelManager.AddPlayerScores(moneyBonus, Color.white, corpusTransform.position);

                    if ((gameTags & GameTag.Gold) != 0) {
                        levelManager.AddFoundBonusKit(GoldBonusKit.GenerateKit());
                    }
                }
                else {
                    foreach (GameTag gameTag in gameTagSet) {
                        GameStatistic.AddDestroyedObject(gameTag);
                    }
                }

                // Daily missions are notified in free mode, and the campaign mission otherwise.
                if (levelManager.freeMode) {
                    foreach (BaseMission mission in LevelManager.dailyMissions) {
                        mission.OnDestroyCar(this, from, usedBonus, usedSkill);
                        mission.OnExplode(this, null, null);
                    }
                }
                else {
                    LevelManager.campaignMission.OnDestroyCar(this, from, usedBonus, usedSkill);
                    LevelManager.campaignMission.OnExplode(this, null, null);
                }

                TrySpawnParts(destroableParts.Length);

                // Set before the chain reaction below. If a neighbour explodes and damages this
                // car back, the exploded check stops this explosion from running twice.
                exploded = true;

                levelManager.ShowCarExplodeEffect(corpusTransform.position);

                float panicDist = levelManager.levelOptions.humanPanicDistance;
                float damageDist = levelManager.levelOptions.carDamageDistance;
                float explodeDist = levelManager.levelOptions.carExplodeDistance;

                // At most three calm, undamaged humans in range start panicking per explosion.
                // Humans already damaged are pushed away from the blast instead.
                AIHuman[] panicHumans = new AIHuman[3];
                int index = 0;

                foreach (AIHuman human in levelManager.spawnedHumans) {
                    if (human.IsActive && Vector3.Distance(corpusTransform.position, human.SelfTransform.position) < panicDist) {
                        if (!human.damaged) {
                            if (!human.isPanic && index < panicHumans.Length) {
                                panicHumans[index] = human;
                                index++;
                            }
                        }
                        else {
                            Vector3 moveVector = corpusTransform.position - human.corpusTransform.position;
                            human.ApplyExplodeForce(-moveVector.normalized, corpusTransform.position);
                        }
                    }
                }

                foreach (AIHuman panicHuman in panicHumans) {
                    if (panicHuman != null) {
                        panicHuman.StartPanicAnimation();
                    }
                }

                foreach (AIVehicle car in levelManager.spawnedCars) {
                    if (car.IsActive && car != this) {
                        Vector3 moveVector = corpusTransform.position - car.corpusTransform.position;
                        float moveMagnitude = moveVector.magnitude;
                        // Cars within damageDist are hit. Light cars are thrown on physics, and
                        // the player scores their bonus only the first time they leave scripted
                        // movement.
                        if (moveMagnitude < damageDist) {
                            if (!car.isHeavy) {
                                if (!car.hasRigBody) {
                                    float offsetScores = car.scoreBonus * ScoresMultyply;
                                    levelManager.AddPlayerScores(offsetScores, Color.white, car.corpusTransform.position);
                                    levelManager.AddScoreObject(car.gameObject, offsetScores, false);
                                }
                                car.AddRigidBody();
                                car.ApplyExplodeForce(-moveVector.normalized, corpusTransform.position);
                            }

                            // The exploding car itself also switches to physics as soon as any
                            // neighbour is in range.
                            if (!hasRigBody) {
                                AddRigidBody();
                            }

                            bool prevState = car.exploded;
                            if (moveMagnitude < explodeDist) {
                                car.OnHealthChange(-car.baseHealth, this, null, null);
                            }
                            else {
                                // Damage falls off linearly with distance. Example: damageDist 10
                                // at distance 6 gives -35 × 0.4 = -14.
                                car.OnHealthChange(-35.0f * (1.0f - moveMagnitude / damageDist), this, null, null);
                            }

                            // A heavy car pays its bonus again only when this hit is the one that
                            // made it explode.
                            if ((car.isHeavy) && car.exploded && !prevState) {
                                float heavyMoney = car.scoreBonus;
                                levelManager.AddPlayerScores(heavyMoney, Color.white, car.corpusTransform.position);
                                levelManager.AddScoreObject(car.gameObject, heavyMoney, false);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Switches the car from scripted movement to physics, and does nothing on repeat calls. A
        /// sleep threshold of 0 keeps the body simulated even when nearly still. Any lane change
        /// and turn signal is stopped because physics now drives the car.
        /// </summary>
        internal virtual void AddRigidBody() {
            if (!hasRigBody) {
                hasRigBody = true;
                rigBody = gameObject.AddComponent<Rigidbody>();
                rigBody.mass = 100;
                rigBody.interpolation = RigidbodyInterpolation.Interpolate;
                rigBody.sleepThreshold = 0;

                if (turnChecked) {
                    if (doTurnAction != null) {
                        EndAction(doTurnAction);
                        doTurnAction = null;
                    }
                }

                leftLight.SetActive(false);
                rightLight.SetActive(false);
            }
        }

        /// <summary>
        /// Each other object can combo with this car once per use; OnStartCollision records it in
        /// comboCheckedObjects.
        /// </summary>
        internal override bool CheckCombo(IPhysical otherObject) {
            return !comboCheckedObjects.Contains(otherObject);
        }

        /// <summary>
        /// Handles a hit reported by the other object's collision handler. isFreeFly records
        /// whether the car was still on scripted movement before this hit. Heavy cars never switch
        /// to physics here. Light objects do not knock a car onto physics.
        /// </summary>
        internal override void OnStartCollision(Collider thisCollider, Collider otherCollider, Vector3 point, Vector3 normal, Vector3 impule, IPhysical otherObject) {
            var isFreeFly = !hasRigBody;
            var isLight = (otherObject.ObjectType & PhysicalObjectType.Lightweight) != 0;

            if (isHeavy) {
                isFreeFly = false;
            }
            else if (!isLight) {
                AddRigidBody();
            }

            float force = impule.magnitude;

            if ((otherObject.ObjectType & PhysicalObjectType.Player) != 0) {
                // While ignorePlayer is set, repeated contacts with the player during one bump are
                // skipped.
                if (!ignorePlayer) {
                    if (LevelManager.Current.freeMode) {
                        foreach (BaseMission mission in LevelManager.dailyMissions) {
                            mission.OnPlayerCollisionCar(this, isFreeFly);
                        }
                    }
                    else {
                        LevelManager.campaignMission.OnPlayerCollisionCar(this, isFreeFly);
                    }

                    if (!isHeavy) {
                        // The player is ignored for 0.5 and all collisions for 0.2, so the strike
                        // force can carry the car clear before it can collide again.
                        ignorePlayerCollision = BeginAction(IgnorePlayerCollision(0.5f));

                        ignoreCollision = BeginAction(IgnoreCollision(0.2f));
                        ApplyStrikeForce(SelfTransform.InverseTransformPoint(point));

                        // A car already on physics only takes default damage. The first knock off
                        // the lane scores, adds its tags to both combos and takes 37.5. When no
                        // bonus or skill is active, the player also takes playerDamage.
                        if (!isFreeFly) {
                            if (ExpanderSkill.current != null || DashSkill.current != null || ShellBonus.current != null || GrowBonus.current != null) {
                                OnHealthChange(-LevelManager.defaultDamage, otherObject, BaseBonus.usedBonus, BaseSkill.usedSkill);
                            }
                            else {
                                OnHealthChange(-LevelManager.defaultDamage, otherObject, null, null);
                            }
                        }
                        else {
                            float scores = scoreBonus * ScoresMultyply;

                            levelManager.AddScoreObject(gameObject, scores, false);
                            levelManager.AddPlayerScores(scores, Color.yellow, point);

                            internalCombo.AddRange(gameTagStrings.ToArray());
                            externalCombo.AddRange(gameTagStrings.ToArray());

                            if (ExpanderSkill.current != null || DashSkill.current != null || ShellBonus.current != null || GrowBonus.current != null) {
                                OnHealthChange(-37.5f, otherObject, BaseBonus.usedBonus, BaseSkill.usedSkill);
                            }
                            else {
                                OnHealthChange(-37.5f, otherObject, null, null);
                                levelManager.player.OnHealthChange(-playerDamage, this, null, null);
                            }
                        }

                        TypeElement elm = otherObject.GetCollisionElement(otherCollider, point, normal);
                        if (healthPartsDict.ContainsKey(elm)) {
                            healthPartsDict[elm].AddHealth(75.0f);
                        }

                        // A struck light car is scheduled to explode after a delay unless one is
                        // already pending.
                        if (destroyDelay == null) {
                            destroyDelay = BeginAction(DestroyDelay(3.0f));
                        }
                        levelManager.ShakeCamera();

                        // A near head-on hit (normal with little sideways part) shows the default
                        // clash effect; a glancing one shows it at the contact point.
                        if (Mathf.Abs(normal.x) < 0.2f) {
                            levelManager.ShowPlayerClashEffect();
                        }
                        else {
                            levelManager.ShowPlayerClashEffect(point);
                        }
                    }
                    else if (!exploded) {
                        PlayerVehicle player = levelManager.player;

                        // True when the player is changing lanes into this car's lane and the
                        // player's front is more than 0.2 past this car's position.z - frontZ, so
                        // the hit comes from the side. A sideways bump is survivable; the head-on
                        // case in the else branch ends the game.
                        if (player.InChangeLaneProcess && player.lane == lane && player.FrontPoint - (SelfTransform.position.z - frontZ) > 0.2f) {
                            // An active expander is used up to destroy the car and is credited as
                            // the skill.
                            if (player.expanderCollider.gameObject.activeSelf) {
                                player.expanderCollider.gameObject.SetActive(false);
                                OnHealthChange(-baseHealth, otherObject, null, ExpanderSkill.current);
                            }
                            else if (levelManager.IsScriptScene) {
                                OnHealthChange(-baseHealth, otherObject, null, null);
                            }
                            else if (DashSkill.current != null || ShellBonus.current != null || GrowBonus.current != null) {
                                OnHealthChange(-baseHealth, otherObject, BaseBonus.usedBonus, BaseSkill.usedSkill);
                            }
                            else {
                                ignorePlayerCollision = BeginAction(IgnorePlayerCollision(1.5f));

                                // The player is bounced toward the side it came from, away from
                                // the car.
                                if (levelManager.playerPos.x < SelfTransform.position.x) {
                                    player.Turn(-1, true);
                                }
                                else {
                                    player.Turn(1, true);
                                }

                                levelManager.ShowPlayerClashEffect(point);

                                float comboScore = levelManager.heavyBumpScores * levelManager.player.heavySideMoneyMultiply;
                                levelManager.AddPlayerScores(comboScore, Color.white, point);
                                levelManager.AddScoreObject(gameObject, comboScore);

                                GameMessage comboMessage = levelManager.CreateGameMessage(levelManager.comboMessagePrefab, BaseCombo.blueColor, "KICK ASS!");
                                comboMessage.startPosition = levelManager.comboMessagePrefab.selfRectTransform.anchoredPosition;
                                comboMessage.ReuseEffect();

                                if (LevelManager.Current.freeMode) {
                                    foreach (BaseMission mission in LevelManager.dailyMissions) {
                                        mission.OnKickHeavyCar(this);
                                    }
                                }
                                else {
                                    LevelManager.campaignMission.OnKickHeavyCar(this);
                                }
                            }
                        }
                        else {
                            // Head-on with a heavy car: the car is destroyed by the expander, a
                            // script scene or an active bonus, and otherwise the game ends.
                            if (player.expanderCollider.gameObject.activeSelf) {
                                player.expanderCollider.gameObject.SetActive(false);
                                OnHealthChange(-baseHealth, otherObject, null, ExpanderSkill.current);
                            }
                            else if (levelManager.IsScriptScene) {
                                OnHealthChange(-baseHealth, otherObject, null, null);
                            }
                            else if (DashSkill.current != null || ShellBonus.current != null || GrowBonus.current != null) {
                                OnHealthChange(-baseHealth, otherObject, BaseBonus.usedBonus, BaseSkill.usedSkill);
                            }
                            else {
                                levelManager.BeginAction(levelManager.GameOver(false));
                            }
                        }
                    }
                }
            }
            else {
                // Damage scales with impulse. Example: defaultDamage 10 and an impulse of 400 give
                // -20.
                float heal = -LevelManager.defaultDamage * force / 200.0f;

                // Scoring happens only for cars hit while still on scripted movement, and for
                // heavy cars.
                if (isFreeFly || isHeavy) {
                    float scores = 0;

                    // Both sides must allow the combo, so each pair of objects scores at most once
                    // per use.
                    if (otherObject.ComboEnabled && (otherObject.CheckCombo(this) && CheckCombo(otherObject))) {
                        comboCheckedObjects.Add(otherObject);

                        internalCombo.AddRange(gameTagStrings.ToArray());
                        otherObject.InternalCombo = BaseCombo.AddTagsToCombos(otherObject.InternalCombo, gameTagStrings);

                        float internalScores = BaseCombo.CheckInternalCombo(otherObject.InternalCombo);
                        levelManager.AddScoreObject(gameObject, internalScores);
                        scores += internalScores;

                        // The external combo is replaced by the other object's combo plus this
                        // car's tags.
                        externalCombo = BaseCombo.AddTagsToCombos(otherObject.ExternalCombo, gameTagStrings);

                        float externalScores = BaseCombo.CheckExternalCombo(externalCombo);
                        levelManager.AddScoreObject(gameObject, externalScores);
                        scores += externalScores;
                    }

                    // Only light cars hit by a non-light object are knocked away and pay their
                    // offset score.
                    if (!isLight && !isHeavy) {
                        float offsetScores = scoreBonus * ScoresMultyply;
                        ApplyCollisionForce(point, -normal, force);
                        levelManager.AddScoreObject(gameObject, offsetScores, false);
                        scores += offsetScores;
                    }

                    if (scores > 0) {
                        levelManager.AddPlayerScores(scores, Color.white, point);
                    }
                }

                if (!isLight) {
                    OnHealthChange(heal, otherObject, null, null);
                }

                // The element of the other object hit in this collision selects which of this
                // car's health parts takes the same damage.
                TypeElement elm = otherObject.GetCollisionElement(otherCollider, point, normal);
                if (healthPartsDict.ContainsKey(elm)) {
                    healthPartsDict[elm].AddHealth(heal);
                }
            }
        }

        protected virtual float ScoresMultyply => levelManager.player.carsMoneyMultiply;

        /// <summary>
        /// Only the last contact is used. Colliders unknown to LevelManager are ignored. Objects
        /// flagged NotAmbient get OnStartCollision with this car as their other object, so roles
        /// and colliders swap. Ambient objects only damage the car, at half the rate of
        /// OnStartCollision.
        /// </summary>
        protected void OnCollisionEnter(Collision coll) {
            ContactPoint contact = coll.contacts[coll.contacts.Length - 1];
            Collider otherCollider = contact.otherCollider;

            if (levelManager.colliderObjects.ContainsKey(otherCollider.gameObject)) {
                IPhysical otherObject = levelManager.colliderObjects[otherCollider.gameObject];

                if ((otherObject.ObjectType & PhysicalObjectType.NotAmbient) != 0) {
                    otherObject.OnStartCollision(otherCollider, contact.thisCollider, contact.point, contact.normal, coll.impulse, this);
                }
                else {
                    float force = coll.impulse.magnitude;
                    OnHealthChange(-LevelManager.defaultDamage * force / 400.0f, otherObject, null, null);
                }
            }
        }

        /// <summary>
        /// Tilts the push upward. Example: normal (1,0,0) becomes (1,1,0), is normalized to about
        /// (0.71,0.71,0), and then y is set to 0.3. The impulse is scaled randomly by 1 to 2.
        /// </summary>
        protected virtual void ApplyCollisionForce(Vector3 point, Vector3 normal, float impactForce) {
            normal.y = 1;
            normal.Normalize();
            normal.y = 0.3f;
            rigBody.AddForceAtPosition(normal * impactForce * UnityEngine.Random.Range(1.0f, 2.0f), point, ForceMode.Impulse);
        }

        /// <summary>
        /// The upward part of the push is four times the horizontal one, and a random spin about y
        /// is added.
        /// </summary>
        protected virtual void ApplyExplodeForce(Vector3 dir, Vector3 pos) {
            AddRigidBody();
            rigBody.AddForceAtPosition(new Vector3(dir.x * 10000, dir.y * 40000, dir.z * 10000), pos);
            Vector3 omega = rigBody.angularVelocity;
            omega.y += UnityEngine.Random.Range(-1.0f, 1.0f) * 100000;
            rigBody.angularVelocity = omega;
        }

        /// <summary>
        /// Clears any motion and then throws the car. The local contact point is mirrored for cars
        /// driving forward, so z &gt; 0.4 means the same side of the car either way. The sideways
        /// push grows with the car's x offset from the player. The forward push adds a term scaled
        /// by game speed.
        /// </summary>
        protected virtual void ApplyStrikeForce(Vector3 point) {
            rigBody.Sleep();
            rigBody.velocity = Vector3.zero;

            if (moveTowards) {
                point.z *= -1;
                point.x *= -1;
            }

            point.x = SelfTransform.position.x - levelManager.playerPos.x;
            float mediumEngine = levelManager.speedMultiplier * 10000.0f * levelManager.timeSlowdown;

            if (point.z > 0.4f) {
                rigBody.AddForce(new Vector3(point.x * 40000, 30000 * UnityEngine.Random.Range(0.75f, 1.25f), 65000 + mediumEngine));
            }
            else {
                rigBody.AddForce(new Vector3(point.x * 40000, 30000 * UnityEngine.Random.Range(0.75f, 1.25f), 52000 + mediumEngine));
            }

            Vector3 omega = rigBody.angularVelocity;
            omega.y += UnityEngine.Random.Range(-1.0f, 1.0f) * 50000;
            omega.x += UnityEngine.Random.Range(0.0f, 1.0f) * 50000;
            rigBody.angularVelocity = omega;
        }

        /// <summary>
        /// Clears its handle before dealing full damage, so a later ResetVehicle has nothing to
        /// end. The null source also passes the Gold filter in OnHealthChange.
        /// </summary>
        protected IEnumerator DestroyDelay(float ignorTime) {
            yield return ignorTime;
            destroyDelay = null;
            OnHealthChange(-baseHealth, null, null, null);
        }

        protected IEnumerator IgnoreCollision(float ignoreTime) {
            rigBody.detectCollisions = false;
            yield return ignoreTime;
            // ResetVehicle may have destroyed the rigidbody in the meantime, so collision
            // detection is restored only if one still exists.
            if (hasRigBody) {
                rigBody.detectCollisions = true;
            }
            ignoreCollision = null;
        }

        /// <summary>
        /// Uses the same field and flag that ResetVehicle checks to undo an interrupted ignore.
        /// </summary>
        protected IEnumerator IgnorePlayerCollision(float ignoreTime) {
            IgnorePlayerColliders(true);
            ignorePlayer = true;
            yield return ignoreTime;
            IgnorePlayerColliders(false);
            ignorePlayer = false;
            ignorePlayerCollision = null;
        }

        protected void IgnorePlayerColliders(bool ignore) {
            PlayerVehicle player = levelManager.player;
            Physics.IgnoreCollision(corpusCollider, player.corpusCollider, ignore);
        }

        #endregion
    }
}
