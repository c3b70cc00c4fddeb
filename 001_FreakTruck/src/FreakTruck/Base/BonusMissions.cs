/*
 * Mission types that each listen to one or a few gameplay events reported through BaseMission
 * hooks, such as a car destroyed with a bonus, a bonus or skill used, money earned, health
 * changing, a bonus cancelled, a heavy car kicked, a skill charging or distance travelled. Each
 * hook filters the event, updates a private counter and, the first time the counter reaches its
 * target, sets isComplete and calls OnMissionComplete. Progress is the counter divided by the
 * target. Several types also save themselves as underscore-joined strings and restore from them in
 * the same field order. Their static GenerateDailyMission factories build daily missions and spend
 * part of a shared conditions budget on extra restrictions, which AddCondition can also add one at
 * a time.
 */
using UnityEngine;

using System.Collections.Generic;

using Alnolix.Utils;

namespace FreakTruck.Base
{
	/// <summary>
	/// Counts cars destroyed while a bonus was active, optionally restricted to one bonus type, to
	/// heavy or light cars, and to cars carrying given tags.
	/// </summary>
	[System.Serializable]
	public class BonusCarsMission : BaseMission
	{
		/// <summary>
		/// Target count; with the one-ride condition it is scaled down by
		/// DailyMissions.oneRideFactor and truncated to int.
		/// </summary>
		public int needCars = 50;
		public bool isHeavy;
		public bool useIsHeavyFlag = true;
		public bool fromBonusType = true;
		
		/// <summary>
		/// Flag mask matched against a car's GameTags by bitwise AND, so a car sharing any one bit
		/// qualifies; GameTag.None disables the tag filter.
		/// </summary>
		public GameTag carType;
		/// <summary>
		/// Set by GenerateDailyMission to the tag mask it was given; it is not part of the saved
		/// string data.
		/// </summary>
		internal GameTag randomTypes;
		
		public BonusType withBonus = BonusType.Nuke;
		
		int carsDestroyed;
		
		public override string MissionText {
			get {
				// Builds the text from localized templates: the count and heavy or light wording
				// first, then the tag name in parentheses when a tag filter is set, then the
				// required bonus name.
				string text = string.Format(Variables.GetTextVar("main", "daily3"), needCars, Variables.GetTextVar("main", isHeavy ? "heavyCars1" : "lightCars1"));
				if (carType != GameTag.None) {
					text += GameManager.Current.GetTagNameForMission(carType, GameTag.Vehicle | GameTag.LightCar | GameTag.HeavyCar, "({0})");
				}
				text += " " + string.Format(Variables.GetTextVar("main", "daily6"), GameManager.Current.GetBonusName(withBonus));
				return text;
			}
		}
		
		public override float Progress {
			get {
				// Counting continues after completion, so this can exceed 1; for example 55 cars
				// against a target of 50 gives 1.1.
				return (float)carsDestroyed / (float)needCars;
			}
		}
		
		public override void ResetProgress()
		{
			base.ResetProgress();
			
			carsDestroyed = 0;
		}

		/// <summary>
		/// With a tag filter, the mission is possible only if the current location spawns at least
		/// one matching vehicle: heavy vehicles when isHeavy is set, otherwise light vehicles and
		/// bikes. Without a filter it starts out possible.
		/// </summary>
		public override bool CheckPossible()
		{
			bool res = false;
			
			if (carType != GameTag.None) {
				if (isHeavy) {
					foreach (var v in LevelManager.Current.locationLoader.heavyVehicles) {
						if ((carType & v.GameTags) != 0) {
							res = true;
							break;
						}
					}
				} else {
					foreach (var v in LevelManager.Current.locationLoader.lightVehicles) {
						if ((carType & v.GameTags) != 0) {
							res = true;
							break;
						}
					}
					foreach (var v in LevelManager.Current.locationLoader.bikes) {
						if ((carType & v.GameTags) != 0) {
							res = true;
							break;
						}
					}
				}
			} else {
				res = true;
			}
			
			// A player with bonusBreaker set makes the mission impossible whatever the vehicle
			// scan found.
			if (LevelManager.Current.player.bonusBreaker) {
				res = false;
			}
			
			return res;
		}
		
