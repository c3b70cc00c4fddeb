namespace FreakTruck.Base
{
	/// <summary>
	/// Campaign mission: destroy needObjects cars, people, street lights or small objects with a
	/// skill, of type withSkill when fromSkillType is set. An object counts when its destroy report
	/// names the skill that was used.
	/// </summary>
	[System.Serializable]
	public class DestroyWithSkillMission : BaseMission
	{
		public int needObjects = 50;
		public SkillType withSkill;
		public bool fromSkillType = true;

		int objectsDestroyed;

		void CountObject (BaseSkill usedSkill)
		{
			if (usedSkill == null || (fromSkillType && usedSkill.type != withSkill)) {
				return;
			}

			objectsDestroyed++;

			if (isComplete) {
				return;
			}

			if (objectsDestroyed >= needObjects) {
				isComplete = true;

				OnMissionComplete();
			}
		}

		public override void OnDestroyCar (AIVehicle car, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
		{
			CountObject(usedSkill);
		}

		public override void OnDestroyHuman (AIHuman human, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
		{
			CountObject(usedSkill);
		}

		public override void OnDestroyStreetLight (StreetLight light, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
		{
			CountObject(usedSkill);
		}

		public override void OnDestroySmallObject (SmallObject obj, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
		{
			CountObject(usedSkill);
		}

		public override float Progress {
			get {
				return (float)objectsDestroyed / (float)needObjects;
			}
		}

		public override void ResetProgress()
		{
			base.ResetProgress();

			objectsDestroyed = 0;
		}
	}
}
