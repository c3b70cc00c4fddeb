/*
 * Debug menu row with an on/off toggle beside its label.
 */
using UnityEngine.UI;

namespace FreakTruck.DebugMenu
{
    public class DebugToggleField : DebugMenuField
    {
        public Toggle toggleField;
    }
}
