/*
 * Describes one playable sound: candidate clips, mixer routing, pooling and cooldown options,
 * volume and pitch variation, and 3D spatial settings, all editable in the inspector. Runtime
 * state such as the source pool, the play and source indices and the last play time is marked
 * NonSerialized, so it is not saved with the asset. Copy builds a fresh event carrying the
 * authored playback and spatial values.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;


[System.Serializable]
public class AudioEvent {
	public string Name;
	/// <summary>
	/// Starts as a one-element array whose only entry is null.
	/// </summary>
	public AudioClip[] Clips = new AudioClip[1];

	public AudioMixerGroup MixerGroup;

	public bool Loop = false;
	public bool PlayOnAwake = true;
	public bool DoNotPool = false;

	[ConditionalHide("DoNotPool", false, true)]
	public bool DestroyWhenFinished = false;

	[ConditionalHide("DoNotPool", true, true)]
	public bool DeactivateWhenFinished = true;

	[Tooltip("Limits same number of this sound that can be played at once")]
	[Range(1, 32)]
	public int PoolSize = 8;

	[Tooltip("Won't play another clip if one was recently played (in seconds)")]
	[Range(0, 1)]
	public float Cooldown = 0.0f;

	[NonSerialized]
	public float TimeLastPlayed;

	[NonSerialized]
	public int PlayIndex = 0;

	[NonSerialized]
	public AudioSource[] SourcePool;

	[NonSerialized]
	public int SourceIndex = 0;


	[Range(0f, 1f)]
	public float Volume = 1;
	[Range(0f, 10f)]
	public float PitchRange = 0;
	[Range(0f, 2)]
	public float IncrementPerPlay = 0;

	[HideInInspector]
	public int PresetIndex = 0;

	[Header("3D Sound")]
	[Range(0f, 1f)]
	public float SpatialBlend = 1;
	[ConditionalHide("SpatialBlend", 0, false, true)]
	public SpatialSettingsType SpatialSettingsType = SpatialSettingsType.Custom;
	[ConditionalHide("SpatialSettingsType", SpatialSettingsType.Custom, true)]
	public Audio3DSettings SpatialSettings = new Audio3DSettings();

	/// <summary>
	/// The copy shares the same Clips array and MixerGroup reference as this event; Name, PoolSize,
	/// Cooldown, DeactivateWhenFinished, SpatialSettingsType and PresetIndex keep their field
	/// defaults.
	/// </summary>
	public AudioEvent Copy() {
		AudioEvent r = new AudioEvent();
		r.Clips = Clips;
		r.DestroyWhenFinished = DestroyWhenFinished;
		r.Loop = Loop;
		r.PlayOnAwake = PlayOnAwake;
		r.DoNotPool = DoNotPool;
		r.Volume = Volume;
		r.PitchRange = PitchRange;
		r.IncrementPerPlay = IncrementPerPlay;
		r.SpatialSettings.RolloffMode = SpatialSettings.RolloffMode;
		r.SpatialBlend = SpatialBlend;
		r.SpatialSettings.ReverbZoneMix = SpatialSettings.ReverbZoneMix;
		r.SpatialSettings.DopplerLevel = SpatialSettings.DopplerLevel;
		r.SpatialSettings.Spread = SpatialSettings.Spread;
		r.SpatialSettings.MinDistance = SpatialSettings.MinDistance;
		r.SpatialSettings.MaxDistance = SpatialSettings.MaxDistance;
		r.MixerGroup = MixerGroup;
		return r;
	}
}
