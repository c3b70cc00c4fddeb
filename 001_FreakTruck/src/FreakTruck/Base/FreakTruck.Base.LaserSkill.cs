/*
 * Skill that destroys every spawned car whose x position lies within rayWidth of the player's,
 * with its effect set to follow the player, and then ends at once.
 */
using System;

namespace FreakTruck.Base
{
    [Serializable]
    public class LaserSkill : BaseSkill
    {
        public DelayEffect skillEffect;
        public float rayWidth = 0.6f;

        public LaserSkill()
        {
            type = SkillType.Laser;
        }

        public override System.Collections.IEnumerator UseSkill()
        {
            if (skillEffect != null)
            {
                DelayEffect e = LevelManager.Current.ShowDelayEffect(skillEffect, LevelManager.Current.playerPos);
                e.SetFollowObject(LevelManager.Current.player, LevelManager.Current.player.SelfTransform);
            }

            PlayerVehicle v = LevelManager.Current.player;
            int lane = v.lane;
            var list = LevelManager.Current.spawnedCars;

            foreach (var item in list)
            {
                // Only x is compared, so a car anywhere ahead or behind in that column is hit;
                // rayWidth 0.6 catches a car 0.5 to the side but not one 0.7 away.
                if (UnityEngine.Mathf.Abs(item.SelfTransform.position.x - v.SelfTransform.position.x) < rayWidth)
                {
                    // The damage equals the car's baseHealth, and this skill is passed as the
                    // source so destruction callbacks can see it.
                    item.OnHealthChange(-item.baseHealth, null, null, this);
                }
            }

            StopSkill();
            yield break;
        }
    }
}
