/*
 * Skill that shows its delay effect at the player's position if one is set, triggers the player
 * vehicle's killer addon and ends at once through StopSkill, so the coroutine finishes in its
 * first step.
 */
using System;

namespace FreakTruck.Base
{
    [Serializable]
    public class KillerSkill : BaseSkill
    {
        public DelayEffect skillEffect;
        public float rayWidth = 0.6f;

        public KillerSkill()
        {
            type = SkillType.Killer;
        }

        public override System.Collections.IEnumerator UseSkill()
        {
            if (skillEffect != null)
            {
                LevelManager.Current.ShowDelayEffect(skillEffect, LevelManager.Current.playerPos);
            }

            PlayerVehicle v = LevelManager.Current.player;

            v.UseKillerAddon();

            StopSkill();
            yield break;
        }
    }
}
