/*
 * Plays a run whose first daily mission can finish quickly and checks what finishing it shows. The
 * congrats window and cross icon appear, the first bar is full and green, and the second bar
 * starts low and grows as the run goes on. Pressing the goals button then freezes time under the
 * pause panel with the daily canvas open.
 */
using FreakTruck;
using FreakTruck.Base;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Level
{
    public class MissionBarTests : LevelTest
    {
        [Fact]
        public void DailyBarsFillWithTheRunAndACompletedMissionOpensTheCongratsWindow()
        {
            // Five saved distances for the five daily missions: 30 for the first so it completes
            // within 500 steps, 100000 for the rest so their bars stay near empty.
            SaveDailyDistances(30, 100000, 100000, 100000, 100000);
            Assert.True(StartRun());
            LevelManager run = Level;
            Assert.Equal(5, LevelManager.dailyMissions.Count);
            Assert.True(RunUntilStarted());
            Assert.False(run.dailyCongratsWindow.gameObject.activeSelf);

            Assert.True(Player.RunUntil(() => LevelManager.dailyMissions[0].IsComplete, 500));
            Player.Run(10);
            Assert.True(run.dailyCongratsWindow.gameObject.activeSelf);
            Assert.True(run.goalsCrossIcon.gameObject.activeSelf);
            Assert.Equal(BaseCombo.greenColor, run.dailyBars[0].color);
            Assert.Equal(100f, run.dailyBars[0].rectTransform.sizeDelta.y);
            float second = run.dailyBars[1].rectTransform.sizeDelta.y;
            Assert.InRange(second, 0.01f, 0.1f);
            Player.Run(50);
            Assert.True(run.dailyBars[1].rectTransform.sizeDelta.y > second);

            // The goals bar pauses the run and shows the day's missions.
            run.campaignBarButton.button.Press();
            Assert.Equal(0f, Time.timeScale);
            Assert.True(run.pausePanel.gameObject.activeSelf);
            Assert.True(GameManager.Current.dailyCanvas.gameObject.activeSelf);
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }
    }
}
