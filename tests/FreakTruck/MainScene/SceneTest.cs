using System;
using System.Collections.Generic;
using System.Reflection;
using FreakTruck;
using FreakTruck.Base;
using Tests.FreakTruck.Host;
using UnityEngine;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace Tests.FreakTruck.MainScene
{
    /// <summary>
    /// Base of the menu and garage job tests. A blank scene gives all the fields of one type the same
    /// placeholder (every button of the menu is one button, and a prefab's parts lie outside it); a
    /// built scene holds an object per field. Separate gives the scene's fields objects of their own,
    /// Own makes one more scene object. The GameManager prefab gets what these jobs read from it past
    /// the boot: the two cars the garage browses (Car1, the default, and Car2, its prefab's name and
    /// health) and a UI sound source of its own (each UI sound plays on a copy of it). RoofMount and
    /// Addon give Car1 a roof mount and the addons offered there.
    /// </summary>
    public abstract class SceneTest : BootTest
    {
        static int owned;

        protected SceneTest()
        {
            GameManager prefab = Resources.Load<GameManager>("FreakTruck/GameManager");
            prefab.playerCars = new[]
            {
                new GameManager.PlayerCarItem { carId = "Car1", carName = "Truck" },
                new GameManager.PlayerCarItem { carId = "Car2", carName = "Monster", starsForOpen = 6 },
            };
            PlayerVehicle car2 = Resources.Load<PlayerVehicle>("FreakTruck/PlayerCars/Car2/Player");
            car2.carName = "Monster";
            car2.vehicleHealth = 100;
            prefab.uiAudioSource.source = prefab.uiAudioSource.gameObject.AddComponent<AudioSource>();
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

        /// <summary>
        /// Gives each field of target, and of the scene objects it holds, an object of its own inside
        /// the object that holds it (as a prefab holds its parts) where the field shares its object
        /// with another or holds one from outside.
        /// </summary>
        protected static void Separate(Component target)
        {
            Separate(target, new HashSet<Object> { target });
        }

        static void Separate(Component target, HashSet<Object> seen)
        {
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Object value = field.GetValue(target) as Object;
                Transform place = value is Component component ? component.transform : value is GameObject go ? go.transform : null;
                if (place == null) continue;
                if (!seen.Add(value) || !Within(place, target.transform))
                    field.SetValue(target, Own(value.GetType(), target.transform, seen));
                else if (value.GetType().Assembly == typeof(GameManager).Assembly)
                    Separate((Component)value, seen);
            }
        }

        static bool Within(Transform place, Transform holder)
        {
            for (; place != null; place = place.parent)
                if (place == holder) return true;
            return false;
        }

        /// <summary>
        /// A scene object of its own, as a scene holds it: woken once its fields are its own; ui: on a
        /// RectTransform, as a UI object is.
        /// </summary>
        protected static T Own<T>(Transform parent = null, bool ui = false) where T : Object
        {
            return (T)Own(typeof(T), parent, new HashSet<Object>(), ui);
        }

        static Object Own(Type type, Transform parent, HashSet<Object> seen, bool ui = false)
        {
            GameObject holder = new GameObject(type.Name);
            holder.SetActive(false);
            holder.transform.SetParent(parent, false);
            Object own = Object.Instantiate(Resources.Load("Tests/own" + ++owned + "/" + type.Name, type), holder.transform);
            if (own is Component component)
            {
                if (ui) component.gameObject.AddComponent<RectTransform>();
                Separate(component, seen);
            }
            holder.SetActive(true);
            return own;
        }
    }
}
