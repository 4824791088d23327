using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Golden rewards of a round: the golden bear and its fragments, the golden car's spawn window and
/// the coin frenzy they end in. Also flies spawned pickups along curves.
/// </summary>
public class PickupManager : SingletonMonoBehaviourOnDemand<PickupManager>
{
    /// <summary>
    /// Where the golden bear waits for its fragments when the scene has none of its own.
    /// </summary>
    public Vector3 GoldenBearPosition = Vector3.up * 15f;

    public int FrenzyCoinCount = 30;
    /// <summary>
    /// Seconds from the last SpawnCoinFrenzy until EventLanderFrenzyEnd; a new frenzy during one
    /// extends it.
    /// </summary>
    public float FrenzyDuration = 10f;
    public float FrenzyRadius = 20f;
    public float FrenzyCoinFlightTime = 1f;

    float goldenDropChance;
    float goldenCarAllowedAt;
    bool frenzyActive;
    float frenzyEndsAt;
    Coroutine frenzyFunc;
    Coroutine fragmentSpawnFunc;
    PickupGoldenBear spawnedBear;
    readonly Dictionary<GameObject, Coroutine> curves = new Dictionary<GameObject, Coroutine>();

    /// <summary>
    /// Made on first use, which is often in the middle of a round, so a running round is taken up
    /// at once.
    /// </summary>
    void OnEnable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;
        GameState state = SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState;
        if (state == GameState.Game || state == GameState.GameHard)
        {
            StartRound();
        }
    }

    void OnDisable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
    }

    static bool IsPlayState(GameState state)
    {
        return state == GameState.Game || state == GameState.GameHard || state == GameState.BulletHell;
    }

    void OnGameStateChanged(GameState oldState, GameState newState)
    {
        if (IsPlayState(oldState))
        {
            EndRound();
        }

        // Golden bears and cars belong to the delivery rounds only.
        if (newState == GameState.Game || newState == GameState.GameHard)
        {
            StartRound();
        }
    }

    void StartRound()
    {
        goldenDropChance = 0f;
        ResetGoldenCarSpawnChance();
        EnsureGoldenBear();
        this.StopAndNullify(ref fragmentSpawnFunc);
        if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameOptionGoldenBearsRandomFragmentSpawns)
        {
            fragmentSpawnFunc = StartCoroutine(DoSpawnRandomFragments());
        }
    }

    void EndRound()
    {
        this.StopAndNullify(ref fragmentSpawnFunc);
        if (frenzyActive)
        {
            EndFrenzy();
        }
        foreach (Coroutine curve in curves.Values)
        {
            StopCoroutine(curve);
        }
        curves.Clear();

        // A copy, since the list only shrinks once the destroyed fragments are disabled.
        foreach (PickupGoldenBearFragment fragment in new List<PickupGoldenBearFragment>(TypedObjectTracking<PickupGoldenBearFragment>.Instances))
        {
            Destroy(fragment.gameObject);
        }
        // Only the bear made here goes; its fragment count starts again with the next one.
        if (spawnedBear != null)
        {
            Destroy(spawnedBear.gameObject);
        }
        spawnedBear = null;
    }

    void EnsureGoldenBear()
    {
        if (!SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameOptionGoldenBears || TypedObjectTracking<PickupGoldenBear>.Instances.Count > 0)
        {
            return;
        }

        GameObject go = PrefabManager.Instantiate(PrefabNames.PickupGoldenBear, GoldenBearPosition, Quaternion.identity);
        spawnedBear = go != null ? go.GetComponent<PickupGoldenBear>() : null;
        if (spawnedBear != null)
        {
            // Hidden until the first fragment comes in.
            spawnedBear.Reset();
        }
    }

    //================================================================================
    // GOLDEN BEAR FRAGMENTS
    //================================================================================

    /// <summary>
    /// Each call adds GoldenBearFragmentSpawnOnDropoffChancePerPickup to the chance, up to
    /// GoldenBearFragmentSpawnOnDropoffChanceCap, then rolls it; a hit starts it again from 0.
    /// </summary>
    public bool GoldenDropChanceCheck()
    {
        GameSettings settings = SingletonMonoBehaviourOnDemand<GameSettings>.Instance;
        if (!settings.GameOptionGoldenBears)
        {
            return false;
        }

        goldenDropChance = Mathf.Min(goldenDropChance + settings.GoldenBearFragmentSpawnOnDropoffChancePerPickup, settings.GoldenBearFragmentSpawnOnDropoffChanceCap);
        if (!goldenDropChance.Roll())
        {
            return false;
        }

        goldenDropChance = 0f;
        return true;
    }

    /// <summary>
    /// A fragment, placed by the caller, or null when no fragment can count: golden bears are off,
    /// a frenzy is running, or the fragments out already fill the bear.
    /// </summary>
    public GameObject TrySpawnGoldenBearFragmentReward()
    {
        GameSettings settings = SingletonMonoBehaviourOnDemand<GameSettings>.Instance;
        if (!settings.GameOptionGoldenBears || frenzyActive)
        {
            return null;
        }

        // With an immediate start each fragment is a frenzy of its own, so no bear is needed.
        if (!settings.GameOptionGoldenBearsImmediateStart)
        {
            var bears = TypedObjectTracking<PickupGoldenBear>.Instances;
            if (bears.Count == 0 || bears[0].IsFull())
            {
                return null;
            }
            if (TypedObjectTracking<PickupGoldenBearFragment>.Instances.Count >= settings.GoldenBearFragments)
            {
                return null;
            }
        }

        return PrefabManager.Instantiate(PrefabNames.PickupGoldenBearFragment);
    }

    /// <summary>
    /// Every GoldenBearFragmentSpawnInterval seconds of a round, a fragment rises over a random
    /// drop-off zone.
    /// </summary>
    IEnumerator DoSpawnRandomFragments()
    {
        while (true)
        {
            yield return new WaitForSeconds(Mathf.Max(0.1f, SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GoldenBearFragmentSpawnInterval));

            var zones = TypedObjectTracking<DropoffZone>.Instances;
            if (zones.Count == 0)
            {
                continue;
            }

            GameObject fragment = TrySpawnGoldenBearFragmentReward();
            if (fragment == null)
            {
                continue;
            }

            Vector3 position = zones[Random.Range(0, zones.Count)].transform.position + Vector3.up * 5f;
            fragment.transform.position = position;
            fragment.transform.localScale = Vector3.zero;
            fragment.transform.DOScale(1f, 0.5f);
            ParticleManager.PlayEffect("ShinyBurst", position);
        }
    }

    //================================================================================
    // GOLDEN CAR
    //================================================================================

    /// <summary>
    /// True once the wait drawn by the last reset is over and no frenzy is running.
    /// </summary>
    public bool GoldenCarCanSpawn()
    {
        return !frenzyActive && Time.time >= goldenCarAllowedAt;
    }

    /// <summary>
    /// The next golden car may come after a wait between TrafficCarGoldenCarDelayMin and
    /// TrafficCarGoldenCarDelayMax seconds from now.
    /// </summary>
    public void ResetGoldenCarSpawnChance()
    {
        GameSettings settings = SingletonMonoBehaviourOnDemand<GameSettings>.Instance;
        goldenCarAllowedAt = Time.time + Random.Range(settings.TrafficCarGoldenCarDelayMin, settings.TrafficCarGoldenCarDelayMax);
    }

    //================================================================================
    // COIN FRENZY
    //================================================================================

    /// <summary>
    /// Bursts FrenzyCoinCount honey coins out of position to points up to FrenzyRadius around it,
    /// and raises EventLanderFrenzyStart unless a frenzy is already running. Uncollected coins go
    /// when the frenzy ends.
    /// </summary>
    public void SpawnCoinFrenzy(Vector3 position)
    {
        frenzyEndsAt = Time.time + FrenzyDuration;
        if (!frenzyActive)
        {
            frenzyActive = true;
            EventManager.LanderEvent frenzyStart = SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderFrenzyStart;
            if (frenzyStart != null)
            {
                frenzyStart(FirstLander());
            }
        }
        if (frenzyFunc == null)
        {
            frenzyFunc = StartCoroutine(DoFrenzy());
        }

        for (int i = 0; i < FrenzyCoinCount; i++)
        {
            GameObject coin = PrefabManager.Instantiate(PrefabNames.PickupHoneyOrb, position, Quaternion.identity);
            if (coin == null)
            {
                continue;
            }

            Vector3 target = position + VectorExtension.UnitCircleXZ(Random.Range(0f, 360f)) * Random.Range(0.3f, 1f) * FrenzyRadius + Vector3.up * Random.Range(-3f, 3f);
            StartCurve(coin, target, FrenzyCoinFlightTime * Random.Range(0.75f, 1.25f));

            Pickup pickup = coin.GetComponent<Pickup>();
            if (pickup != null)
            {
                pickup.DestroyAfterTime(frenzyEndsAt - Time.time);
            }
        }
    }

    IEnumerator DoFrenzy()
    {
        while (Time.time < frenzyEndsAt)
        {
            yield return null;
        }
        frenzyFunc = null;
        EndFrenzy();
    }

    void EndFrenzy()
    {
        this.StopAndNullify(ref frenzyFunc);
        frenzyActive = false;
        EventManager.LanderEvent frenzyEnd = SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderFrenzyEnd;
        if (frenzyEnd != null)
        {
            frenzyEnd(FirstLander());
        }

        // A collected bear is gone, so the next fragments need a new one.
        GameState state = SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState;
        if (state == GameState.Game || state == GameState.GameHard)
        {
            EnsureGoldenBear();
        }
    }

    static Lander FirstLander()
    {
        var landers = TypedObjectTracking<Lander>.Instances;
        return landers.Count > 0 ? landers[0] : null;
    }

    //================================================================================
    // CURVES
    //================================================================================

    void StartCurve(GameObject obj, Vector3 target, float duration)
    {
        StopCurveForObject(obj);
        curves[obj] = StartCoroutine(DoCurve(obj, target, duration));
    }

    /// <summary>
    /// Stops any curve this manager flies the object along and leaves it where it is.
    /// </summary>
    public void StopCurveForObject(GameObject obj)
    {
        Coroutine curve;
        if (obj != null && curves.TryGetValue(obj, out curve))
        {
            StopCoroutine(curve);
            curves.Remove(obj);
        }
    }

    /// <summary>
    /// Hermite arc that leaves upward and lands softly; it gives way once the pickup is being
    /// collected, since the collection volume moves it from then on.
    /// </summary>
    IEnumerator DoCurve(GameObject obj, Vector3 target, float duration)
    {
        Transform tfm = obj.transform;
        Pickup pickup = obj.GetComponent<Pickup>();
        Vector3 start = tfm.position;
        Vector3 tanStart = (target - start) + Vector3.up * 20f;
        Vector3 tanEnd = (target - start) * 0.5f;

        float time = 0f;
        while (time < duration)
        {
            if (obj == null || (pickup != null && pickup.collected))
            {
                curves.Remove(obj);
                yield break;
            }

            tfm.position = MathExtension.Hermite(start, target, tanStart, tanEnd, time / duration);
            time += Time.deltaTime;
            yield return null;
        }

        if (obj != null)
        {
            tfm.position = target;
        }
        curves.Remove(obj);
    }
}
