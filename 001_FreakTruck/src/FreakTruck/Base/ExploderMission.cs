namespace FreakTruck.Base
{
	/// <summary>
	/// Campaign mission: cause needCount explosions. Every report counts: a destroyed car, a nuke,
	/// a bomb hit or a killer rocket that blows up.
	/// </summary>
	[System.Serializable]
	public class ExploderMission : BaseMission
	{
		public int needCount = 20;

		int explosions;

		public override void OnExplode (IPhysical obj, BaseBonus bonus, BaseSkill skill)
		{
			explosions++;

			if (isComplete) {
				return;
			}

			if (explosions >= needCount) {
				isComplete = true;

				OnMissionComplete();
			}
		}

		public override float Progress {
			get {
				return (float)explosions / (float)needCount;
			}
		}

		public override void ResetProgress()
		{
			base.ResetProgress();

			explosions = 0;
		}
	}
}
