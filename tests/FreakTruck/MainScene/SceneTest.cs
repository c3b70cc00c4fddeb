using FreakTruck.Base;
using Tests.FreakTruck.Host;
using UnityEngine.StandIn;

namespace Tests.FreakTruck.MainScene
{
    /// <summary>
    /// Base of the menu and garage job tests, on the shipped cars (Car1, the default, with its roof
    /// mount, and Car2), their items and addons.
    /// </summary>
    public abstract class SceneTest : BootTest
    {
        protected const BaseAddon.AddonPositions Roof = BaseAddon.AddonPositions.Roof;

        /// <summary>An addon of the car (Car1 unless given): the shipped one, or one the test puts in the build.</summary>
        protected static BaseAddon Addon(string name, string carId = "Car1")
        {
            return Player.AddAsset<BaseAddon>("FreakTruck/PlayerCars/" + carId + "/addons/" + name);
        }
    }
}
