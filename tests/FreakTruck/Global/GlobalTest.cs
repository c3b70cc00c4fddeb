using FreakTruck;
using FreakTruck.Garage;
using FreakTruck.UI;
using Tests.FreakTruck.Host;
using UnityEngine.StandIn;

namespace Tests.FreakTruck.Global
{
    /// <summary>Base of the tests of GameManager's windows and services.</summary>
    public abstract class GlobalTest : BootTest
    {
        protected static GameManager Game { get { return GameManager.Current; } }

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
