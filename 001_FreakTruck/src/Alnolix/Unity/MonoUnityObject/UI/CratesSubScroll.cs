using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Alnolix.Unity.MonoUnityObject.UI
{
    /// <summary>
    /// Scroll view nested in another one: a drag that starts more across its own axis than along
    /// it is handed to parentScrollRect for its whole length, so the outer view still scrolls
    /// when the drag begins on this one.
    /// </summary>
    public class CratesSubScroll : ScrollRect
    {
        public ScrollRect parentScrollRect;

        bool dragParent;

        public override void OnBeginDrag(PointerEventData eventData)
        {
            Vector2 delta = eventData.delta;
            dragParent = parentScrollRect != null
                && (horizontal ? Mathf.Abs(delta.y) > Mathf.Abs(delta.x) : Mathf.Abs(delta.x) > Mathf.Abs(delta.y));

            if (dragParent)
                parentScrollRect.OnBeginDrag(eventData);
            else
                base.OnBeginDrag(eventData);
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (dragParent)
                parentScrollRect.OnDrag(eventData);
            else
                base.OnDrag(eventData);
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            if (dragParent)
                parentScrollRect.OnEndDrag(eventData);
            else
                base.OnEndDrag(eventData);

            dragParent = false;
        }
    }
}
