/*
 * Exercises the garage shop window. It covers the three panels (power-ups, spanners, crates) paged
 * with next and previous, power-up upgrades priced and saved through GameManager, and crates
 * bought for spanners. It also covers the inner crate scroll and the exit button that loads the
 * Main scene. Paging takes several frames, so Shows lets frames run until exactly one panel is
 * active. Each test seeds money, spanners, assets or crates before BootGarage and reads
 * GameManager afterwards.
 */
using System.Collections.Generic;
using FreakTruck;
using FreakTruck.Base;
using FreakTruck.Garage;
using FreakTruck.MainScene;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Garage
{
    public class ShopTests : GarageTest
    {
        /// <summary>
        /// True once exactly this panel is active and the other two, (panel + 1) % 3 and (panel +
        /// 2) % 3, are not; for panel 2 those are panels 0 and 1. Player.RunUntil is given 200
        /// frames to reach that state.
        /// </summary>
        bool Shows(int panel)
        {
            return Player.RunUntil(() => garage.shopPanels[panel].gameObject.activeSelf && !garage.shopPanels[(panel + 1) % 3].gameObject.activeSelf && !garage.shopPanels[(panel + 2) % 3].gameObject.activeSelf, 200);
        }

        [Fact]
        public void ShopOpensOnPowerUpsAndPagesThroughSpannersAndCratesBothWays()
        {
            BootGarage();

            garage.shopButton.button.Press();
            // The shop opens on power-ups. Next steps through 0, 1, 2 and wraps back to 0, and
            // previous from 0 wraps to 2.
            Assert.True(Shows(0));
            Assert.True(garage.shopWindow.gameObject.activeSelf);
            Assert.Equal(8, garage.powerUpsContainer.childCount);
            Assert.Equal("Power-ups", garage.shopNameField.generalText.text);
            garage.shopNextButton.button.Press();
            Assert.True(Shows(1));
            Assert.NotNull(garage.shopPanels[1].GetComponentInChildren<SpannersShop>());
            Assert.Equal("Spanners", garage.shopNameField.generalText.text);
            garage.shopNextButton.button.Press();
            Assert.True(Shows(2));
            Assert.Equal("Crates", garage.shopNameField.generalText.text);
            garage.shopNextButton.button.Press();
            Assert.True(Shows(0));
            garage.shopPrevButton.button.Press();
            Assert.True(Shows(2));

            // Closing must hide the window within 200 frames and leave the crates panel off as
            // well.
            garage.closeShopButton.button.Press();
            Assert.True(Player.RunUntil(() => !garage.shopWindow.gameObject.activeSelf, 200));
            Assert.False(garage.shopPanels[2].gameObject.activeSelf);
        }

        [Fact]
        public void PowerUpUpgradesPayARisingPriceAndSaveTheLevelUpToTheMaximum()
        {
            BonusManager bonuses = Resources.Load<BonusManager>("FreakTruck/BonusManager");
            // With multiplier 2 and two levels, the first level costs $400 and the second $800,
            // which 1200 covers exactly. Each level is saved as another 0.1.
            bonuses.nitroBonus.priceMultiplier = 2;
            bonuses.nitroBonus.maxLevels = 2;
            GameManager.ChangeMoneyAmount(1200);
            BootGarage();

            garage.shopButton.button.Press();
            PowerUpSlot nitro = garage.powerUpsContainer.GetChild(0).GetComponent<PowerUpSlot>();
            Assert.Equal("$400", nitro.priceField.generalText.text);
            nitro.buyButton.button.Press();
            Assert.Equal(800UL, GameManager.PlayerMoney);
            Assert.Equal(0.1f, GameManager.GetPowerUpLevel("Nitro"));
            Assert.Equal("1", nitro.levelField.generalText.text);
            Assert.Equal("$800", nitro.priceField.generalText.text);

            nitro.buyButton.button.Press();
            Assert.Equal(0UL, GameManager.PlayerMoney);
            Assert.Equal(0.2f, GameManager.GetPowerUpLevel("Nitro"));
            // At the last level the price text reads full and the button is disabled. Both
            // upgrades are counted in the statistics.
            Assert.Equal("full", nitro.priceField.generalText.text);
            Assert.False(nitro.buyButton.button.interactable);
            Assert.Equal(2UL, GameStatistic.UpgradeBonuses[BonusType.Nitro]);

            // Too little money for the shell's first level (200, times its 1.3): nothing is bought.
            PowerUpSlot shell = garage.powerUpsContainer.GetChild(1).GetComponent<PowerUpSlot>();
            Assert.Equal("$260", shell.priceField.generalText.text);
            shell.buyButton.button.Press();
            // A failed buy leaves the level at 0 and the button disabled.
            Assert.False(shell.buyButton.button.interactable);
            Assert.Equal(0f, GameManager.GetPowerUpLevel("Shell"));
        }

        [Fact]
        public void CratesPanelListsOwnedCratesAndSellsOneForSpanners()
        {
            // One Simple crate is owned and the other types get empty lists, so the open-crates
            // container starts with one slot.
            GameManager.SetPlayerCrates(new Dictionary<BonusKitType, List<BaseBonusKit>>
            {
                { BonusKitType.Simple, new List<BaseBonusKit> { BaseBonusKit.GenerateKit(BonusKitType.Simple, true) } },
                { BonusKitType.Metal, new List<BaseBonusKit>() }, { BonusKitType.Gold, new List<BaseBonusKit>() }, { BonusKitType.Diamond, new List<BaseBonusKit>() },
            });
            GameManager.ChangeSpannersAmount(15);
            BootGarage();
            BonusKitBuySlot metal = garage.cratesBuySlots[0];
            // The first buy slot becomes a Metal crate at 10 spanners after boot but before the
            // shop opens, and its price text must show that value.
            metal.kitType = BonusKitType.Metal;
            metal.price = 10;

            garage.shopButton.button.Press();
            garage.shopPrevButton.button.Press();
            Assert.True(Shows(2));
            Assert.Equal(1, garage.cratesOpenContainer.childCount);
            BonusKitOpenSlot owned = garage.cratesOpenContainer.GetChild(0).GetComponent<BonusKitOpenSlot>();
            Assert.Same(GameManager.Current.simpleKitCloseIcon, owned.button.iconImage.sprite);
            Assert.Equal("10", metal.priceField.generalText.text);

            // 15 spanners pay once, leaving 5 and adding an unlocked Metal slot after the Simple
            // one. The second press opens the spanner shop and buys nothing.
            metal.button.button.Press();
            Assert.Equal(5UL, GameManager.PlayerSpanners);
            Assert.Single(GameManager.GetPlayerCrates()[BonusKitType.Metal]);
            Assert.Equal(2, garage.cratesOpenContainer.childCount);
            BonusKitOpenSlot bought = garage.cratesOpenContainer.GetChild(1).GetComponent<BonusKitOpenSlot>();
            Assert.Same(GameManager.Current.metalKitCloseIcon, bought.button.iconImage.sprite);
            Assert.False(bought.lockImage.enabled);

            metal.button.button.Press();
            Assert.True(GameManager.Current.spannerShopCanvas.gameObject.activeSelf);
            Assert.Equal(5UL, GameManager.PlayerSpanners);
            Assert.Single(GameManager.GetPlayerCrates()[BonusKitType.Metal]);

            float top = garage.cratesScroll.content.anchoredPosition.y;
            // A drag with delta (1, 30) on the inner crate scroll must move the outer crate
            // scroll's content by 30 on y, so vertical drags pass through to the outer scroll.
            garage.cratesOpenSubScroll.OnBeginDrag(new PointerEventData { delta = new Vector2(1, 30) });
            garage.cratesOpenSubScroll.OnDrag(new PointerEventData { delta = new Vector2(1, 30) });
            Assert.Equal(top + 30, garage.cratesScroll.content.anchoredPosition.y);

            // Pressing an owned crate's slot opens the crate box canvas.
            garage.cratesOpenContainer.GetChild(0).GetComponent<BonusKitOpenSlot>().button.button.Press();
            Assert.True(GameManager.Current.kitBoxCanvas.gameObject.activeSelf);
        }

        [Fact]
        public void ExitLeavesTheGarageForTheMenu()
        {
            BootGarage();

            garage.exitButton.button.Press();

            // The event system turns off as soon as exit is pressed. Within 500 frames the Main
            // scene must be active and its manager present.
            Assert.False(garage.unityEventSystem.enabled);
            Assert.True(Player.RunUntil(() => SceneManager.GetActiveScene().name == "Main", 500));
            Assert.NotNull(MainSceneManager.Current);
        }
    }
}
