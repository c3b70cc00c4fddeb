/*
 * Power-ups the player triggers during a level, each a BaseBonus subclass with the same lifecycle.
 * SetBonusLevel turns the upgrade level into a duration, strength or radius. TryUseBonus refuses
 * if the base check fails or a bonus of the same type is running; otherwise it stops bonuses it
 * conflicts with, records itself in its static current and in BaseBonus.usedBonus, and starts
 * UseBonus as a LevelManager action. Timed bonuses count down in unscaled time while no pause
 * state is active and end early in a script scene. Snail and Nuke act at once and stop in the same
 * call.
 */
using UnityEngine;
using System.Collections;
using VacuumShaders.CurvedWorld;
using System.Collections.Generic;
using Alnolix.Unity.Sound;

namespace FreakTruck.Base
{
	[System.Serializable]
	public class ShellBonus : BaseBonus
	{
		public DelayEffect skillEffect;
		public AudioClip shellSound;

		[Header("Upgrades")]
		public float minTime = 5f;
		/// <summary>
		/// Applied once for every 0.1 step of bonus level in SetBonusLevel.
		/// </summary>
		public float timeMultiplier = 1.034f;

		protected float time;

		public ShellBonus() : base()
		{
			this.type = BonusType.Shell;
		}

		/// <summary>
		/// Multiplies minTime by timeMultiplier once per 0.1 step from 0 up to and including
		/// bonusLevel. Level 0 gives one step (5 * 1.034 = 5.17 s) and level 0.5 about six (5 *
		/// 1.034^6 ≈ 6.11 s); float accumulation of 0.1 can shift a step at exact boundaries. The
		/// player's bonusTimeMutiply then scales the result.
		/// </summary>
		public override void SetBonusLevel(float bonusLevel)
		{
			base.SetBonusLevel(bonusLevel);
			float level = 0f;
			time = minTime;
			while (level <= bonusLevel)
			{
				level += 0.1f;
				time *= (timeMultiplier);
			}

			time *= LevelManager.Current.player.bonusTimeMutiply;
		}

		/// <summary>
		/// The running shell instance, or null; it blocks a second use and lets WarpBonus cancel
		/// it.
		/// </summary>
		internal static ShellBonus current;

		public override bool TryUseBonus()
		{
			if (!base.TryUseBonus())
				return false;

			if (current != null)
				return false;

			// Shell and Warp cannot run together, so starting a shell ends any warp.
			if (WarpBonus.current != null)
			{
				WarpBonus.current.StopBonus();
			}

			BaseBonus.usedBonus = this;
			current = this;

			// The action handle is kept in useBonusAction for the base class.
			useBonusAction = LevelManager.Current.BeginAction(UseBonus());

			return true;
		}

		public override IEnumerator UseBonus()
		{
			this.StartBonusEffect();

			if (skillEffect != null)
			{
				LevelManager.Current.ShowDelayEffect(skillEffect, LevelManager.Current.playerPos);
			}
		
			GameManager.Current.PlayUISoundEffect(shellSound);
			LevelManager.Current.StartBonusGlow(Color.gray, 2f);

			LevelManager.Current.player.SetShellActive(true);

			float timer = time;
			// The timer drains only while pauseStates is empty, so pausing freezes the shell.
			// Unscaled time keeps the duration in real seconds regardless of time scale. A script
			// scene ends it early.
			while (timer > 0f)
			{
				if (LevelManager.Current.IsScriptScene)
					break;

				if (LevelManager.Current.pauseStates.Count == 0)
					timer -= Time.unscaledDeltaTime;

				FillBonusBar(timer, time);
			
				yield return null;
			}

			this.StopBonus();
		}

		/// <summary>
		/// Called when the countdown ends and also by WarpBonus to cancel; it turns the shell off
		/// and clears current so the bonus can be used again.
		/// </summary>
		public override void StopBonus()
		{
			base.StopBonus();

			LevelManager.Current.StopBonusGlow();
			LevelManager.Current.player.SetShellActive(false);

			current = null;
		}
	}

	[System.Serializable]
	public class SnailBonus : BaseBonus
	{
		public DelayEffect skillEffect;

		[Header("Upgrades")]
		[Range(1f, 2f)]
		public float minSlowDown = 1.4f;
		public float slowMultiplier = 1.034f;

