/*
 * Runs a dash that spends one charge, then starts a coroutine through LevelManager that plays a
 * sound and the dash animation. It waits until the vehicle's dash effect deactivates, then stops
 * itself. The static current field lets only one dash run at a time.
 */
using UnityEngine;
using System.Collections;

namespace FreakTruck.Base
{
    [System.Serializable]
    public class DashSkill : BaseSkill
    {
        internal static DashSkill current;
        private IEnumerator useSkillAction;

        public DashSkill()
            : base()
        {
            type = SkillType.Dash;
        }

        public override bool TryUseSkill()
        {
            if (charge < oneCharge) return false;

            // Blocks a second dash while one is still running.
            if (current != null) return false;

            usedSkill = this;
            current = this;
            isActive = true;
            charge -= oneCharge;
            // The last argument multiplies the summed charge bonuses by both multipliers.
            SetScalesValues(charge, oneCharge, (chargeBonus + globalChargeBonus) * chargeMult * globalChargeMult);

            this.useSkillAction = LevelManager.Current.BeginAction(this.UseSkill());
            return true;
        }

        public override IEnumerator UseSkill()
        {
            PlayerVehicle playerVehicle = LevelManager.Current.player;

            GameManager.Current.PlayUISoundEffect(LevelManager.Current.dashSkillSound, 0f, false);
            playerVehicle.StartDashAnim();
            // The dash lasts exactly as long as the dash effect object stays active.
            while (playerVehicle.dashEffect.gameObject.activeSelf)
            {
                yield return null;
            }

            StopSkill();
        }

        public override void StopSkill()
        {
            base.StopSkill();

            if (this.useSkillAction != null)
            {
                LevelManager.Current.EndAction(this.useSkillAction);
                this.useSkillAction = null;
            }

            // Clearing this lets the next TryUseSkill succeed.
            current = null;
        }
    }
}
