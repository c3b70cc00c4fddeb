/*
 * Base debug menu row, holding the label text used by the input, info, toggle and button rows.
 */
using Alnolix.Unity.Core;
using TMPro;

namespace FreakTruck.DebugMenu
{
    public class DebugMenuField : BaseObject
    {
        public TMP_Text labelField;
    }
}