		protected float slowDown;

		public SnailBonus() : base()
		{
			this.type = BonusType.Snail;
		}

		/// <summary>
		/// Same stepped growth as the shell duration, applied to slowDown; there is no
		/// bonusTimeMutiply scaling because this effect is not timed.
		/// </summary>
		public override void SetBonusLevel(float bonusLevel)
		{
			base.SetBonusLevel(bonusLevel);
			float level = 0f;
			slowDown = minSlowDown;
			while (level <= bonusLevel)
			{
				level += 0.1f;
				slowDown *= (slowMultiplier);
			}
		}

		internal static SnailBonus current;

		public override bool TryUseBonus()
		{
			if (!base.TryUseBonus())
				return false;

			if (current != null)
				return false;

			if (NitroBonus.current != null)
			{
				NitroBonus.current.StopBonus();
			}

			BaseBonus.usedBonus = this;
			current = this;

			useBonusAction = LevelManager.Current.BeginAction(UseBonus());

			return true;
		}

		public override IEnumerator UseBonus()
		{
			this.StartBonusEffect();

			if (skillEffect != null)
			{
				LevelManager.Current.ShowDelayEffect(skillEffect, LevelManager.Current.playerPos);
			}

			LevelManager.Current.timeShiftAnim.gameObject.SetActive(true);
			LevelManager.Current.timeShiftAnim.SetNormalizedTime(0f);
			LevelManager.Current.timeShiftAnim.IsPlaying = true;
			LevelManager.Current.timeShiftAnim.Speed = 1f;
			// Divides the level speed multiplier, with a floor of 0.75. For example, 1 / (1.4 *
			// 1.034) ≈ 0.69 at level 0, which is raised to 0.75.
			LevelManager.Current.speedMultiplier /= slowDown;
			if (LevelManager.Current.speedMultiplier < 0.75f)
				LevelManager.Current.speedMultiplier = 0.75f;

			// The bar is shown full and the bonus stops at once; StopBonus here does not restore
			// speedMultiplier.
			FillBonusBar(1f, 1f);
			StopBonus();

			yield break;
		}

		public override void StopBonus()
		{
			base.StopBonus();

			current = null;
		}
	}

	[System.Serializable]
	public class WarpBonus : BaseBonus
	{
		public DelayEffect skillEffect;
		public AudioClip warpSound;

		public WarpBonus() : base()
		{
			this.type = BonusType.Warp;
		}

		[Header("Upgrades")]
		[Range(1f, 2f)]
		public float minSpeedUp = 1.4f;
		public float speedUpMultiplier = 1.034f;

		public float minTime = 5f;
		public float timeMultiplier = 1.034f;

		protected float speedUp;
		protected float time;

		/// <summary>
		/// Duration and speed factor grow together per 0.1 step; at level 0, speedUp = 1.4 * 1.034
		/// ≈ 1.448.
		/// </summary>
		public override void SetBonusLevel(float bonusLevel)
		{
			base.SetBonusLevel(bonusLevel);
			float level = 0f;
			time = minTime;
			speedUp = minSpeedUp;
			while (level <= bonusLevel)
			{
				level += 0.1f;
				time *= timeMultiplier;
				speedUp *= speedUpMultiplier;
			}

			time *= LevelManager.Current.player.bonusTimeMutiply;
		}

		internal static WarpBonus current;

		public override bool TryUseBonus()
		{
			if (!base.TryUseBonus())
				return false;

			if (current != null)
				return false;

			// Warp cancels both Nitro and Shell before it starts.
			if (NitroBonus.current != null)
			{
				NitroBonus.current.StopBonus();
			}

			if (ShellBonus.current != null)
			{
				ShellBonus.current.StopBonus();
			}

			BaseBonus.usedBonus = this;
			current = this;

			useBonusAction = LevelManager.Current.BeginAction(UseBonus());

			return true;
		}

		/// <summary>
		/// TowardSpeed before the boost, written back by StopBonus.
		/// </summary>
		private float defSpeed;

