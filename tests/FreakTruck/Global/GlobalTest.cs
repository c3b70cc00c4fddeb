using System;
using System.Reflection;
using FreakTruck;
using FreakTruck.Garage;
using FreakTruck.UI;
using Tests.FreakTruck.Host;
using UnityEngine;
using UnityEngine.StandIn;

namespace Tests.FreakTruck.Global
{
    /// <summary>
    /// Base of the tests of GameManager's windows and services: boots the menu with the GameManager
    /// prefab's windows and canvases closed, as the prefab holds them.
    /// </summary>
    public abstract class GlobalTest : BootTest
    {
        protected static GameManager Game { get { return GameManager.Current; } }

        /// <summary>Boots the menu with the GameManager prefab's windows and canvases closed.</summary>
        protected static bool BootMain(Action sceneContent = null)
        {
            GameManager prefab = Prefab;
            foreach (FieldInfo field in typeof(GameManager).GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (typeof(UIWindow).IsAssignableFrom(field.FieldType) || field.FieldType == typeof(Canvas))
                    ((Component)field.GetValue(prefab)).gameObject.SetActive(false);
            return Boot("Main", sceneContent);
        }

        protected static void Press(BaseGarageButton button)
        {
            button.button.Press();
        }

        /// <summary>Runs frames until the window has opened (or closed) and its animation ended.</summary>
        protected static bool WaitWindow(UIWindow window, bool open = true, int maxFrames = 200)
        {
            return Player.RunUntil(() => window.gameObject.activeSelf == open && !window.windowAnim.IsPlaying, maxFrames);
        }

        protected static string Text(FakeShadowedText field)
        {
            return field.generalText.text;
        }
    }
}
