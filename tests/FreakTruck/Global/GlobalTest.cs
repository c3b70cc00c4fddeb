/*
 * Gives subclasses three shortcuts: the running GameManager, pressing the Button inside a
 * BaseGarageButton, and reading the text of a FakeShadowedText's generalText.
 */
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

        protected static string Text(FakeShadowedText field)
        {
            return field.generalText.text;
        }
    }
}