		public override IEnumerator UseBonus()
		{
			this.StartBonusEffect();

			if (skillEffect != null)
			{
				LevelManager.Current.ShowDelayEffect(skillEffect, LevelManager.Current.playerPos);
			}

			GameManager.Current.PlayUISoundEffect(warpSound);

			LevelManager.Current.StartBonusGlow(Color.cyan, 1f);

			PlayerVehicle player = LevelManager.Current.player;

			// Saved before scaling so StopBonus can put the exact value back.
			defSpeed = player.TowardSpeed;
			player.TowardSpeed *= (speedUp);
			player.SetWarpActive(true);

			float timer = time;
			while (timer > 0f)
			{
				if (LevelManager.Current.IsScriptScene)
					break;

				if (LevelManager.Current.pauseStates.Count == 0)
					timer -= Time.unscaledDeltaTime;

				FillBonusBar(timer, time);
			
				yield return null;
			}

			this.StopBonus();

			yield break;
		}

		/// <summary>
		/// Restores the saved TowardSpeed and turns warp off, whether the countdown ended or
		/// ShellBonus or X2MoneyBonus cut it short.
		/// </summary>
		public override void StopBonus()
		{
			base.StopBonus();

			LevelManager.Current.StopBonusGlow();

			PlayerVehicle player = LevelManager.Current.player;

			player.TowardSpeed = defSpeed;
			player.SetWarpActive(false);

			current = null;
		}
	}

	[System.Serializable]
	public class ShrinkBonus : BaseBonus
	{
		public DelayEffect skillEffect;
		public AudioClip shrinkSound;

		[Header("Upgrades")]
		public float minTime = 5f;
		public float timeMultiplier = 1.034f;

		protected float time;

		public ShrinkBonus() : base()
		{
			this.type = BonusType.Shrink;
		}

		public override void SetBonusLevel(float bonusLevel)
		{
			base.SetBonusLevel(bonusLevel);
			float level = 0f;
			time = minTime;
			while (level <= bonusLevel)
			{
				level += 0.1f;
				time *= timeMultiplier;
			}

			time *= LevelManager.Current.player.bonusTimeMutiply;
		}

		internal static ShrinkBonus current;

		public override bool TryUseBonus()
		{
			if (!base.TryUseBonus())
				return false;

			if (current != null)
				return false;

			// Shrink and Grow are mutually exclusive; each stops the other on start.
			if (GrowBonus.current != null)
				GrowBonus.current.StopBonus();

			BaseBonus.usedBonus = this;
			current = this;

			useBonusAction = LevelManager.Current.BeginAction(UseBonus());

			return true;
		}

		public override IEnumerator UseBonus()
		{
			this.StartBonusEffect();

			if (skillEffect != null)
			{
				LevelManager.Current.ShowDelayEffect(skillEffect, LevelManager.Current.playerPos);
			}
		
			GameManager.Current.PlayUISoundEffect(shrinkSound);

			// Yields the object returned by SetShrinkActive, so the countdown starts only after
			// the shrink transition completes.
			yield return LevelManager.Current.player.SetShrinkActive(true);

			float timer = time;
			while (timer > 0f)
			{
				if (LevelManager.Current.IsScriptScene)
					break;

				if (LevelManager.Current.pauseStates.Count == 0)
					timer -= Time.unscaledDeltaTime;

				FillBonusBar(timer, time);
			
				yield return null;
			}

			// The transition back is awaited before StopBonus runs.
			yield return LevelManager.Current.player.SetShrinkActive(false);

			this.StopBonus();
		}

		public override void StopBonus()
		{
			base.StopBonus();

			// Forces the player back to normal size without waiting, which covers the case where
			// GrowBonus cancels a running shrink.
			LevelManager.Current.player.ForceShrinkDeactivate();

			current = null;
		}
	}

	[System.Serializable]
	public class GrowBonus : BaseBonus
	{
		public DelayEffect skillEffect;
		public AudioClip loopSound;
		GameSound playedSound;

		[Header("Upgrades")]
		public float minTime = 5f;
		public float timeMultiplier = 1.034f;

		protected float time;

		public GrowBonus() : base()
		{
			this.type = BonusType.Grow;
		}

		public override void SetBonusLevel(float bonusLevel)
		{
			base.SetBonusLevel(bonusLevel);

			float level = 0f;

			time = minTime;
			while (level <= bonusLevel)
			{
				level += 0.1f;
				time *= timeMultiplier;
			}

			time *= LevelManager.Current.player.bonusTimeMutiply;
		}

