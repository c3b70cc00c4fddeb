/*
 * Checks two scene helpers, each by instantiating its registered asset: PrefsClearer wipes saved
 * progress only when its clear flag is set, and TipsController fills its text with one of its tips
 * each time it is enabled.
 */
using FreakTruck;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Level
{
    public class DeveloperTests : LevelTest
    {
        [Fact]
        public void APrefsClearerTickedWipesTheSaveOnLoadAndATipsTextShowsATipEachTimeItIsShown()
        {
            GameManager.ChangeMoneyAmount(500);
            PrefsClearer unticked = Player.AddAsset<PrefsClearer>("FreakTruck/Scene/keeper");
            // Unticked, the clearer leaves the saved 500 money as it is.
            Object.Instantiate(unticked);
            Assert.Equal(500UL, GameManager.PlayerMoney);
            PrefsClearer clearer = Player.AddAsset<PrefsClearer>("FreakTruck/Scene/clearer");
            clearer.clear = true;
            Object.Instantiate(clearer);
            Assert.Equal(0UL, GameManager.PlayerMoney);

            TipsController tips = Player.AddAsset<TipsController>("FreakTruck/Scene/tips");
            tips.TipsObject.TipsEN = new[] { "Smash", "Dodge" };
            TipsController shown = Object.Instantiate(tips);
            Assert.Contains(shown.TM.text, tips.TipsObject.TipsEN);
            // Emptying the text before toggling the object proves that enabling it again sets a
            // tip anew.
            shown.TM.text = "";
            shown.gameObject.SetActive(false);
            shown.gameObject.SetActive(true);
            Assert.Contains(shown.TM.text, tips.TipsObject.TipsEN);
        }
    }
}
