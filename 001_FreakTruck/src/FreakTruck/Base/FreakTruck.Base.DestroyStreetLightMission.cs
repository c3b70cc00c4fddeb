/*
 * Daily mission that counts every destroyed street light, whatever destroyed it, and completes
 * when the count reaches needObjects. The string methods save and reload the goal and the counter.
 * GenerateDailyMission or AddCondition can tighten the goal with a one-ride condition.
 */
using System;
using System.Collections.Generic;

namespace FreakTruck.Base
{
    [Serializable]
    public class DestroyStreetLightMission : BaseMission
    {
        public const int maxConditions = 1;
        public int needObjects = 50;
        /// <summary>
        /// Stored by GenerateDailyMission; no tag filter in this class reads it.
        /// </summary>
        internal GameTag randomTypes;

        int objectsDestroyed;

        public override string MissionText
        {
            get
            {
                // The localized text is formatted with the goal count only.
                return string.Format(Alnolix.Utils.Variables.GetTextVar("main", "daily11"), needObjects);
            }
        }

        public override float Progress
        {
            get
            {
                // Unclamped, so it goes above 1 once more lights are destroyed than needed.
                return ((float)objectsDestroyed) / needObjects;
            }
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            objectsDestroyed = 0;
        }

        public override void OnDestroyStreetLight(StreetLight light, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
        {
            // There is no tag check, so every light counts; counting continues after completion
            // while OnMissionComplete fires only once.
            objectsDestroyed++;

            if (isComplete) return;
            if (objectsDestroyed >= needObjects)
            {
                isComplete = true;
                OnMissionComplete();
            }
        }

        public override string GetFullStringData()
        {
            // The order is prefix, base data, needObjects, then the counter, and
            // ParseFullStringData reads them back in this order.
            return "DestroyStreetLightMission_" + base.GetFullStringData() + needObjects + "_" + objectsDestroyed;
        }

        public override void ParseFullStringData(string[] data, ref int starIndex)
        {
            base.ParseFullStringData(data, ref starIndex);
            needObjects = int.Parse(data[starIndex++]);
            objectsDestroyed = int.Parse(data[starIndex++]);

            // A loaded count that already meets the goal sets both completion flags, so the
            // mission doesn't complete again.
            if (objectsDestroyed >= needObjects)
            {
                isComplete = true;
                wasComplete = true;
            }
        }

        public override string GetProgressStringData()
        {
            return objectsDestroyed.ToString();
        }

        public override void ParseProgressStringData(string[] data, ref int starIndex)
        {
            objectsDestroyed = int.Parse(data[starIndex++]);
        }

        public override int MaxConditions
        {
            get
            {
                return maxConditions;
            }
        }

        /// <summary>
        /// One-ride is the only option here; applying it scales needObjects by
        /// DailyMissions.oneRideFactor with truncation.
        /// </summary>
        public override void AddCondition()
        {
            List<int> possibleConditions = new List<int>();
            if (!forOneRide) possibleConditions.Add(0);

            int randInd = UnityEngine.Random.Range(0, possibleConditions.Count);
            int cond = possibleConditions[randInd];
            possibleConditions.RemoveAt(randInd);

            if (cond == 0)
            {
                forOneRide = true;
                needObjects = (int)(needObjects * DailyMissions.oneRideFactor);
            }
        }

        public static DestroyStreetLightMission GenerateDailyMission(int difficulty, ref int conditionsLeft, bool heavyCars, GameTag randomTypes, int objects)
        {
            DestroyStreetLightMission mission = new DestroyStreetLightMission();
            mission.difficulty = difficulty;
            // Integer Random.Range excludes its upper bound, so count runs from 0 to one less than
            // the smaller of conditionsLeft and maxConditions.
            int count = mission.advancedConditions = UnityEngine.Random.Range(0, conditionsLeft < maxConditions ? conditionsLeft : maxConditions);
            conditionsLeft -= count;
            mission.isDaily = true;
            mission.needObjects = objects;

            List<int> possibleConditions = new List<int>() { 0, 1 };

            while (count > 0)
            {
                count--;

                int randInd = UnityEngine.Random.Range(0, possibleConditions.Count);
                int cond = possibleConditions[randInd];
                possibleConditions.RemoveAt(randInd);

                if (cond == 0)
                {
                    mission.forOneRide = true;
                    mission.needObjects = (int)(mission.needObjects * DailyMissions.oneRideFactor);
                }
            }

            mission.randomTypes = randomTypes;

            return mission;
        }

        public static DestroyStreetLightMission CreateEmptyMission()
        {
            return new DestroyStreetLightMission();
        }
    }
}