		internal static GrowBonus current;

		/// <summary>
		/// The camera multipliers scale the saved camera values while grown.
		/// </summary>
		[Range(1f, 2f)]
		public float cameraHeightMult = 1.3f;

		[Range(1f, 2f)]
		public float cameraDistanceMult = 1.3f;

		[Range(1f, 2f)]
		public float cameraAngleMult = 1.3f;

		public override bool TryUseBonus()
		{
			if (!base.TryUseBonus())
				return false;

			if (current != null)
				return false;

			if (ShrinkBonus.current != null)
			{
				ShrinkBonus.current.StopBonus();
			}

			BaseBonus.usedBonus = this;
			current = this;

			useBonusAction = LevelManager.Current.BeginAction(UseBonus());

			return true;
		}
		
		private float defCameraHeight;
		private float defCameraDistance;
		private float defCameraAngle;

		public override IEnumerator UseBonus()
		{
			this.StartBonusEffect();

			if (skillEffect != null)
			{
				LevelManager.Current.ShowDelayEffect(skillEffect, LevelManager.Current.playerPos);
			}

			PlayerVehicle player = LevelManager.Current.player;
			// Moves an outer-lane player one lane inward with a single Turn call.
			if (player.lane < -1)
				player.Turn(1, false);
			else if (player.lane > 1)
				player.Turn(-1, false);

			// Camera values are saved before the grow transition so both the end transition and
			// StopBonus can restore them.
			defCameraHeight = LevelManager.Current.cameraHeight;
			defCameraDistance = LevelManager.Current.cameraDistance;
			defCameraAngle = LevelManager.Current.cameraAngle.x;

			LevelManager.Current.StartBonusGlow(Color.red, 1f);
			// The handle to the looping sound is kept so StopBonus can stop it.
			playedSound = GameManager.Current.PlayUISoundEffect(loopSound, -1f);

			yield return LevelManager.Current.player.SetGrowActive(true, 
				cameraDistance: defCameraDistance * cameraDistanceMult, 
				cameraHeight: defCameraHeight * cameraHeightMult, 
				cameraAngle: defCameraAngle * cameraAngleMult);

			float timer = time;
			while (timer > 0f)
			{
				if (LevelManager.Current.IsScriptScene)
					break;

				if (LevelManager.Current.pauseStates.Count == 0)
					timer -= Time.unscaledDeltaTime;

				FillBonusBar(timer, time);
			
				yield return null;
			}

			yield return LevelManager.Current.player.SetGrowActive(false,
				cameraDistance: defCameraDistance,
				cameraHeight: defCameraHeight, 
				cameraAngle: defCameraAngle);
			
			this.StopBonus();
		}

		public override void StopBonus()
		{
			base.StopBonus();
		
			// Restores the saved camera values immediately, which also covers cancellation by
			// ShrinkBonus; it then stops the loop sound and the glow.
			LevelManager.Current.player.ForceGrowDeactivate(defCameraDistance, defCameraHeight, defCameraAngle);
			GameManager.Current.StopSoundEffect(playedSound);
			LevelManager.Current.StopBonusGlow();
			
			current = null;
		}
	}

	[System.Serializable]
	public class NukeBonus : BaseBonus
	{
		public DelayEffect skillEffect;
		public AudioClip nukeSound;

		[Header("Upgrades")]
		public float minRadius = 12f;
		public float radiusMultiplier = 1.034f;

		protected float explodeRadius;

		public NukeBonus() : base()
		{
			this.type = BonusType.Nuke;
		}

		/// <summary>
		/// Radius grows per 0.1 step; at level 0 it is 12 * 1.034 = 12.408.
		/// </summary>
		public override void SetBonusLevel(float bonusLevel)
		{
			base.SetBonusLevel(bonusLevel);

			float level = 0f;
			explodeRadius = minRadius;
			while (level <= bonusLevel)
			{
				level += 0.1f;
				explodeRadius *= (radiusMultiplier);
			}
		}

		internal static NukeBonus current;

