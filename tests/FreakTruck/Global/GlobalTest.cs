using System;
using FreakTruck;
using FreakTruck.Garage;
using FreakTruck.MainScene;
using FreakTruck.UI;
using Alnolix.Unity.Core;
using Tests.FreakTruck.Host;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Tests.FreakTruck.Global
{
    /// <summary>
    /// Base of the tests of GameManager's windows and services. A blank prefab or scene gives all
    /// fields of one type the same placeholder (every window of GameManager would be one window),
    /// so the windows, buttons, texts, animations, images, canvases, sliders and the UI sound
    /// source (whose AudioSource is its own) of the GameManager prefab, and the buttons and texts
    /// of the scene, get one object each (BootTest.OwnParts), as the prefab and the scene hold them,
    /// the windows and canvases closed; so do the fields inside each of them.
    /// </summary>
    public abstract class GlobalTest : BootTest
    {
        static readonly Type[] gameManagerParts = { typeof(UIWindow), typeof(BaseGarageButton), typeof(FakeShadowedText), typeof(AnimationController), typeof(Image), typeof(Canvas), typeof(Slider), typeof(PreparedAudioSource),
            typeof(DailyMissionAllSlot), typeof(SocialWindow), typeof(UnlockItemWindow) };

        protected static GameManager Game { get { return GameManager.Current; } }

        /// <summary>
        /// Boots the menu with GameManager's parts and the menu's buttons and texts each their own.
        /// On a second start the menu wires its buttons in the first frame, before they get their own.
        /// </summary>
        protected static bool BootMain(Action sceneContent = null)
        {
            foreach (UnityEngine.Object part in OwnParts(Prefab, gameManagerParts))
                if (part is UIWindow || part is Canvas) ((Component)part).gameObject.SetActive(false);
            return Boot("Main", () =>
            {
                OwnParts(MainSceneManager.Current, typeof(BaseGarageButton), typeof(FakeShadowedText));
                if (sceneContent != null) sceneContent();
            });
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
