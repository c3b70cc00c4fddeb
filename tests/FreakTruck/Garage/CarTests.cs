/*
 * Drives the garage's car browser and car purchases through its buttons. Each test seeds saved
 * state through GameManager (owned or available cars, money, spanners, fitted addons, unlock
 * stars) and calls BootGarage. It then presses the next, previous and buy buttons and uses WaitCar
 * to wait until the shown car changes. The assertions read which panel is up, the text fields, and
 * what GameManager has saved as the player car, money, ownership and statistics.
 */
using System.Collections.Generic;
using FreakTruck;
using FreakTruck.Base;
using FreakTruck.Garage;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Garage
{
    public class CarTests : GarageTest
    {
        /// <summary>
        /// Saves the car as the player's with skin1 and empty addon, skin, part and count
        /// collections. The tests that follow treat the car as owned after this.
        /// </summary>
        static void Buy(string carId)
        {
            GameManager.SetPlayerCarData(carId, "skin1", new Dictionary<BaseAddon.AddonPositions, BaseAddon>(), new List<BaseAddon>(), new List<BaseSkin>(), new HashSet<string>(), new Dictionary<string, int>());
        }

        static void MakeAvailable(string carId)
        {
            // Replaces the whole available-car map with this single car, mapped to an empty
            // string. The garage then shows the car with its buy panel instead of a lock.
            GameManager.SetAvailableCars(new Dictionary<string, string> { { carId, string.Empty } });
        }

        [Fact]
        public void BrowsingOntoAnOwnedCarSelectsIt()
        {
            Buy("Car2");
            BootGarage();
            // The garage opens on Car1 even though Car2 is owned. Browsing onto Car2 is enough to
            // make it the player car; no buy press is needed.
            Assert.Equal("Car1", garage.showingCarID);

            garage.nextCarButton.button.Press();
            WaitCar("Car2");

            Assert.Equal("Car2", GameManager.PlayerCarID);
            Assert.True(garage.boughtCarPanel.activeSelf);
            Assert.Equal("Monster", garage.carNameField1.generalText.text);
            Assert.True(garage.carsParamsContainer.gameObject.activeSelf);

            garage.prevCarButton.button.Press();
            WaitCar("Car1");
            Assert.Equal("Car1", GameManager.PlayerCarID);

            // Pressed again while the car shrinks (before Car1 has gone, so back from it is Car2), Car2 still grows back to full size.
            garage.nextCarButton.button.Press();
            Player.Run(2);
            garage.prevCarButton.button.Press();
            WaitCar("Car2");
        }

        [Fact]
        public void BuyingACarWithoutTheMoneyOpensTheCratesThenWithItOwnsAndSelectsIt()
        {
            MakeAvailable("Car2");
            // 499 is one below Car2's $500 price. With it, the buy press must open the shop on the
            // crates panel (index 2) and leave the money unchanged. After one more is added, the
            // same press spends the money down to 0.
            GameManager.ChangeMoneyAmount(499);
            BootGarage();
            garage.nextCarButton.button.Press();
            WaitCar("Car2");
            Assert.True(garage.availableCarPanel.activeSelf);
            Assert.Equal("$500", garage.moneyCarPriceField.generalText.text);

            garage.moneyCarBuyButton.button.Press();
            Player.Run(5);
            Assert.True(garage.shopWindow.gameObject.activeSelf);
            Assert.True(garage.shopPanels[2].gameObject.activeSelf);
            Assert.Equal(499UL, GameManager.PlayerMoney);

            GameManager.ChangeMoneyAmount(1);
            garage.moneyCarBuyButton.button.Press();
            Assert.Equal(0UL, GameManager.PlayerMoney);
            Assert.Equal("Car2", GameManager.PlayerCarID);
            // A car bought this way is saved as owned with skin1 installed, and it is counted once
            // in the statistics.
            GameManager.GetPlayerCarData("Car2", out bool bought, out string skin);
            Assert.True(bought);
            Assert.Equal("skin1", skin);
            Assert.True(garage.boughtCarPanel.activeSelf);
            Assert.Equal(1, GameStatistic.BoughtCars);
        }

        [Fact]
        public void StatsPanelTotalsTheCarWithItsFittedAddons()
        {
            BaseAddon rack = Addon("ex1");
            rack.healthMultiply = 1.2f;
            rack.addedHealth = 10;
            // ex1 multiplies health by 1.2 and adds 10. It is fitted on Car1's roof before the
            // garage boots, so the stats panel must include it in its totals.
            GameManager.SetSelectedAddons("Car1", new Dictionary<BaseAddon.AddonPositions, string> { { Roof, "ex1" } });
            BootGarage();

            garage.openCarStatsButton.button.Press();

            Assert.True(garage.carStatsPanel.gameObject.activeSelf);
            Transform slots = garage.carStatsPanel.slotsContainer;
            Assert.Equal(5, slots.childCount);
            Assert.Equal("130", Child<StatsPanelSlot>(slots, 0).plusParamLine.valueField.generalText.text);
            // Slot 3 shows the flat addition and slot 4 shows the 1.2 multiplier as +20%, both
            // inside the green colour tag.
            Assert.Equal("<color=#56FF56>+10</color>", Child<StatsPanelSlot>(slots, 3).plusParamLine.valueField.generalText.text);
            Assert.Equal("<color=#56FF56>+20%</color>", Child<StatsPanelSlot>(slots, 4).plusParamLine.valueField.generalText.text);
        }

        [Fact]
        public void ACarNotYetUnlockedShowsTheStarsItNeedsAndIsNotSelected()
        {
            // The car the next button brings up needs six stars. With none earned it stays locked:
            // the lock panel and image show, customise is disabled, and the player car stays Car1.
            Prefab.playerCars[1].starsForOpen = 6;
            BootGarage();
            garage.nextCarButton.button.Press();
            WaitCar("Car2");

            Assert.True(garage.notAvailableCarPanel.activeSelf);
            Assert.False(garage.availableCarPanel.activeSelf);
            Assert.True(garage.carBlockImage.activeSelf);
            Assert.False(garage.customizeButton.button.interactable);
            Assert.Equal("Car1", GameManager.PlayerCarID);
            garage.notAvailableCarButton.button.Press();
            Assert.True(garage.carLockedWindow.gameObject.activeSelf);
            Assert.Equal("6", garage.carLockedStarsField.generalText.text);
        }

        [Fact]
        public void AnUnlockedCarSellsForSpannersOrSendsToTheSpannerShop()
        {
            MakeAvailable("Car2");
            // The player has four spanners against a price of 5, so the first press only opens the
            // spanner shop and buys nothing. With one more spanner the same press spends all 5 and
            // selects the car.
            GameManager.ChangeSpannersAmount(4);
            BootGarage();
            garage.nextCarButton.button.Press();
            WaitCar("Car2");
            Assert.Equal("5", garage.spannerCarPriceField.generalText.text);

            garage.spannerCarBuyButton.button.Press();
            Assert.True(GameManager.Current.spannerShopCanvas.gameObject.activeSelf);
            GameManager.GetPlayerCarData("Car2", out bool bought, out _);
            Assert.False(bought);

            GameManager.ChangeSpannersAmount(1);
            garage.spannerCarBuyButton.button.Press();
            Assert.Equal(0UL, GameManager.PlayerSpanners);
            GameManager.GetPlayerCarData("Car2", out bought, out _);
            Assert.True(bought);
            Assert.Equal("Car2", GameManager.PlayerCarID);
        }
    }
}