		public override bool TryUseBonus()
		{
			if (!base.TryUseBonus())
				return false;

			if (current != null)
				return false;

			BaseBonus.usedBonus = this;
			current = this;

			useBonusAction = LevelManager.Current.BeginAction(UseBonus());

			return true;
		}

		public override IEnumerator UseBonus()
		{
			this.StartBonusEffect();

			if (skillEffect != null)
			{
				var delEffect = LevelManager.Current.ShowDelayEffect(skillEffect, LevelManager.Current.playerPos);
				// The effect is parented to the player and gets the prefab's local scale and
				// offset, so it follows the vehicle.
				delEffect.SelfTransform.SetParent(LevelManager.Current.player.SelfTransform);

				delEffect.SelfTransform.localScale = skillEffect.SelfTransform.localScale;
				delEffect.SelfTransform.localPosition = skillEffect.SelfTransform.localPosition;
			}
		
			GameManager.Current.PlayUISoundEffect(nukeSound);

			// Missions are notified before any damage: every daily mission in free mode, otherwise
			// only the campaign mission.
			if (LevelManager.Current.freeMode)
			{
				foreach (var mission in LevelManager.dailyMissions)
				{
					mission.OnExplode(null, this, null);
				}
			}
			else
			{
				LevelManager.campaignMission.OnExplode(null, this, null);
			}

			// Each spawned car strictly closer than explodeRadius loses its full baseHealth in one
			// call; cars farther away are untouched.
			foreach (AIVehicle vehicle in LevelManager.Current.spawnedCars)
			{
				if (Vector3.Distance(LevelManager.Current.playerPos, vehicle.SelfTransform.position) < explodeRadius)
				{
					vehicle.OnHealthChange(-vehicle.baseHealth, null, this, null);
				}
			}

			// An instant bonus: the bar is shown full and StopBonus clears current straight away.
			FillBonusBar(1f, 1f);
			StopBonus();

			yield break;
		}

		public override void StopBonus()
		{
			base.StopBonus();

			current = null;
		}
	}

	[System.Serializable]
	public class X2MoneyBonus : BaseBonus
	{
		public DelayEffect skillEffect;
		public AudioClip moneySound;

		[Header("Upgrades")]
		public float minTime = 5f;
		public float timeMultiplier = 1.034f;

		protected float time;

		public X2MoneyBonus() : base()
		{
			this.type = BonusType.X2Money;
		}

		public override void SetBonusLevel(float bonusLevel)
		{
			base.SetBonusLevel(bonusLevel);
			float level = 0f;
			time = minTime;
			while (level <= bonusLevel)
			{
				level += 0.1f;
				time *= timeMultiplier;
			}

			time *= LevelManager.Current.player.bonusTimeMutiply;
		}

		internal static X2MoneyBonus current;

		public override bool TryUseBonus()
		{
			if (!base.TryUseBonus())
				return false;

			if (current != null)
				return false;

			if (WarpBonus.current != null)
			{
				WarpBonus.current.StopBonus();
			}

			BaseBonus.usedBonus = this;
			current = this;

			useBonusAction = LevelManager.Current.BeginAction(UseBonus());

			return true;
		}

		public override IEnumerator UseBonus()
		{
			this.StartBonusEffect();

			if (skillEffect != null)
			{
				// The effect spawns at the player's bonusEffectPoint and is parented to the player
				// so it moves with the vehicle.
				var delEffect = LevelManager.Current.ShowDelayEffect(skillEffect, LevelManager.Current.player.bonusEffectPoint.position);
				delEffect.SelfTransform.SetParent(LevelManager.Current.player.SelfTransform);
			}
		
			GameManager.Current.PlayUISoundEffect(moneySound);
			// Doubles the level score multiplier for the timed duration.
			LevelManager.Current.scoreBonus = 2f;

			float timer = time;
			while (timer > 0f)
			{
				if (LevelManager.Current.IsScriptScene)
					break;

				if (LevelManager.Current.pauseStates.Count == 0)
					timer -= Time.unscaledDeltaTime;

				FillBonusBar(timer, time);

				yield return null;
			}

			this.StopBonus();
		}

		public override void StopBonus()
		{
			base.StopBonus();
			// Resets the multiplier to 1, not to any value it held before the bonus.
			LevelManager.Current.scoreBonus = 1f;
			current = null;
		}
	}
}
