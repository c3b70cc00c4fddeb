/*
 * Skill that fires one bullet from the player vehicle's addon toward the player's lane.
 * TryUseSkill refuses while another shot is running and keeps the coroutine handle, so StopSkill
 * can end the coroutine and clear the shared current slot. The bullet's trigger callback destroys
 * a non-player vehicle it touches and resets the bullet when it hits a vehicle or street light.
 */
using System;

namespace FreakTruck.Base
{
    [Serializable]
    public class ShotSkill : BaseSkill
    {
        /// <summary>
        /// Shared across all ShotSkill instances and non-null while a shot is in progress.
        /// </summary>
        internal static ShotSkill current;

        public float bulletSpeed = 10f;
        public float maxDistance = 100;
        public GameBullet bulletPrefab;

        private System.Collections.IEnumerator useSkillAction;

        public ShotSkill()
        {
            type = SkillType.Shot;
        }

        /// <summary>
        /// Same as the base version plus the current check, so a second use is refused without
        /// spending charge.
        /// </summary>
        public override bool TryUseSkill()
        {
            if (charge < oneCharge) return false;
            if (current != null) return false;
            usedSkill = this;
            current = this;
            isActive = true;
            charge -= oneCharge;

            SetScalesValues(charge, oneCharge, (chargeBonus + globalChargeBonus) * chargeMult * globalChargeMult);
            useSkillAction = LevelManager.Current.BeginAction(UseSkill());
            return true;
        }

        public override System.Collections.IEnumerator UseSkill()
        {
            var playerVehicle = LevelManager.Current.player;
            // Lane index times lane width, passed to the bullet as its lane position.
            float lanePos = playerVehicle.lane * LevelManager.Current.laneWidth;

            System.Collections.IEnumerator waitMoment;
            var addon = playerVehicle.SpawnSkillBullet(out waitMoment);

            // The addon may hand back a wait that must finish before the bullet spawns.
            if (waitMoment != null) yield return waitMoment;

            UnityEngine.Vector3 shotPos = LevelManager.Current.playerPos;
            // x comes from the player's position, height from the prefab and depth from the
            // spawned bullet.
            shotPos.y = bulletPrefab.SelfTransform.position.y;

            var bullet = LevelManager.Current.SpawnBullet(addon.shotBulletPref, addon.shotPoint.position);
            shotPos.z = bullet.SelfTransform.position.z;
            int bulletSpawnCount = bullet.SpawnCount;
            bullet.trigger.triggerEnterCallback = (other)=> 
            {
                IPhysical physical;
                if (LevelManager.Current.colliderObjects.TryGetValue(other.gameObject, out physical))
                {
                    // Vehicles other than the player are destroyed with damage equal to baseHealth
                    // and the bullet is reset after a delay; street lights only reset the bullet.
                    if ((physical.ObjectType & PhysicalObjectType.Vehicle) != 0)
                    {
                        if ((physical.ObjectType & PhysicalObjectType.Player) == 0)
                        {
                            bullet.BeginAction(bullet.DelayResetBullet());
                            AIVehicle vehicle = LevelManager.Current.spawnedCarsDict[physical];
                            vehicle.OnHealthChange(-vehicle.baseHealth, null, null, this);
                        }
                    }
                    else if ((physical.ObjectType & PhysicalObjectType.StreetLight) != 0)
                    {
                        bullet.BeginAction(bullet.DelayResetBullet());
                    }
                }
            };
            bullet.StartUpdateBullet(shotPos, lanePos, bulletSpeed, maxDistance);
            // Waits one frame after launch before StopSkill, so the shot counts as used while the
            // bullet keeps flying with its callback attached.
            yield return null;

            StopSkill();
        }

        public override void StopSkill()
        {
            // After the base bookkeeping the running coroutine is ended and current is cleared,
            // which allows the next shot.
            base.StopSkill();
            if (useSkillAction != null)
            {
                LevelManager.Current.EndAction(useSkillAction);
                useSkillAction = null;
            }
            current = null;
        }
    }
}
