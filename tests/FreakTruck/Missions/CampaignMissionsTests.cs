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
    }
}
