/*
 * Builds, saves and restores the set of five daily missions. GenerateDailyMissions gives each slot
 * a difficulty from a fixed pool and picks a random mission kind. GetDifficultyValue rolls that
 * mission's target from the matching value table. A shared budget of extra conditions is then
 * spread over the missions. GetDailyMissionsStringData writes the list as a day-stamped,
 * semicolon-separated string. ParseDailyMissionsStringData reads it back only when the stamp
 * matches the given date, and rebuilds each mission through the dailyMissionTypes factory map.
 */
using System;
using System.Collections.Generic;
using FreakTruck.Base;
using UnityEngine;

namespace FreakTruck {
    public class DailyMissions : ScriptableObject
    {
        public const float oneRideFactor = 0.2f;

        /// <summary>
        /// Each table holds six numbers, read as three min/max pairs, one pair for each difficulty
        /// 0, 1 and 2; GetDifficultyValue picks the pair.
        /// </summary>
        [Header("Distance mission")]
        public float[] distanceValues = new float[] { 5000, 15000, 20000, 50000, 60000, 100000 };

        [Header("Destroy human")]
        public float[] destroyHumansValues = new float[] { 30, 50, 60, 200, 250, 500 };
        /// <summary>
        /// Tag flags passed to DestroyHumansMission.GenerateDailyMission together with the rolled
        /// target count.
        /// </summary>
        [BitMask(typeof(GameTag))]
        public GameTag destroyHumanTypes = GameTag.Man | GameTag.Woman | GameTag.Fat | GameTag.OldMan | GameTag.OldWoman | GameTag.Bum | GameTag.Remonstrant | GameTag.Velo | GameTag.Carriage;

        [Header("Destroy light car")]
        public float[] destroyLightCarsValues = new float[] { 100, 200, 300, 700, 800, 1500 };
        [BitMask(typeof(GameTag))]
        public GameTag destroyLightCarTypes = GameTag.Moto | GameTag.Cart;

        [Header("Destroy heavy car")]
        public float[] destroyHeavyCarsValues = new float[] { 20, 40, 60, 100, 200, 500 };
        [BitMask(typeof(GameTag))]
        public GameTag destroyHeavyCarTypes = GameTag.Bus | GameTag.Truck | GameTag.Hard | GameTag.Government;

        [Header("Get Money")]
        public float[] getMoneyValues = new float[] { 3000, 10000, 20000, 50000, 75000, 150000 };

        [Header("Use Bonus")]
        public float[] useBonusValues = new float[] { 5, 15, 20, 50, 60, 100 };

        [Header("Destroy heavy car with bonus")]
        public float[] destroyBonusHeavyCarValues = new float[] { 10, 20, 50, 100, 150, 250 };
        /// <summary>
        /// The bonus and skill heavy-car missions both default to the combined HeavyCar tag, while
        /// the plain heavy-car mission lists its tags one by one.
        /// </summary>
        [BitMask(typeof(GameTag))]
        public GameTag destroyBonusHeavyCarTypes = GameTag.HeavyCar;

        [Header("Destroy heavy car with skill")]
        public float[] destroySkillHeavyCarValues = new float[] { 5, 15, 20, 50, 60, 100 };
        [BitMask(typeof(GameTag))]
        public GameTag destroySkillHeavyCarTypes = GameTag.HeavyCar;

        /// <summary>
        /// Rolls a value between the pair for the given difficulty, with both ends included. For
        /// difficulty 1 the index becomes 2, so distanceValues gives a value from 20000 to 50000.
        /// With six-entry tables the difficulty must be 0, 1 or 2; a difficulty of 3 would index
        /// past the end.
        /// </summary>
        private float GetDifficultyValue(float[] values, int difficulty) {
            difficulty *= 2;
            return UnityEngine.Random.Range(values[difficulty], values[difficulty + 1]);
        }

