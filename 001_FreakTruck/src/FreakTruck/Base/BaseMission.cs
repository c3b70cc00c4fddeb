/*
 * Defines the shared state and default behavior of missions: labels, star goals, reward-crate
 * settings, completion flags, a string save format, and many empty virtual game-event hooks. A
 * subclass counts progress in the hooks it overrides, then sets isComplete and calls
 * OnMissionComplete, which invokes onComplete. Later, ApplyMissionComplete adds any daily reward
 * to the caller's list, fires onFirstComplete and sets wasComplete. GetFullStringData writes
 * underscore-joined fields and ParseFullStringData reads them back in the same order through a
 * shared index, so the overrides call the base first on both sides. Daily missions pick their
 * crate from difficulty and campaign missions from bonusKitType.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Alnolix.Utils;

namespace FreakTruck.Base
{
	/// <summary>
	/// Base mission.
	/// </summary>
	[Serializable]
	public class BaseMission
	{
        /// <summary>
        /// Mission labels.
        /// </summary>
        internal string title;
        internal string info;
        internal string blockedInfo;

        /// <summary>
        /// if true - reward crate is given opened
        /// </summary>
		public bool isBonusKitOpen;

        /// <summary>
        /// Star for mission completing.
        /// </summary>
        [Serializable]
        public class MissionStar
        {
            /// <summary>
            /// what we need for get star.
            /// </summary>
            public StarOption starOption = StarOption.FromTime;

            /// <summary>
            /// Value of star.
            /// </summary>
            public float starValue = 60;
        }

        /// <summary>
        /// What we can check for get star.
        /// </summary>
        public enum StarOption
        {
            FromMoney,
            FromTime,
            FromDistance
        }
        /// <summary>
        /// second star.
        /// </summary>
        public MissionStar secondStar;

        /// <summary>
        /// third star.
        /// </summary>
        public MissionStar thirdStar;

        /// <summary>
        /// Must be completed in one ride.
        /// </summary>
        [Space]
        public bool forOneRide;
        /// <summary>
        /// Set by the daily generators: difficulty 0, 1 and 2 choose the simple, metal and gold
        /// daily crates, and any other value falls back to simple; advancedConditions records how
        /// many extra conditions were drawn.
        /// </summary>
        internal bool isDaily;
        internal int difficulty;
        internal int advancedConditions;

        internal bool IsComplete
        {
            get
            {
                return isComplete;
            }
        }

        /// <summary>
        /// Complete callback.
        /// </summary>
        internal Action onComplete;
        internal Action onFirstComplete;

        /// <summary>
        /// Sets the type of the bonus kit.
        /// </summary>
        [Header("Reward Crate")]
        public BonusKitType bonusKitType = BonusKitType.Simple;
        /// <summary>
        /// isComplete means the target was reached in the current progress. wasComplete means the
        /// completion was applied through ApplyMissionComplete, or the loaded saved progress
        /// already met the target.
        /// </summary>
        protected bool isComplete;
		protected bool wasComplete;
		internal bool WasComplete {
			get {
				return wasComplete;
			}
			set {
				wasComplete = value;
			}
		}

		/// <summary>
		/// Returns true here; subclasses return false when the current level or loadout cannot
		/// satisfy their conditions.
		/// </summary>
		public virtual bool CheckPossible() {
			return true;
		}

		public virtual float Progress {
			get {
				return 0;
			}
		}

		/// <summary>
		/// Clears only isComplete and leaves wasComplete, so an earlier completion stays recorded
		/// while subclasses zero their own counters.
		/// </summary>
		public virtual void ResetProgress() {
			isComplete = false;
		}

		public virtual int MaxConditions {
			get {
				return 0;
			}
		}

		public virtual string MissionText {
			get {
				return string.Empty;
			}
		}

		public virtual void InitMission() {

		}

		public virtual void AddCondition() {
		}

		public virtual bool HasLocationCondition(out GameManager.GameLocation loc) {
			loc = null;
			return false;
		}

		/// <summary>
		/// Writes the one-ride flag, difficulty and condition count, each followed by an
		/// underscore; for example, one-ride, difficulty 2 and 1 condition give "1_2_1_", and
		/// subclasses append their own fields after it.
		/// </summary>
		public virtual string GetFullStringData() {
			return (forOneRide ? "1" : "0") + "_" + difficulty.ToString() + "_" + advancedConditions.ToString() + "_";
		}

		/// <summary>
		/// Throws in the base, so every mission whose progress is saved on its own must override
		/// it.
		/// </summary>
		public virtual string GetProgressStringData() {
			throw  new NotImplementedException("GetFullStringData method not implement!");
		}

		/// <summary>
		/// Reads three fields in the order GetFullStringData wrote them and moves starIndex past
		/// them for the subclass's next read; a non-numeric field throws FormatException, and a
		/// short array throws IndexOutOfRangeException.
		/// </summary>
		public virtual void ParseFullStringData(string[] data, ref int starIndex) {
			forOneRide = int.Parse (data [starIndex++]) > 0;
			difficulty = int.Parse (data [starIndex++]);
			advancedConditions = int.Parse (data[starIndex++]);
		}

		public virtual void ParseProgressStringData(string[] data, ref int starIndex) {
			throw  new NotImplementedException("ParseProgressStringData method not implement!");
		}

		/// <summary>
		/// Sets the flag and fires onComplete without checking whether the mission was already
		/// complete, so a second call fires the callback again.
		/// </summary>
		public void SetComplete() {
			isComplete = true;
			OnMissionComplete ();
		}

		/// <summary>
		/// isOpened starts true and becomes false only for a daily mission of difficulty 2, or for
		/// a campaign metal or gold crate whose isBonusKitOpen is false. This matches the flags
		/// ApplyMissionComplete and GetCampaignBonusKit pass when generating those kits.
		/// </summary>
		internal Sprite GetBonusKitIcon(out bool isOpened) {
			isOpened = true;
			if (isDaily) {
				switch (difficulty) {
				case 0:
					return GameManager.Current.simpleKitCloseIcon;
				case 1:
					return GameManager.Current.metalKitCloseIcon;
				case 2:
					isOpened = false;
					return GameManager.Current.goldKitCloseIcon;
				default:
					return GameManager.Current.simpleKitCloseIcon;
				}	
			} else {
				switch (bonusKitType) {
				case BonusKitType.Simple:
					return GameManager.Current.simpleKitCloseIcon;
				case BonusKitType.Metal:
					isOpened = isBonusKitOpen;
					return GameManager.Current.metalKitCloseIcon;
				case BonusKitType.Gold:
					isOpened = isBonusKitOpen;
					return GameManager.Current.goldKitCloseIcon;
				case BonusKitType.Diamond:
					return GameManager.Current.diamondKitCloseIcon;
				default:
					return GameManager.Current.simpleKitCloseIcon;
				}
			}
		}

		protected virtual void OnMissionComplete() {
			if (onComplete != null) {
				onComplete ();
			}

		}

		/// <summary>
		/// Only daily missions add a crate here, chosen by difficulty; campaign crates come from
		/// GetCampaignBonusKit. The method does not check wasComplete, so callers decide whether a
		/// completion is applied a second time.
		/// </summary>
		internal virtual void ApplyMissionComplete(List<BaseBonusKit> rewards) {
			if (isDaily) {
				switch (difficulty) {
				case 0:
					rewards.Add(SimpleBonusKit.GenerateKit());
					break;
				case 1:
					rewards.Add(MetalBonusKit.GenerateKit(true));
					break;
				case 2:
					rewards.Add(GoldBonusKit.GenerateKit(false));
					break;
				default:
					rewards.Add(SimpleBonusKit.GenerateKit());
					break;
				}
			}
			if (onFirstComplete != null) {
				onFirstComplete ();
			}

			wasComplete = true;
		}

		/// <summary>
		/// Builds the campaign crate from bonusKitType, passing isBonusKitOpen for metal and gold
		/// crates; an unrecognized type yields a simple crate.
		/// </summary>
		internal virtual BaseBonusKit GetCampaignBonusKit() {
			switch (bonusKitType) {
			case BonusKitType.Simple:
				return SimpleBonusKit.GenerateKit ();
			case BonusKitType.Metal:
				return MetalBonusKit.GenerateKit (isBonusKitOpen);
			case BonusKitType.Gold:
				return GoldBonusKit.GenerateKit (isBonusKitOpen);
			case BonusKitType.Diamond:
				return DiamondBonusKit.GenerateKit ();
			default:
				return SimpleBonusKit.GenerateKit ();
			}
		}

		/// <summary>
		/// These hooks do nothing here, so callers can send every game event to every mission and
		/// each subclass overrides only the events it counts.
		/// </summary>
		public virtual void OnDistanceTraveled(float distance) {

		}

		public virtual void OnPlayerDie() {

		}

		public virtual void OnExplode(IPhysical obj, BaseBonus bonus, BaseSkill skill) {

		}

		public virtual void OnResurrection(int count, int price, bool free) {

		}

		public virtual void OnPlayerCollisionCar(AIVehicle car, bool first) {

		}

		public virtual void OnPlayerCollisionHuman(AIHuman human, bool first) {

		}

		public virtual void OnPlayerCollisionStreetLight(StreetLight light, bool first) {

		}

		public virtual void OnPlayerCollisionSmallObject(SmallObject obj, bool first) {

		}

		public virtual void OnDestroyCar(AIVehicle car, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill) {

		}

		public virtual void OnDestroyHuman(AIHuman human, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill) {

		}

		public virtual void OnDestroyStreetLight(StreetLight light, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill) {

		}

		public virtual void OnDestroySmallObject(SmallObject obj, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill) {

		}

		public virtual void OnPlayerHealthChanged(float value, float health, float fullHealth) {

		}

		public virtual void OnBonusUsed(BaseBonus baseBonus) {

		}

		public virtual void OnCrateFound(BonusKitType crateType, bool isOpened) {

		}

		public virtual void OnSkillUsed(BaseSkill baseSkill) {

		}

		public virtual void OnBonusCancel(BaseBonus baseBonus) {

		}

		public virtual void OnKickHeavyCar(AIVehicle car) {

		}

		public virtual void OnPlayerGetMoney(float money) {

		}

		public virtual void OnSameTimeDestroyedMoney(float money) {

		}

		public virtual void OnPlayerSkillCharged(BaseSkill baseSkill, float maxCharges, float fullCharges, float addedCharge) {

		}

		public virtual void OnNearMiss() {

		}

		public virtual void OnComboComplete(BaseCombo baseCombo) {

		}
	}
}
