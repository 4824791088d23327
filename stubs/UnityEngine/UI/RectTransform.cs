// Stand-in for RectTransform's layout part: anchors, pivot and size with Unity's rect maths (no layout pass).
namespace UnityEngine
{
    public partial class RectTransform
    {
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin { get => m_AnchorMin; set => KeepAnchored(() => m_AnchorMin = value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => KeepAnchored(() => m_AnchorMax = value); }
        public Vector2 pivot { get => m_Pivot; set => KeepAnchored(() => m_Pivot = value); }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                float ax = Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), ay = Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y);
                return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
            }
        }
        public Vector2 anchoredPosition
        {
            get { var p = localPosition; return new Vector2(p.x, p.y) - AnchorReference; }
            set { var r = AnchorReference; localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }
        void KeepAnchored(System.Action change) { var a = anchoredPosition; change(); anchoredPosition = a; }

        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                var size = m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, new Vector2(pr.width, pr.height));
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
    }
}
