/*
 * Counts destroyed humans, optionally only those sharing a tag bit with humanType, until
 * needHumans is reached. OnDestroyHuman raises the count and fires completion once, CheckPossible
 * checks that the current location spawns a matching human, and the string methods persist the
 * target, the tag and the count. GenerateDailyMission spends part of a shared budget on a one-ride
 * requirement and a random human tag, and AddCondition adds one more condition after creation.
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
	/// Destroy humans mission.
	/// </summary>
	public class DestroyHumansMission: BaseMission
	{
		/// <summary>
		/// Type of human for find.
		/// </summary>
		public GameTag humanType;

		/// <summary>
		/// Amount of humans needed for complete mission.
		/// </summary>
		public int needHumans = 50;

		/// <summary>
		/// Humans killed.
		/// </summary>
		private int humansDestroyed;

		/// <summary>
		/// Conditions are one-ride (0) and a human tag (1).
		/// </summary>
		public const int maxConditions = 2;

		/// <summary>
		/// Pool for the human-tag condition, stored for later AddCondition calls.
		/// </summary>
		internal GameTag randomTypes;

		public override string MissionText {
			get {
				// Appends the tag name only when a human tag filter is set.
				string s = string.Format (Variables.GetTextVar ("main", "daily4"), needHumans);
				if (humanType != GameTag.None) {
					s += GameManager.Current.GetTagNameForMission (humanType, GameTag.Human | GameTag.Man | GameTag.Woman, "({0})");
				}
				return s;
			}
		}

		public override float Progress {
			get {
				// A needHumans of 0 makes this float division yield infinity or NaN instead of
				// throwing.
				return (float)humansDestroyed / (float)needHumans;
			}
		}

		public override void ResetProgress() {
			base.ResetProgress ();
			humansDestroyed = 0;
		}

		/// <summary>
		/// Without a tag, any location qualifies; with a tag, at least one spawnable human must
		/// share a tag bit.
		/// </summary>
		public override bool CheckPossible() {
			bool possible = false;
			if (humanType != GameTag.None) {
				foreach (var a in LevelManager.Current.locationLoader.humans) {
					if ((humanType & a.GameTags) != 0) {
						possible = true;
						break;
					}
				}
			} else {
				possible = true;
			}
			return possible;
		}

		public override void OnDestroyHuman(AIHuman human, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill) {
			if ((humanType != GameTag.None && (humanType & human.GameTags) == 0)) {
				return;
			}
			// The count keeps growing after completion, but the isComplete check below fires
			// OnMissionComplete once.
			humansDestroyed++;
			if (isComplete) {
				return;
			}
			if (humansDestroyed >= needHumans) {
				isComplete = true;
				OnMissionComplete ();
			}
		}

		public override string GetFullStringData() {
			// Field order after the base fields: target, tag as an integer, and count, which
			// ParseFullStringData reads back in the same order.
			return "DestroyHumansMission_" + base.GetFullStringData () + needHumans.ToString() + "_" + 
			((int)humanType).ToString() + "_" + humansDestroyed.ToString();
		}

		public override void ParseFullStringData(string[] data, ref int starIndex) {
			base.ParseFullStringData (data, ref starIndex);
			needHumans = int.Parse (data [starIndex++]);
			humanType = (GameTag)int.Parse (data [starIndex++]);
			humansDestroyed = int.Parse (data [starIndex++]);
			// A restored count at or above the target sets both flags, so loading does not fire
			// completion again.
			if (humansDestroyed >= needHumans) {
				isComplete = true;
				wasComplete = true;
			}
		}

		public override string GetProgressStringData() {
			return humansDestroyed.ToString ();
		}

		public override void ParseProgressStringData(string[] data, ref int starIndex) {
			humansDestroyed = int.Parse (data [starIndex++]);
		}

		public override int MaxConditions {
			get {
				return maxConditions;
			}
		}

		/// <summary>
		/// Chooses at random among the conditions not yet set. One-ride truncates the scaled
		/// target: with a factor of 0.5, 25 becomes 12.
		/// </summary>
		public override void AddCondition() {
			List<int> list = new List<int>();
			if (!forOneRide) {
				list.Add (0);
			}
			if (humanType == GameTag.None) {
				list.Add (1);
			}
			int randomIndex = UnityEngine.Random.Range (0, list.Count);
			int result = list [randomIndex];
			list.RemoveAt (randomIndex);

			if (result == 0) {
				forOneRide = true;
				needHumans = (int)(needHumans * DailyMissions.oneRideFactor);
			} else if (result == 1) {
				List<GameTag> randomTags = new List<GameTag> ();
				foreach (GameTag t in Enum.GetValues(typeof(GameTag))) {
					if ((randomTypes & t) == t) {
						randomTags.Add (t);
					}
				}
				humanType = randomTags [UnityEngine.Random.Range (0, randomTags.Count)];

			}
		}

		/// <summary>
		/// cond is drawn below the smaller of 2 and conditionsLeft, then subtracted from the
		/// caller's budget; the loop applies that many distinct conditions.
		/// </summary>
		public static DestroyHumansMission GenerateDailyMission(int difficulty, ref int conditionsLeft, GameTag randomTypes, int humans) {
			DestroyHumansMission mis = new DestroyHumansMission ();
			mis.difficulty = difficulty;
			int cond = UnityEngine.Random.Range (0, maxConditions > conditionsLeft ? conditionsLeft : maxConditions);
			mis.advancedConditions = cond;
			conditionsLeft = conditionsLeft - cond;
			mis.isDaily = true;
			mis.needHumans = humans;
			List<int> list = new List<int>(){ 0, 1 };
			while (cond > 0) {
				cond--;
				int randomIndex = UnityEngine.Random.Range (0, list.Count);
				int result = list [randomIndex];
				list.RemoveAt (randomIndex);
				if (result == 0) {
					mis.forOneRide = true;
					mis.needHumans = (int)(mis.needHumans * DailyMissions.oneRideFactor);
				} else if (result == 1) {
					List<GameTag> randomTags = new List<GameTag> ();
					foreach (GameTag t in Enum.GetValues(typeof(GameTag))) {
						if ((randomTypes & t) == t) {
							randomTags.Add (t);
						}
					}
					mis.humanType = randomTags [UnityEngine.Random.Range (0, randomTags.Count)];
				}
			}
			mis.randomTypes = randomTypes;
			return mis;
		}

		public static DestroyHumansMission CreateEmptyMission() {
			return new DestroyHumansMission ();
		}
	}
}
