using System.Linq;
using FreakTruck.Garage;
using Tests.FreakTruck.MainScene;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Garage
{
    /// <summary>
    /// Base of the garage job tests: boots into the garage with its windows closed, the three shop
    /// panels, one crate for sale, the camera point of the roof mount, the content of the crates
    /// scroll, the shadow of the car's spanner price, a mount icon prefab on a UI transform and the
    /// item prices each in a panel of its own (the garage shows and hides a price's panel); then
    /// waits for the shown car.
    /// </summary>
    public abstract class GarageTest : SceneTest
    {
        protected GarageManager garage;

        protected static T Child<T>(Transform container, int index) where T : Component
        {
            return container.GetChild(index).GetComponent<T>();
        }

        protected void BootGarage()
        {
            Assert.True(Boot("Garage", () =>
            {
                garage = GarageManager.Current;
                garage.shopPanels = Enumerable.Range(0, 3).Select(i => new GameObject("shopPanel").AddComponent<RectTransform>()).ToArray();
                foreach (RectTransform panel in garage.shopPanels) panel.gameObject.SetActive(false);
                garage.cratesBuySlots = new[] { Object.Instantiate(Resources.Load<BonusKitBuySlot>("Parts/BonusKitBuySlot"), garage.cratesBuyContainer) };
                garage.cratesScroll.content = new GameObject("content").AddComponent<RectTransform>();
                garage.customizeCameraPoints.Add(new GarageManager.GarageCameraPoint { addonPosition = Roof });
                garage.customizeAddonIconPrefab = Resources.Load<AddonPanelIcon>("Parts/AddonPanelIcon");
                garage.customizeAddonIconPrefab.gameObject.AddComponent<RectTransform>();
                foreach (Component price in new Component[] { garage.colorMoneyPriceField, garage.colorSpannerPriceField, garage.addonMoneyPriceField, garage.addonSpannerPriceField })
                    price.transform.SetParent(new GameObject("pricePanel").transform);
                garage.spannerCarPriceField.shadowTexts = new TMP_Text[] { garage.spannerCarPriceField.generalText };
                foreach (Component window in new Component[] { garage.shopWindow, garage.carLockedWindow, garage.itemProgressWindow, garage.itemStarsWindow, garage.carStatsPanel })
                    window.gameObject.SetActive(false);
                foreach (GameObject window in new[] { garage.buyAddonWindow, garage.buyColorWindow, garage.carAddonWindow, garage.hintWindow })
                    window.SetActive(false);
            }));
            Assert.True(Player.RunUntil(() => garage.player != null, 100));
        }

        /// <summary>Runs until the browsing has shown carId and grown it back.</summary>
        protected void WaitCar(string carId)
        {
            Assert.True(Player.RunUntil(() => garage.showingCarID == carId && garage.playerCarPoint.localScale == Vector3.one, 200));
        }
    }
}