		public override void OnDestroyCar (AIVehicle car, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
		{
			// The empty branches discard the event: no bonus was used, the bonus type differs
			// while fromBonusType is set, the heavy flag differs while useIsHeavyFlag is set, or
			// no tag bit is shared with carType.
			if (usedBonus == null || (fromBonusType && usedBonus.type != withBonus) || (useIsHeavyFlag && car.isHeavy != isHeavy)) {
				
			} else if (carType != GameTag.None && (carType & car.GameTags) == 0) {
				
			} else {
				// The counter grows before the completion check, so cars destroyed after
				// completion still raise the saved count and Progress.
				carsDestroyed++;
				
				if (isComplete) {
					return;
				}
				
				// The isComplete guard above means OnMissionComplete fires only once, on the event
				// that first reaches the target.
				if (carsDestroyed >= needCars) {
					isComplete = true;
					
					OnMissionComplete();
				}
			}
		}

		public override string GetFullStringData ()
		{
			// Field order is needCars, useIsHeavyFlag, isHeavy, fromBonusType, carType, withBonus,
			// carsDestroyed; booleans become "1" or "0" and enums their int values, and
			// ParseFullStringData must read them back in exactly this order.
			return "BonusCarsMission_" + base.GetFullStringData() + needCars + "_" + (useIsHeavyFlag ? "1" : "0") + "_" + (isHeavy ? "1" : "0") + "_" + (fromBonusType ? "1" : "0") +
				"_" + (int)carType + "_" + (int)withBonus + "_" + carsDestroyed;
		}
		
		public override void ParseFullStringData (string[] data, ref int starIndex)
		{
			base.ParseFullStringData (data, ref starIndex);
			
			// Each read moves starIndex forward by one, leaving it at the first field after this
			// mission for the caller.
			needCars = int.Parse (data [starIndex++]);
			useIsHeavyFlag = int.Parse (data [starIndex++]) > 0;
			isHeavy = int.Parse (data [starIndex++]) > 0;
			fromBonusType = int.Parse (data [starIndex++]) > 0;
			carType = (GameTag)int.Parse (data [starIndex++]);
			withBonus = (BonusType)int.Parse (data [starIndex++]);
			
			carsDestroyed = int.Parse (data [starIndex++]);

			// A mission saved at or past its target comes back already complete, with wasComplete
			// also set.
			if (carsDestroyed >= needCars) {
				isComplete = true;
				wasComplete = true;
			}
		}

		public override string GetProgressStringData ()
		{
			return carsDestroyed.ToString();
		}
		
		public override void ParseProgressStringData (string[] data, ref int starIndex)
		{
			// Restores only the counter; every other field keeps its current value.
			carsDestroyed = int.Parse(data[starIndex++]);
		}

		public const int maxConditions = 1;
		
		public override int MaxConditions {
			get {
				return maxConditions;
			}
		}
		
		/// <summary>
		/// Collects the conditions not yet applied and applies one picked at random; here the only
		/// candidate is the one-ride restriction.
		/// </summary>
		public override void AddCondition ()
		{
			List<int> types = new List<int>();
			if (!forOneRide) {
				types.Add(0); //forOneRide
			}
			
			int randomVar = Random.Range(0, types.Count);
			int index = types[randomVar];
			types.RemoveAt(randomVar);
		
			if (index == 0) {
				forOneRide = true;
				// The cast truncates, so for example a product of 16.5 becomes 16 cars.
				needCars = (int)(needCars * DailyMissions.oneRideFactor);
			}
		}
		
		/// <summary>
		/// Builds a daily mission for the given heavy or light car kind and target count, spending
		/// a random part of conditionsLeft on extra conditions.
		/// </summary>
		public static BonusCarsMission GenerateDailyMission(int difficulty, ref int conditionsLeft,
			bool heavyCars, GameTag randomTypes, int cars)
		{
			var m = new BonusCarsMission();
			
			m.difficulty = difficulty;
			m.useIsHeavyFlag = true;
			m.fromBonusType = true;
			
			// Unity's integer Random.Range excludes its upper bound, so the count drawn is between
			// 0 and one less than the smaller of conditionsLeft and maxConditions; it is stored in
			// advancedConditions and subtracted from the caller's budget.
			var amount = m.advancedConditions = Random.Range(0, Mathf.Min(conditionsLeft, maxConditions));
			conditionsLeft -= amount;
			
			m.isDaily = true;
			
			List<BonusType> bonusTypes = new List<BonusType>() {
				BonusType.Grow,
				BonusType.Nuke,
				BonusType.Shell,
			};
			
			// The required bonus is chosen uniformly from Grow, Nuke and Shell.
			m.withBonus = bonusTypes[Random.Range(0, bonusTypes.Count)];
			
			m.isHeavy = heavyCars;
			m.needCars = cars;			
				
			List<int> types = new List<int>() {
				0, //forOneRide
			};
				
			while (amount > 0) {
				amount--;
				
				// Removing the drawn entry keeps any condition from being applied twice in one
				// mission.
				int randomVar = Random.Range(0, types.Count);
				int index = types[randomVar];
				types.RemoveAt(randomVar);
			
				if (index == 0) {
					m.forOneRide = true;
					m.needCars = (int)(m.needCars * DailyMissions.oneRideFactor);
				}
				else if (index == 1) {
					List<GameTag> tagslist = new List<GameTag>();
					foreach (GameTag v in System.Enum.GetValues(typeof(GameTag))) {
						if ((randomTypes & v) == v) {
							tagslist.Add(v);
						}
					}
					
					m.carType = tagslist[Random.Range(0, tagslist.Count)];
				}		
			}
			
			// Keeps the caller's tag mask on the mission after the conditions are applied.
			m.randomTypes = randomTypes;
			
			return m;
		}

		public static BonusCarsMission CreateEmptyMission()
		{
			return new BonusCarsMission();
		}
	}
	
