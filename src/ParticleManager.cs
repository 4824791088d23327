using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class ParticleEffectSystemType
{
    public HardwareSetup.DeviceType TypeOverride;
    public GameObject PrefabOverride;
};

[System.Serializable]
public class ParticleEffect
{
  public string Name;                           // Effect name
  public GameObject ParticlePrefab;             // Quick editor access to base particle
  public bool Loop;                             // Do we loop it after it has ended ?
  public bool PlayOnAwake = true;               // Play on awake of prefab
  public bool DoNotCache;                       // Do not find instances of this effect in the game
  public bool DestroyWhenFinished = true;       // Destroy when it finished playing
  [System.NonSerialized]
  public List<ParticleSystem> Cache = new List<ParticleSystem>(); // Particles that are currently not active in the scene
  public ParticleEffectSystemType[] Overrides;  // Device type overrides
};

public class ParticleManager : MonoBehaviour
{
    // Instance
    public static ParticleManager Instance;

    // References
    public GameObject NewEffect;
    public ParticleEffect[] Effects;

    // Settings
    public HardwareSetup.DeviceType DebugOverride = HardwareSetup.DeviceType.NULL;

    // Ensure lifetime instance
    public static void EnsureInstance()
    {
        if (Instance == null)
        {
            var objs = GameObject.Find("ParticleManager");
            if (objs != null)
            {
                Instance = objs.GetComponent<ParticleManager>();
                // The device override is applied once, when the instance is found or made. Effects
                // registered later do not get it.
                Instance.SetupDeviceSpecificEffects();
            }
            else
            {

                var prefab = Resources.Load("Prefabs/Support/ParticleManager");
                var go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
                go.name = "ParticleManager";
                Instance = go.GetComponent<ParticleManager>();
                Instance.SetupDeviceSpecificEffects();
            }
        }
    }

    // Called on setup
    private void SetupDeviceSpecificEffects()
    {
        var head = HardwareSetup.GetHeadDevice();
        if (DebugOverride != HardwareSetup.DeviceType.NULL)
        {
            head = DebugOverride;
        }

        foreach (var effect in Effects)
        {
            foreach (var effectOverride in effect.Overrides)
            {
                if (effectOverride.TypeOverride == head)
                {
                    // This replaces the base prefab on the shared effect entry; the first matching
                    // override wins.
                    effect.ParticlePrefab = effectOverride.PrefabOverride;
                    break;
                }
            }
        }
    }

    // Get effect by name
    public ParticleEffect GetEffect(string effectName)
    {
        foreach (var effect in Effects)
        {
            if (effect != null && effect.Name == effectName)
            {
                return effect;
            }
        }
        return null;
    }

    // Get instance of particle from cache or create it
    public ParticleSystem GetSystem(ParticleEffect effect)
    {

        ParticleSystem instance = null;

        // Get cached unused effect
        foreach (var ps in effect.Cache)
        {
            if (ps != null && !ps.gameObject.activeInHierarchy)
            {
                instance = ps;
            }
        }

        // Current cache instance
        if (instance != null)
        {
            // Detaching first stops an effect that was reused after being attached to a transform
            // from following its old parent.
            instance.transform.SetParent(null);
            instance.gameObject.SetActive(true);  // Resume playing
            return instance;
        }

        // Create new instance not currently in scene
        var prefab = effect.ParticlePrefab;
        if (prefab == null)
            return null;

        var obj = GameObject.Instantiate(prefab);
        obj.name = effect.Name;
        var ns = obj.GetComponent<ParticleSystem>();
        if (!effect.DoNotCache)
        {
            effect.Cache.Add(ns);
        }

        return ns;

    }

    // Play effect attached to transform
    public static ParticleSystem PlayEffectAttachTransform(string effectName, Transform attachTo)
    {

        if (attachTo == null)
        {
            // Could not find prefab
            Debug.LogWarningFormat("The attached transform target for \"{0}\" is null!", effectName);
            return null;
        }

        // Attach it to that object and play it from there
        var ps = PlayEffect(effectName, attachTo.position, attachTo.rotation);
        if (ps == null)
            return null;
        ps.transform.SetParent(attachTo);
        ps.transform.ResetAll();

        return ps;
    }

    // Play effect at position with no rotation
    public static ParticleSystem PlayEffect(string effectName, Vector3 position)
    {
        return PlayEffect(effectName, position, Quaternion.identity);
    }

    // Play effect at certain position and rotation
    public static ParticleSystem PlayEffect(string effectName, Vector3 position, Quaternion rotation)
    {
        EnsureInstance();

        // Get effect from cache or find it in registered index
        var effect = Instance.GetEffect(effectName);
        if (effect == null)
        {
            //Could not find effect effect by name
            Debug.LogWarningFormat("Could not find particle effect: \"{0}\" - maybe a typo?", effectName);
            return null;
        }

        var obj = Instance.GetSystem(effect);
        if (obj == null)
        {
            return null;
        }

        // Assign transforms
        var tr = obj.transform;
        tr.position = position;
        tr.rotation = rotation;

        // Reset scale in case we have previously scaled it or dirty data
        tr.localScale = Vector3.one;

        // Co-routine used to cleanup dead effect in regular interval
        if (effect.DestroyWhenFinished)
        {
            Instance.StartCoroutine(Instance.DoHandleEffectEnd(effect, obj));
        }

        // Assing looping
        var main = obj.main;
        // These must be set on every play, because a cached system keeps the settings from its
        // previous use.
        main.loop = effect.Loop;
        main.playOnAwake = effect.PlayOnAwake;

        // Play !
        if (effect.PlayOnAwake)
        {
            obj.Play(true);
        }

        return obj;
    }

    // CO-ROUTINE!

    // Co-routine that polls the particle effect and will end when the particle effect ends
    IEnumerator DoHandleEffectEnd(ParticleEffect effect, ParticleSystem ps)
    {
        // Wait a frame so the system has been started before it is polled.
        yield return null;

        // Polled ten times a second; a looping effect keeps this coroutine alive until it is
        // stopped or destroyed.
        while (ps != null && ps.isPlaying)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Remove from cache
        if (ps == null)
        {
            if (!effect.DoNotCache)
            {
                // A destroyed system leaves a null entry in the cache; those entries are pruned
                // here.
                effect.Cache.RemoveAll((ParticleSystem e) =>
                {
                    return e == null;
                });
            }
            yield break;
        }

        // Destroy/Reuse the gameobject when it is done playing
        if (effect.DestroyWhenFinished)
        {
            if (effect.DoNotCache)
            {
                Destroy(ps.gameObject);
            }
            else
            {
                // Reuse it after next play
                ps.gameObject.SetActive(false);
            }
        }

    }
}
