using FreakTruck.Garage;
using Tests.FreakTruck.MainScene;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Garage
{
    /// <summary>Base of the garage job tests: boots into the garage and waits for the shown car.</summary>
    public abstract class GarageTest : SceneTest
    {
        protected GarageManager garage;

        protected static T Child<T>(Transform container, int index) where T : Component
        {
            return container.GetChild(index).GetComponent<T>();
        }

        protected void BootGarage()
        {
            Assert.True(Boot("Garage"));
            garage = GarageManager.Current;
            Assert.True(Player.RunUntil(() => garage.player != null, 100));
        }

        /// <summary>Runs until the browsing has shown carId and grown it back.</summary>
        protected void WaitCar(string carId)
        {
            Assert.True(Player.RunUntil(() => garage.showingCarID == carId && garage.playerCarPoint.localScale == Vector3.one, 200));
        }
    }
}
