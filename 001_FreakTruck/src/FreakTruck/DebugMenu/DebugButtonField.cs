/*
 * Debug menu row whose control is a button with a color and a click listener.
 */
using TMPro;
using UnityEngine.UI;

namespace FreakTruck.DebugMenu
{
    public class DebugButtonField : DebugMenuField
    {
        public Button buttonField;
    }
}
