/*
 * Checks the menu's service windows by booting the main scene and pressing their buttons. Daily
 * missions are saved and shown with their progress. Achievement progress is derived from spanner
 * changes. The best distance is sent to the leaderboard. Without a sign-in, the achievements and
 * leaderboard buttons show the connection-error info window instead of their own.
 */
using System;
using System.Linq;
using FreakTruck;
using FreakTruck.Garage;
using FreakTruck.MainScene;
using NativeServicesUtils;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Global
{
    /// <summary>Daily missions, achievements, leaderboard, the connection-error window.</summary>
    public class ServiceJobsTests : GlobalTest
    {
        [Fact]
        public void TodaysDailyMissionsAreSavedAndShownWithTheirProgress()
        {
            Assert.True(Boot("Main"));

            var missions = LevelManager.dailyMissions;
            Assert.Equal(new[] { 0, 0, 1, 1, 2 }, missions.Select(m => m.difficulty).OrderBy(d => d));
            DateTime now = DateTime.UtcNow;
            // The save starts with today's date and then the first mission's full data, which
            // shows that missions are stored in list order.
            Assert.StartsWith(now.Day + ":" + now.Month + ":" + now.Year + ";" + missions[0].GetFullStringData() + ";", GameManager.Decrypt(PlayerPrefs.GetString("lmdsvryt73456", "")));

            // Marks only mission 1 complete, so only slot 1 shows the complete sign and the
            // all-missions slot reads 1/5.
            missions[1].SetComplete();
            Press(MainSceneManager.Current.dailyButton);
            Assert.True(WaitWindow(Game.dailyCanvas));

            for (int i = 0; i < 5; i++)
            {
                DailyMissionSlot slot = Game.dailySlots[i];
                Assert.Equal(missions[i].MissionText, Text(slot.textField));
                Assert.NotEmpty(Text(slot.textField));
                // The percentage is Progress times 100, rounded down.
                Assert.Equal(Mathf.FloorToInt(missions[i].Progress * 100f) + "%", Text(slot.progressField));
                Assert.Equal(i == 1, slot.completeSign.activeSelf);
                // Only the hardest mission, difficulty 2, shows the crate lock.
                Assert.Equal(missions[i].difficulty == 2, slot.kitLock.enabled);
            }
            Assert.Equal("1/5", Text(Game.dailyAllSlot.progressField));
            // 1 of 5 missions complete fills the bar to 0.2.
            Assert.Equal(0.2f, Game.dailyAllSlot.progressFill.fillAmount);
            Press(Game.closeDailySlots);
            Assert.True(WaitWindow(Game.dailyCanvas, false));
        }

        [Fact]
        public void AchievementProgressIsBatchedAndTheWindowNeedsASignIn()
        {
            Assert.True(Boot("Main"));
            Assert.Equal(ServiceManager.ServiceAuthStatus.Failed, ServiceManager.GetServiceAuthStatus());

            // Only the spending counts. The gain of 30 is ignored and 20 + 5 = 25 spanners are
            // spent, which is 25/100 = 0.25 and 25/1000 = 0.025 of the two achievements.
            GameManager.ChangeSpannersAmount(30);
            GameManager.ChangeSpannersAmount(-20);
            GameManager.ChangeSpannersAmount(-5);
            // Progress is updated in a batch over the next frames rather than on each change.
            Player.Run(10);
            Assert.Equal(0.25, Game.GetAchievementFromGameID("spentSpanners100").progress);
            Assert.Equal(0.025, Game.GetAchievementFromGameID("spentSpanners1000").progress);

            // Sign-in has failed, so the button opens the connection-error info instead of the
            // achievements window, and no preloader is left showing.
            Press(MainSceneManager.Current.achievesButton);
            Assert.True(WaitWindow(Game.infoCanvas));
            Assert.Equal("This needs an internet connection.", Text(Game.infoTextField));
            Assert.False(Game.achievementsCanvas.gameObject.activeSelf);
            Assert.False(Game.smallPreloaderCanvas.gameObject.activeSelf);
        }

        [Fact]
        public void TheBestDistanceUploadIsRetriedEveryTenSecondsAndTheWindowNeedsASignIn()
        {
            Assert.True(Boot("Main"));
            string upload = "UpdateLeaderboard: " + Game.leaderboardServiceID + " / 1234";

            // The distance is sent with its fraction cut off, so 1234.9 is uploaded as 1234.
            GameStatistic.MaxOneRunDistance = 1234.9f;
            GameStatistic.WriteChanges();
            Assert.Single(Player.Log, e => e.message == upload);
            // 480 frames are too few for another try, and 40 more bring exactly one retry of the
            // same upload.
            Player.Run(480);
            Assert.Single(Player.Log, e => e.message == upload);
            Player.Run(40);
            Assert.Equal(2, Player.Log.Count(e => e.message == upload));

            Press(MainSceneManager.Current.leadersButton);
            Assert.True(WaitWindow(Game.infoCanvas));
            Assert.False(Game.leaderboardCanvas.gameObject.activeSelf);
        }

        [Fact]
        public void TheConnectionErrorWindowShowsItsTextAndCloses()
        {
            Assert.True(Boot("Main"));

            Game.ShowConnectionError();
            Assert.True(WaitWindow(Game.infoCanvas));
            Assert.Equal("This needs an internet connection.", Text(Game.infoTextField));
            Press(Game.closeInfo);
            Assert.True(WaitWindow(Game.infoCanvas, false));
        }
    }
}
