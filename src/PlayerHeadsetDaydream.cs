using UnityEngine;

/// <summary>
/// Abstract the specific implementation of the player's headset
/// </summary>
public class PlayerHeadsetDaydream : MonoBehaviour {

    /// <summary>
    /// Declares an empty per-frame method.
    /// </summary>
    public void Update() {
    }
}
