/*
 * Daily mission that counts first collisions with cars or humans made while a matching skill is
 * active, optionally only with objects carrying a chosen tag. The collision callbacks increment
 * the counter and fire OnMissionComplete once it reaches needObjects. The string methods save and
 * restore the settings and the counter, while GenerateDailyMission and AddCondition pick the skill
 * and can tighten the goal with a one-ride condition.
 */
using System;
using System.Collections.Generic;

namespace FreakTruck.Base
{
    [Serializable]
    public class CollisionWithSkillMission : BaseMission
    {
        public const int maxConditions = 1;
        /// <summary>
        /// None means any object counts; otherwise a collision counts if the object shares at least
        /// one tag bit with this mask.
        /// </summary>
        [BitMask(typeof(GameTag))] public GameTag objectType;
        public int needObjects = 50;
        public SkillType withSkill;
        /// <summary>
        /// When false, any active skill counts, not only withSkill.
        /// </summary>
        public bool fromSkillType = true;

        /// <summary>
        /// Pool of tags an object-type condition picks from.
        /// </summary>
        internal GameTag randomTypes;

        int collisions;

        public override string MissionText
        {
            get
            {
                // The base text is formatted with needObjects, then a tag label in parentheses and
                // the skill name are appended.
                string res = string.Format(Alnolix.Utils.Variables.GetTextVar("main", "daily10"), needObjects);
                if (objectType != GameTag.None)
                {
                    res += GameManager.Current.GetTagNameForMission(objectType, GameTag.Human | GameTag.Man | GameTag.Woman | GameTag.Vehicle | GameTag.LightCar | GameTag.HeavyCar | GameTag.Obstacle, "({0})");
                }
                res += " " + string.Format(Alnolix.Utils.Variables.GetTextVar("main", "daily5"), GameManager.Current.GetSkillName(withSkill));
                return res;
            }
        }

        public override float Progress
        {
            get
            {
                // Not capped, so it passes 1 once collisions exceed needObjects.
                return ((float)collisions) / needObjects;
            }
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            collisions = 0;
        }

        private bool CheckSkill(BaseSkill skill)
        {
            // The skill must be non-null and currently active, so collisions before TryUseSkill or
            // after StopSkill are ignored.
            if (skill == null || !skill.IsActive || (fromSkillType && skill.type != withSkill)) return false;
            return true;
        }

        public override void OnPlayerCollisionCar(AIVehicle car, bool first)
        {
            if (!CheckSkill(LevelManager.Current.currentSkill)) return;
            // && binds tighter than ||, so this skips repeat contacts, and it also skips first
            // contacts whose tags miss objectType when a type is set.
            if (!first || objectType != GameTag.None && (objectType & car.GameTags) == 0) return;
            collisions++;

            // Counting continues after completion, but OnMissionComplete fires only once.
            if (isComplete) return;
            if (collisions >= needObjects)
            {
                isComplete = true;
                OnMissionComplete();
            }
        }

        public override void OnPlayerCollisionHuman(AIHuman human, bool first)
        {
            if (!CheckSkill(LevelManager.Current.currentSkill)) return;
            if (!first || objectType != GameTag.None && (objectType & human.GameTags) == 0) return;
            collisions++;

            if (isComplete) return;
            if (collisions >= needObjects)
            {
                isComplete = true;
                OnMissionComplete();
            }
        }

        public override string GetFullStringData()
        {
            // Fields are joined by "_" after the type prefix and base data; ParseFullStringData
            // must read them back in this same order.
            return "CollisionWithSkillMission_" + base.GetFullStringData() + needObjects + "_" + ((int)objectType).ToString() + "_" + ((int)withSkill).ToString() + "_" + collisions;
        }

        public override void ParseFullStringData(string[] data, ref int starIndex)
        {
            base.ParseFullStringData(data, ref starIndex);
            needObjects = int.Parse(data[starIndex++]);
            objectType = (GameTag)int.Parse(data[starIndex++]);
            withSkill = (SkillType)int.Parse(data[starIndex++]);
            collisions = int.Parse(data[starIndex++]);

            // A restored counter that already reached the goal marks the mission both complete and
            // already completed, so it does not complete again.
            if (collisions >= needObjects)
            {
                isComplete = true;
                wasComplete = true;
            }
        }

        public override string GetProgressStringData()
        {
            return collisions.ToString();
        }

        public override void ParseProgressStringData(string[] data, ref int starIndex)
        {
            collisions = int.Parse(data[starIndex++]);
        }

        public override int MaxConditions
        {
            get
            {
                return maxConditions;
            }
        }

        /// <summary>
        /// One-ride is the only option, offered only if it is not set yet. It scales needObjects by
        /// DailyMissions.oneRideFactor with truncation, e.g. with a factor of 0.5, 50 becomes 25.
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

        public static CollisionWithSkillMission GenerateDailyMission(int difficulty, ref int conditionsLeft, GameTag randomTypes, int objects)
        {
            CollisionWithSkillMission mission = new CollisionWithSkillMission();
            mission.difficulty = difficulty;
            // Integer Random.Range excludes its upper bound, so count runs from 0 to one less than
            // the smaller of conditionsLeft and maxConditions. The conditions used are taken from
            // the caller's budget.
            int count = mission.advancedConditions = UnityEngine.Random.Range(0, conditionsLeft < maxConditions ? conditionsLeft : maxConditions);
            conditionsLeft -= count;
            mission.isDaily = true;

            // The required skill is drawn uniformly from these six types.
            List<SkillType> types = new List<SkillType>() { SkillType.Bomb, SkillType.Dash, SkillType.Expander, SkillType.Killer, SkillType.Laser, SkillType.Shot };
            mission.withSkill = types[UnityEngine.Random.Range(0, types.Count)];
            mission.needObjects = objects;

            // Each drawn condition is removed from this list, so it cannot apply twice.
            List<int> possibleConditions = new List<int>() { 0 };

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
                        // Keeps every enum value whose bits all lie inside randomTypes, and a tag
                        // is then picked at random from them.
                        if ((randomTypes & val) == val) tags.Add(val);
                    }
                    mission.objectType = tags[UnityEngine.Random.Range(0, tags.Count)];
                }
            }

            mission.randomTypes = randomTypes;

            return mission;
        }

        public static CollisionWithSkillMission CreateEmptyMission()
        {
            return new CollisionWithSkillMission();
        }
    }
}
