/*
 * Plays named audio events on AudioSource objects drawn from per-event pools under one persistent
 * manager. PlayEvent makes sure the static Instance exists, finds the event and honours its
 * cooldown. It then takes a source from GetAudioSource, copies the event's clip, mixer, volume,
 * pitch and 3D settings onto it, and may schedule the source's destruction or deactivation. Each
 * event owns its pool array and fill count, allocated in Awake or lazily on first play.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;


public class AudioManager : MonoBehaviour
{
  public GameObject AudioSourcePrefab;
  public AudioMixerGroup DefaultMixerGroup;
  public AudioEvent[] Events;

  public AudioClip NewOneShot;
  public AudioClip NewOneLoop;

  public Audio3DSettingsPreset[] SpatialSettingPresets = new Audio3DSettingsPreset[] { };

  public float IncrementalPlayDeadzone = 0.0f;

  /// <summary>
  /// Maps each pooled source to its latest scheduled deactivation so a replay can cancel it;
  /// entries are overwritten, not removed.
  /// </summary>
  Dictionary<AudioSource, Coroutine> pendingDeactivations = new Dictionary<AudioSource, Coroutine>();

  /// <summary>
  /// Pitch multipliers stepped through by PlayIndex when an event has IncrementPerPlay set; e.g.
  /// the fourth quick play (PlayIndex 3) uses 9/8 = 1.125.
  /// </summary>
  public float[] Pitches = new float[] { 1f, 25f / 24f, 16f / 15f, 9f / 8f, 75f / 64f, 6f / 5f, 5f / 4f, };

  /// <summary>
  /// Events with no spatial blend are switched to preset spatial settings, which TryFindEvent then
  /// copies in.
  /// </summary>
  public void EnsureAudioEventsSpatializedCheck()
  {
    foreach (AudioEvent e in Events)
    {
      if (e.SpatialBlend == 0)
      {
        e.SpatialSettingsType = SpatialSettingsType.Preset;
      }
    }
  }

  /// <summary>
  /// Each event gets a fresh array of PoolSize empty slots, so sources pooled before are no longer
  /// referenced by it.
  /// </summary>
  public void AllocatePools()
  {
    foreach (AudioEvent e in Events)
    {
      e.SourcePool = new AudioSource[e.PoolSize];
      e.SourceIndex = 0;
    }
  }

  void Awake()
  {
    Instance = this;
    DontDestroyOnLoad(this.gameObject);

    AllocatePools();
  }

  /// <summary>
  /// Returns a source for one play. With forceNew it is a new unpooled object. Otherwise it is the
  /// first free source among the SourceIndex filled slots, then a new slot if the pool has room,
  /// and finally the pooled source that has played longest. Null comes back only when the pool is
  /// full and every source reports time 0.
  /// </summary>
  public AudioSource GetAudioSource(AudioEvent audioEvent, Vector3 position, bool forceNew)
  {
    if (forceNew)
    {
      GameObject p = GameObject.Instantiate(Instance.AudioSourcePrefab, position, Quaternion.identity) as GameObject;
      p.SetActive(true);
      AudioSource s = p.GetComponent<AudioSource>();
      s.transform.SetParent(Instance.transform);
      return s;
    }

    for (int i = 0; i < audioEvent.SourceIndex; ++i)
    {
      AudioSource source = audioEvent.SourcePool[i];

      // A null slot means its object was destroyed, so it is recreated in place.
      if (source == null)
      {
        GameObject p = GameObject.Instantiate(Instance.AudioSourcePrefab, position, Quaternion.identity) as GameObject;
        p.SetActive(true);
        source = p.GetComponent<AudioSource>();
        source.transform.SetParent(Instance.transform);
        audioEvent.SourcePool[i] = source;
        return source;
      }

      // A source that stopped, ran past its clip or was deactivated by DoDeactivateDelayed counts
      // as free and is reused.
      if (source.isPlaying && source.time < source.clip.length && source.gameObject.activeInHierarchy)
      {
        continue;
      }

      source.gameObject.SetActive(true);
      source.transform.SetParent(Instance.transform);
      source.transform.position = position;
      audioEvent.SourcePool[i] = source;
      return source;
    }

    // Reached only when every filled slot is busy; the new source takes the next slot and raises
    // the count, so slots below SourceIndex have no gaps.
    if (audioEvent.SourceIndex < audioEvent.SourcePool.Length)
    {
      GameObject p = GameObject.Instantiate(Instance.AudioSourcePrefab, position, Quaternion.identity) as GameObject;
      p.SetActive(true);
      AudioSource s = p.GetComponent<AudioSource>();
      s.transform.SetParent(Instance.transform);
      audioEvent.SourcePool[audioEvent.SourceIndex] = s;
      audioEvent.SourceIndex++;
      return s;
    }

    // steal the sound that has played the longest
    AudioSource best = null;
    // Starting at 0 means a source at time 0 is never picked; e.g. times 0.4, 1.2 and 0.9 steal
    // the second.
    float mostTime = 0f;
    for (int i = 0; i < audioEvent.SourceIndex; ++i)
    {
      AudioSource source = audioEvent.SourcePool[i];
      if (source.time > mostTime)
      {
        mostTime = source.time;
        best = source;
      }
    }
    // A stolen source is moved to the new play's place, as a reused one is.
    if (best != null)
    {
      best.transform.SetParent(Instance.transform);
      best.transform.position = position;
    }
    return best;
  }

  /// <summary>
  /// A scene object named AudioManager is preferred over loading the prefab from Resources, and the
  /// spawned copy takes that name so a later lookup finds it.
  /// </summary>
  public static void EnsureInstance()
  {
    if (Instance == null)
    {
      GameObject go = GameObject.Find("AudioManager");
      if (go != null)
      {
        Instance = go.GetComponent<AudioManager>();
        return;
      }

      Object prefab = Resources.Load("Prefabs/Support/AudioManager");
      var e = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
      e.name = "AudioManager";

      Instance = e.GetComponent<AudioManager>();
    }
  }

  /// <summary>
  /// Attach a transform to an active AudioSource
  /// </summary>
  public static AudioSource PlayEventAttachTransform(string eventName, Transform transform)
  {
    // The source is placed at the transform's position, then parented so it follows it; a null
    // from PlayEvent (unknown event, cooldown, no source) is passed through.
    AudioSource a = PlayEvent(eventName, transform.position);
    if (a == null)
    {
      return null;
    }
    a.transform.SetParent(transform);
    return a;
  }


  /// <summary>
  /// Tries to find an AudioEvent given its event name
  /// </summary>
  public AudioEvent TryFindEvent(string eventName)
  {
    // Returns the first event with a matching name, or null. For preset events the preset is
    // copied into SpatialSettings on each lookup, so PresetIndex must index SpatialSettingPresets.
    AudioEvent e = null;
    for (int i = 0; i < Events.Length; i++)
    {
      if (Events[i].Name == eventName)
      {
        e = Events[i];
        break;
      }
    }
    if (e != null && e.SpatialSettingsType == SpatialSettingsType.Preset)
    {
      e.SpatialSettings = SpatialSettingPresets[e.PresetIndex];
    }
    return e;
  }

  /// <summary>
  /// Convenience method for playing an event without a transform or position
  /// </summary>
  public static AudioSource PlayEvent(string eventName)
  {
    return PlayEvent(eventName, Vector3.zero);
  }

  /// <summary>
  /// Plays audio events with an audiosource at a position, not attached to a transform
  /// </summary>
  public static AudioSource PlayEvent(string eventName, Vector3 position)
  {
    EnsureInstance();
    AudioEvent e = Instance.TryFindEvent(eventName);

    if (e == null)
    {
      return null;
    }

    // Covers events whose pool Awake never allocated.
    if (e.SourcePool == null)
    {
      e.SourcePool = new AudioSource[e.PoolSize];
      e.SourceIndex = 0;
    }

    // A play inside the cooldown is dropped before TimeLastPlayed changes, so the cooldown counts
    // from the last accepted play.
    if (Time.time < e.TimeLastPlayed + e.Cooldown)
    {
      return null;
    }

    AudioSource source = Instance.GetAudioSource(e, position, e.DoNotPool || e.Loop);

    if (source == null)
    {
      return null;
    }

    source.gameObject.name = eventName;

    // Plays closer together than IncrementalPlayDeadzone climb PlayIndex, and a longer gap resets
    // it. E.g. with a 0.5 s deadzone, plays at 10.3 and 10.7 s after one at 10.0 s each add one,
    // and a play at 12.0 s returns it to 0.
    if (Time.time < e.TimeLastPlayed + Instance.IncrementalPlayDeadzone)
    {
      e.PlayIndex++;
    }
    else
    {
      e.PlayIndex = 0;
    }
    e.TimeLastPlayed = Time.time;

    // With no clips the source keeps the clip it already had; a null entry picked at random aborts
    // the play.
    if (e.Clips.Length > 0)
    {
      AudioClip randomClip = e.Clips[UnityEngine.Random.Range(0, e.Clips.Length)];
      if (randomClip == null)
      {
        return null;
      }
      source.clip = randomClip;
    }

    source.outputAudioMixerGroup = e.MixerGroup != null ? e.MixerGroup : Instance.DefaultMixerGroup;
    source.loop = e.Loop;
    source.volume = e.Volume;

    // Ramp up to the next pitch after playing the baseline
    float pitch = 1 + UnityEngine.Random.Range(-e.PitchRange, e.PitchRange);
    // Incremental pitch replaces the random variation and clamps at the table end: PlayIndex 10
    // with seven entries uses 5/4.
    if (e.IncrementPerPlay > 0)
    {
      pitch = Instance.Pitches[Mathf.Min(Instance.Pitches.Length - 1, e.PlayIndex)];
    }
    source.pitch = pitch;

    source.minDistance = e.SpatialSettings.MinDistance;
    source.maxDistance = e.SpatialSettings.MaxDistance;

    source.spatialize = e.SpatialBlend > 0;
    source.spatialBlend = e.SpatialBlend;
    source.reverbZoneMix = e.SpatialSettings.ReverbZoneMix;
    source.dopplerLevel = e.SpatialSettings.DopplerLevel;
    source.spread = e.SpatialSettings.Spread;
    source.rolloffMode = e.SpatialSettings.RolloffMode;
    source.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
    source.playOnAwake = e.PlayOnAwake;

    // When PlayOnAwake is false the source is configured but not started here.
    if (e.PlayOnAwake)
    {
      source.Play();
    }

    // Unpooled one-shot objects are destroyed after one clip length, with looping off so the clip
    // ends.
    if (e.DoNotPool && e.DestroyWhenFinished)
    {
      source.loop = false;
      UnityEngine.GameObject.Destroy(source.gameObject, source.clip.length);
    }

    // A looping event's source was made outside the pool (see GetAudioSource above), so it is
    // left playing for its caller to stop.
    else if (!(e.DoNotPool || e.Loop) && e.DeactivateWhenFinished)
    {
      // Deactivating the object frees it for reuse, since GetAudioSource skips sources that are
      // inactive in the hierarchy. A deactivation still pending from the source's earlier play
      // is cancelled, so it cannot cut this play short.
      Coroutine pending;
      if (Instance.pendingDeactivations.TryGetValue(source, out pending))
      {
        Instance.StopCoroutine(pending);
      }
      Instance.pendingDeactivations[source] = Instance.StartCoroutine(Instance.DoDeactivateDelayed(source.gameObject, source.clip.length));
    }

    return source;
  }

  /// <summary>
  /// Waits in scaled time, then deactivates the object unless it was destroyed meanwhile.
  /// </summary>
  IEnumerator DoDeactivateDelayed(GameObject go, float seconds)
  {
    yield return new WaitForSeconds(seconds);
    if (go == null)
    {
      yield break;
    }
    go.SetActive(false);
  }
  public const int MusicPriorityOverride = 32;
  public static AudioManager Instance;
}
