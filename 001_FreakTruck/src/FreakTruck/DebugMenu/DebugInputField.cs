/*
 * Debug menu row with an editable text input beside its label.
 */
using TMPro;

namespace FreakTruck.DebugMenu
{
    public class DebugInputField : DebugMenuField
    {
        public TMP_InputField inputField;
    }
}
