// Stand-in for UnityEngine.XR (XRSettings, XRDevice): by default no headset is present; the host part may set the device model.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        static XRSettings() => EngineHost.Resetting += () => { renderViewportScale = 1f; eyeTextureResolutionScale = 1f; };
        public static float renderViewportScale { get; set; } = 1f;
        public static float eyeTextureResolutionScale { get; set; } = 1f;
    }

    public static class XRDevice
    {
        static XRDevice() => EngineHost.Resetting += () => model = "";
        // Empty when no headset is present, as Unity; the host part sets it to act as a device.
        public static string model { get; set; } = "";
        public static bool isPresent => !string.IsNullOrEmpty(model);
    }
}
