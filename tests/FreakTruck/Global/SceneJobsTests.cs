using System.Linq;
using FreakTruck;
using FreakTruck.Garage;
using FreakTruck.MainScene;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Global
{
    /// <summary>J1-J5: scene change, first-launch intro, volumes, music and sounds, localisation.</summary>
    public class SceneJobsTests : GlobalTest
    {
        [Fact]
        public void J1_ChangeSceneShowsTheLoadingScreenWithATipForAtLeastItsMinimumTime()
        {
            Assert.True(BootWithParts("Main"));
            float start = Time.time;

            GameManager.ChangeScene("Garage");
            Player.Frame();

            Assert.True(Game.ChangeSceneInProcess);
            Assert.True(Game.loadingCanvas.gameObject.activeSelf);
            Assert.Contains(Text(Game.tipsText), new[] { "Tip: smash heavy cars for more money.", "Tip: power-ups get stronger when you upgrade them in the garage.", "Tip: complete daily missions to win crates." });
            Assert.True(Player.RunUntil(() => !Game.ChangeSceneInProcess, 1000));
            Assert.True(Time.time - start >= Game.loadingMinTime);
            Assert.Equal("Garage", SceneManager.GetActiveScene().name);
            Assert.True(GarageManager.Current != null);
            Assert.True(MainSceneManager.Current == null);
            Assert.False(Game.loadingCanvas.gameObject.activeSelf);
        }
    }
}
