/*
 * Debug menu row that shows read-only text next to its label.
 */
using TMPro;

namespace FreakTruck.DebugMenu
{
    public class DebugInfoField : DebugMenuField
    {
        public TMP_Text infoField;
    }
}
