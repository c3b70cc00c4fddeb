namespace FreakTruck.Base
{
	/// <summary>
	/// Campaign mission: drive needDistance metres without touching a car, a pedestrian, a street
	/// light or a small object. Any such collision starts the distance over.
	/// </summary>
	[System.Serializable]
	public class NoCollisionDistanceMission : BaseMission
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

		public override void OnPlayerCollisionCar (AIVehicle car, bool first)
		{
			traveledDistance = 0;
		}

		public override void OnPlayerCollisionHuman (AIHuman human, bool first)
		{
			traveledDistance = 0;
		}

		public override void OnPlayerCollisionStreetLight (StreetLight light, bool first)
		{
			traveledDistance = 0;
		}

		public override void OnPlayerCollisionSmallObject (SmallObject obj, bool first)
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
