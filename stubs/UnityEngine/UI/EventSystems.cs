// Stand-in for Unity's UnityEngine.EventSystems: the base of the UI components, and the event
// system component (stored; no pointer or key events are sent here).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
    }

    /// <summary>A pointer event as a drag handler receives it; only tests create them here.</summary>
    public class PointerEventData
    {
        public Vector2 delta { get; set; }
    }
}
