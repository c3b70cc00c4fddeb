/*
 * Drives whole scenes through the shared GlobalTest helpers and checks the game's windows. The
 * flows covered are the unlock announcements on the map after a level, the event location's date
 * window and info window, how losing focus pauses sound and time, and the statistics that survive
 * a restart and show in the garage. Each test seeds static game state before Boot, then reads
 * widgets and saved values back through the game's own managers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FreakTruck;
using FreakTruck.Base;
using FreakTruck.Garage;
using FreakTruck.MainScene;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Global
{
    /// <summary>Unlock windows, the event location, pause on focus loss, statistics.</summary>
    public class WindowJobsTests : GlobalTest
    {
        [Fact]
        public void BackFromALevelTheMapAnnouncesEachUnlockAndGoesToTheGarage()
        {
            // Queues Car1 and its skin2 as freshly unlocked. Setting fromLevelComplete makes the
            // main scene boot as if it were returning from level 3, which is the case in which the
            // map announces them.
            CompanyMap.openedCars.Add("Car1");
            CompanyMap.openedSkins.Add("Car1", new List<string> { "skin2" });
            MainSceneManager.fromLevelComplete = true;
            LevelManager.levelNum = 3;
            Assert.True(Boot("Main"));

            // The car window must come first; the skin window stays hidden until the car window is
            // closed, so the announcements appear one at a time in that order.
            UnlockItemWindow car = Game.unlockItemWindow, skin = Game.unlockAddonWindow;
            Assert.True(WaitWindow(car));
            Assert.Equal("Car1", Text(car.itemNameField));
            Assert.False(skin.gameObject.activeSelf);
            Press(car.closeButton);
            Assert.True(WaitWindow(skin));
            Assert.Equal("skin2", Text(skin.itemNameField));
            Assert.Equal("Car1", Text(skin.carNameField));
            // Once skin2 has been announced its pending entry is removed, so a second visit to the
            // map would not show it again.
            Assert.Empty(CompanyMap.openedSkins);

            Press(skin.toGarageButton);
            // The scene change is asynchronous. The Garage check is only valid once
            // ChangeSceneInProcess clears, which must happen within the limit of 500 given to
            // RunUntil.
            Assert.True(Player.RunUntil(() => !Game.ChangeSceneInProcess, 500));
            Assert.Equal("Garage", SceneManager.GetActiveScene().name);
            Assert.False(skin.gameObject.activeSelf);
        }

        [Fact]
        public void TheEventLocationIsOnlyWithinItsDatesAndHasItsInfoWindowAndStatistics()
        {
            Prefab.eventLocation = new GameManager.GameLocation { id = "EventTown", name = "EventTown" };
            // The event started one hour ago and lasts 48 hours, so the current time falls inside
            // its window and the location is enabled at boot.
            Prefab.eventLocationDate = ShopJobsTests.Date(DateTime.UtcNow.AddHours(-1));
            Prefab.eventLocationHours = 48;
            Assert.True(Boot("Main"));

            MainSceneManager menu = MainSceneManager.Current;
            Assert.True(Game.EventLocationEnabled);
            Assert.True(menu.eventInfoButton.gameObject.activeSelf);
            // An enabled event location also gets its own entry in the play-time statistics.
            Assert.Contains("EventTown", GameStatistic.GameTimes.Keys);
            Press(menu.eventInfoButton);
            Assert.True(WaitWindow(Game.eventWindow));
            Press(Game.closeEventButt);
            Assert.True(WaitWindow(Game.eventWindow, false));

            // Moving the start back to 49 hours ago puts the current time one hour past the
            // 48-hour window. CheckEventLocation must then turn the location off without a reboot.
            Game.eventLocationDate = ShopJobsTests.Date(DateTime.UtcNow.AddHours(-49));
            Game.CheckEventLocation();
            Assert.False(Game.EventLocationEnabled);
        }

        [Fact]
        public void LosingFocusPausesTheSoundAndTheLevel()
        {
            // Booted, the free ride waits for the truck's intro before the run starts.
            Boot("Game");
            LevelManager level = LevelManager.Current;
            Assert.True(Game.Initiated && !level.isGameStarted);

            // At this point the run has not started, so focus loss only silences audio and stops
            // time; it opens no pause panel.
            Player.Focus(false);
            Assert.True(AudioListener.pause);
            Assert.Equal(0f, Time.timeScale);
            // A named pause reason is held across the focus change. It keeps audio paused after
            // focus returns, while the time scale goes back to the level's timeSlowdown rather
            // than 1.
            Game.SetApplicationPause(true, "fyber");
            Player.Focus(true);
            Assert.True(AudioListener.pause);
            Assert.Equal(level.timeSlowdown, Time.timeScale);
            Game.SetApplicationPause(false, "fyber");
            Assert.False(AudioListener.pause);

            Assert.True(Player.RunUntil(() => level.isGameStarted, 500));
            // Once the run has started, focus loss also flags isGameOver and opens the pause
            // panel.
            Player.Focus(false);
            Assert.True(level.isGameOver);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(WaitWindow(level.pausePanel));
            Player.Focus(true);
            Assert.False(AudioListener.pause);
            // Audio resumes with focus, but time stays at 0 until the pause panel's resume button
            // is pressed.
            Assert.Equal(0f, Time.timeScale);
            Press(level.pauseResumeButton);
            Assert.True(WaitWindow(level.pausePanel, false));
        }

        [Fact]
        public void StatisticsAreKeptInTheSaveAndShownInTheirWindow()
        {
            Assert.True(Boot("Main"));
            // 125 seconds of play on TownLevel2 should later read as 02:05 (2 × 60 + 5).
            GameStatistic.AddGameTime("TownLevel2", 125);
            GameStatistic.AddOpenedBonusKit(BonusKitType.Gold, 2);
            GameManager.ChangeMoneyAmount(5000);
            GameManager.ChangeMoneyAmount(-1500);
            // Earning 5000 and then spending 1500 records 1500 as spent money. Both the
            // PlayerPrefs key and its value go through GameManager's Encrypt, so reading them back
            // needs Encrypt on the key and Decrypt on the value.
            Assert.Equal("1500", GameManager.Decrypt(PlayerPrefs.GetString(GameManager.Encrypt("stat_spentMoney"), "")));

            // Restart followed by a second Boot proves the statistics are reloaded from the save
            // rather than kept in memory.
            Restart();
            Assert.True(Boot("Main"));
            Assert.Equal(1500UL, GameStatistic.SpentMoney);
            Assert.Equal(125UL, GameStatistic.GameTimes["TownLevel2"]);

            GameManager.ChangeScene("Garage");
            Assert.True(Player.RunUntil(() => GarageManager.Current != null && !Game.ChangeSceneInProcess, 1000));
            StatisticPanel panel = GarageManager.Current.statisticPanel;
            Press(GarageManager.Current.statisticOpenButton);
            Assert.True(WaitWindow(panel));

            string[] titles = panel.blocksContainer.Cast<Transform>().Select(t => Text(t.GetComponent<StatisicBlock>().titleField)).ToArray();
            // Titles are matched by suffix, so any prefix in the title text is ignored. The money
            // is formatted with a space as the thousands separator.
            Assert.Contains(titles, t => t.EndsWith("Time played: <color=#ffffff>02:05</color>"));
            Assert.Contains(titles, t => t.EndsWith("Crates opened: <color=#ffffff>2</color>"));
            Assert.Contains(titles, t => t.EndsWith("Money spent: <color=#ffffff>$1 500</color>"));
            StatisicBlock times = panel.blocksContainer.GetChild(0).GetComponent<StatisicBlock>();
            // The first block holds the per-location times, where TownLevel2 is listed under its
            // display name, Suburbs.
            Assert.Contains(times.linesContainer.Cast<Transform>(), l => Text(l.GetComponent<StatisticLine>().titleField) == "Suburbs: <color=#ffffff>02:05</color>");
            Player.Run(5);
            Press(GarageManager.Current.statisticCloseButton);
            Assert.True(WaitWindow(panel, false));
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }
    }
}
