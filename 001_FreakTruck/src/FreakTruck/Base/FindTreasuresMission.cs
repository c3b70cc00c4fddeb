namespace FreakTruck.Base
{
	/// <summary>
	/// Campaign mission: find needCount crates on the road, of any type. BonusBox reports each
	/// crate the player picks up.
	/// </summary>
	[System.Serializable]
	public class FindTreasuresMission : BaseMission
	{
		public int needCount = 3;

		int cratesFound;

		public override void OnCrateFound (BonusKitType crateType, bool isOpened)
		{
			cratesFound++;

			if (isComplete) {
				return;
			}

			if (cratesFound >= needCount) {
				isComplete = true;

				OnMissionComplete();
			}
		}

		public override float Progress {
			get {
				return (float)cratesFound / (float)needCount;
			}
		}

		public override void ResetProgress()
		{
			base.ResetProgress();

			cratesFound = 0;
		}
	}
}
