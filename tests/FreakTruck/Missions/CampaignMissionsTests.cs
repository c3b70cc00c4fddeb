using System;
using System.Collections.Generic;
using FreakTruck;
using FreakTruck.Base;
using UnityEngine;
using Tests.FreakTruck.Engine;
using Xunit;

namespace Tests.FreakTruck.Missions
{
    public class CampaignMissionsTests : EngineTest
    {
        [Fact]
        public void GetMissionGivesTheMissionOfEachLevelFrom1To60AndNullOutside()
        {
            // The asset as the map's loader gives it: every mission field filled with its defaults.
            CampaignMissions missions = Resources.Load<CampaignMissions>("FreakTruck/CampaignMissions");

            for (int level = 1; level <= 60; level++)
            {
                BaseMission mission = missions.GetMission(level);
                Assert.NotNull(mission);
                Assert.Same(typeof(CampaignMissions).GetField("mission" + level).GetValue(missions), mission);
            }
            Assert.IsType<NearMissMission>(missions.GetMission(13));
            Assert.IsType<NakedWithoutBonusMission>(missions.GetMission(57));
            Assert.Null(missions.GetMission(0));
            Assert.Null(missions.GetMission(61));
            Assert.Null(missions.GetMission(-1));
        }

        [Fact]
        public void EachShippedLevelStartsAtZeroOfAGoalARunCanMeet()
        {
            CampaignMissions missions = Resources.Load<CampaignMissions>("FreakTruck/CampaignMissions");

            // As LevelInfoWindow and LevelManager start a level. A goal of 0 (or an empty list)
            // reads 0 / 0: NaN on the level's bar.
            for (int level = 1; level <= 60; level++)
            {
                BaseMission mission = missions.GetMission(level);
                mission.ResetProgress();
                mission.InitMission();
                Assert.True(mission.Progress == 0f && !mission.IsComplete, "level " + level + ": " + mission.Progress);
            }

            // Level 40 ends once each bonus the road's boxes bring has been used.
            BonusManager boxes = Resources.Load<BonusManager>("FreakTruck/BonusManager");
            foreach (BaseBonus bonus in new BaseBonus[] { boxes.simpleKitBonus, boxes.metalKitBonus, boxes.nitroBonus, boxes.shellBonus,
                boxes.snailBonus, boxes.warpBonus, boxes.shrinkBonus, boxes.growBonus, boxes.nukeBonus, boxes.x2MoneyBonus })
            {
                Assert.False(missions.mission40.IsComplete);
                missions.mission40.OnBonusUsed(bonus);
            }
            Assert.True(missions.mission40.IsComplete);
        }

        [Fact]
        public void SkillLevelsCountTheSkillsTheirLevelOpensWith()
        {
            CampaignMissions missions = Resources.Load<CampaignMissions>("FreakTruck/CampaignMissions");
            GameObject carObject = new GameObject("car");
            carObject.SetActive(false);
            AIVehicle car = carObject.AddComponent<AIVehicle>();
            // MapLevelPoint.InitMapLevel opens each level with a front-bumper addon giving one of these skills.
            var opens = new Dictionary<BaseMission, Func<SkillType, bool>>
            {
                { missions.mission23, skill => skill == SkillType.Shot },
                { missions.mission34, skill => skill != SkillType.Slowdown },
                { missions.mission35, skill => skill == SkillType.Bomb },
                { missions.mission50, skill => skill == SkillType.Killer },
            };

            foreach (BaseSkill skill in PlayerSkills.LoadPlayerSkills().skillsDict.Values)
            {
                foreach (var level in opens)
                {
                    if (!level.Value(skill.type)) continue;
                    level.Key.ResetProgress();
                    // The Killer's rockets only go for heavy cars (KillerAddon), so level 50 counts those.
                    car.isHeavy = skill.type == SkillType.Killer;
                    level.Key.OnDestroyCar(car, null, null, skill);
                    Assert.True(level.Key.Progress > 0f, level.Key.GetType().Name + " with " + skill.type);
                }
            }
        }
    }
}
