// Stand-in for Unity's UnityEngine.RectTransform: a Transform placed by anchors, pivot, size and
// anchored position inside its parent's rectangle. The anchored position is what is kept; the
// local position follows from it and from the parent's rect, as in Unity.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_AnchoredPosition;

        RectTransform() { }

        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
        public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }

        Rect ParentRect
        {
            get
            {
                RectTransform parentRect = m_Parent as RectTransform;
                return parentRect != null ? parentRect.rect : new Rect(0f, 0f, 0f, 0f);
            }
        }

        public Rect rect
        {
            get
            {
                Rect parent = ParentRect;
                Vector2 size = m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, parent.size);
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                Rect parent = ParentRect;
                Vector2 anchor = new Vector2(m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x,
                    m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y);
                return new Vector2(parent.x + parent.width * anchor.x, parent.y + parent.height * anchor.y);
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 xy = AnchorReference + m_AnchoredPosition;
            return new Vector3(xy.x, xy.y, m_LocalPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            m_AnchoredPosition = new Vector2(value.x, value.y) - AnchorReference;
            m_LocalPosition.z = value.z;
        }

        public Vector2 offsetMin
        {
            get { return m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta -= offset;
                m_AnchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        internal void CopyRectFrom(RectTransform source)
        {
            m_AnchorMin = source.m_AnchorMin;
            m_AnchorMax = source.m_AnchorMax;
            m_Pivot = source.m_Pivot;
            m_SizeDelta = source.m_SizeDelta;
            m_AnchoredPosition = source.m_AnchoredPosition;
        }
    }
}
