namespace FreakTruck.Base
{
	/// <summary>
	/// Campaign mission: destroy at least one object carrying each tag in objectTypes. Every
	/// destroyed car, person, street light or small object adds the wanted tags it carries.
	/// </summary>
	[System.Serializable]
	public class DestroyOneOfEachObjectMission : BaseMission
	{
		[BitMask(typeof(GameTag))]
		public GameTag objectTypes = GameTag.Human | GameTag.Vehicle | GameTag.StreetLight | GameTag.Obstacle;

		GameTag destroyedTypes;

		/// <summary>
		/// Number of tag bits set, e.g. 3 for Human | Vehicle | Obstacle.
		/// </summary>
		static int CountTags (GameTag tags)
		{
			int count = 0;
			for (int bits = (int)tags; bits != 0; bits &= bits - 1) {
				count++;
			}
			return count;
		}

		void AddDestroyed (GameTag tags)
		{
			destroyedTypes |= tags & objectTypes;

			if (isComplete) {
				return;
			}

			if (destroyedTypes == objectTypes) {
				isComplete = true;

				OnMissionComplete();
			}
		}

		public override void OnDestroyCar (AIVehicle car, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
		{
			AddDestroyed(car.GameTags);
		}

		public override void OnDestroyHuman (AIHuman human, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
		{
			AddDestroyed(human.GameTags);
		}

		public override void OnDestroyStreetLight (StreetLight light, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
		{
			AddDestroyed(light.GameTags);
		}

		public override void OnDestroySmallObject (SmallObject obj, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
		{
			AddDestroyed(obj.GameTags);
		}

		public override float Progress {
			get {
				return (float)CountTags(destroyedTypes) / (float)CountTags(objectTypes);
			}
		}

		public override void ResetProgress()
		{
			base.ResetProgress();

			destroyedTypes = GameTag.None;
		}
	}
}
