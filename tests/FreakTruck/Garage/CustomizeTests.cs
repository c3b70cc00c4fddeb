/*
 * Walks through the garage's customise mode for roof addons and car skins. Each test prepares the
 * items (GarageTest's Addon helper, Resources.Load or Player.AddAsset) and GameManager's saved
 * money, spanners, stars and parts. It then boots the garage, opens a list and presses an item's
 * icon. Pressing an icon previews the item on garage.player and shows its buy, locked, install or
 * uninstall state. The tests press those buttons and check the price texts, the windows that open
 * and what GameManager saved. The icon index follows list order: ex1 to ex4, and skin1 to skin5.
 */
using System.Collections.Generic;
using FreakTruck;
using FreakTruck.Base;
using FreakTruck.Garage;
using FreakTruck.MainScene;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Garage
{
    public class CustomizeTests : GarageTest
    {
        [Fact]
        public void AddonPreviewedBoughtInstalledAndUninstalled()
        {
            // ex1 becomes a money item and is marked available for Car1. 1000 pays its $500 price
            // once, leaving 500.
            BaseAddon rack = Addon("ex1");
            rack.availability = BaseAddon.Availability.ForMoney;
            GameManager.SetAvailableAddons("Car1", new HashSet<string> { "ex1" });
            GameManager.ChangeMoneyAmount(1000);
            BootGarage();

            garage.customizeButton.button.Press();
            // Sixty frames give the customise panel time to come up before its icons are pressed.
            Player.Run(60);
            Assert.True(garage.customizePanel.activeSelf);
            // Two mount icons are shown, and the first one opens the Roof list.
            Assert.Equal(2, garage.customizeAddonIconsCont.childCount);
            Child<AddonPanelIcon>(garage.customizeAddonIconsCont, 0).button.Press();
            Player.Run(60);
            Assert.True(garage.carAddonWindow.activeSelf);
            Assert.Equal("Roof", garage.carAddonTypeField.generalText.text);
            // The press previews the addon before it is bought: it is already on the player's Roof
            // mount while the buy window is showing.
            Child<AddonPanelIcon>(garage.carAddonContainer, 0).button.Press();

            Assert.True(garage.buyAddonWindow.activeSelf);
            Assert.Same(rack, garage.player.addedAddons[Roof]);
            Assert.Equal("$500", garage.addonMoneyPriceField.generalText.text);
            // Buying pays for the addon and records it, but fits nothing. Install then saves ex1
            // under Roof, and uninstall removes that entry, leaving the map empty.
            garage.addonBuyButton.button.Press();
            Assert.Equal(500UL, GameManager.PlayerMoney);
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
        public void SkinPreviewedBoughtAndInstalled()
        {
            // Loaded so the preview can be checked as the very same asset.
            BaseSkin skin = Resources.Load<BaseSkin>("FreakTruck/PlayerCars/Car1/Skins/skin2");
            GameManager.ChangeMoneyAmount(1500);
            BootGarage();

            garage.customizeButton.button.Press();
            Player.Run(60);
            garage.openColorsButton.button.Press();
            Player.Run(60);
            Assert.True(garage.carColorWindow.activeSelf);
            Assert.Equal(2, garage.carColorContainer.childCount);
            Child<AddonPanelIcon>(garage.carColorContainer, 1).button.Press();

            Assert.True(garage.buyColorWindow.activeSelf);
            Assert.Same(skin, garage.player.skin);
            // The price text separates thousands with a space.
            Assert.Equal("$1 000", garage.colorMoneyPriceField.generalText.text);
            // Buying adds skin2 to the bought list but leaves skin1 installed. Only install
            // switches the saved skin, and the install button hides after that.
            garage.colorBuyButton.button.Press();
            Assert.Equal(500UL, GameManager.PlayerMoney);
            GameManager.GetBoughtSkins("Car1", out List<string> bought);
            Assert.Contains("skin2", bought);
            GameManager.GetPlayerCarData("Car1", out _, out string installed);
            Assert.Equal("skin1", installed);

            garage.colorInstallButton.button.Press();
            GameManager.GetPlayerCarData("Car1", out _, out installed);
            Assert.Equal("skin2", installed);
            Assert.False(garage.colorInstallButton.gameObject.activeSelf);
        }

        /// <summary>Customise mode, then the roof mount's addons; or the colours when colours.</summary>
        void OpenList(bool colours = false)
        {
            garage.customizeButton.button.Press();
            Player.Run(60);
            if (colours) garage.openColorsButton.button.Press();
            else Child<AddonPanelIcon>(garage.customizeAddonIconsCont, 0).button.Press();
            Player.Run(60);
        }

        /// <summary>
        /// Presses the icon at this index in the list OpenList opened: the colour list when colours
        /// is set, otherwise the roof addons.
        /// </summary>
        void Pick(int item, bool colours = false)
        {
            Child<AddonPanelIcon>(colours ? garage.carColorContainer : garage.carAddonContainer, item).button.Press();
        }

        [Fact]
        public void AddonsSellForMoneyOrSpannersAndStayLockedUntilTheirStarsOrParts()
        {
            // The roof list holds, in order, ex1 as loaded, ex2 as premium at 10 spanners, ex3
            // opened by 3 stars and ex4 by 4 parts. One star earned on level 1 and one ex4 part
            // make the progress texts read 1/3 and 1/4. 15 spanners pay for ex2 once, leaving 5,
            // and 300 money is too little for ex1.
            BaseAddon premium = Addon("ex2");
            premium.addonType = BaseAddon.AddonType.Premium;
            premium.spannerToOpen = 10;
            BaseAddon starred = Addon("ex3");
            starred.availability = BaseAddon.Availability.FromStars;
            starred.starsToOpen = 3;
            BaseAddon parted = Addon("ex4");
            parted.availability = BaseAddon.Availability.ForParts;
            parted.partsToOpen = 4;
            GameManager.SetCompanyLevelStatus(1, MapLevelStatus.Stars1);
            GameManager.SetAddonsParts("Car1", new Dictionary<string, int> { { "ex4", 1 } });
            GameManager.ChangeMoneyAmount(300);
            GameManager.ChangeSpannersAmount(15);
            BootGarage();
            OpenList();

            Pick(1);
            Assert.Equal("10", garage.addonSpannerPriceField.generalText.text);
            garage.addonBuyButton.button.Press();
            Assert.Equal(5UL, GameManager.PlayerSpanners);
            GameManager.GetBoughtAddonsIDs("Car1", out List<string> bought);
            Assert.Equal(new[] { "ex2" }, bought);

            Pick(2);
            // A star-locked addon shows the locked button with stars earned against stars needed.
            // Pressing it opens the stars window with the number needed.
            Assert.True(garage.addonLockedButton.gameObject.activeSelf);
            Assert.Equal("1/3", garage.addonEnoughStarsField.generalText.text);
            garage.addonLockedButton.button.Press();
            Assert.True(garage.itemStarsWindow.gameObject.activeSelf);
            Assert.Equal("3", garage.itemStarsField.generalText.text);

            Pick(3);
            // A parts-locked addon opens the progress window instead, with parts held against
            // parts needed.
            garage.addonLockedButton.button.Press();
            Assert.True(garage.itemProgressWindow.gameObject.activeSelf);
            Assert.Equal("1/4", garage.itemProgressField.generalText.text);

            Pick(0);
            // Because 300 is too little for ex1, after 150 frames the customise panel is closed
            // and the shop shows its crates panel. Money and the bought list stay unchanged.
            garage.addonBuyButton.button.Press();
            Player.Run(150);
            Assert.True(garage.shopPanels[2].gameObject.activeSelf);
            Assert.False(garage.customizePanel.activeSelf);
            Assert.Equal(300UL, GameManager.PlayerMoney);
            GameManager.GetBoughtAddonsIDs("Car1", out bought);
            Assert.Equal(new[] { "ex2" }, bought);
        }

        [Fact]
        public void SkinsSellForMoneyOrSpannersOnceTheCampaignOrPartsOpenThem()
        {
            // The skins in list order are skin1 to skin5. skin3 is premium at 10 spanners, skin2
            // and skin4 open at 3 stars, and skin5 opens at 4 parts. No stars are earned, so skin2
            // is open only because it is saved as available. One skin5 part makes the progress
            // text 1/4.
            BaseSkin premium = Player.AddAsset<BaseSkin>("FreakTruck/PlayerCars/Car1/Skins/skin3");
            premium.addonType = BaseAddon.AddonType.Premium;
            premium.spannerToOpen = 10;
            BaseSkin[] starred = { Resources.Load<BaseSkin>("FreakTruck/PlayerCars/Car1/Skins/skin2"), Player.AddAsset<BaseSkin>("FreakTruck/PlayerCars/Car1/Skins/skin4") };
            foreach (BaseSkin skin in starred)
            {
                skin.availability = BaseAddon.Availability.FromStars;
                skin.starsToOpen = 3;
            }
            BaseSkin parted = Player.AddAsset<BaseSkin>("FreakTruck/PlayerCars/Car1/Skins/skin5");
            parted.availability = BaseAddon.Availability.ForParts;
            parted.partsToOpen = 4;
            GameManager.SetAvailableSkins("Car1", new HashSet<string> { "skin2" });
            GameManager.SetAddonsParts("Car1", new Dictionary<string, int> { { "skin5", 1 } });
            GameManager.ChangeMoneyAmount(300);
            GameManager.ChangeSpannersAmount(5);
            BootGarage();
            OpenList(true);

            Pick(2, true);
            Assert.Equal("10", garage.colorSpannerPriceField.generalText.text);
            // The player has 5 spanners against a price of 10, so the press opens the spanner shop
            // and spends nothing.
            garage.colorBuyButton.button.Press();
            Assert.True(GameManager.Current.spannerShopCanvas.gameObject.activeSelf);
            Assert.Equal(5UL, GameManager.PlayerSpanners);

            Pick(3, true);
            garage.colorLockedButton.button.Press();
            Assert.True(garage.itemStarsWindow.gameObject.activeSelf);
            Assert.Equal("3", garage.itemStarsField.generalText.text);

            Pick(4, true);
            Assert.Equal("1/4", garage.colorEnoughPartsField.generalText.text);
            garage.colorLockedButton.button.Press();
            Assert.True(garage.itemProgressWindow.gameObject.activeSelf);

            // The campaign opened skin2 for money, and 300 is too little for it: the shop.
            Pick(1, true);
            Assert.Equal("$1 000", garage.colorMoneyPriceField.generalText.text);
            garage.colorBuyButton.button.Press();
            Player.Run(150);
            Assert.True(garage.shopPanels[2].gameObject.activeSelf);
            Assert.False(garage.customizePanel.activeSelf);
            GameManager.GetBoughtSkins("Car1", out List<string> bought);
            // Only the starting skin1 is in the bought list, so nothing was bought.
            Assert.Equal(new[] { "skin1" }, bought);
            Assert.Equal(300UL, GameManager.PlayerMoney);
        }
    }
}