        public List<BaseMission> GenerateDailyMissions() {
            // Difficulties are drawn from this pool without replacement, so the five missions
            // always get two of difficulty 0, two of 1 and one of 2, in random order.
            var missionsDifficulty = new List<int> { 0, 0, 1, 1, 2 };
            // Budget of extra conditions, one per slot. Each generator receives it by ref and may
            // change it, and the loop further down hands out whatever remains.
            int conditionsLeft = missionsDifficulty.Count;

            var missionList = new List<BaseMission>();
            // The pool has exactly five entries and each pass removes one, so this loop runs five
            // times.
            while (missionList.Count < 5) {
                BaseMission mission = null;

                int difficultyIndex = UnityEngine.Random.Range(0, missionsDifficulty.Count);
                int missionDifficulty = missionsDifficulty[difficultyIndex];
                missionsDifficulty.RemoveAt(difficultyIndex);

                // The integer overload of Range excludes its upper bound, so this picks 1 to 8 and
                // the default branch cannot be reached. Mission kinds may repeat across slots.
                switch (UnityEngine.Random.Range(1, 9)) {
                    case 1:
                        mission = DistanceMission.GenerateDailyMission(missionDifficulty, ref conditionsLeft, GetDifficultyValue(distanceValues, missionDifficulty));
                        break;
                    case 2:
                        // The float roll is truncated to int, so difficulty 0 gives 30 to 50
                        // humans, and 50 only when the roll hits the top exactly.
                        mission = DestroyHumansMission.GenerateDailyMission(missionDifficulty, ref conditionsLeft,
                                                                            destroyHumanTypes, (int)GetDifficultyValue(destroyHumansValues, missionDifficulty));
                        break;
                    case 3:
                        // Light and heavy cars share DestroyCarsMission and differ in the bool
                        // argument, the tag mask and the value table.
                        mission = DestroyCarsMission.GenerateDailyMission(missionDifficulty, ref conditionsLeft, false,
                                                                          destroyLightCarTypes, (int)GetDifficultyValue(destroyLightCarsValues, missionDifficulty));
                        break;
                    case 4:
                        mission = DestroyCarsMission.GenerateDailyMission(missionDifficulty, ref conditionsLeft, true,
                                                                          destroyHeavyCarTypes, (int)GetDifficultyValue(destroyHeavyCarsValues, missionDifficulty));
                        break;
                    case 5:
                        mission = GetMoneyMission.GenerateDailyMission(missionDifficulty, ref conditionsLeft, GetDifficultyValue(getMoneyValues, missionDifficulty));
                        break;
                    case 6:
                        mission = UseAnyBonusMission.GenerateDailyMission(missionDifficulty, ref conditionsLeft, (int)GetDifficultyValue(useBonusValues, missionDifficulty));
                        break;
                    case 7:
                        mission = BonusCarsMission.GenerateDailyMission(missionDifficulty, ref conditionsLeft, true,
                                                                        destroyBonusHeavyCarTypes, (int)GetDifficultyValue(destroyBonusHeavyCarValues, missionDifficulty));
                        break;
                    case 8:
                        mission = SkillCarsMission.GenerateDailyMission(missionDifficulty, ref conditionsLeft, true,
                                                                        destroySkillHeavyCarTypes, (int)GetDifficultyValue(destroySkillHeavyCarValues, missionDifficulty));
                        break;
                    default:
                        throw new Exception("Mission not found!");
                }

                missionList.Add(mission);
            }

            // Hands out the remaining condition budget one at a time to missions in random order,
            // skipping any mission already at MaxConditions. If every mission is full while
            // conditionsLeft is still above zero, this loop never ends.
            while (conditionsLeft > 0) {
                // Each pass works on a copy, so a mission gets at most one condition per pass
                // before the others get a turn.
                var tempList = new List<BaseMission>(missionList);

                while (tempList.Count > 0 && conditionsLeft > 0) {
                    int index = UnityEngine.Random.Range(0, tempList.Count);
                    BaseMission mission = tempList[index];
                    tempList.RemoveAt(index);

                    if (mission.advancedConditions < mission.MaxConditions) {
                        mission.AddCondition();
                        conditionsLeft--;
                    }
                }
            }

            return missionList;
        }

        public static string GetDailyMissionsStringData(List<BaseMission> missionsList, DateTime nowDate) {
            // The stamp is written as day:month:year with no padding, followed by ';' as the
            // separator before the first mission.
            string stringData = nowDate.Day + ":" + nowDate.Month + ":" + nowDate.Year + ";";

            // Every mission is also followed by ';', so the string ends with a separator.
            // Splitting it leaves an empty last entry, which the parser skips.
            foreach (var mission in missionsList)
                stringData += mission.GetFullStringData() + ";";

            return stringData;
        }

        public static List<BaseMission> ParseDailyMissionsStringData(string data, DateTime nowDate) {
            var missionList = new List<BaseMission>();

            // Null or empty data gives an empty list.
            if (!string.IsNullOrEmpty(data)) {
                var missions = data.Split(';');

                var dateParts = missions[0].Split(':');
                // The stamp is stored day first, so its parts are reversed for the DateTime
                // constructor, which takes year, month and day. A malformed stamp throws here.
                var missionDate = new DateTime(int.Parse(dateParts[2]), int.Parse(dateParts[1]), int.Parse(dateParts[0]));

                // Saved missions from any other day are dropped, and an empty list is returned.
                if (nowDate.Day != missionDate.Day ||
                    nowDate.Month != missionDate.Month ||
                    nowDate.Year != missionDate.Year)
                    return missionList;

                for (int i = 1; i < missions.Length; ++i) {
                    if (!string.IsNullOrEmpty(missions[i])) {
                        int index = 0;
                        var parts = missions[i].Split('_');

                        // The first '_' token is the mission type key; ParseFullStringData reads
                        // the remaining tokens, starting from the advanced index.
                        string missionType = parts[index++];
                        // A key that is not in the map throws KeyNotFoundException.
                        var mission = dailyMissionTypes[missionType]();

                        mission.ParseFullStringData(parts, ref index);
                        // This is set after parsing, so it overrides whatever the parsed data
                        // held.
                        mission.isDaily = true;
                        missionList.Add(mission);
                    }
                }
            }

            return missionList;
        }

        /// <summary>
        /// Factory that returns a blank mission for ParseFullStringData to fill.
        /// </summary>
        internal delegate BaseMission CreateMission();

        /// <summary>
        /// Keyed by class name; the seven entries match the seven mission classes that
        /// GenerateDailyMissions can create.
        /// </summary>
        internal static Dictionary<string, CreateMission> dailyMissionTypes = new Dictionary<string, CreateMission>() {
            { nameof(BonusCarsMission), BonusCarsMission.CreateEmptyMission },
            { nameof(DestroyCarsMission), DestroyCarsMission.CreateEmptyMission },
            { nameof(DestroyHumansMission), DestroyHumansMission.CreateEmptyMission },
            { nameof(DistanceMission), DistanceMission.CreateEmptyMission },
            { nameof(GetMoneyMission), GetMoneyMission.CreateEmptyMission },
            { nameof(SkillCarsMission), SkillCarsMission.CreateEmptyMission },
            { nameof(UseAnyBonusMission), UseAnyBonusMission.CreateEmptyMission },
        };
    }
}
