/*
 * Counts destroyed AI vehicles of one class, heavy or light, with an optional tag filter, until
 * needCars is reached. OnDestroyCar raises the count and fires completion once, Progress reports
 * the ratio, and CheckPossible asks whether the current location spawns a matching vehicle. The
 * string methods save and restore the settings and the count. GenerateDailyMission builds a daily
 * instance that spends part of a shared conditions budget on a one-ride requirement, a random car
 * tag, or both, and AddCondition later adds one condition that is not yet present.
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
	/// Destroy cars mission.
	/// </summary>
	public class DestroyCarsMission: BaseMission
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
		/// Amount of cars for mission.
		/// </summary>
		public int needCars = 50;

		/// <summary>
		/// cars destroyed.
		/// </summary>
		private int carsDestroyed;

		/// <summary>
		/// The two optional conditions are one-ride (0) and a car tag (1).
		/// </summary>
		public const int maxConditions = 2;

		/// <summary>
		/// Tag pool for the tag condition, kept so that AddCondition can draw from it after
		/// generation.
		/// </summary>
		internal GameTag randomTypes;

		public override string MissionText {
			get {
				// Formats the count and the heavy or light class name, then appends the tag name
				// in a "({0})" format only when a tag filter is set.
				string s = string.Format (Variables.GetTextVar ("main", "daily3"), needCars, Variables.GetTextVar ("main", isHeavy ? "heavyCars1" : "lightCars1"));
				if (carType != GameTag.None) {
					s += GameManager.Current.GetTagNameForMission (carType, GameTag.Vehicle | GameTag.LightCar | GameTag.HeavyCar, "({0})");
				}
				return s;
			}
		}

		public override float Progress {
			get {
				// Counting continues after completion, so the ratio can pass 1; for example, 55 of
				// 50 gives 1.1.
				return (float)carsDestroyed / (float)needCars;
			}
		}

		public override void ResetProgress() {
			base.ResetProgress ();
			carsDestroyed = 0;
		}

		/// <summary>
		/// Without a tag the mission is always possible. With a tag, some spawnable vehicle must
		/// share at least one tag bit; heavy missions search heavy vehicles, and light missions
		/// search light vehicles and bikes.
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
			return possible;
		}

		/// <summary>
		/// Skips cars of the other class and, when a tag is set, cars that share no bit with it.
		/// </summary>
		public override void OnDestroyCar(AIVehicle car, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill) {
			if (car.isHeavy != isHeavy) {
				return;
			}
			if ((carType != GameTag.None && (carType & car.GameTags) == 0)) {
				return;
			}
			carsDestroyed++;
			// The isComplete guard makes OnMissionComplete fire once per progress run, even though
			// carsDestroyed keeps rising.
			if (isComplete) {
				return;
			}
			if (carsDestroyed >= needCars) {
				isComplete = true;
				OnMissionComplete ();
			}
		}

		public override string GetFullStringData() {
			// For example, 40 light cars with no tag and 7 destroyed, added after the base fields,
			// gives "DestroyCarsMission_0_1_0_40_0_0_7" when the tag value is 0.
			return "DestroyCarsMission_" + base.GetFullStringData () + needCars.ToString() + "_" +  (isHeavy ? "1" : "0") + "_" + 
			((int)carType).ToString() + "_" + carsDestroyed.ToString();
		}

		public override void ParseFullStringData(string[] data, ref int starIndex) {
			base.ParseFullStringData (data, ref starIndex);
			needCars = int.Parse (data [starIndex++]);
			isHeavy = int.Parse (data [starIndex++]) > 0;
			carType = (GameTag)int.Parse (data [starIndex++]);
			carsDestroyed = int.Parse (data [starIndex++]);
			// Restoring a count that already meets the target marks the mission as both complete
			// and already applied, so loading does not fire completion again.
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
		/// Offers only conditions not yet applied and picks one at random. One-ride scales the
		/// target and truncates it: with a factor of 0.5, 45 cars becomes 22.
		/// </summary>
		public override void AddCondition() {
			List<int> list = new List<int>();
			if (!forOneRide) {
				list.Add (0);
			}
			if (carType == GameTag.None) {
				list.Add (1);
			}
			int randomIndex = UnityEngine.Random.Range (0, list.Count);
			int result = list [randomIndex];
			list.RemoveAt (randomIndex);

			if (result == 0) {
				forOneRide = true;
				needCars = (int)(needCars * DailyMissions.oneRideFactor);
			} else if (result == 1) {
				List<GameTag> randomTags = new List<GameTag> ();
				// Collects every GameTag value whose bits all lie in randomTypes, so a combined
				// value is a candidate as well as a single flag.
				foreach (GameTag t in Enum.GetValues(typeof(GameTag))) {
					if ((randomTypes & t) == t) {
						randomTags.Add (t);
					}
				}
				carType = randomTags [UnityEngine.Random.Range (0, randomTags.Count)];
			}
		}

		public static DestroyCarsMission GenerateDailyMission(int difficulty, ref int conditionsLeft, bool heavyCars, GameTag randomTypes, int cars) {
			DestroyCarsMission mis = new DestroyCarsMission ();
			mis.difficulty = difficulty;
			// Unity's integer Random.Range excludes its upper bound: with 5 conditions left, the
			// cap is 2 and cond is 0 or 1. The caller's budget shrinks by that amount, so missions
			// generated in turn share it.
			int cond = UnityEngine.Random.Range (0, maxConditions > conditionsLeft ? conditionsLeft : maxConditions);
			mis.advancedConditions = cond;
			conditionsLeft = conditionsLeft - cond;
			mis.isDaily = true;
			mis.isHeavy = heavyCars;
			mis.needCars = cars;
			// Drawing without replacement keeps a condition from being applied twice.
			List<int> list = new List<int>(){ 0, 1 };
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

		public static DestroyCarsMission CreateEmptyMission() {
			return new DestroyCarsMission ();
		}
	}
}