	/// <summary>
	/// Counts uses of a bonus, by default of one chosen bonus type, and completes at needCount
	/// uses.
	/// </summary>
	[System.Serializable]
	public class UseAnyBonusMission : BaseMission
	{
		public int needCount = 1;
		public bool fromBonusType = true;
		
		public BonusType withBonus = BonusType.Nuke;

		int bonusCount;
		
		public override string MissionText {
			get {
				return string.Format(Variables.GetTextVar("main", "daily7"), GameManager.Current.GetBonusName(withBonus), needCount);
			}
		}
		
		public override float Progress {
			get {
				return (float)bonusCount / (float)needCount;
			}
		}
		
		public override void ResetProgress()
		{
			base.ResetProgress();
			
			bonusCount = 0;
		}

		/// <summary>
		/// Possible unless the player has bonusBreaker set.
		/// </summary>
		public override bool CheckPossible()
		{
			if (LevelManager.Current.player.bonusBreaker) {
				return false;
			}
			
			return true;
		}
		
		public override void OnBonusUsed (BaseBonus usedBonus)
		{
			// With fromBonusType set, uses of other bonus types are ignored; otherwise every bonus
			// use counts.
			if (fromBonusType && usedBonus.type != withBonus) {
				
			} else {
				bonusCount++;
				
				if (isComplete) {
					return;
				}
				
				if (bonusCount >= needCount) {
					isComplete = true;
					
					OnMissionComplete();
				}
			}
		}

		public override string GetFullStringData ()
		{
			// Field order is needCount, fromBonusType, withBonus, bonusCount, matching
			// ParseFullStringData.
			return "UseAnyBonusMission_" + base.GetFullStringData() + needCount + "_" + (fromBonusType ? "1" : "0") + 
				"_" + (int)withBonus + "_" + bonusCount;
		}
		
		public override void ParseFullStringData (string[] data, ref int starIndex)
		{
			base.ParseFullStringData (data, ref starIndex);
			
			needCount = int.Parse (data [starIndex++]);
			fromBonusType = int.Parse (data [starIndex++]) > 0;
			withBonus = (BonusType)int.Parse (data [starIndex++]);
			
			bonusCount = int.Parse (data [starIndex++]);

			// Restores the completed state when the saved count already meets the target.
			if (bonusCount >= needCount) {
				isComplete = true;
				wasComplete = true;
			}
		}

		public override string GetProgressStringData ()
		{
			return bonusCount.ToString();
		}
		
		public override void ParseProgressStringData (string[] data, ref int starIndex)
		{
			bonusCount = int.Parse(data[starIndex++]);
		}

		public const int maxConditions = 1;
		
		public override int MaxConditions {
			get {
				return maxConditions;
			}
		}
		
		/// <summary>
		/// Same scheme as the car mission: the one-ride condition is the only candidate, and it
		/// scales needCount down with truncation.
		/// </summary>
		public override void AddCondition ()
		{
			List<int> types = new List<int>();
			if (!forOneRide) {
				types.Add(0); //forOneRide
			}
			
			int randomVar = Random.Range(0, types.Count);
			int index = types[randomVar];
			types.RemoveAt(randomVar);
		
			if (index == 0) {
				forOneRide = true;
				needCount = (int)(needCount * DailyMissions.oneRideFactor);
			}
		}
		
		public static UseAnyBonusMission GenerateDailyMission(int difficulty, ref int conditionsLeft, int count)
		{
			var m = new UseAnyBonusMission();
			
			m.difficulty = difficulty;
			m.fromBonusType = true;
			
			var amount = m.advancedConditions = Random.Range(0, Mathf.Min(conditionsLeft, maxConditions));
			conditionsLeft -= amount;
			
			m.isDaily = true;
			
			List<BonusType> bonusTypes = new List<BonusType>();
			// Any bonus type except the two kit boxes can be chosen as the required one.
			foreach (BonusType v in System.Enum.GetValues(typeof(BonusType))) {
				if (v != BonusType.SimpleKitBox && v != BonusType.MetalKitBox) {
					bonusTypes.Add(v);
				}
			}
			m.withBonus = bonusTypes[Random.Range(0, bonusTypes.Count)];
			
			m.needCount = count;			
				
			List<int> types = new List<int>() {
				0, //forOneRide
			};

			while (amount > 0) {
				amount--;
				
				int randomVar = Random.Range(0, types.Count);
				int index = types[randomVar];
				types.RemoveAt(randomVar);
			
				if (index == 0) {
					m.forOneRide = true;
					m.needCount = (int)(m.needCount * DailyMissions.oneRideFactor);
				}
			}

			return m;
		}
		
		public static UseAnyBonusMission CreateEmptyMission()
		{
			return new UseAnyBonusMission();
		}
	}
	
	/// <summary>
	/// Counts uses of the skill type in withSkill and completes at needCount uses.
	/// </summary>
	[System.Serializable]
	public class UseAnySkillMission : BaseMission
	{
		public int needCount = 1;
		/// <summary>
		/// Despite its name, this flag makes the mission count only uses of the skill type in
		/// withSkill.
		/// </summary>
		public bool fromBonusType = true;
		

