/*
 * Rule tests check the level's arithmetic directly rather than playing a whole run. They cover
 * stars and payout, repair prices, combos and XP, bonus duration and skill charge, level options
 * loading and the location loader. Private members are reached through reflection, and fields of
 * LevelManager, skills and addons are set to known values, so each assertion can be worked out
 * from fixed numbers. Assets are registered under FreakTruck paths with Player.AddAsset before the
 * level or loader reads them. The options test swaps Player.StreamingAssetsPath and restores it in
 * a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FreakTruck;
using FreakTruck.Base;
using FreakTruck.MainScene;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Level
{
    public class RuleTests : LevelTest
    {
        /// <summary>
        /// Invokes the private CheckLevelStars with a star built from option and value, and returns
        /// whether the current run meets it.
        /// </summary>
        static bool Star(LevelManager level, BaseMission.StarOption option, float value)
        {
            MethodInfo check = typeof(LevelManager).GetMethod("CheckLevelStars", BindingFlags.Instance | BindingFlags.NonPublic);
            return (bool)check.Invoke(level, new object[] { new BaseMission.MissionStar { starOption = option, starValue = value } });
        }

        [Fact]
        public void PayoutAndStars_MoneyIsScoresPlusTheAddonsExcessPerMetreAndEachStarHasItsRule()
        {
            Assert.True(StartRun());
            LevelManager level = Level;
            Assert.Equal(0f, level.fromScoreToMoney);
            BaseAddon above = Player.AddAsset<BaseAddon>("FreakTruck/PlayerCars/Car1/addons/ex7");
            above.fromScoreToMoney = 1.5f;
            BaseAddon below = Player.AddAsset<BaseAddon>("FreakTruck/PlayerCars/Car1/addons/ex8");
            below.fromScoreToMoney = 0.5f;
            level.player.SetAddon(BaseAddon.AddonPositions.LeftDoor, above);
            level.player.SetAddon(BaseAddon.AddonPositions.RightDoor, below);
            // The addon at 1.5 and the one at 0.5 together leave the level 0.5, the first addon's
            // excess over 1; the addon below 1 adds nothing here.
            Assert.Equal(0.5f, level.fromScoreToMoney);

            level.playerScores = 100;
            level.playerPoints = 300;
            // Money is 100 + 0.5 × 300 = 250, so a money star of 250 is met and 251 is not.
            Assert.True(Star(level, BaseMission.StarOption.FromMoney, 250));
            Assert.False(Star(level, BaseMission.StarOption.FromMoney, 251));
            level.startGameTime = Time.time - 30;
            // With 30 seconds elapsed a time star of 31 is met and 30 is not: the elapsed time
            // must be below the value.
            Assert.True(Star(level, BaseMission.StarOption.FromTime, 31));
            Assert.False(Star(level, BaseMission.StarOption.FromTime, 30));
            level.playerPos = new Vector3(0, 0, 500);
            // With z at 500 the distance star of 501 holds and 500 does not, the same strict
            // boundary as time.
            Assert.True(Star(level, BaseMission.StarOption.FromDistance, 501));
            Assert.False(Star(level, BaseMission.StarOption.FromDistance, 500));

            // A campaign level's reward: one crate of the mission's kind for each star it newly earned.
            BaseMission mission = new DistanceMission { bonusKitType = BonusKitType.Gold };
            List<BaseBonusKit> rewards = MapLevelPoint.GetLevelReward(MapLevelStatus.Current, MapLevelStatus.Stars3, mission);
            Assert.Equal(3, rewards.Count);
            Assert.All(rewards, kit => Assert.Equal(BonusKitType.Gold, kit.KitType));
            // Stars1 to Stars2 is one new star and one crate; an unchanged or lower status earns
            // none.
            Assert.Single(MapLevelPoint.GetLevelReward(MapLevelStatus.Stars1, MapLevelStatus.Stars2, mission));
            Assert.Empty(MapLevelPoint.GetLevelReward(MapLevelStatus.Stars2, MapLevelStatus.Stars2, mission));
            Assert.Empty(MapLevelPoint.GetLevelReward(MapLevelStatus.Stars3, MapLevelStatus.Stars1, mission));

            // The stars that unlock cars and addons: each level's stars, up to the first level without any.
            GameManager.SetCompanyLevelStatus(1, MapLevelStatus.Stars3);
            GameManager.SetCompanyLevelStatus(2, MapLevelStatus.Stars1);
            GameManager.SetCompanyLevelStatus(3, MapLevelStatus.Current);
            GameManager.SetCompanyLevelStatus(4, MapLevelStatus.Stars3);
            // Levels 1 and 2 give 3 + 1 = 4; level 3, still Current, ends the count, so level 4's
            // three stars are left out.
            Assert.Equal(4, GameManager.GetCompanyStars());
        }

        /// <summary>
        /// Starting with 20 spanners and prices {5, 10}, repairs cost 5, then 10, then the last
        /// price 10 again. The third crash finds 5 spanners, fewer than 10, so the spanners button
        /// opens the spanner shop, keeps game over and takes nothing.
        /// </summary>
        [Fact]
        public void RepairPrices_EachPaidRepairTakesTheNextPriceUpToTheLastAndTooFewSpannersOpenTheShop()
        {
            GameManager.ChangeSpannersAmount(20);
            // The prices are set through StartRun's callback, before the run begins.
            Assert.True(StartRun(level => level.repairPrices = new[] { 5, 10 }));
            Assert.True(RunUntilStarted());
            LevelManager run = Level;
            foreach (int price in new[] { 5, 10, 10 })
            {
                ulong spanners = GameManager.PlayerSpanners;
                Hit(CarAhead(true).corpusCollider);
                Assert.True(Player.RunUntil(() => run.gameoverPanel.gameObject.activeSelf && !run.gameOverBlockButton.gameObject.activeSelf, 300));
                // This branch is the only early exit; with these numbers it is taken on the third
                // crash.
                if (spanners < (ulong)price)
                {
                    run.gameoverRepairSpannersBtn.button.Press();
                    Player.Run(20);
                    Assert.True(run.isGameOver);
                    Assert.True(GameManager.Current.spannerShopCanvas.gameObject.activeSelf);
                    Assert.Equal(spanners, GameManager.PlayerSpanners);
                    break;
                }
                run.gameoverRepairPayBtn.button.Press();
                Assert.True(Player.RunUntil(() => !run.isGameOver, 300));
                Assert.Equal(spanners - (ulong)price, GameManager.PlayerSpanners);
            }
            // The index stops at the last price, 1, instead of running past the array, while
            // repairCount counts the two paid repairs.
            Assert.Equal(1, run.repairPriceIndex);
            Assert.Equal(2, run.repairCount);
        }

        [Fact]
        public void Combos_ChainsMatchInOrderEachMatchScoresAndAddsItsXpAndEveryTenthObjectInARowShowsOnce()
        {
            Assert.True(StartRun());
            LevelManager level = Level;
            // Every first tag is paired with every second in order of the first list: two by two
            // gives four, and an empty first list gives none.
            Assert.Equal(new List<string> { "a_x", "a_y", "b_x", "b_y" }, BaseCombo.AddTagsToCombos(new List<string> { "a", "b" }, new List<string> { "x", "y" }));
            Assert.Empty(BaseCombo.AddTagsToCombos(new List<string>(), new List<string> { "x" }));

            // TAXI is a human then a light car; the other order is no combo. A chain listed twice scores twice.
            Assert.Equal(0f, BaseCombo.CheckInternalCombo(new List<string> { "vl_h" }));
            // Two h_vl entries are two TAXI matches worth 100 each, so GameStatistic counts TAXI
            // twice.
            Assert.Equal(200f, BaseCombo.CheckInternalCombo(new List<string> { "h_vl", "h_vl" }));
            Assert.Equal(200f, BaseCombo.CheckSimpleDestroyCombo(new List<string> { "vl_vht", "vl_h" }));
            // The same h_vl chain scores 0 through CheckExternalCombo.
            Assert.Equal(0f, BaseCombo.CheckExternalCombo(new List<string> { "h_vl" }));
            Assert.Equal(2UL, GameStatistic.Combos["TAXI!"]);
            Assert.Equal(1UL, GameStatistic.Combos["EL MATADOR!"]);
            // XP is not the score returned: the 400 scored above come with 450 XP.
            Assert.Equal(450f, level.playerXP);

            // Zero scores count for nothing; each tenth object hit in a row shows "N in a row!" once.
            level.AddScoreObject(new GameObject("nothing"), 0);
            Assert.Empty(level.comboObjects);
            // Ten scoring objects in a row fill comboObjects and add the key 10 to
            // countComboTimer; no key 20 appears.
            for (int i = 0; i < 10; i++) level.AddScoreObject(new GameObject("object" + i), 1);
            Assert.Equal(10, level.comboObjects.Count);
            Assert.Contains(10, level.countComboTimer.Keys);
            Assert.DoesNotContain(20, level.countComboTimer.Keys);
        }

        [Fact]
        public void BonusAndSkillCharge_BonusTimeGrowsWithLevelAndAddonAndChargeIsScaledTripledByNitroBlockedByShellAndCapped()
        {
            BaseAddon addon = FitAddon();
            addon.bonusTimeMutiply = 2;
            FitAddon("ex14", BaseAddon.AddonPositions.FrontBumper);
            Assert.True(StartRun());
            LevelManager level = Level;
            FieldInfo time = typeof(X2MoneyBonus).GetField("time", BindingFlags.Instance | BindingFlags.NonPublic);
            BaseBonus money = level.bonusDict[BonusType.X2Money];
            money.SetBonusLevel(0);
            // The X2Money duration is 5 × 1.034^n × the addon's 2, where n is 1 at level 0 (≈
            // 10.34 seconds) and 6 at level 0.5, one more step for each tenth of a level.
            Assert.Equal(5 * 1.034f * 2, (float)time.GetValue(money), 3);
            money.SetBonusLevel(0.5f);
            Assert.Equal(5 * Mathf.Pow(1.034f, 6) * 2, (float)time.GetValue(money), 3);

            // The truck's 50% charge: a full bar of 50 (two and a half uses), what is added counts half.
            BaseSkill skill = level.currentSkill;
            Assert.Equal(0.5f, skill.addChargeMultiply);
            Assert.False(skill.lessThanOneCharge);
            // From 0, adding 10 at multiply 0.5 gives 5, too little to use the skill.
            skill.charge = 0;
            skill.AddCharge(10, false);
            Assert.Equal(5f, skill.charge);
            Assert.False(skill.TryUseSkill());
            // With Nitro active the same 10 adds three times as much, 15, taking 5 to 20.
            Assert.True(level.bonusDict[BonusType.Nitro].TryUseBonus());
            skill.AddCharge(10, false);
            Assert.Equal(20f, skill.charge);
            level.bonusDict[BonusType.Nitro].StopBonus();
            // With Shell active the added 10 counts for nothing, so the charge stays 20.
            Assert.True(level.bonusDict[BonusType.Shell].TryUseBonus());
            skill.AddCharge(10, false);
            Assert.Equal(20f, skill.charge);
            level.bonusDict[BonusType.Shell].StopBonus();
            // 1000 is capped at the full bar of 50, and one use takes 20, leaving 30.
            skill.AddCharge(1000, false);
            Assert.Equal(50f, skill.charge);
            Assert.True(skill.TryUseSkill());
            Assert.Equal(30f, skill.charge);
        }

        /// <summary>
        /// LoadData prefers a file saved under PersistentDataPath when its version is optVersion.
        /// Otherwise it reads the shipped copy under StreamingAssetsPath, and fields neither file
        /// gives keep their defaults.
        /// </summary>
        [Fact]
        public void LevelOptions_ASavedFileOfThisVersionWinsThenTheShippedDataThenTheDefaults()
        {
            string folder = Path.Combine(Player.PersistentDataPath, "Level9");
            Assert.Equal(40, LevelOptions.LoadData("Level6").startDifficulty);
            // The shipped data lives in a fresh temp folder, which the finally block deletes after
            // restoring the real path, even when an assert fails.
            string shipped = Path.Combine(Path.GetTempPath(), "level-assets-" + Guid.NewGuid().ToString("N"));
            string streaming = Player.StreamingAssetsPath;
            try
            {
                Directory.CreateDirectory(Path.Combine(shipped, "FreakTruck", "Level9"));
                File.WriteAllText(Path.Combine(shipped, "FreakTruck", "Level9", "levelData.txt"), "{\"version\":10,\"startDifficulty\":65}");
                Player.StreamingAssetsPath = shipped;
                Assert.Equal(65, LevelOptions.LoadData("Level9").startDifficulty);
                // A saved file of the current version overrides the shipped 65 with 55 and also
                // brings crossroadInterval 300.
                LevelOptions.SaveData(new LevelOptions { version = LevelOptions.optVersion, startDifficulty = 55, crossroadInterval = 300 }, "Level9", false);
                LevelOptions saved = LevelOptions.LoadData("Level9");
                Assert.Equal(55, saved.startDifficulty);
                Assert.Equal(300f, saved.crossroadInterval);
                // An older version in the saved file is passed over and the shipped 65 returns;
                // unparseable text below has the same result.
                File.WriteAllText(Path.Combine(folder, "levelData.txt"), "{\"version\":9,\"startDifficulty\":55}");
                Assert.Equal(65, LevelOptions.LoadData("Level9").startDifficulty);
                File.WriteAllText(Path.Combine(folder, "levelData.txt"), "not json");
                Assert.Equal(65, LevelOptions.LoadData("Level9").startDifficulty);
            }
            finally
            {
                Player.StreamingAssetsPath = streaming;
                Directory.Delete(shipped, true);
            }
        }

        [Fact]
        public void LocationLoader_CountsEachNumberedSeriesSortsCarsAndBuildingsAndGroupsMusicByFolder()
        {
            Assert.True(StartRun());
            LevelManager level = Level;
            string path = "FreakTruck/TownLevel2/";
            Player.AddAsset<RoadFragment>(path + "Roads/road2");
            Building sub = Player.AddAsset<Building>(path + "Buildings/House5");
            // House5 is marked subBuilding with endBound 2. It is therefore keyed under 2 in
            // sortedSmallBuilding, while the other four buildings sit under 5 in sortedBuilding.
            Set(sub, "subBuilding", true);
            Set(sub, "endBound", 2f);
            Player.AddAsset<AIVehicle>(path + "Cars/car2");
            Player.AddAsset<AIVehicle>(path + "Cars/heavy2");
            Player.AddAsset<AIHuman>(path + "Humans/cyclist2");
            Player.AddAsset<AudioClip>(path + "Musics/1/sample2");
            Player.AddAsset<AudioClip>(path + "Musics/2/sample1");
            LocationLoader loader = new LocationLoader { locationId = "TownLevel2" };
            // The sorted building tables are cleared first, so only this load's entries are
            // counted.
            level.sortedBuilding.Clear();
            level.sortedSmallBuilding.Clear();

            level.BeginAction(loader.LoadLocation());
            // The load spreads over steps: LocationLoaded is false right after BeginAction and
            // turns true within 50 steps.
            Assert.False(loader.LocationLoaded);
            Assert.True(Player.RunUntil(() => loader.LocationLoaded, 50));
            Assert.Equal(2, loader.roads.Count);
            Assert.Single(loader.crossroads);
            Assert.Equal(5, loader.buildings.Count);
            Assert.Equal(4, loader.bigBuildings.Count);
            Assert.Equal(new[] { 2f }, level.sortedSmallBuilding.Keys);
            Assert.Equal(4, level.sortedBuilding[5f].Count);
            Assert.Equal(new[] { 2, 2, 1 }, new[] { loader.lightVehicles.Count, loader.heavyVehicles.Count, loader.bikes.Count });
            Assert.Equal(4, loader.humans.Count);
            // Music is grouped by numbered folder: folder 1 holds two samples and folder 2 one.
            Assert.Equal(new[] { 2, 1 }, loader.musics.Select(m => m.musics.Count));

            // Fewer buildings than the start needs: the load stops there.
            LocationLoader bare = new LocationLoader { locationId = "Level7" };
            // Level7 has no House2, so the load throws naming that path and LocationLoaded stays
            // false.
            Exception missing = Assert.ThrowsAny<Exception>(() => level.BeginAction(bare.LoadLocation()));
            Assert.Contains("FreakTruck/Level7/Buildings/House2", missing.Message);
            Assert.False(bare.LocationLoaded);
        }
    }
}
