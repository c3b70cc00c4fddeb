using System;
using System.Reflection;
using FreakTruck;
using FreakTruck.Base;
using Tests.FreakTruck.Engine;
using UnityEngine;
using Xunit;

namespace Tests.FreakTruck.Missions
{
    /// <summary>
    /// Base of the campaign mission tests: a level in campaign mode (LevelManager.Current, not free
    /// mode, with a player) on inactive objects, so no scene code runs, and the game's static slots
    /// the hooks' callers read (campaignMission, the running bonus and skill) cleared per test.
    /// </summary>
    public abstract class MissionTest : EngineTest, IDisposable
    {
        static readonly FieldInfo currentLevel = typeof(LevelManager).GetField("current", BindingFlags.NonPublic | BindingFlags.Static);

        protected readonly LevelManager level;
        protected int completions;

        protected MissionTest()
        {
            ClearStatics();
            level = Inactive<LevelManager>();
            level.freeMode = false;
            level.player = Inactive<PlayerVehicle>();
            currentLevel.SetValue(null, level);
        }

        static void ClearStatics()
        {
            currentLevel.SetValue(null, null);
            LevelManager.campaignMission = null;
            BaseBonus.usedBonus = null;
            NitroBonus.current = null;
            ShellBonus.current = null;
            BaseSkill.usedSkill = null;
            BaseSkill.globalChargeBonus = 0f;
            BaseSkill.globalChargeMult = 1f;
        }

        /// <summary>A component on an inactive object: its fields are usable, none of its messages run.</summary>
        protected static T Inactive<T>() where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            return go.AddComponent<T>();
        }

        /// <summary>The mission as the level takes it: reset by LevelInfoWindow, then campaignMission with onComplete counted afresh.</summary>
        protected T Play<T>(T mission) where T : BaseMission
        {
            mission.ResetProgress();
            completions = 0;
            mission.onComplete = () => completions++;
            LevelManager.campaignMission = mission;
            return mission;
        }

        protected void AssertOpen(BaseMission mission)
        {
            Assert.False(mission.IsComplete);
            Assert.Equal(0, completions);
        }

        protected void AssertCompleteOnce(BaseMission mission)
        {
            Assert.True(mission.IsComplete);
            Assert.Equal(1, completions);
            Assert.True(mission.Progress >= 1f);
        }

        /// <summary>The mission is still open; the next report completes it once, and a report after that fires nothing.</summary>
        protected void AssertCompletesOnNext(BaseMission mission, Action report)
        {
            AssertOpen(mission);
            report();
            report();
            AssertCompleteOnce(mission);
        }

        /// <summary>
        /// One report short of the goal leaves the mission open; the next completes it once, and a
        /// report after that fires nothing (AssertCompletesOnNext). ResetProgress (the next level)
        /// starts it over.
        /// </summary>
        protected void AssertCompletesOnceAfter(BaseMission mission, int reports, Action<int> report)
        {
            int i = 0;
            for (; i < reports - 1; i++) report(i);
            AssertCompletesOnNext(mission, () => report(i++));
            mission.ResetProgress();
            Assert.False(mission.IsComplete);
            Assert.Equal(0f, mission.Progress);
        }

        void IDisposable.Dispose()
        {
            ClearStatics();
            Dispose();
        }
    }
}
