namespace FreakTruck.Base
{
	/// <summary>
	/// Campaign mission: make needCount near misses. PlayerVehicle reports each one when a lane
	/// change ends close by a car.
	/// </summary>
	[System.Serializable]
	public class NearMissMission : BaseMission
	{
		public int needCount = 10;

		int nearMissCount;

		public override void OnNearMiss ()
		{
			nearMissCount++;

			if (isComplete) {
				return;
			}

			if (nearMissCount >= needCount) {
				isComplete = true;

				OnMissionComplete();
			}
		}

		public override float Progress {
			get {
				return (float)nearMissCount / (float)needCount;
			}
		}

		public override void ResetProgress()
		{
			base.ResetProgress();

			nearMissCount = 0;
		}
	}
}
