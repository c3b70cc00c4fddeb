namespace FreakTruck.Base
{
	/// <summary>
	/// Campaign mission: reach the speed multiplier needSpeed. LevelManager raises speedMultiplier
	/// from 1 towards maxSpeedMultiplier as the ride goes on (a snail bonus drops it), and calls
	/// OnDistanceTraveled on every running frame, so the value is read there.
	/// </summary>
	[System.Serializable]
	public class SpeedUpMission : BaseMission
	{
		public float needSpeed = 10.0f;

		float lastSpeed;

		public override void OnDistanceTraveled (float distance)
		{
			if (isComplete) {
				return;
			}

			lastSpeed = LevelManager.Current.speedMultiplier;

			if (lastSpeed >= needSpeed) {
				isComplete = true;

				OnMissionComplete();
			}
		}

		public override float Progress {
			get {
				return lastSpeed / needSpeed;
			}
		}

		public override void ResetProgress()
		{
			base.ResetProgress();

			lastSpeed = 0;
		}
	}
}
