/*
 * Mission that counts skill and bonus uses in one shared counter and completes once it reaches
 * needCount. Skill uses arrive through OnSkillUsed, which BaseSkill.StopSkill calls when a skill
 * ends while the game is not over.
 */
using System;

namespace FreakTruck.Base
{
    [Serializable]
    public class SkillOrBonusMission : BaseMission
    {
        public SkillType withSkill;
        /// <summary>
        /// When false, any skill counts; fromBonusType works the same way for bonuses.
        /// </summary>
        public bool fromSkillType = true;
        public BonusType withBonus;
        public bool fromBonusType = true;
        public int needCount = 3;

        int usedCount;

        public override float Progress
        {
            get
            {
                // Uses from both sources add up, e.g. two skills and one bonus reach a goal of 3.
                return ((float)usedCount) / needCount;
            }
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            usedCount = 0;
        }

        public override void OnSkillUsed(BaseSkill baseSkill)
        {
            if (baseSkill == null || (fromSkillType && baseSkill.type != withSkill)) return;

            usedCount++;

            // Counting continues past the goal, but OnMissionComplete fires only once.
            if (isComplete) return;
            if (usedCount >= needCount)
            {
                isComplete = true;
                OnMissionComplete();
            }
        }

        public override void OnBonusUsed(BaseBonus baseBonus)
        {
            if (fromBonusType && baseBonus.type != withBonus) return;

            usedCount++;

            if (isComplete) return;
            if (usedCount >= needCount)
            {
                isComplete = true;
                OnMissionComplete();
            }
        }

        public override string GetProgressStringData()
        {
            return usedCount.ToString();
        }

        public override void ParseProgressStringData(string[] data, ref int starIndex)
        {
            // Only the counter is saved and restored.
            usedCount = int.Parse(data[starIndex++]);
        }

        public static SkillOrBonusMission CreateEmptyMission()
        {
            return new SkillOrBonusMission();
        }
    }
}
