using System.Collections.Generic;

namespace FreakTruck.Base
{
	/// <summary>
	/// Campaign mission: use every bonus type in needBonuses at least once. BaseBonus reports a
	/// bonus as used when it ends, unless the game is over.
	/// </summary>
	[System.Serializable]
	public class AllBonusesMission : BaseMission
	{
		public BonusType[] needBonuses = new BonusType[] {
			BonusType.Nitro,
			BonusType.Shell,
			BonusType.Snail,
			BonusType.Warp,
			BonusType.Shrink,
			BonusType.Grow,
			BonusType.Nuke,
			BonusType.X2Money,
		};

		HashSet<BonusType> usedBonuses = new HashSet<BonusType>();

		public override void OnBonusUsed (BaseBonus baseBonus)
		{
			if (System.Array.IndexOf(needBonuses, baseBonus.type) < 0) {
				return;
			}

			usedBonuses.Add(baseBonus.type);

			if (isComplete) {
				return;
			}

			if (usedBonuses.Count >= needBonuses.Length) {
				isComplete = true;

				OnMissionComplete();
			}
		}

		public override float Progress {
			get {
				return (float)usedBonuses.Count / (float)needBonuses.Length;
			}
		}

		public override void ResetProgress()
		{
			base.ResetProgress();

			usedBonuses.Clear();
		}
	}
}
