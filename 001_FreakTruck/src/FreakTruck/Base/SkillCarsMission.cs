/*
 * Counts cars of one class, with an optional tag, destroyed with a particular skill type, until
 * needCars is reached. OnDestroyCar accepts only kills made with withSkill, and CheckPossible
 * additionally requires that the level's current skill is that type. The string methods save the
 * skill type together with the target, the class, the tag and the count. GenerateDailyMission
 * picks the skill at random and may add a one-ride requirement.
 */
using UnityEngine;
using FreakTruck.Base;
using System;
using System.Collections.Generic;
using Alnolix.Utils;

namespace FreakTruck.Base
{
	[Serializable]
	/// <summary>
	/// Skill cars mission.
	/// </summary>
	public class SkillCarsMission: BaseMission
	{
		/// <summary>
		/// type - heavy car or light.
		/// </summary>
		public bool isHeavy = false;

		/// <summary>
		/// Car type for mission.
		/// </summary>
		public GameTag carType;

		/// <summary>
		/// skill used.
		/// </summary>
		public SkillType withSkill;

		/// <summary>
		/// Amount of cars for mission.
		/// </summary>
		public int needCars = 50;

		/// <summary>
		/// cars destroyed.
		/// </summary>
		private int carsDestroyed;

		/// <summary>
		/// The only optional condition offered by AddCondition is one-ride (0).
		/// </summary>
		public const int maxConditions = 1;

		/// <summary>
		/// Tag pool handed in by the daily generator and kept on the mission.
		/// </summary>
		internal GameTag randomTypes;

		public override string MissionText {
			get {
				// Builds the same text as a plain car-destruction goal, then appends the required
				// skill's name.
				string s = string.Format (Variables.GetTextVar ("main", "daily3"), needCars, Variables.GetTextVar ("main", isHeavy ? "heavyCars1" : "lightCars1"));
				if (carType != GameTag.None) {
					s += GameManager.Current.GetTagNameForMission (carType, GameTag.Vehicle | GameTag.LightCar | GameTag.HeavyCar, "({0})");
				}
				s = s + " " + string.Format (Variables.GetTextVar ("main", "daily5"), GameManager.Current.GetSkillName (withSkill));
				return s;
			}
		}

		public override float Progress {
			get {
				// The ratio can exceed 1 because counting continues after completion.
				return (float)carsDestroyed / (float)needCars;
			}
		}

		public override void ResetProgress() {
			base.ResetProgress ();
			carsDestroyed = 0;
		}

		/// <summary>
		/// The vehicle test matches the plain car mission: heavy vehicles for heavy missions, and
		/// light vehicles plus bikes otherwise. The skill test below overrides it, so an unequipped
		/// or different skill makes the mission impossible.
		/// </summary>
		public override bool CheckPossible() {
			bool possible = false;
			if (carType != GameTag.None) {
				if (isHeavy) {			
					foreach (var a in LevelManager.Current.locationLoader.heavyVehicles) {
						if ((carType & a.GameTags) != 0) {
							possible = true;
							break;
						}
					}
				} else {
					foreach (var a in LevelManager.Current.locationLoader.lightVehicles) {
						if ((carType & a.GameTags) != 0) {
							possible = true;
							break;
						}
					}
					foreach (var a in LevelManager.Current.locationLoader.bikes) {
						if ((carType & a.GameTags) != 0) {
							possible = true;
							break;
						}
					}
				}
			} else {
				possible = true;
			}
			if (LevelManager.Current.currentSkill == null || LevelManager.Current.currentSkill.type != withSkill) {
				possible = false;
			}
			return possible;
		}

		public override void OnDestroyCar(AIVehicle car, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill) {
			// Kills with no skill, with another skill type, or of the other car class are ignored
			// before the tag filter is applied.
			if (usedSkill == null || usedSkill.type != withSkill || car.isHeavy != isHeavy) {
				return;
			}
			if ((carType != GameTag.None && (carType & car.GameTags) == 0)) {
				return;
			}
			carsDestroyed++;
			// OnMissionComplete fires once, when the count first reaches needCars.
			if (isComplete) {
				return;
			}
			if (carsDestroyed >= needCars) {
				isComplete = true;
				OnMissionComplete ();
			}
		}