		public SkillType withSkill;

		int skillCount;
		
		public override string MissionText {
			get {
				return string.Format(Variables.GetTextVar("main", "daily8"), GameManager.Current.GetSkillName(withSkill), needCount);
			}
		}
		
		public override float Progress {
			get {
				return (float)skillCount / (float)needCount;
			}
		}
		
		public override void ResetProgress()
		{
			base.ResetProgress();
			
			skillCount = 0;
		}

		/// <summary>
		/// Impossible when the level has no current skill, or when the type must match and the
		/// equipped skill is of another type.
		/// </summary>
		public override bool CheckPossible()
		{
			if (LevelManager.Current.currentSkill == null) {
				return false;
			}
			
			if (fromBonusType && LevelManager.Current.currentSkill.type != withSkill) {
				return false;
			}
			
			return true;
		}
		
		public override void OnSkillUsed (BaseSkill baseSkill)
		{
			// Null skills and, while fromBonusType is set, skills of another type are ignored; &&
			// binds tighter than ||, so the type test applies only to non-null skills.
			if (baseSkill == null || fromBonusType && baseSkill.type != withSkill) {
				
			} else {
				skillCount++;
				
				if (isComplete) {
					return;
				}
				
				if (skillCount >= needCount) {
					isComplete = true;
					
					OnMissionComplete();
				}
			}
		}

		public override string GetFullStringData ()
		{
			return "UseAnySkillMission_" + base.GetFullStringData() + needCount + "_" + (fromBonusType ? "1" : "0") + 
				"_" + (int)withSkill + "_" + skillCount;
		}
		
		public override void ParseFullStringData (string[] data, ref int starIndex)
		{
			base.ParseFullStringData (data, ref starIndex);
			
			needCount = int.Parse (data [starIndex++]);
			fromBonusType = int.Parse (data [starIndex++]) > 0;
			withSkill = (SkillType)int.Parse (data [starIndex++]);
			
			skillCount = int.Parse (data [starIndex++]);

			if (skillCount >= needCount) {
				isComplete = true;
				wasComplete = true;
			}
		}

		public override string GetProgressStringData ()
		{
			return skillCount.ToString();
		}
		
		public override void ParseProgressStringData (string[] data, ref int starIndex)
		{
			skillCount = int.Parse(data[starIndex++]);
		}

		public const int maxConditions = 1;
		
		public override int MaxConditions {
			get {
				return maxConditions;
			}
		}
		
		public override void AddCondition ()
		{
			List<int> types = new List<int>();
			if (!forOneRide) {
				types.Add(0); //forOneRide
			}
			
			int randomVar = Random.Range(0, types.Count);
			int index = types[randomVar];
			types.RemoveAt(randomVar);
		
			if (index == 0) {
				forOneRide = true;
				needCount = (int)(needCount * DailyMissions.oneRideFactor);
			}
		}
		
		public static UseAnySkillMission GenerateDailyMission(int difficulty, ref int conditionsLeft, int count)
		{
			var m = new UseAnySkillMission();
			
			m.difficulty = difficulty;
			m.fromBonusType = true;
			
			var amount = m.advancedConditions = Random.Range(0, Mathf.Min(conditionsLeft, maxConditions));
			conditionsLeft -= amount;
			
			m.isDaily = true;
			
			List<SkillType> skillTypes = new List<SkillType>();
			// Every value of SkillType is a candidate for the required skill.
			foreach (SkillType v in System.Enum.GetValues(typeof(SkillType))) {
				skillTypes.Add(v);
			}
			m.withSkill = skillTypes[Random.Range(0, skillTypes.Count)];
			
			m.needCount = count;			
				
			List<int> types = new List<int>() {
				0, //forOneRide
			};

			while (amount > 0) {
				amount--;
				
				int randomVar = Random.Range(0, types.Count);
				int index = types[randomVar];
				types.RemoveAt(randomVar);
			
				if (index == 0) {
					m.forOneRide = true;
					m.needCount = (int)(m.needCount * DailyMissions.oneRideFactor);
				}
			}

			return m;
		}
		
		public static UseAnySkillMission CreateEmptyMission()
		{
			return new UseAnySkillMission();
		}
	}

	/// <summary>
	/// Accumulates money the player earns, optionally only at one location and with one player car,
	/// until needMoney is reached.
	/// </summary>
	[System.Serializable]
	public class GetMoneyMission : BaseMission
	{
		public float needMoney = 5000;

		public GameManager.GameLocation location;
		public GameManager.PlayerCarItem car;

		float moneyCount;

		/// <summary>
		/// Reports the location restriction through loc and returns true only when one is set.
		/// </summary>
		public override bool HasLocationCondition (out GameManager.GameLocation loc)
		{
			loc = this.location;
			return this.location != null;
		}
		
		/// <summary>
		/// Treats a location or car whose id is null, empty or only whitespace as no restriction,
		/// so later checks compare only real ids.
		/// </summary>
		public override void InitMission ()
		{
			if (location != null) {
				if (string.IsNullOrEmpty(location.id) || string.IsNullOrEmpty(location.id.Trim())) {
					location = null;
				}
			}
			if (car != null) {
				if (string.IsNullOrEmpty(car.carId) || string.IsNullOrEmpty(car.carId.Trim())) {
					car = null;
				}
			}
		}

