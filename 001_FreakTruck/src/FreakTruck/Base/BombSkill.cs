/*
 * Skill that fires a bomb from the player's vehicle down its lane and explodes on the first
 * qualifying object the bullet touches. TryUseSkill refuses when charge is below one charge or
 * when another bomb is running; otherwise it claims the static current slot, spends a charge,
 * refreshes the scales, and starts UseSkill as a level action. UseSkill spawns the shot through
 * the player's addon, waits if asked, spawns the bullet, installs the explosion callback on its
 * trigger and launches it. One frame later it calls StopSkill, which ends the action and frees the
 * slot while the bullet is still flying, so the explosion work lives entirely in the callback.
 */
using System.Collections;
using Alnolix.Unity.PhysicsUtils3D;
using UnityEngine;

namespace FreakTruck.Base
{
    [System.Serializable]
    public class BombSkill : BaseSkill
    {
        /// <summary>
        /// Static, so it is shared by all bomb skill instances; it blocks a second bomb until
        /// StopSkill clears it.
        /// </summary>
        internal static BombSkill current;

        public GameBullet bulletPrefab;
        public float bulletSpeed = 10;
        public float explodeRadius = 10;
        public float maxDistance = 100;

        IEnumerator useSkillAction;

        public BombSkill()
        {
            type = SkillType.Bomb;
        }

        public override bool TryUseSkill()
        {
            // Both checks run before any state changes, so a refusal leaves charge and current
            // untouched.
            if (charge < oneCharge)
                return false;

            if (current != null)
                return false;

            usedSkill = this;
            current = this;

            isActive = true;
            charge -= oneCharge;

            SetScalesValues(charge, oneCharge, (chargeBonus + globalChargeBonus) * chargeMult * globalChargeMult);

            // The handle is kept so StopSkill can end this action.
            useSkillAction = LevelManager.Current.BeginAction(UseSkill());

            return true;
        }

        public override IEnumerator UseSkill()
        {
			PlayerVehicle PlayerCarInBombSkill = LevelManager.Current.player;
			// Lateral target for the bullet, for example lane 2 with laneWidth 3 gives 6.
			var lanePos = PlayerCarInBombSkill.lane * LevelManager.Current.laneWidth;

            IEnumerator waitMoment;

            // The vehicle may hand back a coroutine that must finish before the shot point is
            // read; it is null when no wait is needed.
            var addon = PlayerCarInBombSkill.SpawnSkillBullet( out waitMoment );

            if( waitMoment != null)
                yield return waitMoment;

            var shotPos = LevelManager.Current.playerPos;

			// Height comes from the prefab, x from the player position, and z (below) from the
			// spawned bullet.
			shotPos.y = bulletPrefab.SelfTransform.position.y;

            var bullet = LevelManager.Current.SpawnBullet(addon.shotBulletPref, addon.shotPoint.position);

			shotPos.z = bullet.SelfTransform.position.z;

            int bulletSpawnCount = bullet.SpawnCount;

            bullet.trigger.triggerEnterCallback = (other) =>
            {
                IPhysical obj;

                // Colliders that are not registered in colliderObjects are ignored.
                if (!LevelManager.Current.colliderObjects.TryGetValue(other.gameObject, out obj))
                    return;

                // Any vehicle except the player triggers the blast; a non-vehicle triggers it only
                // when it carries the NotAmbient or StreetLight flag.
                if ((obj.ObjectType & PhysicalObjectType.Vehicle) != 0)
                {
                    if ((obj.ObjectType & PhysicalObjectType.Player) != 0)
                        return;
                }
                else if ((obj.ObjectType & PhysicalObjectType.NotAmbient) == 0 && (obj.ObjectType & PhysicalObjectType.StreetLight) == 0)
                    return;

                bullet.BeginAction(bullet.DelayResetBullet());

                // Free mode reports the explosion to every daily mission, otherwise to the
                // campaign mission.
                if (LevelManager.Current.freeMode) {
					foreach (var daily in LevelManager.dailyMissions)
						daily.OnExplode (null, null, this);
				} else
					LevelManager.campaignMission.OnExplode (null, null, this);

                // Cars closer than explodeRadius to the bullet lose their full baseHealth.
                foreach (var car in LevelManager.Current.spawnedCars)
                {
                    var distToCar = Vector3.Distance(bullet.SelfTransform.position, car.SelfTransform.position);

                    if (distToCar < explodeRadius)
                        car.OnHealthChange(-car.baseHealth, null,null, this);
                }

                foreach (var human in LevelManager.Current.spawnedHumans)
                {
                    var distToHuman = Vector3.Distance(bullet.SelfTransform.position, human.SelfTransform.position);

                    // A human hit for the first time is marked damaged and pushed away, taking
                    // full baseHealth damage within one laneWidth and half beyond that. With
                    // laneWidth 3 and explodeRadius 10, a human 2 away takes full damage, one 7
                    // away takes half, and one 12 away is untouched. An already damaged human is
                    // only pushed.
                    if (distToHuman < explodeRadius)
                    {
                        if (!human.damaged)
                        {
                            human.damaged = true;

                            // dir points from the human toward the bullet, so its negation pushes
                            // the human away from the blast.
                            var dir = bullet.SelfTransform.position - human.corpusTransform.position;
                            human.ApplyExplodeForce(-dir.normalized, bullet.SelfTransform.position);

                            if (distToHuman < LevelManager.Current.laneWidth)
                                human.OnHealthChange(-human.baseHealth, null, null, this);
                            else
                                human.OnHealthChange(-human.baseHealth * 0.5f, null, null, this);
                        }
                        else
                        {
                            var dir = bullet.SelfTransform.position - human.corpusTransform.position;
                            human.ApplyExplodeForce(-dir.normalized, bullet.SelfTransform.position);
                        }
                    }
                }
            };

            bullet.StartUpdateBullet(shotPos, lanePos, bulletSpeed, maxDistance);

            // Waits one frame after launch, then releases the skill while the bullet continues on
            // its own.
            yield return null;

            StopSkill();
        }

        public override void StopSkill()
        {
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
