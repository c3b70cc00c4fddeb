/*
 * Fires a rocket at each heavy AI car when the addon is used; the subclass instead sends a forward
 * wave. Anything hit is killed by removing the car's full base health. Each target is stored with
 * its SpawnCount, so a car that became inactive or was spawned again counts as lost. A lost rocket
 * still explodes and reports the explosion to the current missions, with no target. UseAddon is an
 * iterator that yields between launches and then once per frame while rockets fly.
 */
using Alnolix.Unity.Core;
using Alnolix.Utils;
using FreakTruck.Base;
using FreakTruck.MainScene;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FreakTruck
{
    public class KillerAddon : CustomAddon
    {
        [SerializeField]
        private Transform[] shotPoints;
        [SerializeField]
        private DelayEffect rocketPref;
        [SerializeField]
        protected AudioClip rocketLaunchSound;
        [SerializeField]
        private AudioClip rocketExplodeSound;
        [SerializeField]
        private float rocketTime = 1f;
        /// <summary>
        /// Creates a rocket for every heavy car before any launch, so cars that spawn during the
        /// volley are not targeted.
        /// </summary>
        internal virtual IEnumerator UseAddon()
        {
            List<Rocket> rockets = new List<Rocket>();
            int spawnPosNum = 0;
            foreach (var car in LevelManager.Current.spawnedCars)
            {
                if (car.isHeavy)
                {
                    // Stores the car's current SpawnCount, so a later respawn of the same object
                    // is seen as a different target.
                    rockets.Add(new Rocket(car, car.SpawnCount, rocketPref, rocketTime));
                }
            }
            
            foreach(var rocket in rockets)
            {
                // Rockets skipped here stay in the list. Their first NextStep returns -1, so they
                // take the miss branch.
                if (rocket.target == null || rocket.target.IsActive == false || rocket.target.SpawnCount != rocket.targetSpawnCount )
                    continue;
                // Cycles through the shot points. With 3 points and 5 launches, the points used
                // are 0, 1, 2, 0, 1. At least one shot point is needed once any rocket launches.
                rocket.Start(shotPoints[spawnPosNum].position);
                GameManager.Current.PlayUISoundEffect(rocketLaunchSound);
                spawnPosNum++;
                if (spawnPosNum >= shotPoints.Length)
                    spawnPosNum = 0;
                yield return 0.1f;
            }
            while (rockets.Count > 0)
            {
                yield return null;
                // Scales frame time by the level's speed multiplier, so rocket flight follows game
                // speed.
                float deltaTime = Time.deltaTime * LevelManager.Current.speedMultiplier;
                for(int i = 0; i < rockets.Count; i ++)
                {
                    Rocket rocket = rockets[i];
                    float step = rocket.NextStep(deltaTime);
                    // A negative step means the target was lost; a step of 1 or more means the
                    // rocket arrived.
                    if (step < 0f || step >= 1f)
                    {
                        GameManager.Current.PlayUISoundEffect(rocketExplodeSound);
                        rocket.rocketEffect.BeginAction(DestroyRocket(rocket.rocketEffect));
                        BaseSkill killerSkill = LevelManager.Current.playerSkills.skillsDict[SkillType.Killer];
                        // Only an arrival damages the target. A lost target instead notifies the
                        // daily missions in free mode, or the campaign mission otherwise.
                        if(step > 0f)
                        {
                            rocket.target.OnHealthChange(-rocket.target.baseHealth, null, null, killerSkill);
                        }
                        else
                        {
                            if(LevelManager.Current.freeMode)
                            {
                                foreach (var mission in LevelManager.dailyMissions)
                                {
                                    mission.OnExplode(null, null, killerSkill);
                                }
                            }
                            else
                                LevelManager.campaignMission.OnExplode(null, null, killerSkill);
                        }

                        // Stepping i back after RemoveAt keeps the next rocket from being skipped.
                        rockets.RemoveAt(i);
                        i -= 1;
                    }    
                }
            }
        }
        /// <summary>
        /// Stops the particle emission, yields, and then re-enables emission before resetting the
        /// effect, so a reused effect emits again.
        /// </summary>
        IEnumerator DestroyRocket(DelayEffect rocketEffect)
        {
            foreach (var particle in rocketEffect.particles)
            {
                var em = particle.emission;
                em.enabled = false;
            }
            yield return 1f;
            foreach (var particle in rocketEffect.particles)
            {
                var em = particle.emission;
                em.enabled = true;
            }
            rocketEffect.ResetEffect();
        }
        public class Rocket
        {
            internal AIVehicle target;
            internal int targetSpawnCount;
            internal DelayEffect rocketEffect;
            internal float lifeTime;
            internal float timer;
            internal Vector3 startPos;
            /// <summary>
            /// Gets a rocket effect from the level but does not place or show it until Start.
            /// </summary>
            internal Rocket(AIVehicle car, int spawnCount, DelayEffect rocketPref, float time)
            {
                target = car;
                targetSpawnCount = spawnCount;
                lifeTime = time;
                rocketEffect = LevelManager.Current.CreateDelayEffect(rocketPref);
            }
            internal void Start(Vector3 position)
            {
                startPos = position;
                rocketEffect.SelfTransform.position = startPos;
                rocketEffect.ReuseEffect();
            }
            /// <summary>
            /// Progress is timer / lifeTime, and the height is sin(progress × π) × 5. With lifeTime
            /// 1 and timer 0.25, progress is 0.25 and height is about 3.54. The arc peaks at 5 at
            /// the midpoint.
            /// </summary>
            internal float NextStep(float deltaTime)
            {
                if (target == null || target.IsActive == false || target.SpawnCount != targetSpawnCount)
                {
                    return -1f;
                }
                else
                {
                    timer += deltaTime;
                    float prog = timer / lifeTime;
                    float y = Mathf.Sin(timer / lifeTime * Mathf.PI);
                    // Lerps toward the target's current position each frame, so the rocket follows
                    // a moving car. Vector3.Lerp clamps progress at 1.
                    Vector3 nextPos = Vector3.Lerp(startPos, target.SelfTransform.position, prog);
                    nextPos.y = y * 5f;
                    // Turning to face the next position before moving points the effect along its
                    // path.
                    rocketEffect.SelfTransform.LookAt(nextPos);
                    rocketEffect.SelfTransform.position = nextPos;
                    return prog;
                }
            }
        }
    }
    /// <summary>
    /// Replaces the rocket volley with one wave that moves forward in z and kills heavy cars as it
    /// reaches them.
    /// </summary>
    public class KillerWaveAddon : KillerAddon
    {
        [SerializeField]
        private Transform shotPoint;
        [SerializeField]
        private DelayEffect wavePref;
        [SerializeField]
        private float waveSpeed = 1f, waveLifeTime = 1f;

        internal override IEnumerator UseAddon()
        {
            GameManager.Current.PlayUISoundEffect(rocketLaunchSound);
            DelayEffect effect = LevelManager.Current.ShowDelayEffect(wavePref, shotPoint.position);
            var shotPos = effect.SelfTransform.position;
            float timer = 0f;
            float deltaTime = 0f;
            // The wave's speed is fixed at launch as the player's forward speed plus waveSpeed.
            float speed = LevelManager.Current.player.TowardSpeed + waveSpeed;
            BaseSkill killerSkill = LevelManager.Current.playerSkills.skillsDict[SkillType.Killer];
            while (timer < waveLifeTime)
            {
                // Wave time is scaled by both the level speed multiplier and the player slowdown.
                // The wave ends once the scaled time reaches waveLifeTime.
                deltaTime = LevelManager.Current.speedMultiplier * Time.deltaTime * LevelManager.Current.playerSlowdown;
                timer += deltaTime;
                shotPos.z += speed * deltaTime;
                effect.SelfTransform.position = shotPos;
                foreach (var car in LevelManager.Current.spawnedCars)
                {
                    if (car.isHeavy && car.IsActive)
                    {
                        // The test also matches cars behind the wave, because any z gap below 1,
                        // including a negative one, counts as reached.
                        if (car.SelfTransform.position.z - shotPos.z < 1f)
                        {
                            car.OnHealthChange(-car.baseHealth, null, null, killerSkill);
                        }
                    }
                }
                yield return null;
            }
            effect.ResetEffect();
        }
    }
}