		public override string MissionText {
			get {
				string text = string.Format(Variables.GetTextVar("main", "daily9"), needMoney.ToString("f0"));
				if (car != null) {
					text += " " + string.Format(Variables.GetTextVar("main", "daily2"), car.carName);
				}
				return text;
			}
		}

		public override float Progress {
			get {
				return moneyCount / needMoney;
			}
		}

		public override void ResetProgress ()
		{
			base.ResetProgress ();
			
			moneyCount = 0;
		}

		/// <summary>
		/// Uses the same location and car tests as OnPlayerGetMoney, so a mission that is possible
		/// here also counts money in this level.
		/// </summary>
		public override bool CheckPossible ()
		{
			if (location != null && location.id != LevelManager.Current.locationLoader.locationId) {
				return false;
			}
			if (car != null && car.carId != LevelManager.Current.playerCarID) {
				return false;
			}
			
			return true;
		}

		public override void OnPlayerGetMoney (float money)
		{
			if (location != null && location.id != LevelManager.Current.locationLoader.locationId) {
				return;
			}
			if (car != null && car.carId != LevelManager.Current.playerCarID) {
				return;
			}
			
			// Money adds up across events; for example 2000 then 3500 reaches a target of 5000.
			moneyCount += money;

			if (isComplete) {
				return;
			}
			
			if (moneyCount >= needMoney) {
				isComplete = true;
				
				OnMissionComplete();
			}
		}

		public override string GetFullStringData ()
		{
			// Money values are written with two decimals, and a missing location or car is written
			// as an empty field between the separators.
			return "GetMoneyMission_" + base.GetFullStringData () + needMoney.ToString("f2") + "_" + (location != null ? location.id : string.Empty) + "_" +
				(car != null ? car.carId : string.Empty) + "_" + moneyCount.ToString("f2");
		}

		public override void ParseFullStringData (string[] data, ref int starIndex)
		{
			base.ParseFullStringData (data, ref starIndex);
			
			// Reads the four fields at starIndex through starIndex + 3; the location and car are
			// looked up by id through GameManager.
			needMoney = float.Parse (data [starIndex]);
			location = GameManager.Current.GetLocationFromID (data [starIndex + 1]);
			car = GameManager.Current.GetCarFromID (data [starIndex + 2]);
			
			moneyCount = float.Parse (data [starIndex + 3]);

			if (moneyCount >= needMoney) {
				isComplete = true;
				wasComplete = true;
			}
		}

		public override string GetProgressStringData ()
		{
			return moneyCount.ToString("f2");
		}
		
		public override void ParseProgressStringData (string[] data, ref int starIndex)
		{
			moneyCount = float.Parse(data[starIndex]);
		}

		public const int maxConditions = 3;
		
		public override int MaxConditions {
			get {
				return maxConditions;
			}
		}
		
		/// <summary>
		/// Candidates are the conditions not yet set: one ride, a random location and a random
		/// player car; one of them is applied.
		/// </summary>
		public override void AddCondition ()
		{
			List<int> types = new List<int>();
			if (!forOneRide) {
				types.Add(0); //forOneRide
			}
			if (location == null) {
				types.Add(1);
			}
			if (car == null) {
				types.Add(2);
			}
			
			int randomVar = Random.Range(0, types.Count);
			int index = types[randomVar];
			types.RemoveAt(randomVar);
		
			if (index == 0) {
				forOneRide = true;
				// needMoney is a float, so unlike the count missions the scaled target is not
				// truncated.
				needMoney = needMoney * DailyMissions.oneRideFactor;
			} else if (index == 1) {
				location = GameManager.Current.GetRandomLocation();
			} else if (index == 2) {
				car = GameManager.Current.GetRandomPlayerCar();
			}
		}
	
		public static GetMoneyMission GenerateDailyMission(int difficulty, ref int conditionsLeft,
			float money)
		{
			var m = new GetMoneyMission();
			
			m.difficulty = difficulty;
			
			// For example, with conditionsLeft at 5 and maxConditions at 3, between 0 and 2
			// conditions are drawn from one ride, location and car.
			var amount = m.advancedConditions = Random.Range(0, Mathf.Min(conditionsLeft, maxConditions));
			conditionsLeft -= amount;
			
			m.isDaily = true;

			m.needMoney = money;

			List<int> types = new List<int>() {
				0, //forOneRide
				1, //location
				2, //car
			};
				
			while (amount > 0) {
				amount--;
				
				int randomVar = Random.Range(0, types.Count);
				int index = types[randomVar];
				types.RemoveAt(randomVar);
			
				if (index == 0) {
					m.forOneRide = true;
					m.needMoney = m.needMoney * DailyMissions.oneRideFactor;
				} else if (index == 1) {
					m.location = GameManager.Current.GetRandomLocation();
				} else if (index == 2) {
					m.car = GameManager.Current.GetRandomPlayerCar();
				}
			}
			
			return m;
		}

