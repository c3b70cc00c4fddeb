/*
 * Pooled projectile that flies forward from a shot position while drifting toward a lane. When
 * done, it hides itself and returns to a per-prefab queue in LevelManager.Current.cachedBullets.
 * spawnCount works as a generation number: ResetBullet raises it, and the flight and delayed-reset
 * coroutines each compare it with the value they captured. Work started for an earlier use
 * therefore stops once the bullet has been recycled. ReuseBullet reactivates smoke and plays the
 * shot sound, and StartUpdateBullet starts the flight. DelayResetBullet first hides the mesh and
 * turns off collisions, then waits (yielding 2f) before requeuing.
 */
using System.Collections;
using System.Collections.Generic;
using FreakTruck.Base;
using Alnolix.Unity.Core;
using Alnolix.Unity.PhysicsUtils3D;
using UnityEngine;

namespace FreakTruck
{
    public class GameBullet : BaseObject, IReusable
    {
        [SerializeField] internal GameTrigger3D         trigger;
        [SerializeField] internal Rigidbody             rigBody;

        [SerializeField] internal GameObject            bulletMesh;
        [SerializeField] internal ParticleSystem[]      smokes;

        [SerializeField] internal AudioSource           shotAudio;
        [SerializeField] internal AudioClip             shotSound;

        /// <summary>
        /// Pool key: ResetBullet queues this bullet under its prefab, so this must be set before
        /// the first reset.
        /// </summary>
        internal GameBullet                         prefab;

        /// <summary>
        /// The interface members forward to the virtual ones, so subclasses can override the
        /// pooling behaviour.
        /// </summary>
        bool IReusable.IsActive => IsActive;
        int IReusable.SpawnCount => SpawnCount;

        void IReusable.Reset() => ResetBullet();
        void IReusable.Reuse() => ReuseBullet();

        /// <summary>
        /// Generation count, raised on every reset. Coroutines compare it with the value they
        /// captured to tell whether the bullet has been recycled since they started.
        /// </summary>
        protected int  spawnCount;

        bool           isActive;
        IEnumerator    updateBullet;

        protected override void Awake() {
            base.Awake();

            // Smoke is simulated in the player's particle space, so LevelManager.Current.player
            // must exist when the bullet wakes.
            foreach (var smoke in smokes) {
                var main = smoke.main;
                main.simulationSpace = ParticleSystemSimulationSpace.Custom;
                main.customSimulationSpace = LevelManager.Current.player.particleSpace;
            }
        }

        internal virtual bool IsActive => isActive;

        internal virtual int SpawnCount => spawnCount;

        internal virtual IEnumerator DelayResetBullet() {
            if (updateBullet != null) {
                EndAction(updateBullet);
                updateBullet = null;
            }

            int resetSpawnCount = spawnCount;

            foreach (var smoke in smokes) {
                var emission = smoke.emission;
                emission.enabled = false;
            }

            rigBody.detectCollisions = false;
            bulletMesh.SetActive(false);

            yield return 2f;

            // If the bullet was reset and reused during the wait, this stale reset stops here, so
            // the bullet is not queued twice.
            if (spawnCount != resetSpawnCount)
                yield break;

            ResetBullet();
        }

        internal virtual void StartUpdateBullet(Vector3 shotPos, float lanePos, float bulletSpeed, float maxDistance) {
            // Stops any previous flight, so only one UpdateBullet runs per bullet.
            if (updateBullet != null)
                EndAction(updateBullet);

            updateBullet = BeginAction(UpdateBullet(shotPos, lanePos, bulletSpeed, maxDistance));
        }

        protected virtual IEnumerator UpdateBullet(Vector3 shotPos, float lanePos, float bulletSpeed, float maxDistance) {
            int bulletSpawnCount = spawnCount;

            while (true) {
                if (bulletSpawnCount != spawnCount)
                    break;

                // During scripted scenes the bullet is retired at once.
                if (LevelManager.Current.IsScriptScene) {
                    BeginAction(DelayResetBullet());
                    break;
                }

                // Eases x toward the lane. At 60 frames per second with playerSlowdown at 1, the
                // factor is about 0.083, closing roughly 8% of the remaining gap each frame.
                shotPos.x = Mathf.Lerp(shotPos.x, lanePos, Time.deltaTime * 5 * LevelManager.Current.playerSlowdown);
                shotPos.z += bulletSpeed * LevelManager.Current.speedMultiplier * Time.deltaTime * LevelManager.Current.playerSlowdown;

                // Range is measured ahead of the player's current z, not from the shot point.
                if (shotPos.z - LevelManager.Current.playerPos.z > maxDistance) {
                    BeginAction(DelayResetBullet());
                    break;
                }

                rigBody.MovePosition(shotPos);

                yield return null;
            }
        }

        internal virtual void ResetBullet() {
            isActive = false;
            ++spawnCount;

            // Parked far off at z -1000 while pooled. Collisions and the mesh are restored here,
            // so the next use starts visible and solid.
            SelfTransform.position = new Vector3(0, 0, -1000);
            rigBody.detectCollisions = true;
            bulletMesh.SetActive(true);

            if (!LevelManager.Current.cachedBullets.TryGetValue(prefab, out var bullets))
            {
                bullets = new Queue<GameBullet>();
                LevelManager.Current.cachedBullets.Add(prefab, bullets);
            }

            bullets.Enqueue(this);
        }

        internal virtual void ReuseBullet() {
            isActive = true;

            foreach (var smoke in smokes)
            {
                var emission = smoke.emission;
                emission.enabled = true;
            }

            GameManager.Current.PlaySoundEffect(shotAudio, shotSound);
        }
    }
}
