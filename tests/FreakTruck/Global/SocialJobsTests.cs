/*
 * Checks the free-rewards window opened from the menu's question button. A fully watched ad gives
 * one crate and then starts an hour's wait. Share slots try to log in to their own network and
 * give nothing when login fails. Rating opens the store page and hides its slot for good. The
 * outcomes are read from the saved crates, spanners, PlayerPrefs keys and the log.
 */
using System;
using System.Linq;
using FreakTruck;
using FreakTruck.Base;
using FreakTruck.Garage;
using FreakTruck.MainScene;
using FreakTruck.Social;
using FyberPlugin;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Global
{
    /// <summary>The free-rewards window (ad for a crate, share for spanners) and rating the game.</summary>
    public class SocialJobsTests : GlobalTest
    {
        static int CrateCount()
        {
            // Counts crates of every type, so a reward of any type shows up as one more.
            return GameManager.GetPlayerCrates().Values.Sum(list => list.Count);
        }

        [Fact]
        public void AnAdGivesACrateOnlyWhenItPlaysToItsEndThenWaitsAnHour()
        {
            Assert.True(Boot("Main"));
            SocialWindow social = Game.socialWindow;
            Press(MainSceneManager.Current.questionButton);
            Assert.True(WaitWindow(social));

            // The ad is not set to finish, so even after 520 frames no crate is given and the
            // preloader is left hidden.
            Press(social.watchAdSlot);
            Player.Run(520);
            Assert.Equal(0, CrateCount());
            Assert.False(Game.smallPreloaderCanvas.gameObject.activeSelf);

            TestAds.NextAdFinishes = true;
            Press(social.watchAdSlot);
            Player.Frame();
            var crates = GameManager.GetPlayerCrates();
            // The one crate is either a simple crate or an already opened metal one, and the crate
            // window opens to show it.
            Assert.Equal(1, crates[BonusKitType.Simple].Count + crates[BonusKitType.Metal].Count(k => k.IsOpened));
            Assert.True(Game.kitBoxCanvas.gameObject.activeSelf);
            Assert.False(AudioListener.pause);
            // The next allowed time is saved encrypted as a DateTime binary value, about 60
            // minutes ahead. The slot shows 60 minutes and its block image.
            DateTime next = DateTime.FromBinary(long.Parse(GameManager.Decrypt(PlayerPrefs.GetString(GameManager.Encrypt("watchAdTimer"), ""))));
            Assert.InRange((next - DateTime.UtcNow).TotalMinutes, 59, 60);
            Assert.Equal("60<sub>m</sub>", Text(social.watchAdSlot.timerField));
            Assert.True(social.watchAdSlot.blockImage.gameObject.activeSelf);

            // A finished ad watched during the wait gives no second crate.
            TestAds.NextAdFinishes = true;
            Press(social.watchAdSlot);
            Player.Frame();
            Assert.Equal(1, CrateCount());
        }

        [Fact]
        public void SharingGoesToEachNetworkAndGivesNothingWithoutALogin()
        {
            Assert.True(Boot("Main"));
            SocialWindow social = Game.socialWindow;
            // The share slots come in a fixed order, VK and then Twitter, and all of them show
            // when the window opens.
            Assert.Equal(new[] { SocialManager.SocialPlatform.VK, SocialManager.SocialPlatform.Twitter }, social.shareSlots.Select(slot => slot.platform));
            Press(MainSceneManager.Current.questionButton);
            Assert.True(WaitWindow(social));
            Assert.All(social.shareSlots, slot => Assert.True(slot.gameObject.activeSelf));

            // Each slot starts only its own network's login: the first press never calls
            // Twitter's.
            Press(social.shareSlots[0]);
            Assert.Contains(Player.Log, e => e.message == "Vk Call Auth");
            Assert.Contains(Player.Log, e => e.message.StartsWith("Fail Auth Vk: 5"));
            Assert.DoesNotContain(Player.Log, e => e.message == "Call Twitter Auth");
            Press(social.shareSlots[1]);
            Assert.Contains(Player.Log, e => e.message == "Call Twitter Auth");
            Assert.Contains(Player.Log, e => e.message.StartsWith("Twitter LoginFail="));

            // Without a login nothing is given: no spanners, the slots stay visible and no share
            // record is saved.
            Assert.Equal(0UL, GameManager.PlayerSpanners);
            Assert.All(social.shareSlots, slot => Assert.True(slot.gameObject.activeSelf));
            Assert.False(PlayerPrefs.HasKey(GameManager.Encrypt("socialShaer_VK")));
            Assert.False(Game.smallPreloaderCanvas.gameObject.activeSelf);
        }

        [Fact]
        public void RatingTheGameOpensTheStoreAndHidesTheSlotForGood()
        {
            Assert.True(Boot("Main"));
            RateGameSlot slot = OpenWithRateSlot();
            Assert.True(slot.gameObject.activeSelf);

            // Pressing rate hides the slot and opens the store page built from googleMarketId.
            Press(slot);
            Assert.False(slot.gameObject.activeSelf);
            Assert.Contains(Player.Log, e => e.message == "Application.OpenURL: market://details?id=" + slot.googleMarketId);

            // The hidden state survives a restart.
            Restart();
            Assert.True(Boot("Main"));
            Assert.False(OpenWithRateSlot().gameObject.activeSelf);
        }

        /// <summary>Opens the free-rewards window and gives its rate slot.</summary>
        static RateGameSlot OpenWithRateSlot()
        {
            Game.socialWindow.OpenWindow();
            Assert.True(WaitWindow(Game.socialWindow));
            // The true argument includes inactive children, so the slot is found even when hidden,
            // and exactly one must exist.
            return Assert.Single(Game.socialWindow.GetComponentsInChildren<RateGameSlot>(true));
        }
    }
}