		public static GetMoneyMission CreateEmptyMission()
		{
			return new GetMoneyMission();
		}
	}
	
	/// <summary>
	/// Like GetMoneyMission, but each event reports one amount that must itself reach needMoney
	/// instead of adding to earlier ones.
	/// </summary>
	[System.Serializable]
	public class GetSameTimeMoneyMission : BaseMission
	{
		public float needMoney = 5000;
		
		public GameManager.GameLocation location;
		public GameManager.PlayerCarItem car;
		
		float moneyCount;
		
		public override bool HasLocationCondition (out GameManager.GameLocation loc)
		{
			loc = this.location;
			return this.location != null;
		}
		
		public override void InitMission ()
		{
			if (location != null) {
				if (string.IsNullOrEmpty(location.id) || string.IsNullOrEmpty(location.id.Trim())) {
					location = null;
				}
			}
			if (car != null) {
				if (string.IsNullOrEmpty(car.carId) || string.IsNullOrEmpty(car.carId.Trim())) {
					car = null;
				}
			}
		}
		
		public override string MissionText {
			get {
				string text = string.Format(Variables.GetTextVar("main", "daily9"), needMoney.ToString("f0"));
				if (car != null) {
					text += " " + string.Format(Variables.GetTextVar("main", "daily2"), car.carName);
				}
				return text;
			}
		}
		
		public override float Progress {
			get {
				return moneyCount / needMoney;
			}
		}
		
		public override void ResetProgress ()
		{
			base.ResetProgress ();
			
			moneyCount = 0;
		}
		
		public override bool CheckPossible ()
		{
			if (location != null && location.id != LevelManager.Current.locationLoader.locationId) {
				return false;
			}
			if (car != null && car.carId != LevelManager.Current.playerCarID) {
				return false;
			}
			
			return true;
		}
		
		public override void OnSameTimeDestroyedMoney (float money)
		{
			if (location != null && location.id != LevelManager.Current.locationLoader.locationId) {
				return;
			}
			if (car != null && car.carId != LevelManager.Current.playerCarID) {
				return;
			}
				
			// The amount replaces the previous value, so reports of 3000 and then 4000 never reach
			// 5000, and Progress shows only the latest report.
			moneyCount = money;
			
			if (isComplete) {
				return;
			}
			
			if (moneyCount >= needMoney) {
				isComplete = true;
				
				OnMissionComplete();
			}
		}
		
		public override string GetFullStringData ()
		{
			return "GetSameTimeMoneyMission_" + base.GetFullStringData () + needMoney.ToString("f2") + "_" + (location != null ? location.id : string.Empty) + "_" +
				(car != null ? car.carId : string.Empty) + "_" + moneyCount.ToString("f2");
		}
		
		public override void ParseFullStringData (string[] data, ref int starIndex)
		{
			base.ParseFullStringData (data, ref starIndex);
			
			needMoney = float.Parse (data [starIndex]);
			location = GameManager.Current.GetLocationFromID (data [starIndex + 1]);
			car = GameManager.Current.GetCarFromID (data [starIndex + 2]);
			
			moneyCount = float.Parse (data [starIndex + 3]);
			
			if (moneyCount >= needMoney) {
				isComplete = true;
				wasComplete = true;
			}
		}
		
		public override string GetProgressStringData ()
		{
			return moneyCount.ToString("f2");
		}
		
		public override void ParseProgressStringData (string[] data, ref int starIndex)
		{
			moneyCount = float.Parse(data[starIndex]);
		}
		
		public const int maxConditions = 3;
		
		public override int MaxConditions {
			get {
				return maxConditions;
			}
		}
		
		public override void AddCondition ()
		{
			List<int> types = new List<int>();
			if (!forOneRide) {
				types.Add(0); //forOneRide
			}
			if (location == null) {
				types.Add(1);
			}
			if (car == null) {
				types.Add(2);
			}
			
			int randomVar = Random.Range(0, types.Count);
			int index = types[randomVar];
			types.RemoveAt(randomVar);
		
			if (index == 0) {
				forOneRide = true;
				needMoney = needMoney * DailyMissions.oneRideFactor;
			} else if (index == 1) {
				location = GameManager.Current.GetRandomLocation();
			} else if (index == 2) {
				car = GameManager.Current.GetRandomPlayerCar();
			}
		}
	
		public static GetSameTimeMoneyMission GenerateDailyMission(int difficulty, ref int conditionsLeft,
			float money)
		{
			var m = new GetSameTimeMoneyMission();
			
			m.difficulty = difficulty;
			
			var amount = m.advancedConditions = Random.Range(0, Mathf.Min(conditionsLeft, maxConditions));
			conditionsLeft -= amount;
			
			m.isDaily = true;

			m.needMoney = money;

			List<int> types = new List<int>() {
				0, //forOneRide
				1, //location
				2, //car
			};
				
			while (amount > 0) {
				amount--;
				
				int randomVar = Random.Range(0, types.Count);
				int index = types[randomVar];
				types.RemoveAt(randomVar);
			
				if (index == 0) {
					m.forOneRide = true;
					m.needMoney = m.needMoney * DailyMissions.oneRideFactor;
				} else if (index == 1) {
					m.location = GameManager.Current.GetRandomLocation();
				} else if (index == 2) {
					m.car = GameManager.Current.GetRandomPlayerCar();
				}
			}
			
			return m;
		}
		
