using System;
using FreakTruck;
using FreakTruck.Base;
using Tests.FreakTruck.Host;
using UnityEngine;
using UnityEngine.StandIn;

namespace Tests.FreakTruck.MainScene
{
    /// <summary>
    /// Base of the menu and garage job tests. The GameManager prefab gets what these jobs read from
    /// it past the boot: the two cars the garage browses (Car1, the default, and Car2, its prefab's
    /// name and health ship). RoofMount and Addon give Car1 a roof mount and the addons offered there.
    /// </summary>
    public abstract class SceneTest : BootTest
    {
        protected SceneTest()
        {
            GameManager prefab = Prefab;
            prefab.playerCars = new[]
            {
                new GameManager.PlayerCarItem { carId = "Car1", carName = "Truck" },
                new GameManager.PlayerCarItem { carId = "Car2", carName = "Monster", starsForOpen = 6 },
            };
        }

        protected const BaseAddon.AddonPositions Roof = BaseAddon.AddonPositions.Roof;

        /// <summary>Car1 with a roof mount in its prefab, and what its items list offers there.</summary>
        protected static void RoofMount(params string[] addons)
        {
            PlayerVehicle car = Resources.Load<PlayerVehicle>("FreakTruck/PlayerCars/Car1/Player");
            Transform roof = new GameObject("roof").transform;
            roof.SetParent(car.transform);
            car.addonLocations = new[] { new BaseAddon.AddonContainer { positionType = Roof, container = roof } };
            Player.AddAsset<CarItemsInfo>("FreakTruck/PlayerCars/Car1/itemsInfo",
                "{\"addons\":[" + string.Join(",", Array.ConvertAll(addons, a => "{\"name\":\"" + a + "\",\"addonPositions\":" + (int)Roof + "}")) + "]}");
        }

        /// <summary>An addon of the car (Car1 unless given) for the roof.</summary>
        protected static BaseAddon Addon(string name, string carId = "Car1")
        {
            BaseAddon addon = Player.AddAsset<BaseAddon>("FreakTruck/PlayerCars/" + carId + "/addons/" + name);
            addon.addonPositions = Roof;
            addon.title = name;
            return addon;
        }
    }
}
