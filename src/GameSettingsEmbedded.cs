/*
 * Whenever the inspector validates this component, it reloads Default.json into the GameSettings
 * on the same GameObject unless dontUpdate is set.
 */
using UnityEngine;

public class GameSettingsEmbedded : MonoBehaviour {
    /// <summary>
    /// Flipping this in the inspector triggers OnValidate and thus a reload.
    /// </summary>
    public bool dirtyToggle = false ;
    public bool dontUpdate = false;

    public void OnValidate() {
        if (dontUpdate) {
            return;
        }

        Debug.LogFormat("GameSettingsEmbedded.OnValidate(): loading settings...");

        GameSettings ownGameSettings = GetComponent<GameSettings>();
        GameSettingsSerializeHelper.Instance.ReadSingle<GameSettings>(GameSettings.DefaultGameSettingsFile, ownGameSettings);
    }
}
