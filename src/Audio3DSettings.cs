/*
 * Holds serializable 3D audio source settings with inspector ranges, plus a preset subclass that
 * adds a Name; SetValuesFrom copies every settings field from another instance.
 */
using UnityEngine;


[System.Serializable]
public class Audio3DSettings {
	public AudioRolloffMode RolloffMode;

	[Range(0f, 5f)]
	public float DopplerLevel;

	[Range(0f, 360f)]
	public float Spread = 0;

	[Range(0f, 1.1f)]
	public float ReverbZoneMix = 1;

	[Range(0.1f, 32f)]
	public float MinDistance = 5;
	[Range(1.0f, 512f)]
	public float MaxDistance = 40;

	/// <summary>
	/// Needs a non-null other; when given a preset, only its settings are copied, never its Name.
	/// </summary>
	public void SetValuesFrom(Audio3DSettings other) {
		RolloffMode = other.RolloffMode;
		ReverbZoneMix = other.ReverbZoneMix;
		DopplerLevel = other.DopplerLevel;
		Spread = other.Spread;
		MinDistance = other.MinDistance;
		MaxDistance = other.MaxDistance;
	}
}


[System.Serializable]
public class Audio3DSettingsPreset : Audio3DSettings {
	public string Name;
}