		public override string GetFullStringData() {
			// Writes the skill as its integer value before the count; for example, a 30-car target
			// with skill value 2, not heavy, no tag and 5 kills gives the fields "30_0_0_2_5"
			// after the base part, when the tag value is 0.
			return "SkillCarsMission_" + base.GetFullStringData () + needCars.ToString() + "_" +  (isHeavy ? "1" : "0") + "_" + 
			((int)carType).ToString() + "_" +  ((int)withSkill).ToString() + "_" + carsDestroyed.ToString();
		}

		public override void ParseFullStringData(string[] data, ref int starIndex) {
			base.ParseFullStringData (data, ref starIndex);
			needCars = int.Parse (data [starIndex++]);
			isHeavy = int.Parse (data [starIndex++]) > 0;
			carType = (GameTag)int.Parse (data [starIndex++]);
			withSkill = (SkillType)int.Parse (data [starIndex++]);
			carsDestroyed = int.Parse (data [starIndex++]);
			// A loaded count at or above the target sets both completion flags.
			if (carsDestroyed >= needCars) {
				isComplete = true;
				wasComplete = true;
			}
		}

		public override string GetProgressStringData() {
			return carsDestroyed.ToString ();
		}

		public override void ParseProgressStringData(string[] data, ref int starIndex) {
			carsDestroyed = int.Parse (data [starIndex++]);
		}

		public override int MaxConditions {
			get {
				return maxConditions;
			}
		}

		/// <summary>
		/// One-ride truncates the scaled target: with a factor of 0.5, 31 cars becomes 15.
		/// </summary>
		public override void AddCondition() {
			List<int> list = new List<int>();
			if (!forOneRide) {
				list.Add (0);
			}
			int randomIndex = UnityEngine.Random.Range (0, list.Count);
			int result = list [randomIndex];
			list.RemoveAt (randomIndex);

			if (result == 0) {
				forOneRide = true;
				needCars = (int)(needCars * DailyMissions.oneRideFactor);
			}
		}

		public static SkillCarsMission GenerateDailyMission(int difficulty, ref int conditionsLeft, bool heavyCars, GameTag randomTypes, int cars) {
			SkillCarsMission mis = new SkillCarsMission ();
			mis.difficulty = difficulty;
			int cond = UnityEngine.Random.Range (0, maxConditions > conditionsLeft ? conditionsLeft : maxConditions);
			mis.advancedConditions = cond;
			conditionsLeft = conditionsLeft - cond;
			mis.isDaily = true;
			// The required skill is drawn uniformly from these six types.
			List<SkillType> skillTypes = new List<SkillType>() {
				SkillType.Bomb, SkillType.Dash, SkillType.Expander, SkillType.Killer, SkillType.Laser, SkillType.Shot
			};
			mis.withSkill = skillTypes [UnityEngine.Random.Range (0, skillTypes.Count)];
			mis.isHeavy = heavyCars;
			mis.needCars = cars;
			List<int> list = new List<int>(){ 0 };
			while (cond > 0) {
				cond--;
				int randomIndex = UnityEngine.Random.Range (0, list.Count);
				int result = list [randomIndex];
				list.RemoveAt (randomIndex);
				if (result == 0) {
					mis.forOneRide = true;
					mis.needCars = (int)(mis.needCars * DailyMissions.oneRideFactor);
				} else if (result == 1) {
					List<GameTag> randomTags = new List<GameTag> ();
					foreach (GameTag t in Enum.GetValues(typeof(GameTag))) {
						if ((randomTypes & t) == t) {
							randomTags.Add (t);
						}
					}
					mis.carType = randomTags [UnityEngine.Random.Range (0, randomTags.Count)];
				}
			}
			mis.randomTypes = randomTypes;
			return mis;
		}

		public static SkillCarsMission CreateEmptyMission() {
			return new SkillCarsMission ();
		}
	}
}
