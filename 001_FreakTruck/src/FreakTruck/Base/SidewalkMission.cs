namespace FreakTruck.Base
{
	/// <summary>
	/// Campaign mission: drive needDistance metres on the sidewalks, the outer lanes -2 and 2 that
	/// the traffic never uses (cars spawn on lanes -1 to 1). Distance on other lanes is not
	/// counted; distance already counted is kept.
	/// </summary>
	[System.Serializable]
	public class SidewalkMission : BaseMission
	{
		public float needDistance = 500;

		float traveledDistance;

		public override void OnDistanceTraveled (float distance)
		{
			int lane = LevelManager.Current.player.lane;
			if (lane != 2 && lane != -2) {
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
