/*
 * Checks what a cold boot straight into each scene prepares, using values from the save. Save data
 * is written through GameManager before Boot; the test then reads the scene's managers and
 * widgets. One test restarts on the same save to show that generated state, such as the day's
 * missions, is reloaded rather than generated again.
 */
using System.Linq;
using FreakTruck;
using FreakTruck.Garage;
using FreakTruck.MainScene;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Host
{
    public class BootTests : BootTest
    {
        [Fact]
        public void BootFromMainPreparesTheMenuFromTheSave()
        {
            // These values are written before the boot and flushed with PlayerPrefs.Save, so the
            // menu has to read them from the save.
            GameManager.ChangeMoneyAmount(1500);
            GameManager.ChangeSpannersAmount(30);
            GameManager.PlayerScores = 12345;
            PlayerPrefs.Save();

            Assert.True(Boot("Main"));
            MainSceneManager menu = MainSceneManager.Current;

            Assert.True(GameManager.Current.Initiated);
            // The boot must generate the day's five daily missions.
            Assert.Equal(5, LevelManager.dailyMissions.Count);
            // 1500 is shown with a space thousands separator. The 12345 scores are shown in
            // kilometres to two decimals: 12345 / 1000 = 12.345, displayed as 12.35 km.
            Assert.Equal("$1 500", menu.moneyTextField.generalText.text);
            Assert.Equal("30", menu.spannerTextField.generalText.text);
            Assert.Equal("12.35 km", menu.scoresTextField.generalText.text);
            // The scene's playlist plays.
            Assert.True(Player.RunUntil(() => menu.currentMusic != null, 100));
        }

        [Fact]
        public void ThePushManagerPlacedInTheMenuSetsUpOneSignalWithItsHandler()
        {
            Assert.True(Boot("Main"));

            // The push manager in the menu scene must configure OneSignal with its app id, a
            // notification-opened handler and in-focus notification display.
            Assert.Equal("YOUR_ONESIGNAL_APP_ID", OneSignal.builder.appID);
            Assert.NotNull(OneSignal.builder.notificationOpenedDelegate);
            Assert.Equal(OneSignal.OSInFocusDisplayOption.Notification, OneSignal.inFocusDisplayType);
        }

        [Fact]
        public void SecondRunOnTheSameSaveKeepsWhatTheFirstSaved()
        {
            Assert.True(Boot("Main"));
            // Each mission's full string data is the comparison key. The missions after the
            // restart must match exactly, which shows they were loaded back and not rolled again.
            string[] missions = LevelManager.dailyMissions.Select(m => m.GetFullStringData()).ToArray();
            GameManager.ChangeMoneyAmount(250);
            GameManager.ChangeSpannersAmount(7);

            Restart();
            Assert.True(Boot("Main"));

            Assert.Equal(missions, LevelManager.dailyMissions.Select(m => m.GetFullStringData()).ToArray());
            Assert.Equal(250UL, GameManager.PlayerMoney);
            Assert.Equal(7UL, GameManager.PlayerSpanners);
        }

        [Fact]
        public void BootStraightIntoTheGaragePreparesIt()
        {
            Assert.True(Boot("Garage"));

            GarageManager garage = GarageManager.Current;
            Assert.True(Player.RunUntil(() => garage.player != null, 100));
            Assert.True(garage.carsParamsContainer.gameObject.activeSelf);
            Assert.True(Player.RunUntil(() => garage.currentMusic != null, 100));
        }

        [Fact]
        public void BootStraightIntoAFreeRidePreparesTheLevel()
        {
            // Boot("Game") is not asserted here, because the free ride is not yet running when
            // Boot returns.
            Boot("Game");

            LevelManager level = LevelManager.Current;
            Assert.True(GameManager.Current.Initiated);
            Assert.True(level.freeMode);
            // A free ride booted directly is expected to load TownLevel3 and label its goals field
            // Goals.
            Assert.Equal("TownLevel3", level.currentLocation.id);
            Assert.Equal("Goals", level.goalsField.generalText.text);
            Assert.NotNull(level.player);
        }
    }
}
