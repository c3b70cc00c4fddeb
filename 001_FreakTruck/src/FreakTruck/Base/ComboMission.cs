namespace FreakTruck.Base
{
	/// <summary>
	/// Campaign mission: complete needCount combos of any kind. BaseCombo.ApplyCombo reports each
	/// one.
	/// </summary>
	[System.Serializable]
	public class ComboMission : BaseMission
	{
		public int needCount = 5;

		int comboCount;

		public override void OnComboComplete (BaseCombo baseCombo)
		{
			comboCount++;

			if (isComplete) {
				return;
			}

			if (comboCount >= needCount) {
				isComplete = true;

				OnMissionComplete();
			}
		}

		public override float Progress {
			get {
				return (float)comboCount / (float)needCount;
			}
		}

		public override void ResetProgress()
		{
			base.ResetProgress();

			comboCount = 0;
		}
	}
}
