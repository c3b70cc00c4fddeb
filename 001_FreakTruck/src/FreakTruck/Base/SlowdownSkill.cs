/*
 * Slow-motion skill: for time seconds of unpaused real time it multiplies the level's timeSlowdown
 * and playerSlowdown by this skill's factors, sets Time.timeScale to 1 / timeSlowdown, speeds up
 * global sound to match, shows the glow image and the time-shift animation, and fades the music.
 * It uses the same gating as the other skills: enough charge and a free static current slot.
 * StopSkill restores the default multipliers, time scale and sound speed, hides the glow, and
 * makes sure the exit sound has played.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Alnolix.Utils;

namespace FreakTruck.Base
{
	[System.Serializable]
	public class SlowdownSkill : BaseSkill {

		internal static SlowdownSkill current;

		public DelayEffect skillEffect;
		public float time = 5f;
		public float timeSlowdown = 2f;
		public float playerSlowdown = 1.5f;

		public AudioClip enterSound;
		public AnimationCurve enterMusicFade;
		public AudioClip exitSound;
		public AnimationCurve exitMusicFade;

		/// <summary>
		/// Ensures the exit sound plays once, either near the end of the countdown or from
		/// StopSkill.
		/// </summary>
		bool exitSoundStartred;

		IEnumerator useSkillAction;

		public SlowdownSkill(){
			type = SkillType.Slowdown;
		}

		public override bool TryUseSkill(){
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

		public override IEnumerator UseSkill(){
			if (skillEffect != null) {
				LevelManager.Current.ShowDelayEffect (skillEffect, LevelManager.Current.playerPos);
			}

			LevelManager.Current.timeSlowdown = LevelManager.Current.timeSlowdownDefault * timeSlowdown;
			LevelManager.Current.playerSlowdown = LevelManager.Current.playerSlowdownDefault * playerSlowdown;

			// For example, timeSlowdown 2 gives a timeScale of 0.5.
			Time.timeScale = 1f / timeSlowdown;

			GameManager.Current.PlaySoundEffect (enterSound, 1f, 1f, true);
			GameManager.Current.ApplyGlobalSoundSpeed (Time.timeScale);

			LevelManager.Current.slowMoGlowScreenImage.gameObject.SetActive (true);

			GameManager.Current.FadeMusic (time, enterMusicFade, true);

			exitSoundStartred = false;

			LevelManager.Current.timeShiftAnim.gameObject.SetActive(true);

			LevelManager.Current.timeShiftAnim.SetNormalizedTime (0f);
			LevelManager.Current.timeShiftAnim.IsPlaying = true;
			// Runs at the inverse of the time scale, for example speed 2 at timeScale 0.5.
			LevelManager.Current.timeShiftAnim.Speed = 1f / Time.timeScale;

			var timer = time;

			while (timer > 0f) {
				if (LevelManager.Current.pauseStates.Count == 0) {

					timer -= Time.unscaledDeltaTime;

					// With time 5, the exit sound starts on the first frame where less than 1.5 s
					// remain, about 3.5 unpaused seconds in.
					if (!exitSoundStartred && timer < 1.5f) {
						GameManager.Current.PlaySoundEffect (exitSound, 1f, 1f, true);
						exitSoundStartred = true;
					}
				}

				yield return null;
			}

			StopSkill ();

			yield break;
		}

		public override void StopSkill ()
		{
			base.StopSkill ();

			if (useSkillAction != null) {
				LevelManager.Current.EndAction (useSkillAction);
				useSkillAction = null;
			}

			LevelManager.Current.timeSlowdown = LevelManager.Current.timeSlowdownDefault;
			LevelManager.Current.playerSlowdown = LevelManager.Current.playerSlowdownDefault;

			// Time scale is restored only when nothing is paused; after the reset above, the value
			// set is timeSlowdownDefault.
			if (LevelManager.Current.pauseStates.Count == 0) {
				Time.timeScale = 1f * LevelManager.Current.timeSlowdown;
			}

			GameManager.Current.ApplyGlobalSoundSpeed (1f);

			LevelManager.Current.slowMoGlowScreenImage.gameObject.SetActive (false);

			// When the skill stops before the late-countdown cue, the exit fade and sound are
			// started here instead.
			if (!exitSoundStartred) {
				GameManager.Current.FadeMusic (1f, exitMusicFade, true);
				GameManager.Current.PlaySoundEffect (exitSound, 1f, 1f, true);

				exitSoundStartred = true;
			}

			current = null;
		}
	}
}
