// Stand-in for UnityEngine's renderers (Renderer, MeshRenderer, LineRenderer, TrailRenderer, SpriteRenderer, MeshFilter, TextMesh): plain holders; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Renderer : Component
    {
        Material[] shared = Array.Empty<Material>();

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set => shared = (Material[])(value ?? Array.Empty<Material>()).Clone();
        }
        // As Unity: the first read gives this renderer its own copy of the shared material (a copied
        // renderer shares the original's materials until it reads its own).
        public Material material
        {
            get { if (shared.Length == 0) return null; Own(0); return shared[0]; }
            set { sharedMaterial = value; if (value != null) value.instanceOwner = this; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < shared.Length; i++) Own(i); return (Material[])shared.Clone(); }
            set { sharedMaterials = value; foreach (var m in shared) if (m != null) m.instanceOwner = this; }
        }
        void Own(int i)
        {
            var m = shared[i];
            if (m == null || ReferenceEquals(m.instanceOwner, this)) return;
            shared[i] = new Material(m) { name = m.name + " (Instance)", instanceOwner = this };
        }

        protected virtual Bounds LocalBounds => GetComponent<MeshFilter>() is MeshFilter f && f.sharedMesh != null ? f.sharedMesh.bounds : default;

        // World-space box around the local bounds, as Unity computes it.
        public Bounds bounds
        {
            get
            {
                var lb = LocalBounds;
                var m = transform.localToWorldMatrix;
                Vector3 c = m.MultiplyPoint3x4(lb.center), e = lb.extents, we = Vector3.zero;
                for (int r = 0; r < 3; r++)
                    we[r] = Mathf.Abs(m[r, 0]) * e.x + Mathf.Abs(m[r, 1]) * e.y + Mathf.Abs(m[r, 2]) * e.z;
                return new Bounds(c, we * 2f);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh
        {
            get
            {
                var m = sharedMesh;
                if (m != null && !ReferenceEquals(m.instanceOwner, this)) sharedMesh = m = m.Copy(this);
                return m;
            }
            set { sharedMesh = value; if (value != null) value.instanceOwner = this; }
        }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public bool useWorldSpace { get; set; } = true;
        public int positionCount { get => points.Length; set => Array.Resize(ref points, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            points[index] = position;
        }
        public Vector3 GetPosition(int index) => points[index];
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public bool emitting { get; set; } = true;
        /// <summary>
        /// Does nothing, as this stub keeps no trail points; Unity removes all points of the trail.
        /// </summary>
        public void Clear() { }
    }

    /// <summary>
    /// Bounds come only from a MeshFilter, so without one this gives an empty box at the object's
    /// position; Unity takes them from the sprite.
    /// </summary>
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
        public Color color { get; set; } = Color.white;
    }
}
