namespace FreakTruck.Base
{
	/// <summary>
	/// Campaign mission: gather needCharges skill charges. BaseSkill.AddCharge reports the charge
	/// it really added (nothing once the skill is full), and each oneCharge of it is one charge.
	/// </summary>
	[System.Serializable]
	public class SkillChargeCountMission : BaseMission
	{
		public float needCharges = 5;

		float chargesCount;

		public override void OnPlayerSkillCharged (BaseSkill baseSkill, float maxCharges, float fullCharges, float addedCharge)
		{
			chargesCount += addedCharge / baseSkill.oneCharge;

			if (isComplete) {
				return;
			}

			if (chargesCount >= needCharges) {
				isComplete = true;

				OnMissionComplete();
			}
		}

		public override float Progress {
			get {
				return chargesCount / needCharges;
			}
		}

		public override void ResetProgress()
		{
			base.ResetProgress();

			chargesCount = 0;
		}
	}
}
