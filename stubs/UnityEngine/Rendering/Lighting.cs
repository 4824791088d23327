// Stand-in for UnityEngine's Light, RenderSettings, QualitySettings, Gizmos, GL and Graphics: holders of what the game sets; drawing calls do nothing.
namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum DefaultReflectionMode { Skybox, Custom }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public enum LightType { Spot, Directional, Point, Area, Rectangle = 3, Disc }
    public enum LightShadows { None, Hard, Soft }
    public enum LightShadowResolution { FromQualitySettings = -1, Low, Medium, High, VeryHigh }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
    public enum LightmapBakeType { Realtime = 4, Baked = 2, Mixed = 1 }
    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
    }

    public sealed class RenderSettings : Object
    {
        static RenderSettings() { EngineHost.Resetting += Reset; Reset(); }
        static void Reset()
        {
            fog = false; fogMode = FogMode.ExponentialSquared; fogColor = new Color(0.5f, 0.5f, 0.5f, 1f); fogDensity = 0.01f;
            ambientMode = AmbientMode.Skybox; ambientIntensity = 1f; reflectionIntensity = 1f; reflectionBounces = 1; skybox = null;
            ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f); ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f); ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
        }
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static float ambientIntensity { get; set; }
        public static float reflectionIntensity { get; set; }
        public static int reflectionBounces { get; set; }
        public static Material skybox { get; set; }
    }

    public sealed class QualitySettings : Object
    {
        static QualitySettings() { EngineHost.Resetting += Reset; Reset(); }
        static void Reset()
        {
            antiAliasing = 0; vSyncCount = 1; maxQueuedFrames = 2; particleRaycastBudget = 4096; pixelLightCount = 4;
            asyncUploadTimeSlice = 2; asyncUploadBufferSize = 16;
        }
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; }
        public static int maxQueuedFrames { get; set; }
        public static int particleRaycastBudget { get; set; }
        public static int pixelLightCount { get; set; }
        public static int asyncUploadTimeSlice { get; set; }
        public static int asyncUploadBufferSize { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// These draw nothing in this stub; Unity draws gizmos in the Scene view when they are
        /// called from a gizmo callback.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class GL
    {
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies nothing, so dest keeps whatever it held; Unity copies source into dest through a
        /// shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void DrawTexture(Rect screenRect, Texture texture) { }
    }
}
