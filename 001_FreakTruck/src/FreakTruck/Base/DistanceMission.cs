/*
 * Tracks distance driven toward needDistance, optionally only in one location and only with one
 * player car. OnDistanceTraveled ignores distance driven outside those conditions, adds the rest
 * and fires completion once; CheckPossible applies the same location and car tests to the current
 * level. InitMission turns blank location or car ids into null, so every later null check treats
 * them as no condition. The string methods save the target, the ids and the progress, and the
 * daily generator and AddCondition add conditions at random.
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
	/// Distance mission.
	/// </summary>
	public class DistanceMission: BaseMission
	{
		/// <summary>
		/// Location where mission must be done.
		/// </summary>
		public GameManager.GameLocation location;

		/// <summary>
		/// Distance what we need to achieve.
		/// </summary>
		public float needDistance = 5000.0f;

		/// <summary>
		/// Player car.
		/// </summary>
		public GameManager.PlayerCarItem car;

		/// <summary>
		/// Travelled distance.
		/// </summary>
		private float traveledDistance;

		/// <summary>
		/// Conditions are one-ride (0), a location (1) and a player car (2).
		/// </summary>
		public const int maxConditions = 3;

        /// <summary>
        /// Reports the location only when one is set, so callers can tell a location-bound mission
        /// apart.
        /// </summary>
        public override bool HasLocationCondition(out GameManager.GameLocation loc) {
			loc = location;
			return location != null;
		}

		/// <summary>
		/// A location or car whose id is empty or only whitespace is cleared, so it never blocks
		/// CheckPossible or OnDistanceTraveled.
		/// </summary>
		public override void InitMission() {
			if (location != null) {
				if (string.IsNullOrEmpty (location.id) || string.IsNullOrEmpty (location.id.Trim ())) {
					location = null;
				}
			}
			if (car != null) {
				if (string.IsNullOrEmpty (car.carId) || string.IsNullOrEmpty (car.carId.Trim ())) {
					car = null;
				}
			}
		}

		public override string MissionText {
			get {
				// Shows the target in thousands with no decimals: 5000 becomes "5". The car clause
				// is added only when a car condition exists.
				string s = string.Format (Variables.GetTextVar ("main", "daily1"), (needDistance / 1000f).ToString ("f0"));
				if (car != null) {
					s += " " + string.Format (Variables.GetTextVar ("main", "daily2"), car.carName);
				}
				return s;
			}
		}

		public override float Progress {
			get {
				// needDistance is not guarded, so a target of 0 gives infinity or NaN.
				return traveledDistance / needDistance;
			}
		}

		public override void ResetProgress() {
			base.ResetProgress ();
			traveledDistance = 0;
		}

		/// <summary>
		/// Fails when the loaded location id or the player's car id differs from a set condition;
		/// with neither set, it returns true.
		/// </summary>
		public override bool CheckPossible() {
			if (location != null) {
				if (location.id != LevelManager.Current.locationLoader.locationId) {
					return false;
				}
			} 
			if (car != null) {
				if (car.carId != LevelManager.Current.playerCarID) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Repeats the CheckPossible tests so that distance driven elsewhere or in another car
		/// never counts.
		/// </summary>
		public override void OnDistanceTraveled(float distance) {
			if (location != null) {
				if (location.id != LevelManager.Current.locationLoader.locationId) {
					return;
				}
			} 
			if (car != null) {
				if (car.carId != LevelManager.Current.playerCarID) {
					return;
				}
			}
			traveledDistance += distance;
			if (isComplete) {
				return;
			}
			if (traveledDistance >= needDistance) {
				isComplete = true;
				OnMissionComplete ();
			}
		}

		public override string GetFullStringData() {
			// Missing location or car ids are written as empty fields: a 5000 m target with no
			// conditions and 120.5 travelled gives "DistanceMission_0_1_0_5000.00___120.50" when
			// difficulty is 1.
			return "DistanceMission_" + base.GetFullStringData () + needDistance.ToString("f2") + "_" +
			(location != null ? location.id : string.Empty) + "_" +
			(car != null ? car.carId : string.Empty) + "_" + 
			traveledDistance.ToString("f2");
		}

		public override void ParseFullStringData(string[] data, ref int starIndex) {
			base.ParseFullStringData (data, ref starIndex);
			needDistance = float.Parse (data [starIndex++]);
			// Ids are turned back into objects through GameManager, which reads the same fields
			// GetFullStringData wrote.
			location = GameManager.Current.GetLocationFromID (data [starIndex++]);
			car = GameManager.Current.GetCarFromID (data [starIndex++]);
			traveledDistance = float.Parse (data [starIndex++]);
			// Saved progress that already meets the target marks the mission complete and applied.
			if (traveledDistance >= needDistance) {
				isComplete = true;
				wasComplete = true;
			}
		}

		public override string GetProgressStringData() {
			return traveledDistance.ToString("f2");
		}

		public override void ParseProgressStringData(string[] data, ref int starIndex) {
			traveledDistance = float.Parse (data [starIndex++]);
		}

		public override int MaxConditions {
			get {
				return maxConditions;
			}
		}

		/// <summary>
		/// Picks one unused condition. One-ride multiplies the float target without truncation,
		/// while location and car are drawn at random from GameManager.
		/// </summary>
		public override void AddCondition() {
			List<int> list = new List<int>();
			if (!forOneRide) {
				list.Add (0);
			}
			if (location == null) {
				list.Add (1);
			}
			if (car == null) {
				list.Add (2);
			}
			int randomIndex = UnityEngine.Random.Range (0, list.Count);
			int result = list [randomIndex];
			list.RemoveAt (randomIndex);

			if (result == 0) {
				forOneRide = true;
				needDistance = needDistance * DailyMissions.oneRideFactor;
			} else if (result == 1) {
				location = GameManager.Current.GetRandomLocation ();
			} else if (result == 2) {
				car = GameManager.Current.GetRandomPlayerCar ();
			}
		}

		public static DistanceMission GenerateDailyMission(int difficulty, ref int conditionsLeft, float distance) {
			DistanceMission mis = new DistanceMission ();
			mis.difficulty = difficulty;
			// With 3 conditions left, the cap is 3 and cond falls in 0 to 2, since the upper bound
			// is exclusive. It is subtracted from the shared budget, then applied as that many
			// distinct conditions.
			int cond = UnityEngine.Random.Range (0, maxConditions > conditionsLeft ? conditionsLeft : maxConditions);
			mis.advancedConditions = cond;
			conditionsLeft = conditionsLeft - cond;
			mis.isDaily = true;
			mis.needDistance = distance;
			List<int> list = new List<int>(){ 0, 1, 2 };
			while (cond > 0) {
				cond--;
				int randomIndex = UnityEngine.Random.Range (0, list.Count);
				int result = list [randomIndex];
				list.RemoveAt (randomIndex);
				if (result == 0) {
					mis.forOneRide = true;
					mis.needDistance = mis.needDistance * DailyMissions.oneRideFactor;
				} else if (result == 1) {
					mis.location = GameManager.Current.GetRandomLocation ();
				} else if (result == 2) {
					mis.car = GameManager.Current.GetRandomPlayerCar ();
				}
			}
			return mis;
		}

		public static DistanceMission CreateEmptyMission() {
			return new DistanceMission ();
		}
	}
}
