/*
 * Skill that turns on the player vehicle's expander for time seconds of unpaused real time, or
 * until the expander collider's object goes inactive, then turns it off and releases the skill. It
 * uses the same gating as the other skills: enough charge and a free static current slot.
 * StopSkill also force-disables the expander, so stopping early from outside still switches it
 * off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Alnolix.Utils;

namespace FreakTruck.Base
{
    [System.Serializable]
    public class ExpanderSkill : BaseSkill
    {
        internal static ExpanderSkill current;

        public DelayEffect skillEffect;

        public float time = 5;

        IEnumerator useSkillAction;

        public ExpanderSkill()
        {
            type = SkillType.Expander;
        }

        public override bool TryUseSkill()
        {
            if (charge < oneCharge)
                return false;

            if (current != null)
                return false;

            usedSkill = this;
            current = this;
            isActive = true;

            charge -= oneCharge;

            SetScalesValues(charge, oneCharge, (chargeBonus + globalChargeBonus) * chargeMult * globalChargeMult);

            useSkillAction = LevelManager.Current.BeginAction(UseSkill());

            return true;
        }

        public override IEnumerator UseSkill()
        {
            if (skillEffect != null)
                LevelManager.Current.ShowDelayEffect(skillEffect, LevelManager.Current.playerPos);

            var PlayerCarInExpanderSkill = LevelManager.Current.player;
            // Yields whatever SetExpanderEnable returns, so the countdown starts only after
            // enabling finishes.
            yield return PlayerCarInExpanderSkill.SetExpanderEnable(true);

            var timer = time;

            while(timer > 0)
            {
				// The loop ends early when something else deactivates the expander collider.
				if ( !PlayerCarInExpanderSkill.expanderCollider.gameObject.activeSelf) {

					break;
                }

                // Unscaled time with paused frames skipped, so time 5 means 5 real, unpaused
                // seconds even in slow motion.
                if (LevelManager.Current.pauseStates.Count == 0)
                    timer -= Time.unscaledDeltaTime;

                yield return null;
            }

            yield return LevelManager.Current.player.SetExpanderEnable(false);

            StopSkill();

            yield break;
        }

        public override void StopSkill()
        {
            base.StopSkill();

            if (useSkillAction != null)
            {
                LevelManager.Current.EndAction(useSkillAction);
                useSkillAction = null;
            }

            // Runs on every stop, including ones that bypass the coroutine's own disable step.
            LevelManager.Current.player.ForceDisbaleExpander();

            current = null;
        }
    }
}
