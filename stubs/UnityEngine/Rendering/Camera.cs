// Stand-in for UnityEngine's Camera and Rendering.CommandBuffer: settings holders with real projection maths; nothing is rendered.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    [System.Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }

    public sealed class Camera : Behaviour
    {
        readonly List<(CameraEvent evt, CommandBuffer buffer)> buffers = new List<(CameraEvent, CommandBuffer)>();

        // The first enabled camera tagged MainCamera on an active object, as Unity.
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        // Set only while a camera renders, which never happens here.
        public static Camera current => null;

        public float fieldOfView { get; set; } = 60f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int targetDisplay { get; set; }
        public RenderTexture targetTexture { get; set; }
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public DepthTextureMode depthTextureMode { get; set; }
        public int eventMask { get; set; } = -1;

        /// <summary>
        /// Uses the whole target texture or screen size, whereas Unity gives the size of the
        /// camera's viewport rect within that target.
        /// </summary>
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        /// <summary>
        /// Does nothing in this stub; Unity renders the camera's view at once when this is called.
        /// </summary>
        public void Render() { }
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) => buffers.Add((evt, buffer));
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) => buffers.Remove((evt, buffer));
        public int commandBufferCount => buffers.Count;

        // Half the view height at the given depth along the camera's forward axis.
        float HalfHeight(float depth) => orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * depth;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float hh = HalfHeight(local.z);
            if (hh == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / (hh * aspect) * 0.5f + 0.5f, local.y / hh * 0.5f + 0.5f, local.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var t = transform;
            float hh = HalfHeight(position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * hh * aspect, (position.y - 0.5f) * 2f * hh, position.z);
            return t.position + t.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum CameraEvent { BeforeDepthTexture, AfterDepthTexture, BeforeForwardOpaque = 6, AfterForwardOpaque, BeforeSkybox = 12, AfterSkybox, BeforeImageEffects = 18, AfterImageEffects, AfterEverything }

    // Takes the commands and drops them: nothing is drawn.
    public class CommandBuffer
    {
        public string name { get; set; } = "";
        public void Clear() { }
        public void Release() { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) { }
    }
}