		public static GetSameTimeMoneyMission CreateEmptyMission()
		{
			return new GetSameTimeMoneyMission();
		}
	}
	
	/// <summary>
	/// Completes when the player's health first falls to needHealthDown or below as a fraction of
	/// full health and afterwards climbs back to needHealthUp or above.
	/// </summary>
	[System.Serializable]
	public class RegenerateHealthMission : BaseMission
	{
		public float needHealthDown = 0.5f;
		public float needHealthUp = 1.0f;
		
		/// <summary>
		/// Set once the drop phase is done; from then on only the recovery threshold is tested.
		/// </summary>
		bool healthDownComplete;
		/// <summary>
		/// -1 means no health event has arrived since the last reset, and Progress then reports 0.
		/// </summary>
		float healthPercent = -1.0f;
		
		/// <summary>
		/// Only the health and fullHealth arguments are used; value is ignored.
		/// </summary>
		public override void OnPlayerHealthChanged (float value, float health, float fullHealth)
		{
			if (isComplete) {
				return;
			}
			
			healthPercent = health / fullHealth;
			
			if (healthDownComplete) {
				if (healthPercent >= needHealthUp) {
					isComplete = true;
					
					OnMissionComplete();
				}
			} else {
				if (healthPercent <= needHealthDown) {
					healthDownComplete = true;
				}
			}
		}

		/// <summary>
		/// A resurrection clears both phases, so the drop has to happen again after it.
		/// </summary>
		public override void OnResurrection (int count, int price, bool free)
		{
			healthDownComplete = false;
			healthPercent = -1.0f;
		}

		public override float Progress {
			get {
				if (healthPercent < 0.0f) {
					return 0;
				}
				
				if (healthDownComplete) {
					// The recovery phase maps onto 0.5..1; with defaults, health at 75% gives 0.5
					// + 0.25 / 0.5 * 0.5 = 0.75.
					return 0.5f + (healthPercent - needHealthDown) / (needHealthUp - needHealthDown) * 0.5f;
				} else {
					// The drop phase maps onto 0..0.5; with needHealthDown 0.5, health at 75%
					// gives 0.25 / 0.5 * 0.5 = 0.25.
					return (1 - healthPercent) / (1 - needHealthDown) * 0.5f;
				}
			}
		}
		
		public override void ResetProgress ()
		{
			base.ResetProgress ();
			
			healthDownComplete = false;
			healthPercent = -1.0f;
		}
		
		/// <summary>
		/// The phase state is not written out and parsing reads nothing, so saved progress does not
		/// carry the two phases across a reload.
		/// </summary>
		public override string GetProgressStringData ()
		{
			return "0";
		}
		
		public override void ParseProgressStringData (string[] data, ref int starIndex)
		{
			
		}
		
		public static RegenerateHealthMission CreateEmptyMission()
		{
			return new RegenerateHealthMission();
		}
	}
	
	/// <summary>
	/// Counts cancelled bonuses of any type until needCount is reached.
	/// </summary>
	[System.Serializable]
	public class CancelBonusMission : BaseMission
	{
		public int needCount = 1;

		int bonusCount;
		
		public override void OnBonusCancel (BaseBonus baseBonus)
		{
			// Every cancel counts; the bonus argument is not inspected.
			bonusCount++;

			if (isComplete) {
				return;
			}

			if (bonusCount >= needCount) {
				isComplete = true;
				
				OnMissionComplete();
			}
		}
		
		public override float Progress {
			get {
				return (float)bonusCount / (float)needCount;
			}
		}
		
		public override void ResetProgress()
		{
			base.ResetProgress();
			
			bonusCount = 0;
		}
		
		public override string GetProgressStringData ()
		{
			return bonusCount.ToString();
		}
		
		public override void ParseProgressStringData (string[] data, ref int starIndex)
		{
			bonusCount = int.Parse(data[starIndex]);
		}
		
		public static CancelBonusMission CreateEmptyMission()
		{
			return new CancelBonusMission();
		}
	}
	
	/// <summary>
	/// Counts bonus uses whose level lies inside a configured range.
	/// </summary>
	[System.Serializable]
	public class UseUpgradedBonusMission : BaseMission
	{
		public int needCount = 1;

		/// <summary>
		/// Levels use a 0..1 scale with 0.1 per upgrade level, as the tooltips state.
		/// </summary>
		[Tooltip("0.1 = 1 level, 0.5 = 5 level, 1.0 = 10 level, e.t.c")]
		[Range(0.0f, 1.0f)]
		public float minBonusLevel = 0.1f;
		
		[Tooltip("0.1 = 1 level, 0.5 = 5 level, 1.0 = 10 level, e.t.c")]
		[Range(0.0f, 1.0f)]
		public float maxBonusLevel = 1.0f;

