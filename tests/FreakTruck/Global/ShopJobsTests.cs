/*
 * Buys spanner packs and the special offer through the spanners shop and checks what the player
 * receives. A purchase is completed only after TestStore.NextPurchasePaid is set. Before that, a
 * press changes nothing and the small preloader is left hidden. Offers are seeded into the prefab
 * before Boot, and the Date helper turns times into offer dates.
 */
using System;
using FreakTruck;
using FreakTruck.Base;
using FreakTruck.Garage;
using FreakTruck.MainScene;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Global
{
    /// <summary>Spanner packs and the special offer, bought through the store stand-in.</summary>
    public class ShopJobsTests : GlobalTest
    {
        /// <summary>
        /// Copies the date down to the minute, so seconds are dropped.
        /// </summary>
        internal static SpecialOfferSlot.SpecialOfferDate Date(DateTime date)
        {
            return new SpecialOfferSlot.SpecialOfferDate { year = date.Year, month = date.Month, days = date.Day, hours = date.Hour, minutes = date.Minute };
        }

        [Fact]
        public void ASpannerPackStaysUnpaidUntilTheStorePaysThenItsSpannersAreAdded()
        {
            // A pack switched off in the prefab gets no visible slot in the shop.
            Prefab.spannerPacks[1].enabled = false;
            Assert.True(Boot("Main"));

            Game.ShowSpannersShop();
            Assert.True(WaitWindow(Game.spannerShopCanvas));
            SpannerPackSlot shown = Game.spannerShop.spannerPackSlots[0];
            Assert.Equal("A few spanners", Text(shown.nameField));
            Assert.Equal("10", Text(shown.amountField));
            Assert.Equal(Game.GetSpannerPackFromID("spanners10").localizedPrice, Text(shown.priceField));
            Assert.False(Game.spannerShop.spannerPackSlots[1].gameObject.activeSelf);

            // The first press is not paid, so no spanners are added.
            Press(shown);
            Assert.Equal(0UL, GameManager.PlayerSpanners);
            Assert.False(Game.smallPreloaderCanvas.gameObject.activeSelf);

            TestStore.NextPurchasePaid = true;
            Press(shown);
            // The paid press adds the pack's 10 spanners and updates the menu's spanner counter
            // right away.
            Assert.Equal(10UL, GameManager.PlayerSpanners);
            Assert.Equal("10", Text(MainSceneManager.Current.spannerTextField));
            Assert.False(Game.smallPreloaderCanvas.gameObject.activeSelf);
            Press(Game.closeSpannerShop);
            Assert.True(WaitWindow(Game.spannerShopCanvas, false));
        }

        [Fact]
        public void TheCurrentSpecialOfferIsShownAndItsPurchaseGivesSpannersMoneyAndCrates()
        {
            DateTime now = DateTime.UtcNow;
            Prefab.specialOffers = new[]
            {
                new GameManager.SpecialOffer
                {
                    serviceID = "starter", startTime = Date(now.AddHours(-1)), durationInHours = 48, discount = 0.5f, money = 1000, spanners = 5,
                    crates = new[] { new SpecialOfferSlot.SpecialCrates { type = BonusKitType.Diamond, amount = 1 }, new SpecialOfferSlot.SpecialCrates { type = BonusKitType.Metal, amount = 2 } },
                },
                new GameManager.SpecialOffer { serviceID = "later", priority = 9, startTime = Date(now.AddDays(1)) },
            };
            Player.AddAsset<SpecialOfferSlot>("FreakTruck/SpecialOffers/starter");
            Assert.True(Boot("Main"));

            Game.ShowSpannersShop();
            Player.Frame();
            Assert.Equal("starter", SpannersShop.currentOffer.serviceID);
            SpecialOfferSlot slot = Game.spannerShop.currentOfferSlot;
            Assert.True(Game.spannerShop.offerSlotCont.gameObject.activeSelf);
            // starter began 1 hour ago and runs 48 hours, so a little under 47 hours are left and
            // the timer reads 1d 22h.
            Assert.StartsWith("1d 22h ", Text(slot.timeField));
            string currency = " " + SpannersShop.currentOffer.isoCurrencyCode;
            Assert.Equal(SpannersShop.currentOffer.price.ToString("N") + currency, Text(slot.newPriceField));
            // With discount 0.5 the old price shown is the price doubled. Both are formatted with
            // N and followed by the currency code.
            Assert.Equal((SpannersShop.currentOffer.price * 2).ToString("N") + currency, Text(slot.lastPriceField));

            // Unpaid, the offer gives nothing: money stays at 0.
            Press(slot);
            Assert.Equal(0UL, GameManager.PlayerMoney);

            TestStore.NextPurchasePaid = true;
            Press(slot);
            // The paid offer gives its spanners, its money and its crates. Both metal crates
            // arrive already opened, and the menu shows the money grouped as $1 000.
            Assert.Equal(5UL, GameManager.PlayerSpanners);
            Assert.Equal(1000UL, GameManager.PlayerMoney);
            var crates = GameManager.GetPlayerCrates();
            Assert.Single(crates[BonusKitType.Diamond]);
            Assert.Equal(2, crates[BonusKitType.Metal].FindAll(k => k.IsOpened).Count);
            Assert.Equal("$1 000", Text(MainSceneManager.Current.moneyTextField));
        }
    }
}
