/*
 * End-of-run tests drive a level through the LevelTest helpers. Each starts a run and plays it for
 * a number of steps, then presses the real UI buttons and asserts on the level, GameManager's
 * stored totals and GameStatistic. One test pauses and leaves through the pause menu. The others
 * crash into a heavy car to reach game over, then check what that screen offers: the results and
 * level-up reward, repairs and their prices, the crate presentation, and the money banked once the
 * Main scene is active. The static helpers CrashIntoAHeavyCar and CloseEachCrate read the level
 * through Level, so they can only be called after StartRun.
 */
using System.Collections.Generic;
using System.Linq;
using FreakTruck;
using FreakTruck.Base;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Level
{
    public class EndTests : LevelTest
    {
        /// <summary>
        /// Pausing must freeze time and the truck's z position. The settings, spanner shop and
        /// daily missions windows must open and close without unpausing, and resume must set
        /// timeScale back to 1. Leaving from the pause menu banks playerScores as money and
        /// playerPoints as the stored scores, and counts one run.
        /// </summary>
        [Fact]
        public void ThePauseMenuStopsTheRunResumesItAndLeavesForTheMenuBankingTheMoney()
        {
            Assert.True(StartRun());
            Assert.True(RunUntilStarted());
            Player.Run(100);
            LevelManager level = Level;

            level.pauseButton.button.Press();
            Assert.Equal(0f, Time.timeScale);
            Assert.True(WaitWindow(level.pausePanel));
            // The distance is playerPoints in thousands with two decimals: for example 1234 points
            // reads "1.23 km".
            Assert.Equal((level.playerPoints / 1000f).ToString("f2") + " km", level.pausePointsField.generalText.text);
            // Recorded so the steps run while paused can prove the truck hasn't moved.
            float z = level.playerPos.z;
            Player.Run(50);
            Assert.Equal(z, level.playerPos.z);
            // The settings, the spanner shop and the day's missions open and close while paused.
            GameManager game = GameManager.Current;
            foreach (var (open, window, close) in new[] { (level.pauseSettingsButton, game.settingsCanvas, game.closeSettingsButton1),
                (level.pauseShopButton, game.spannerShopCanvas, game.closeSpannerShop), (level.showDailyMissionsInfo, game.dailyCanvas, game.closeDailySlots) })
            {
                open.button.Press();
                Assert.True(WaitWindow(window));
                close.button.Press();
                Assert.True(WaitWindow(window, false));
            }
            // Opening and closing the three windows must not have restored the time scale.
            Assert.Equal(0f, Time.timeScale);
            level.pauseButton.button.Press();

            level.pauseResumeButton.button.Press();
            Assert.Equal(1f, Time.timeScale);
            Player.Run(50);
            Assert.False(level.pausePanel.gameObject.activeSelf);
            Assert.True(level.playerPos.z > z);

            // Setting playerScores directly fixes the expected bank: 1234 here must come back as
            // PlayerMoney 1234 after the scene change.
            level.playerScores = 1234;
            level.pauseButton.button.Press();
            level.pauseMenuButton.button.Press();
            // Leaving for the menu puts timeScale back to 1 even though the run was paused.
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
            // The banked totals are read only once the Main scene is active, with a limit of 300
            // steps.
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "Main", 300));
            Assert.Equal(1234UL, GameManager.PlayerMoney);
            Assert.Equal(level.playerPoints, GameManager.PlayerScores);
            Assert.Equal(1UL, GameStatistic.GameRunCount);
        }

        /// <summary>
        /// A heavy car ends the run, and the game-over panel replaces the game panel. After the
        /// block button, the results show the distance, the level reached and the spanners gained,
        /// and then the crate window and the statistics window follow.
        /// </summary>
        [Fact]
        public void AHeavyCarEndsTheRunWithTheResultsAndEachLevelGainedGivesASpannerAndACrate()
        {
            Assert.True(StartRun());
            Assert.True(RunUntilStarted());
            Player.Run(300);
            LevelManager level = Level;
            // Fifteen bowling combos of 150 XP are the run's 2250 XP: from level 1 past levels 2 and 3 (1000, 2100 XP).
            BaseCombo.CheckInternalCombo(Enumerable.Repeat("vl_h_h_h_h_h", 15).ToList());

            // Hitting the body collider of the car CarAhead(true) returns sets isGameOver at once,
            // before any further step is run.
            Hit(CarAhead(true).corpusCollider);
            Assert.True(level.isGameOver);
            // On failure the message carries animController.IsPlaying and the logged exceptions.
            Assert.True(Player.RunUntil(() => level.gameoverPanel.gameObject.activeSelf, 200), level.player.animController.IsPlaying + " " + string.Join("\n", Exceptions()));
            Assert.False(level.gamePanel.gameObject.activeSelf);
            // Pressing the block button moves the results on to the level-up animation.
            level.gameOverBlockButton.button.Press();
            Assert.True(Player.RunUntil(() => level.levelUpAnim.gameObject.activeSelf, 300));
            Assert.Equal((level.playerPoints / 1000f).ToString("f2") + " km", level.gameoverPointsField.generalText.text);
            Assert.Equal("3", level.levelUpField.generalText.text);
            Assert.Equal("+ 2", level.levelUpRewardField.generalText.text);
            // 2250 XP passes the thresholds 1000 and 2100, so the field reads level 3 with "+ 2",
            // and PlayerSpanners is 2: one spanner for each level gained.
            Assert.Equal(2250f, GameManager.PlayerXP);
            Assert.Equal(2UL, GameManager.PlayerSpanners);

            level.levelUpCloseButton.button.Press();
            // The two metal crates are presented; closing the window keeps them.
            Assert.True(Player.RunUntil(() => GameManager.Current.kitBoxCanvas.gameObject.activeSelf, 100));
            // The crate grows in (a third of a second) before the window's buttons answer.
            Player.Run(30);
            GameManager.Current.closeKitButton.button.Press();
            // showFoundBonusKits drops back to false once the crates have been presented.
            Assert.True(Player.RunUntil(() => !level.showFoundBonusKits, 100));
            List<BaseBonusKit> metal = GameManager.GetPlayerCrates()[BonusKitType.Metal];
            // Two metal crates, one for each level gained, are stored and still closed.
            Assert.Equal(2, metal.Count);
            Assert.All(metal, k => Assert.False(k.IsOpened));
            // The results' statistics window opens and closes.
            level.statisticOpenButton.button.Press();
            Assert.True(WaitWindow(level.statisticPanel));
            Player.Run(5);
            level.statisticCloseButton.button.Press();
            Assert.True(WaitWindow(level.statisticPanel, false));
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }
    
        /// <summary>Runs into the next heavy car and waits for the game-over screen to settle.</summary>
        static void CrashIntoAHeavyCar()
        {
            Hit(CarAhead(true).corpusCollider);
            Assert.True(Level.isGameOver);
            // The screen counts as settled when the panel is active and the block button is
            // hidden, within 300 steps.
            Assert.True(Player.RunUntil(() => Level.gameoverPanel.gameObject.activeSelf && !Level.gameOverBlockButton.gameObject.activeSelf, 300));
            Player.Run(5);
        }

        /// <summary>
        /// A free resurrection on the fitted addon makes the first repair cost nothing, so the 100
        /// spanners stay. Later crashes show the spanner price 5, then 10, and the ad repair button
        /// does nothing without a network. Each repair ends game over with full health, and
        /// repairCount ends at 3.
        /// </summary>
        [Fact]
        public void TheTruckIsRepairedForFreeFirstThenForSpannersAtARisingPriceAndTheAdRepairNeedsTheNetwork()
        {
            FitAddon().freeResurrection = 1;
            GameManager.ChangeSpannersAmount(100);
            Assert.True(StartRun());
            Assert.True(RunUntilStarted());
            LevelManager level = Level;

            CrashIntoAHeavyCar();
            Assert.True(level.gameoverRepairFree.activeSelf);
            Assert.True(level.gameoverRepairSpannersBtn.gameObject.activeSelf);
            // While a free repair is on offer the choose button stays hidden, and the spanners
            // button performs the free repair.
            Assert.False(level.gameoverRepairChooseBtn.gameObject.activeSelf);
            level.gameoverRepairSpannersBtn.button.Press();
            Assert.True(Player.RunUntil(() => !level.isGameOver, 300));
            Assert.Equal(100UL, GameManager.PlayerSpanners);
            // The free resurrection is used up, so every later crash shows a price.
            Assert.Equal(0f, level.player.freeResurrection);
            Assert.Equal(level.player.maxHealth, level.player.baseHealth);
            Assert.False(level.gameoverPanel.gameObject.activeSelf);
            Assert.True(level.gamePanel.gameObject.activeSelf);
            // A repair also moves the truck to x 0 and removes every heavy car from spawnedCars.
            Assert.Equal(0f, level.player.SelfTransform.position.x);
            Assert.DoesNotContain(level.spawnedCars, c => c.isHeavy);

            // After the free repair each paid one costs the next price: with 100 spanners, paying
            // 5 and then 10 leaves 85.
            foreach (int price in new[] { 5, 10 })
            {
                CrashIntoAHeavyCar();
                Assert.False(level.gameoverRepairFree.activeSelf);
                Assert.Equal(price.ToString(), level.gameoverRepairSpannersField.generalText.text);
                // No network: no ad to watch, the free repair button does nothing.
                level.gameoverRepairFreeBtn.button.Press();
                Player.Run(20);
                Assert.True(level.isGameOver);
                // Read just before paying, so the assertion checks that exactly one price was
                // taken.
                ulong spanners = GameManager.PlayerSpanners;
                level.gameoverRepairSpannersBtn.button.Press();
                Assert.True(Player.RunUntil(() => !level.isGameOver, 300));
                Assert.Equal(spanners - (ulong)price, GameManager.PlayerSpanners);
            }
            // One free repair plus two paid ones.
            Assert.Equal(3, level.repairCount);
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }
    
        /// <summary>Closes the crate window each time it shows a found crate, until all are presented.</summary>
        static void CloseEachCrate()
        {
            // First wait for the presentation to start; otherwise the loop below would see
            // showFoundBonusKits still false and return at once.
            Assert.True(Player.RunUntil(() => Level.showFoundBonusKits, 300));
            Assert.True(Player.RunUntil(() =>
            {
                // Close is pressed only while the window is shown; between crates the loop keeps
                // stepping until the flag drops.
                if (GameManager.Current.kitBoxCanvas.gameObject.activeSelf) GameManager.Current.closeKitButton.button.Press();
                return !Level.showFoundBonusKits;
            }, 500));
        }

        /// <summary>
        /// With fromScoreToMoney 1.3 on the fitted addon, a run that completes every daily mission
        /// must bank scores plus 0.3 per point. The game-over screen presents 10 spanners and 2
        /// simple, 2 metal and 1 gold crate. The run's statistics must be recorded, and the best
        /// distance sent to the leaderboard.
        /// </summary>
        [Fact]
        public void LeavingAfterTheRunBanksScoresAndDistanceMoneyTheBestDistanceAllFiveDailiesRewardAndStatistics()
        {
            FitAddon().fromScoreToMoney = 1.3f;
            SaveDailyDistances(20, 25, 30, 35, 40);
            Assert.True(StartRun());
            Assert.True(RunUntilStarted());
            LevelManager level = Level;
            // One active, undamaged human is hit, and then the run is played for up to 500 steps
            // until all of dailyMissions report IsComplete.
            Hit(level.spawnedHumans.First(h => h.IsActive && !h.damaged).corpusCollider);
            Assert.True(Player.RunUntil(() => LevelManager.dailyMissions.All(m => m.IsComplete), 500));
            Player.Run(100);
            // Scores must be positive so both terms of the money formula are exercised.
            Assert.True(level.playerScores > 0);

            CrashIntoAHeavyCar();
            CloseEachCrate();
            Assert.Equal(10UL, GameManager.PlayerSpanners);
            Dictionary<BonusKitType, List<BaseBonusKit>> crates = GameManager.GetPlayerCrates();
            Assert.Equal(new[] { 2, 2, 1 }, new[] { BonusKitType.Simple, BonusKitType.Metal, BonusKitType.Gold }.Select(t => crates[t].Count));

            // Money is scores plus the addon's excess over 1 per point: for example 200 scores and
            // 1000 points give 200 + 300 = 500, and the ulong cast below truncates any fraction.
            double money = level.playerScores + 0.3f * level.playerPoints;
            level.gameoverMenuButton.button.Press();
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "Main", 300));
            Assert.Equal((ulong)money, GameManager.PlayerMoney);
            Assert.Equal(level.playerPoints, GameManager.PlayerScores);
            Assert.Equal(10UL, GameManager.PlayerSpanners);
            Assert.Equal(1UL, GameStatistic.FullDailyMissions);
            // The first three entries of GameStatistic.DailyMissions must read 2, 2 and 1.
            Assert.Equal(new ulong[] { 2, 2, 1 }, Enumerable.Range(0, 3).Select(d => GameStatistic.DailyMissions[d]));
            Assert.Equal(1UL, GameStatistic.GameRunCount);
            // MaxOneRunMoney keeps the fraction, so it is compared to three decimals rather than
            // truncated.
            Assert.Equal(money, GameStatistic.MaxOneRunMoney, 3);
            Assert.Equal(level.playerPos.z, GameStatistic.MaxOneRunDistance);
            // The best distance goes to the game's leaderboard.
            Assert.Contains(Player.Log, e => e.message == "UpdateLeaderboard: " + GPGSIds.leaderboard_freak_list + " / " + (long)level.playerPos.z);
        }
    
        /// <summary>
        /// Three closed metal crates are owned before the run. One more closed metal crate found on
        /// the road exceeds three of that kind, so the skip window warns that 1 crate will be lost.
        /// The metal count stays 3 and LostBonusKits counts one, while the found simple crate is
        /// kept.
        /// </summary>
        [Fact]
        public void FoundCratesArePresentedAtTheEndAndAClosedCrateBeyondThreeOfItsKindIsLost()
        {
            Assert.True(StartRun());
            Assert.True(RunUntilStarted());
            LevelManager level = Level;
            Dictionary<BonusKitType, List<BaseBonusKit>> owned = GameManager.GetPlayerCrates();
            // The crate table is read, extended and written back through SetPlayerCrates, so the
            // three are stored before the run ends.
            for (int i = 0; i < 3; i++) owned[BonusKitType.Metal].Add(MetalBonusKit.GenerateKit(false));
            GameManager.SetPlayerCrates(owned);
            // Crates found on the road: a closed metal one and a simple one.
            level.AddFoundBonusKit(MetalBonusKit.GenerateKit(false));
            level.AddFoundBonusKit(SimpleBonusKit.GenerateKit());

            CrashIntoAHeavyCar();
            Assert.True(Player.RunUntil(() =>
            {
                // Whichever window is up gets closed: the skip warning first, else the crate
                // window.
                if (GameManager.Current.skipBoxWindow.gameObject.activeSelf) GameManager.Current.skipBoxCloseButton1.button.Press();
                else if (GameManager.Current.kitBoxCanvas.gameObject.activeSelf) GameManager.Current.closeKitButton.button.Press();
                return !level.showFoundBonusKits;
            }, 600));

            Dictionary<BonusKitType, List<BaseBonusKit>> crates = GameManager.GetPlayerCrates();
            Assert.Equal(3, crates[BonusKitType.Metal].Count);
            Assert.Single(crates[BonusKitType.Simple]);
            Assert.Equal(1UL, GameStatistic.LostBonusKits[BonusKitType.Metal]);
            // The warning keeps its last text, with the lost count wrapped in a colour tag.
            Assert.Equal("<color=#f3fa00>1</color> crates will be lost!", GameManager.Current.skipBoxField.generalText.text);
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }
    }
}
