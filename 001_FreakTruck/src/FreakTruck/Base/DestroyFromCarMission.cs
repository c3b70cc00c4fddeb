namespace FreakTruck.Base
{
	/// <summary>
	/// Campaign mission: destroy needObjects cars or people with another car: a car blown up next
	/// to them or a knocked car flying into them. Only cars and people are ever reported with a
	/// car as the source (street lights and small objects always name the player).
	/// </summary>
	[System.Serializable]
	public class DestroyFromCarMission : BaseMission
	{
		public int needObjects = 10;

		int objectsDestroyed;

		void CountObject (IPhysical from)
		{
			if (!(from is AIVehicle)) {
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
			CountObject(from);
		}

		public override void OnDestroyHuman (AIHuman human, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
		{
			CountObject(from);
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
