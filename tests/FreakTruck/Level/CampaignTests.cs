/*
 * Plays campaign levels from the map's point of view. The first test hands LevelManager a mission
 * as if it were chosen on the map, plays it to completion and checks the stars recorded. It then
 * checks what those stars unlock and the crates they bring, and returns to the menu. The second
 * test boots the main menu with levels 1 to 39 done, walks the map UI into level 40, and completes
 * its all-bonuses mission by picking up and tapping bonuses.
 */
using System.Collections.Generic;
using System.Linq;
using FreakTruck;
using FreakTruck.Base;
using FreakTruck.MainScene;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Level
{
    public class CampaignTests : LevelTest
    {
        [Fact]
        public void ACompletedCampaignLevelGetsItsStarsUnlocksByTotalStarsAndACrateForEachNewStar()
        {
            // The map's choice of level 1, as MainSceneManager.GotoGame leaves it: a mission, its town.
            LevelManager.campaignMission = new DistanceMission
            {
                needDistance = 30, bonusKitType = BonusKitType.Metal, isBonusKitOpen = true,
                secondStar = new BaseMission.MissionStar { starOption = BaseMission.StarOption.FromTime, starValue = 1000 },
                thirdStar = new BaseMission.MissionStar { starOption = BaseMission.StarOption.FromDistance, starValue = 10 },
            };
            // levelNum and levelIds must agree: level 1 is loaded from the first id in the list,
            // which is why locationId is checked as TownLevel1.
            LevelManager.levelNum = 1;
            LevelManager.levelIds = new List<string> { "TownLevel1" };
            // Car2 opens from 2 campaign stars.
            Prefab.playerCars[1].starsForOpen = 2;
            // Car1's skin3 and addons ex5 and ex6 open from 2, 2 and 3 campaign stars (availability 32: FromStars).
            Player.AddAsset<CarItemsInfo>("FreakTruck/PlayerCars/Car1/itemsInfo",
                "{\"skins\":[{\"name\":\"skin3\",\"availability\":32,\"starsToOpen\":2}],\"addons\":[{\"name\":\"ex5\",\"availability\":32,\"starsToOpen\":2},{\"name\":\"ex6\",\"availability\":32,\"starsToOpen\":3}]}");
            Assert.True(StartRun());
            LevelManager run = Level;
            Assert.False(run.freeMode);
            Assert.Equal("TownLevel1", run.locationLoader.locationId);
            // The campaign pause panel is shown only for a campaign run, as opposed to a free
            // ride.
            Assert.True(run.pauseCampaignPanel.gameObject.activeSelf);

            Assert.True(Player.RunUntil(() => LevelManager.campaignMission.IsComplete, 600));
            Assert.Equal(BaseCombo.greenColor, run.campaignBar.color);
            Assert.True(run.isLevelComplete);
            Assert.True(Player.RunUntil(() => run.levelCompletePanel.gameObject.activeSelf, 300));
            // The run count is updated after the complete panel appears, so it is awaited
            // separately.
            Assert.True(Player.RunUntil(() => GameStatistic.GameRunCount == 1, 300));

            // Two stars are recorded for level 1, and completing it makes level 2 the current one
            // on the map.
            Assert.Equal(MapLevelStatus.Stars2, GameManager.GetCompanyLevelStatus(1));
            Assert.Equal(MapLevelStatus.Current, GameManager.GetCompanyLevelStatus(2));
            Assert.Equal(1, GameStatistic.CampaignMissions);
            Dictionary<string, string> cars;
            GameManager.GetAvailableCars(out cars);
            Assert.Contains("Car2", cars.Keys);
            // Car2 needs two total campaign stars, which this level's two stars reach; it is also
            // queued in openedCars for the map's unlock window.
            Assert.Contains("Car2", CompanyMap.openedCars);
            HashSet<string> addons;
            GameManager.GetAvailableAddonsIDs("Car1", out addons);
            Assert.Contains("ex5", addons);
            // With two total stars, ex5 (needing 2) is available but ex6 (needing 3) is not. skin3
            // is listed among the skins, not the addons.
            Assert.DoesNotContain("ex6", addons);
            Assert.DoesNotContain("skin3", addons);
            HashSet<string> skins;
            GameManager.GetAvailableSkins("Car1", out skins);
            Assert.Contains("skin3", skins);
            // One crate for each of the two stars the level earned.
            Assert.Equal(2, run.foundBonusKits.Count);
            // The crate kind comes from the mission's bonusKitType.
            Assert.All(run.foundBonusKits, kit => Assert.Equal(BonusKitType.Metal, kit.KitType));

            run.levelCompleteOkButton.button.Press();
            Assert.True(Player.RunUntil(() =>
            {
                // The crate window may appear one or more times while the menu scene loads; each
                // time it is closed so the scene change can finish.
                if (GameManager.Current.kitBoxCanvas.gameObject.activeSelf) GameManager.Current.closeKitButton.button.Press();
                return SceneManager.GetActiveScene().name == "Main";
            }, 600));
            Assert.True(Player.RunUntil(() => MainSceneManager.Current.companyMap.gameObject.activeSelf, 100));
            Assert.Equal(2, GameManager.GetPlayerCrates()[BonusKitType.Metal].Count);
            // Because isBonusKitOpen is set on the mission, the crates it awards are stored
            // already opened.
            Assert.All(GameManager.GetPlayerCrates()[BonusKitType.Metal], kit => Assert.True(kit.IsOpened));
        }

        [Fact]
        public void Level40FromTheMapCompletesWhenEachBonusIsPickedUpAndUsedByATapOnIt()
        {
            // Marks levels 1 to 39 as done with one star and makes 40 the current level, so its
            // map point can be selected.
            for (int level = 1; level < 40; level++) GameManager.SetCompanyLevelStatus(level, MapLevelStatus.Stars1);
            GameManager.SetCompanyLevelStatus(40, MapLevelStatus.Current);
            Assert.True(Boot("Main"));
            CompanyMap map = MainSceneManager.Current.companyMap;
            OpenModeWindow();
            MainSceneManager.Current.companyButton.button.Press();
            Player.Run(5);
            // levelPoints is zero-based, so index 39 is level 40.
            map.levelPoints[39].selfButton.Press();
            Player.Run(30);
            map.imageLevelWindow.goButton.button.Press();
            Assert.True(Player.RunUntil(() => Level != null && Level.player != null, 500));
            Level.player.gameObject.AddComponent<global::FreakTruck.Host.Program.Road>();
            Assert.True(RunUntilStarted());
            AllBonusesMission mission = Assert.IsType<AllBonusesMission>(LevelManager.campaignMission);

            // Each bonus the road brings is picked up and used by a tap on it, until every kind was used.
            var used = new HashSet<BonusType>();
            // At most 60 boxes are tried. The loop stops as soon as the mission completes, which
            // bounds the test even if some kind never appears.
            for (int box = 0; box < 60 && !mission.IsComplete; box++)
            {
                Hit(NextBonusBox().boxCollider);
                // A hit box may leave nothing carried; that box is skipped.
                if (Level.player.currentBonus == null) continue;
                BonusType type = Level.player.currentBonus.type;
                Tap(CarriedBonus());
                Assert.Null(Level.player.currentBonus);
                Assert.True(Player.RunUntil(() => BaseBonus.usedBonus == null, 400));
                if (mission.needBonuses.Contains(type)) used.Add(type);
                // The mission must complete exactly when every kind in needBonuses has been used
                // at least once. Bonuses of other kinds must not move it forward.
                Assert.Equal(used.Count == mission.needBonuses.Length, mission.IsComplete);
            }
            Assert.True(mission.IsComplete);
            Assert.True(Player.RunUntil(() => Level.isLevelComplete, 5));
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }
    }
}
