namespace FreakTruck.Base
{
	/// <summary>
	/// Campaign mission: drive needDistance metres after being repaired. Distance only counts once
	/// the first resurrection of the ride has been reported; later ones do not restart it.
	/// </summary>
	[System.Serializable]
	public class ResurrectionDistanceMission : BaseMission
	{
		public float needDistance = 1000;

		bool resurrected;
		float traveledDistance;

		public override void OnResurrection (int count, int price, bool free)
		{
			resurrected = true;
		}

		public override void OnDistanceTraveled (float distance)
		{
			if (!resurrected) {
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

			resurrected = false;
			traveledDistance = 0;
		}
	}
}
