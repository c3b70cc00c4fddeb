namespace FreakTruck.Base
{
	/// <summary>
	/// Campaign mission: like NakedDistanceMission (the menu lets the level start only without
	/// addons), but the distance must be driven without bonuses: it is not counted while a bonus
	/// runs, and it starts over when a bonus has been used.
	/// </summary>
	[System.Serializable]
	public class NakedWithoutBonusMission : BaseMission
	{
		public float needDistance = 2000;

		float traveledDistance;

		public override void OnDistanceTraveled (float distance)
		{
			if (BaseBonus.usedBonus != null) {
				return;
			}

			traveledDistance += distance;

			if (isComplete) {
				return;
			}

			if (traveledDistance >= needDistance) {
				isComplete = true;

				OnMissionComplete();
			}
		}

		public override void OnBonusUsed (BaseBonus baseBonus)
		{
			traveledDistance = 0;
		}

		/// <summary>
		/// GameOver stops a running bonus without reporting it as used, so a bonus cut short by the
		/// crash starts the distance over here, before a repair lets the ride go on.
		/// </summary>
		public override void OnPlayerDie ()
		{
			if (BaseBonus.usedBonus != null) {
				traveledDistance = 0;
			}
		}

		public override float Progress {
			get {
				return traveledDistance / needDistance;
			}
		}

		public override void ResetProgress()
		{
			base.ResetProgress();

			traveledDistance = 0;
		}
	}
}
