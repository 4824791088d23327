using UnityEngine;
using Oculus.Platform;
using Oculus.Platform.Models;

// Actual OculusRift version, currently no anti-piracy solution implemented
public class AntiPiracyManagerOculus : MonoBehaviour {
    /// <summary>
    /// Intentionally empty; no ownership check runs for this headset.
    /// </summary>
    public void Awake() {
    }
}
