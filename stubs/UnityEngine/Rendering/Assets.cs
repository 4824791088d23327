// Stand-in for UnityEngine's graphics assets (Texture, Texture2D, RenderTexture, Sprite, Font, Mesh): plain holders of size and data.
using System;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        byte[] raw = Array.Empty<byte>();
        public TextureFormat format { get; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        /// <summary>
        /// mipChain and linear are ignored, so no mip levels or colour-space setting are kept,
        /// unlike Unity's Texture2D.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width; this.height = height; format = textureFormat;
        }
        public void LoadRawTextureData(byte[] data) => raw = (byte[])data.Clone();
        public byte[] GetRawTextureData() => (byte[])raw.Clone();
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        static RenderTexture() => EngineHost.Resetting += () => active = null;
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        /// <summary>
        /// The pivot is stored as passed. Unity's Sprite.Create takes the pivot normalised to the
        /// rect and reports Sprite.pivot in pixels, so (0.5, 0.5) stays (0.5, 0.5) here.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot };
    }

    public sealed class Font : Object
    {
        public Material material { get; set; }
        public Font() : this("") { }
        public Font(string name) { this.name = name; material = new Material((Shader)null) { name = name }; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = Array.Empty<Vector3>();
        Vector2[] uvs = Array.Empty<Vector2>();
        int[] tris = Array.Empty<int>();

        public Bounds bounds { get; set; }
        public int vertexCount => verts.Length;
        // Like Unity: getters hand out copies, and setting vertices recomputes the bounds.
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = (Vector3[])(value ?? Array.Empty<Vector3>()).Clone(); RecalculateBounds(); } }
        public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])(value ?? Array.Empty<int>()).Clone(); }
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = (Vector2[])(value ?? Array.Empty<Vector2>()).Clone(); }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (var v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            var b = new Bounds(); b.SetMinMax(min, max); bounds = b;
        }
        public void Clear() { verts = Array.Empty<Vector3>(); uvs = Array.Empty<Vector2>(); tris = Array.Empty<int>(); bounds = default; }

        internal object instanceOwner;
        internal override Object CloneObject() => Copy(null);
        internal Mesh Copy(object owner) => new Mesh { name = owner != null ? name + " Instance" : name, verts = verts, uvs = uvs, tris = tris, bounds = bounds, instanceOwner = owner };
    }
}