		int bonusCount;
		
		public override void OnBonusUsed (BaseBonus baseBonus)
		{
			// Both bounds are inclusive: with defaults a level of 0.3 counts and 0.05 does not.
			// The completion test runs even when this use did not count.
			if (baseBonus.bonusLevel >= minBonusLevel && baseBonus.bonusLevel <= maxBonusLevel) {
				bonusCount++;
			}

			if (isComplete) {
				return;
			}
			
			if (bonusCount >= needCount) {
				isComplete = true;
				
				OnMissionComplete();
			}
		}
		
		public override float Progress {
			get {
				return (float)bonusCount / (float)needCount;
			}
		}
		
		public override void ResetProgress()
		{
			base.ResetProgress();
			
			bonusCount = 0;
		}
		
		public override string GetProgressStringData ()
		{
			return bonusCount.ToString();
		}
		
		public override void ParseProgressStringData (string[] data, ref int starIndex)
		{
			bonusCount = int.Parse(data[starIndex]);
		}
		
		public static UseUpgradedBonusMission CreateEmptyMission()
		{
			return new UseUpgradedBonusMission();
		}
	}
	
	/// <summary>
	/// Counts each reported kick of a heavy car, with no filter on the car, until needCars is
	/// reached.
	/// </summary>
	[System.Serializable]
	public class HeavyCarsKickMission : BaseMission
	{
		public int needCars = 10;

		int carsCount;
		
		public override void OnKickHeavyCar (AIVehicle car)
		{
			carsCount++;
			
			if (isComplete) {
				return;
			}
			
			if (carsCount >= needCars) {
				isComplete = true;
				
				OnMissionComplete();
			}
		}
		
		public override float Progress {
			get {
				return (float)carsCount / (float)needCars;
			}
		}
		
		public override void ResetProgress()
		{
			base.ResetProgress();
			
			carsCount = 0;
		}
		
		public override string GetProgressStringData ()
		{
			return carsCount.ToString();
		}
		
		public override void ParseProgressStringData (string[] data, ref int starIndex)
		{
			carsCount = int.Parse(data[starIndex]);
		}
		
		public static HeavyCarsKickMission CreateEmptyMission()
		{
			return new HeavyCarsKickMission();
		}
	}
	
	/// <summary>
	/// Completes once the player's skill reports a charge at or above its maximum.
	/// </summary>
	[System.Serializable]
	public class SkillFullChargeMission : BaseMission
	{
		float lastCharge;
		/// <summary>
		/// Starting at 1 keeps Progress from dividing by zero before any charge event arrives.
		/// </summary>
		float lastMaxCharge = 1.0f;

		public override void OnPlayerSkillCharged (BaseSkill baseSkill, float maxCharges, float fullCharges, float addedCharge)
		{
			if (isComplete) {
				return;
			}
			
			// Uses the skill's current charge and the reported maximum; fullCharges and
			// addedCharge are not used.
			lastCharge = baseSkill.charge;
			lastMaxCharge = maxCharges;
			
			if (lastCharge >= lastMaxCharge)
			{
				isComplete = true;
				
				OnMissionComplete();
			}
		}

		public override float Progress {
			get {
				return lastCharge / lastMaxCharge;
			}
		}
		
		public override void ResetProgress()
		{
			base.ResetProgress();
			
			lastCharge = 0;
			lastMaxCharge = 1.0f;
		}
		
		public override string GetProgressStringData ()
		{
			return lastCharge.ToString("f2");
		}
		
		/// <summary>
		/// Restores only lastCharge; lastMaxCharge keeps its current value until the next charge
		/// event.
		/// </summary>
		public override void ParseProgressStringData (string[] data, ref int starIndex)
		{
			lastCharge = float.Parse(data[starIndex]);
		}
		
		public static SkillFullChargeMission CreateEmptyMission()
		{
			return new SkillFullChargeMission();
		}
	}
	
	/// <summary>
	/// Completes once the distances reported through OnDistanceTraveled add up to needDistance.
	/// </summary>
	[System.Serializable]
	public class NakedDistanceMission : BaseMission
	{
		public float needDistance = 2000;

		float traveledDistance;

		public override void OnDistanceTraveled(float distance)
		{
			// Distance keeps adding up after completion, so Progress can rise above 1.
			traveledDistance += distance;
			
			if (isComplete) {
				return;
			}
			
			if (traveledDistance >= needDistance)
			{
				isComplete = true;
				
				OnMissionComplete();
			}
		}

		public override float Progress {
			get {
				return traveledDistance / needDistance;
			}
		}
		
		public override void ResetProgress()
		{
			base.ResetProgress();
			
			traveledDistance = 0;
		}

		public override string GetProgressStringData ()
		{
			return traveledDistance.ToString("f2");
		}
		
		public override void ParseProgressStringData (string[] data, ref int starIndex)
		{
			traveledDistance = float.Parse(data[starIndex]);
		}

		public static NakedDistanceMission CreateEmptyMission()
		{
			return new NakedDistanceMission();
		}
	}
}
