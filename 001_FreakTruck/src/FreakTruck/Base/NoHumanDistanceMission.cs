namespace FreakTruck.Base
{
	/// <summary>
	/// Campaign mission: drive needDistance metres without hitting a pedestrian. A hit starts the
	/// distance over.
	/// </summary>
	[System.Serializable]
	public class NoHumanDistanceMission : BaseMission
	{
		public float needDistance = 1000;

		float traveledDistance;

		public override void OnDistanceTraveled (float distance)
		{
			traveledDistance += distance;

			if (isComplete) {
				return;
			}

			if (traveledDistance >= needDistance) {
				isComplete = true;

				OnMissionComplete();
			}
		}

		public override void OnPlayerCollisionHuman (AIHuman human, bool first)
		{
			traveledDistance = 0;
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
