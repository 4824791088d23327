// Stand-in for Oculus' OVRManager component and OVRPlugin: holders of the settings the game writes; no headset by default (isHmdPresent false).
using UnityEngine;

public class OVRManager : MonoBehaviour
{
    public enum TrackingOrigin { EyeLevel, FloorLevel }
    public enum TiledMultiResLevel { Off, LMSLow, LMSMedium, LMSHigh }

    public TrackingOrigin trackingOriginType = TrackingOrigin.EyeLevel;
    public bool useRecommendedMSAALevel;
    public static TiledMultiResLevel tiledMultiResLevel;
    public static bool isHmdPresent;                   // set by the host part or a test
    public static int StandInConfirmQuitShown;         // times the platform quit dialog opened
    public static bool StandInConfirmQuitAccepted;     // the user's answer: true quits the application

    static OVRManager() => EngineHost.Resetting += () =>
    {
        tiledMultiResLevel = TiledMultiResLevel.Off; isHmdPresent = false; StandInConfirmQuitShown = 0; StandInConfirmQuitAccepted = false;
    };

    // Opens the platform's quit confirmation; only with a headset present.
    public static void PlatformUIConfirmQuit()
    {
        if (!isHmdPresent) return;
        StandInConfirmQuitShown++;
        if (StandInConfirmQuitAccepted) Application.Quit();
    }
}

public static class OVRPlugin
{
    public static string productName = string.Empty;          // headset model name; empty without a headset
    public static float systemDisplayFrequency = 60f;
    public static float[] systemDisplayFrequenciesAvailable = new float[0];
    public static bool occlusionMesh;

    static OVRPlugin() => EngineHost.Resetting += () =>
    {
        productName = string.Empty; systemDisplayFrequency = 60f; systemDisplayFrequenciesAvailable = new float[0]; occlusionMesh = false;
    };
}
