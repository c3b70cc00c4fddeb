using System.Collections.Generic;
using FreakTruck;
using FreakTruck.Base;
using FreakTruck.Garage;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Garage
{
    public class CustomizeTests : GarageTest
    {
        [Fact]
        public void J29_AddonPreviewedBoughtInstalledAndUninstalled()
        {
            RoofMount("ex1");
            BaseAddon rack = Addon("ex1");
            rack.moneyPrice = 300;
            rack.availability = BaseAddon.Availability.ForMoney;
            GameManager.SetAvailableAddons("Car1", new HashSet<string> { "ex1" });
            GameManager.ChangeMoneyAmount(1000);
            BootGarage();

            garage.customizeButton.button.Press();
            Player.Run(60);
            Assert.True(garage.customizePanel.activeSelf);
            Assert.Equal(1, garage.customizeAddonIconsCont.childCount);
            Child<AddonPanelIcon>(garage.customizeAddonIconsCont, 0).button.Press();
            Player.Run(60);
            Assert.True(garage.carAddonWindow.activeSelf);
            Child<AddonPanelIcon>(garage.carAddonContainer, 0).button.Press();

            Assert.True(garage.buyAddonWindow.activeSelf);
            Assert.Same(rack, garage.player.addedAddons[Roof]);
            Assert.Equal("$300", garage.addonMoneyPriceField.generalText.text);
            garage.addonBuyButton.button.Press();
            Assert.Equal(700UL, GameManager.PlayerMoney);
            GameManager.GetBoughtAddonsIDs("Car1", out List<string> bought);
            Assert.Equal(new[] { "ex1" }, bought);
            Assert.Equal(1, GameStatistic.BoughtAddons);

            garage.addonInstallButton.button.Press();
            GameManager.GetSelectedAddons("Car1", out Dictionary<BaseAddon.AddonPositions, string> fitted);
            Assert.Equal("ex1", fitted[Roof]);
            Assert.True(garage.addonUninstallButton.gameObject.activeSelf);

            garage.addonUninstallButton.button.Press();
            GameManager.GetSelectedAddons("Car1", out fitted);
            Assert.Empty(fitted);
        }

        [Fact]
        public void J30_SkinPreviewedBoughtAndInstalled()
        {
            BaseSkin red = Player.AddAsset<BaseSkin>("FreakTruck/PlayerCars/Car1/Skins/skin2");
            red.skinName = "Red";
            red.moneyPrice = 200;
            GameManager.ChangeMoneyAmount(500);
            BootGarage();

            garage.customizeButton.button.Press();
            Player.Run(60);
            garage.openColorsButton.button.Press();
            Player.Run(60);
            Assert.True(garage.carColorWindow.activeSelf);
            Assert.Equal(2, garage.carColorContainer.childCount);
            Child<AddonPanelIcon>(garage.carColorContainer, 1).button.Press();

            Assert.True(garage.buyColorWindow.activeSelf);
            Assert.Same(red, garage.player.skin);
            Assert.Equal("$200", garage.colorMoneyPriceField.generalText.text);
            garage.colorBuyButton.button.Press();
            Assert.Equal(300UL, GameManager.PlayerMoney);
            GameManager.GetBoughtSkins("Car1", out List<string> bought);
            Assert.Contains("skin2", bought);
            GameManager.GetPlayerCarData("Car1", out _, out string installed);
            Assert.Equal("skin1", installed);

            garage.colorInstallButton.button.Press();
            GameManager.GetPlayerCarData("Car1", out _, out installed);
            Assert.Equal("skin2", installed);
            Assert.False(garage.colorInstallButton.gameObject.activeSelf);
        }
    }
}
