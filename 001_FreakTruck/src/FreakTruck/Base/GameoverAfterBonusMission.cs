using UnityEngine;

namespace FreakTruck.Base
{
	/// <summary>
	/// Campaign mission: crash while a bonus is running or within maxTime seconds after one ends.
	/// BaseBonus reports a bonus as used when it ends; GameOver reports the death before it stops
	/// a running bonus, so BaseBonus.usedBonus is still set then.
	/// </summary>
	[System.Serializable]
	public class GameoverAfterBonusMission : BaseMission
	{
		public float maxTime = 3.0f;

		/// <summary>
		/// -1 until a bonus has ended in this ride.
		/// </summary>
		float bonusEndTime = -1.0f;

		public override void OnBonusUsed (BaseBonus baseBonus)
		{
			bonusEndTime = Time.time;
		}

		public override void OnPlayerDie ()
		{
			if (isComplete) {
				return;
			}

			if (BaseBonus.usedBonus != null || (bonusEndTime >= 0 && Time.time - bonusEndTime <= maxTime)) {
				isComplete = true;

				OnMissionComplete();
			}
		}

		public override float Progress {
			get {
				return isComplete ? 1.0f : 0.0f;
			}
		}

		public override void ResetProgress()
		{
			base.ResetProgress();

			bonusEndTime = -1.0f;
		}
	}
}
