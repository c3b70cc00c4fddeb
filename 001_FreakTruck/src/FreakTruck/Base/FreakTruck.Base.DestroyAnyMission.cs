/*
 * Daily mission that counts destroyed cars, humans, small objects and street lights, optionally
 * limited to a tag, and completes once the count reaches needObjects. Each destruction callback
 * applies the same tag filter and completion check. The string methods persist the goal, tag and
 * counter, while GenerateDailyMission and AddCondition add conditions: a one-ride goal and a
 * random tag from randomTypes.
 */
using System;
using System.Collections.Generic;

namespace FreakTruck.Base
{
    [Serializable]
    public class DestroyAnyMission : BaseMission
    {
        public const int maxConditions = 2;
        /// <summary>
        /// None means every destroyed object counts; otherwise the object must share at least one
        /// bit with this mask.
        /// </summary>
        public GameTag objectType;
        public int needObjects = 50;
        /// <summary>
        /// Tags the tag condition may pick from; GenerateDailyMission saves it so AddCondition can
        /// use it later.
        /// </summary>
        internal GameTag randomTypes;

        int objectsDestroyed;

        public override string MissionText
        {
            get
            {
                // The text is the goal count, with the tag label in parentheses appended only when
                // a tag is set.
                string res = string.Format(Alnolix.Utils.Variables.GetTextVar("main", "daily10"), needObjects);
                if (objectType != GameTag.None)
                {
                    res += GameManager.Current.GetTagNameForMission(objectType, GameTag.Human | GameTag.Man | GameTag.Woman | GameTag.Vehicle | GameTag.LightCar | GameTag.HeavyCar | GameTag.Obstacle, "({0})");
                }
                return res;
            }
        }

        public override float Progress
        {
            get
            {
                // Can exceed 1 because counting continues after completion.
                return ((float)objectsDestroyed) / needObjects;
            }
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            objectsDestroyed = 0;
        }

        public override void OnDestroyCar(AIVehicle car, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
        {
            // All four callbacks use this same filter, and the source, bonus and skill that caused
            // the destruction don't matter.
            if (objectType != GameTag.None && (objectType & car.GameTags) == 0) return;
            objectsDestroyed++;

            // Counting goes on after completion, but OnMissionComplete fires only once.
            if (isComplete) return;
            if (objectsDestroyed >= needObjects)
            {
                isComplete = true;
                OnMissionComplete();
            }
        }

        public override void OnDestroyHuman(AIHuman human, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
        {
            if (objectType != GameTag.None && (objectType & human.GameTags) == 0) return;
            objectsDestroyed++;

            if (isComplete) return;
            if (objectsDestroyed >= needObjects)
            {
                isComplete = true;
                OnMissionComplete();
            }
        }

        public override void OnDestroySmallObject(SmallObject obj, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
        {
            if (objectType != GameTag.None && (objectType & obj.GameTags) == 0) return;
            objectsDestroyed++;

            if (isComplete) return;
            if (objectsDestroyed >= needObjects)
            {
                isComplete = true;
                OnMissionComplete();
            }
        }

        public override void OnDestroyStreetLight(StreetLight light, IPhysical from, BaseBonus usedBonus, BaseSkill usedSkill)
        {
            if (objectType != GameTag.None && (objectType & light.GameTags) == 0) return;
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
            // Order is prefix, base data, needObjects, objectType as an int, then the counter;
            // ParseFullStringData reads them in the same order and advances starIndex past each
            // field.
            return "DestroyAnyMission_" + base.GetFullStringData() + needObjects + "_" + ((int)objectType).ToString() + "_" + objectsDestroyed;
        }

        public override void ParseFullStringData(string[] data, ref int starIndex)
        {
            base.ParseFullStringData(data, ref starIndex);
            needObjects = int.Parse(data[starIndex++]);
            objectType = (GameTag)int.Parse(data[starIndex++]);
            objectsDestroyed = int.Parse(data[starIndex++]);

            // A loaded counter at or above the goal restores both completion flags.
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
            // Only the counter is read, so the goal and tag must already be set.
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
        /// Offers only conditions not yet applied: one-ride if it is not set, and a tag if none is
        /// chosen. For example, a one-ride mission with no tag can only get the tag condition.
        /// </summary>
        public override void AddCondition()
        {
            List<int> possibleConditions = new List<int>();
            if (!forOneRide) possibleConditions.Add(0);
            if (objectType == GameTag.None) possibleConditions.Add(1);
            
            int randInd = UnityEngine.Random.Range(0, possibleConditions.Count);
            int cond = possibleConditions[randInd];
            possibleConditions.RemoveAt(randInd);

            if (cond == 0)
            {
                forOneRide = true;
                // Truncating cast, e.g. with a factor of 0.6, 50 becomes 30.
                needObjects = (int)(needObjects * DailyMissions.oneRideFactor);
            }
            else if (cond == 1)
            {
                var values = Enum.GetValues(typeof(GameTag));
                List<GameTag> tags = new List<GameTag>();
                foreach (GameTag val in values)
                {
                    if ((randomTypes & val) == val) tags.Add(val);
                }
                objectType = tags[UnityEngine.Random.Range(0, tags.Count)];
            }
        }

        public static DestroyAnyMission GenerateDailyMission(int difficulty, ref int conditionsLeft, bool heavyCars, GameTag randomTypes, int objects)
        {
            DestroyAnyMission mission = new DestroyAnyMission();
            mission.difficulty = difficulty;
            // Integer Random.Range excludes its upper bound, so with maxConditions 2 and enough
            // budget, count is 0 or 1.
            int count = mission.advancedConditions = UnityEngine.Random.Range(0, conditionsLeft < maxConditions ? conditionsLeft : maxConditions);
            conditionsLeft -= count;
            mission.isDaily = true;
            mission.needObjects = objects;

            // Drawing removes a condition from this list, so the same condition never applies
            // twice.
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
                else if (cond == 1)
                {
                    var values = Enum.GetValues(typeof(GameTag));
                    List<GameTag> tags = new List<GameTag>();
                    foreach (GameTag val in values)
                    {
                        // With randomTypes = LightCar | HeavyCar, both LightCar and HeavyCar
                        // qualify, as does any other value whose bits fit inside the mask.
                        if ((randomTypes & val) == val) tags.Add(val);
                    }
                    mission.objectType = tags[UnityEngine.Random.Range(0, tags.Count)];
                }
            }

            mission.randomTypes = randomTypes;

            return mission;
        }

        public static DestroyAnyMission CreateEmptyMission()
        {
            return new DestroyAnyMission();
        }
    }
}
