using FreakTruck;
using FreakTruck.Base;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests.FreakTruck.Missions
{
    /// <summary>
    /// Missions that LevelManager drives by its per-frame OnDistanceTraveled (whole metres, or 0 on
    /// a frame under one metre), with the events that hold back, reset or complete them.
    /// </summary>
    public class DistanceMissionTests : MissionTest
    {
        static void Drive(float metres)
        {
            LevelManager.campaignMission.OnDistanceTraveled(metres);
        }

        /// <summary>A bonus runs from TryUseBonus, which sets usedBonus, to its own StopBonus.</summary>
        SnailBonus StartBonus()
        {
            level.bonusIndicator = new GameObject("bonusIndicator");
            level.bonusWarning = Inactive<Image>();
            var bonus = new SnailBonus();
            BaseBonus.usedBonus = SnailBonus.current = bonus;
            return bonus;
        }

        [Fact]
        public void SpeedUpCompletesWhenTheLevelsSpeedMultiplierReachesTheGoal()
        {
            var mission = Play(new SpeedUpMission());
            level.speedMultiplier = 1f;
            Drive(0);
            Assert.Equal(0.1f, mission.Progress, 3);
            level.speedMultiplier = 9.9f;
            Drive(3);
            AssertOpen(mission);

            level.speedMultiplier = 10f;
            Drive(0);
            level.speedMultiplier = 5f;
            Drive(4);
            AssertCompleteOnce(mission);
        }

        [Fact]
        public void SidewalkCountsOnlyTheOuterLanes()
        {
            var mission = Play(new SidewalkMission());
            level.player.lane = 0;
            Drive(300);
            level.player.lane = 2;
            Drive(300);
            level.player.lane = 1;
            Drive(300);
            level.player.lane = -2;
            Drive(199);
            AssertCompletesOnNext(mission, () => Drive(1));
        }

        [Fact]
        public void ResurrectionDistanceCountsOnlyAfterTheFirstRepair()
        {
            var mission = Play(new ResurrectionDistanceMission());
            Drive(2000);
            Assert.Equal(0f, mission.Progress);

            // LevelManager.RepairAfterGameOver: (repairCount + 1, price, false); a later repair doesn't restart it.
            mission.OnResurrection(1, 5, false);
            Drive(600);
            mission.OnResurrection(2, 10, false);
            Drive(399);
            AssertCompletesOnNext(mission, () => Drive(1));

            mission.ResetProgress();
            Drive(1000);
            Assert.False(mission.IsComplete);
        }

        [Fact]
        public void NoHumanDistanceStartsOverOnAPedestrianHitOnly()
        {
            var mission = Play(new NoHumanDistanceMission());
            Drive(900);
            mission.OnPlayerCollisionHuman(Inactive<AIHuman>(), true);
            mission.OnPlayerCollisionCar(Inactive<AIVehicle>(), true);
            mission.OnPlayerCollisionSmallObject(Inactive<SmallObject>(), true);
            Drive(999);
            AssertCompletesOnNext(mission, () => Drive(1));
        }

        [Fact]
        public void NoCollisionDistanceStartsOverOnAnyCollision()
        {
            var mission = Play(new NoCollisionDistanceMission());
            AIVehicle car = Inactive<AIVehicle>();
            AIHuman human = Inactive<AIHuman>();
            StreetLight light = Inactive<StreetLight>();
            SmallObject obj = Inactive<SmallObject>();
            System.Action[] collisions =
            {
                () => mission.OnPlayerCollisionCar(car, true),
                () => mission.OnPlayerCollisionHuman(human, false),
                () => mission.OnPlayerCollisionStreetLight(light, true),
                () => mission.OnPlayerCollisionSmallObject(obj, false),
            };
            foreach (System.Action collide in collisions)
            {
                Drive(999);
                collide();
            }
            Drive(999);
            AssertCompletesOnNext(mission, () => Drive(1));
        }

        [Fact]
        public void NakedWithoutBonusHoldsWhileABonusRunsAndStartsOverWhenItEndsOrACrashCutsIt()
        {
            var mission = Play(new NakedWithoutBonusMission());
            Drive(1500);
            SnailBonus bonus = StartBonus();
            Drive(1000);
            Assert.Equal(0.75f, mission.Progress);

            bonus.StopBonus();
            Drive(1500);
            // A bonus cut short by the crash (GameOver reports the death, then stops the bonus
            // unreported) starts it over too, once the ride goes on after a repair.
            bonus = StartBonus();
            mission.OnPlayerDie();
            level.isGameOver = true;
            bonus.StopBonus();
            level.isGameOver = false;
            Drive(1999);
            AssertCompletesOnNext(mission, () => Drive(1));
        }

        [Fact]
        public void GameoverAfterBonusCompletesOnDeathDuringABonusOrWithinMaxTimeAfterIt()
        {
            // No bonus in the ride: dying does nothing.
            var mission = Play(new GameoverAfterBonusMission());
            mission.OnPlayerDie();
            AssertOpen(mission);

            // LevelManager.GameOver reports the death before it stops the running bonus.
            SnailBonus bonus = StartBonus();
            mission.OnPlayerDie();
            level.isGameOver = true;
            bonus.StopBonus();
            mission.OnPlayerDie();
            AssertCompleteOnce(mission);

            // A bonus that ended 2 s before the death counts, one that ended 4 s before doesn't.
            level.isGameOver = false;
            Player.FrameTime = 1f;
            foreach (int seconds in new[] { 2, 4 })
            {
                Play(mission);
                StartBonus().StopBonus();
                Player.Run(seconds);
                mission.OnPlayerDie();
                Assert.Equal(seconds <= mission.maxTime, mission.IsComplete);
                Assert.Equal(mission.IsComplete ? 1 : 0, completions);
            }
        }
    }
}
