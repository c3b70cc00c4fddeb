/*
 * Runs the garage's crate-opening flow from the main menu and checks what ends up in the save.
 * SaveCrates writes crates to the player's save before Boot, and each test opens one with
 * ShowKitBoxWindow and presses the window's buttons. TakeRewards then drives frames until the
 * opening ends, closing each reward window as it appears. Afterwards the tests read money,
 * spanners, crates, addon data and statistics back from GameManager and GameStatistic.
 */
using System.Collections.Generic;
using System.Reflection;
using FreakTruck;
using FreakTruck.Base;
using FreakTruck.Garage;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Global
{
    /// <summary>
    /// Opening crates, in the menu (the garage's crates panel redraws itself on each change
    /// and needs the garage scene's content; its slots call ShowKitBoxWindow as these tests do).
    /// </summary>
    public class CrateJobsTests : GlobalTest
    {
        /// <summary>
        /// Runs frames, closing each reward window once it has opened, as the player does, until the
        /// crate's or cell's opening has ended.
        /// </summary>
        static bool TakeRewards()
        {
            // The opening in progress is kept in a non-public field, so it is read by reflection;
            // while it is non-null a crate or cell is still paying out.
            FieldInfo opening = typeof(GameManager).GetField("openBonisKit", BindingFlags.NonPublic | BindingFlags.Instance);
            // Each reward window is paired with the close button the player would press for it, so
            // any mix of rewards can be taken whatever order they come in.
            var windows = new Dictionary<UIWindow, BaseGarageButton>
            {
                { Game.moneyRewardWindow, Game.moneyRewardCloseButton1 }, { Game.spannersRewardWindow, Game.spannersRewardCloseButton2 },
                { Game.partsRewardWindow, Game.partsRewardCloseButton1 }, { Game.addonRewardWindow, Game.addonRewardCloseButton2 },
                { Game.emptyRewardWindow, Game.emptyRewardCloseButton1 },
            };
            // Gives up after 1000 frames, so the method returns false when an opening never ends,
            // and the tests assert on that result.
            return Player.RunUntil(() =>
            {
                // A window is closed only once it is showing and its animation has stopped, so a
                // press never lands while it is still opening.
                foreach (var window in windows)
                    if (window.Key.gameObject.activeSelf && !window.Key.windowAnim.IsPlaying) Press(window.Value);
                return opening.GetValue(Game) == null;
            }, 1000);
        }

        static Dictionary<BonusKitType, List<BaseBonusKit>> SaveCrates(params BaseBonusKit[] kits)
        {
            // The caller's kits are added to the lists ParseKits(null) returns, one per kit type,
            // and the result is written to the save so Boot loads these crates.
            var crates = BaseBonusKit.ParseKits(null);
            foreach (BaseBonusKit kit in kits) crates[kit.KitType].Add(kit);
            GameManager.SetPlayerCrates(crates);
            return crates;
        }

        [Fact]
        public void AClosedMetalCrateIsUnlockedForASpannerAndOpenedIntoMoneyAndAWholeAddon()
        {
            // Gives Car1 one addon, "ex1", that needs 5 parts, so the whole-addon reward has a
            // known target whose parts count can be checked afterwards.
            Player.AddAsset<CarItemsInfo>("FreakTruck/PlayerCars/Car1/itemsInfo", "{\"addons\":[{\"name\":\"ex1\",\"partsToOpen\":5,\"addonType\":1,\"availability\":8}]}");
            SaveCrates(SimpleBonusKit.GenerateKit(), MetalBonusKit.GenerateKit(false));
            // Exactly the one spanner the metal crate's unlock price asks for, so a successful
            // unlock leaves spanners at 0.
            GameManager.ChangeSpannersAmount(1);
            Assert.True(Boot("Main"));

            var crates = GameManager.GetPlayerCrates();
            Game.BeginAction(Game.ShowKitBoxWindow(crates, BonusKitType.Metal, 0));
            Player.Run(30);
            Assert.True(Game.kitBoxCanvas.gameObject.activeSelf);
            Assert.True(Game.unlockKitButton.gameObject.activeSelf);
            Assert.Equal("1", Text(Game.unlockPriceField));
            // While the crate is still locked, pressing open pays nothing: money stays at 0 after
            // a few frames.
            Press(Game.openKitButton);
            Player.Run(5);
            Assert.Equal(0UL, GameManager.PlayerMoney);

            // The unlock takes effect within the press: the spanner is spent and the saved crate
            // is already flagged as opened before any frame runs.
            Press(Game.unlockKitButton);
            Assert.Equal(0UL, GameManager.PlayerSpanners);
            Assert.True(GameManager.GetPlayerCrates()[BonusKitType.Metal][0].IsOpened);
            Player.Run(30);
            Assert.False(Game.unlockKitButton.gameObject.activeSelf);

            // The crate is now unlocked, so the same open button pays out, and TakeRewards clears
            // every reward window until the opening ends.
            Press(Game.openKitButton);
            Assert.True(TakeRewards());
            Press(Game.closeKitButton);
            Assert.True(WaitWindow(Game.kitBoxCanvas, false));

            // The money reward comes from a fixed set of four amounts rather than from a range.
            Assert.Contains(GameManager.PlayerMoney, new ulong[] { 2500, 5000, 7500, 10000 });
            var saved = GameManager.GetPlayerCrates();
            // Only the opened metal crate leaves the save; the simple crate saved next to it is
            // untouched.
            Assert.Single(saved[BonusKitType.Simple]);
            Assert.Empty(saved[BonusKitType.Metal]);
            HashSet<string> open;
            GameManager.GetAvailableAddonsIDs("Car1", out open);
            Assert.Contains("ex1", open);
            Dictionary<string, int> parts;
            GameManager.GetAddonsParts("Car1", out parts);
            // The addon reward gives all 5 parts that ex1's partsToOpen asks for, which is why ex1
            // also shows up among the open addons.
            Assert.Equal(5, parts["ex1"]);
            GameManager.GetChangedAddons("Car1", out parts);
            Assert.Equal(2, parts["ex1"]);
            Assert.Equal(1UL, GameStatistic.OpenedBonusKits[BonusKitType.Metal]);
            Assert.Equal(1, GameStatistic.OpenedAddons);
        }

        [Fact]
        public void GoldCellsAreBoughtForSpannersPickedAndTheCrateIsLostWhenLeftUnfinished()
        {
            SaveCrates(GoldBonusKit.GenerateKit(false));
            Assert.True(Boot("Main"));

            var crates = GameManager.GetPlayerCrates();
            Game.BeginAction(Game.ShowKitBoxWindow(crates, BonusKitType.Gold, 0));
            Player.Run(30);
            Press(Game.openKitButton);
            Assert.True(WaitWindow(Game.cellsWindow));
            // A fresh gold crate allows 3 cells, and every cell icon starts in its unlocked state.
            Assert.Equal("You can open 3 cells", Text(Game.cellsOpenField));
            Assert.All(Game.cellsIcons, cell => Assert.True(cell.unlocked.activeSelf));

            // With no spanners, asking for another cell sends the player to the spanner shop
            // instead of buying one.
            Press(Game.cellsOpenButton);
            Assert.True(WaitWindow(Game.spannerShopCanvas));
            // After a spanner is added, the same button buys a cell at once: spanners drop from 1
            // to 0 and the allowed count goes from 3 to 4.
            GameManager.ChangeSpannersAmount(1);
            Press(Game.cellsOpenButton);
            Assert.Equal(0UL, GameManager.PlayerSpanners);
            Assert.Equal(4, ((GoldBonusKit)GameManager.GetPlayerCrates()[BonusKitType.Gold][0]).GetOpenedCellsCount());

            // Picking cell 4 pays its reward, marks that cell as used and shows it as opened, and
            // uses up one allowance, so 4 becomes 3.
            Press(Game.cellsIcons[4].cellButton);
            Assert.True(TakeRewards());
            Assert.True(Game.cellsIcons[4].opened.activeSelf);
            var gold = (GoldBonusKit)GameManager.GetPlayerCrates()[BonusKitType.Gold][0];
            Assert.True(gold.GetCellAt(4).IsUsed);
            Assert.Equal(3, gold.GetOpenedCellsCount());

            // Closing with allowances left asks for confirmation first. Confirming removes the
            // gold crate from the save and counts it as lost, so those cells are gone.
            Press(Game.cellsCloseButton);
            Assert.True(WaitWindow(Game.skipCellsWindow));
            Press(Game.skipCellsCloseButton1);
            Assert.True(WaitWindow(Game.cellsWindow, false));
            Assert.Empty(GameManager.GetPlayerCrates()[BonusKitType.Gold]);
            Assert.Equal(1UL, GameStatistic.LostBonusKits[BonusKitType.Gold]);
        }
    }
}
