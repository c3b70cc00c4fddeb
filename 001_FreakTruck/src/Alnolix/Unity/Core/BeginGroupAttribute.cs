/*
 * Attribute types that only carry data, all derived from Unity's PropertyAttribute so property
 * drawers can target them; BeginGroupAttribute holds a header, a box option and whether to close
 * the previous group, true by default.
 */
using UnityEngine;

namespace Alnolix.Unity.Core
{
    public class AlnolixAttribute : PropertyAttribute { }

    public class AlnolixEditorAttribute : AlnolixAttribute { }

    public class BeginGroupAttribute : AlnolixEditorAttribute
    {
        public string header;
        public bool useBox;
        public bool closePrevious;

        public BeginGroupAttribute(string header, bool useBox = false, bool closePrevious = true)
        {
            this.header = header;
            this.useBox = useBox;
            this.closePrevious = closePrevious;
        }
    }

    public class EndGroupBeforeAttribute : AlnolixEditorAttribute { }

    public class EndGroupAfterAttribute : AlnolixEditorAttribute { }

    public class AccurateNumberAttribute : AlnolixEditorAttribute { }

    public class EditableObject : MonoBehaviour
    {

    }
}
