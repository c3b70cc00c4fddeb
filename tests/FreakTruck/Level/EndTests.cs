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
        [Fact]
        public void J44_ThePauseMenuStopsTheRunResumesItAndLeavesForTheMenuBankingTheMoney()
        {
            Assert.True(StartRun(OwnParts));
            Assert.True(RunUntilStarted());
            Player.Run(100);
            LevelManager level = Level;

            level.pauseButton.button.Press();
            Assert.Equal(0f, Time.timeScale);
            Assert.True(level.pausePanel.gameObject.activeSelf);
            Assert.Equal((level.playerPoints / 1000f).ToString("f2") + " km", level.pausePointsField.generalText.text);
            float z = level.playerPos.z;
            Player.Run(50);
            Assert.Equal(z, level.playerPos.z);
            level.pauseButton.button.Press();

            level.pauseResumeButton.button.Press();
            Assert.Equal(1f, Time.timeScale);
            Player.Run(50);
            Assert.False(level.pausePanel.gameObject.activeSelf);
            Assert.True(level.playerPos.z > z);

            level.playerScores = 1234;
            level.pauseButton.button.Press();
            level.pauseMenuButton.button.Press();
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "Main", 300));
            Assert.Equal(1234UL, GameManager.PlayerMoney);
            Assert.Equal(level.playerPoints, GameManager.PlayerScores);
            Assert.Equal(1UL, GameStatistic.GameRunCount);
        }

        [Fact]
        public void J45_AHeavyCarEndsTheRunWithTheResultsAndEachLevelGainedGivesASpannerAndACrate()
        {
            Assert.True(StartRun(OwnParts));
            CrateWindow();
            Assert.True(RunUntilStarted());
            Player.Run(300);
            LevelManager level = Level;
            // A bowling combo's 3000 scores are the run's XP: from level 1 past levels 2 and 3 (1000, 2100 XP).
            BaseCombo.CheckInternalCombo(new List<string> { "vl_h_h_h_h_h" });

            Hit(CarAhead(true).corpusCollider);
            Assert.True(level.isGameOver);
            Assert.True(Player.RunUntil(() => level.gameoverPanel.gameObject.activeSelf, 200), level.player.animController.IsPlaying + " " + string.Join("\n", Exceptions()));
            Assert.False(level.gamePanel.gameObject.activeSelf);
            level.gameOverBlockButton.button.Press();
            Assert.True(Player.RunUntil(() => level.levelUpAnim.gameObject.activeSelf, 300));
            Assert.Equal((level.playerPoints / 1000f).ToString("f2") + " km", level.gameoverPointsField.generalText.text);
            Assert.Equal("3", level.levelUpField.generalText.text);
            Assert.Equal("+ 2", level.levelUpRewardField.generalText.text);
            Assert.Equal(3000f, GameManager.PlayerXP);
            Assert.Equal(2UL, GameManager.PlayerSpanners);

            level.levelUpCloseButton.button.Press();
            // The two metal crates are presented; closing the window keeps them.
            Assert.True(Player.RunUntil(() => GameManager.Current.kitBoxCanvas.gameObject.activeSelf, 100));
            Player.Run(5);
            GameManager.Current.closeKitButton.button.Press();
            Assert.True(Player.RunUntil(() => !level.showFoundBonusKits, 100));
            List<BaseBonusKit> metal = GameManager.GetPlayerCrates()[BonusKitType.Metal];
            Assert.Equal(2, metal.Count);
            Assert.All(metal, k => Assert.False(k.IsOpened));
            Assert.True(Exceptions().Length == 0, string.Join("\n", Exceptions()));
        }
    }
}
