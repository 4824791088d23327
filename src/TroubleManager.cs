/*
 * Spawns bandit troubles during play. On entering Game or GameHard, Restart clears existing
 * bandits, rebuilds the weighted choice between magnet, missile launcher and mine dropper, and
 * starts three DoTroubles coroutines. These share one troubleChance value: each grows it every few
 * seconds, scales it by a sine wave of its own frequency and rolls. A hit spawns a random trouble
 * and resets the shared value for all three. Launchers and droppers are parented under a free
 * TroubleSource docking area, marking that source busy; leaving play stops the coroutines and
 * removes every bandit.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

[SelectionBase]
public class TroubleManager : SingletonMonoBehaviourOnDemand<TroubleManager>
{
    /// <summary>
    /// Weights keyed 0 for magnet, 1 for missile launcher and 2 for mine dropper; built in Restart.
    /// </summary>
    RandomWeightedHelper<int> troubleChances;

    /// <summary>
    /// Counts calls to MakeTroubleRandom since the last reset, including ones where the chosen
    /// maker found no free source.
    /// </summary>
    public int TroubleLevel;

    /// <summary>
    /// Shared by all DoTroubles coroutines and AddTroubleChance; capped at TroubleChanceCap on each
    /// roll.
    /// </summary>
    float troubleChance = 0;
    float troubleChanceIncrease = 0.01f;

    /// <summary>
    /// Console hooks that spawn a specific bandit directly, outside the chance system.
    /// </summary>
    [ConsoleCommand("bandit.magnet")]
    public static void ConsoleSpawnBanditMagnet()
    {
        TroubleManager.Instance.MakeTroubleBanditMagnet();
    }

    [ConsoleCommand("bandit.missile")]
    public static void ConsoleSpawnBanditMissileLauncher()
    {
        TroubleManager.Instance.MakeTroubleBanditMissileLauncher();
    }

    [ConsoleCommand("bandit.mine")]
    public static void ConsoleSpawnBanditMineDropper()
    {
        TroubleManager.Instance.MakeTroubleBanditMineDropper();
    }

    public void OnEnable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;
    }
    public void OnDisable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
    }
    public void OnGameStateChanged(GameState oldState, GameState newState)
    {
        // Leaving play stops the wave coroutines before clearing bandits, so none spawns during
        // the cleanup.
        if (oldState == GameState.Game || oldState == GameState.GameHard)
        {
            StopAllCoroutines();

            RemoveAllTroubles();
        }
        if (newState == GameState.Game || newState == GameState.GameHard)
        {
            Restart();
        }
    }

    public void Restart()
    {
        StopAllCoroutines();

        RemoveAllTroubles();

        // The coroutines start before troubleChances is rebuilt; this works because each first
        // waits TroubleStartDelay before MakeTroubleRandom can read it.
        StartCoroutine(DoTroubles(0.003f));
        StartCoroutine(DoTroubles(0.05f));
        StartCoroutine(DoTroubles(0.2f));
        troubleChances = new RandomWeightedHelper<int>();
        // Each weight is the settings weight times a random 0.1 to 1.0, so the bandit mix differs
        // per game; a zero setting, as in the magnets scenario, gives that bandit zero weight.
        troubleChances.Add(0, Random.Range(0.1f, 1.0f) * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TroubleChanceWeightBanditMagnets);
        troubleChances.Add(1, Random.Range(0.1f, 1.0f) * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TroubleChanceWeightBanditMissiles);
        troubleChances.Add(2, Random.Range(0.1f, 1.0f) * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TroubleChanceWeightBanditMines);
    }

    void RemoveAllTroubles()
    {
        TroubleLevel = 0;
        foreach (var o in TypedObjectTracking<BanditMagnet>.Instances)
        {
            // Destroyed after one second; until then docking-area children remain, so their
            // sources still report HasTrouble.
            Destroy(o.gameObject, 1.0f);
        }
        foreach (var o in TypedObjectTracking<BanditMissileLauncher>.Instances)
        {
            Destroy(o.gameObject, 1.0f);
        }
        foreach (var o in TypedObjectTracking<BanditMineDropper>.Instances)
        {
            Destroy(o.gameObject, 1.0f);
        }
        foreach (var o in TypedObjectTracking<BanditMissile>.Instances)
        {
            Destroy(o.gameObject, 1.0f);
        }
        foreach (var o in TypedObjectTracking<BanditMine>.Instances)
        {
            Destroy(o.gameObject, 1.0f);
        }
    }

    public void AddTroubleChance(float amount)
    {
        troubleChance += amount;
    }

    IEnumerator DoTroubles(float waveFrequency)
    {
        // In GameHard the shared chance starts at the challenge boost instead of its current
        // value.
        yield return new WaitForSeconds(SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TroubleStartDelay);
        if(SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.GameHard)
        {
            troubleChance = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.ChallengeModeToubleStartBoost;
        }
        while (true)
        {
            float delay = UnityEngine.Random.Range(1.0f, 5.0f);
            yield return new WaitForSeconds(delay);

            float boost = 0f;
            if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.GameHard)
            {
                boost = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.ChallengeModeToubleStartBoost;
            }

            // Per roll the chance grows by increase × delay, plus the same scaled by money ×
            // TroubleChanceScoreFactor; with the magnets scenario's 0.1 increase, 0 money and a
            // 4-second delay, that is 0.4.
            troubleChance += SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TroubleChanceIncrease * delay;
            troubleChance += SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TroubleChanceIncrease *
                                SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.money * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TroubleChanceScoreFactor * delay;
            // GameHard adds the boost on every roll, as well as at start and after each trouble.
            troubleChance += boost;
            troubleChance = Mathf.Min(troubleChance, SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TroubleChanceCap);
            // The sine gives a factor from -1 to 1; the frequencies 0.003, 0.05 and 0.2 have
            // periods of about 2094, 126 and 31 seconds, so the three waves rise and fall at
            // different paces.
            float factor = Mathf.Sin(Time.time * waveFrequency);
            float chance = troubleChance * factor;

            if (RandomExtension.Roll(chance))
            {
                MakeTroubleRandom();
                // A hit resets the value shared by all three coroutines, not just this one.
                troubleChance = 0;
                if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.GameHard)
                {
                    troubleChance = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.ChallengeModeToubleStartBoost;
                }
            }
        }
    }

    #region Troubles
    public void MakeTroubleRandom()
    {
        int chance = troubleChances.GetRandom();

        switch (chance)
        {
            case 0:
                MakeTroubleBanditMagnet();
                break;
            case 1:
                MakeTroubleBanditMissileLauncher();
                break;
            case 2:
                MakeTroubleBanditMineDropper();
                break;
        }

        // Raised even if the chosen maker returns without spawning anything.
        TroubleLevel++;
    }

    // Find a silo or depot that has no trouble already at it
    public TroubleSource FindTroubleSourceWithNoTrouble()
    {
        // Only sources with no child under any docking area qualify; null comes back when every
        // source is busy or none is tracked.
        var sources = TypedObjectTracking<TroubleSource>.Instances;
        var hasNoTrouble = new System.Collections.Generic.List<TroubleSource>();

        foreach (var source in sources)
        {
            if (!source.HasTrouble())
            {
                hasNoTrouble.Add(source);
            }
        }

        if (hasNoTrouble.Count <= 0)
        {
            return null;
        }

        return hasNoTrouble[UnityEngine.Random.Range(0, hasNoTrouble.Count)];
    }

    public void MakeTroubleBanditMagnet()
    {
        var lander = TypedObjectTracking<Lander>.Instances[0];

        var o = PrefabManager.Instantiate(PrefabNames.BanditMagnet);
        // A random horizontal direction from FlattenXZ and SafeNormalize, 100 units out and 20
        // below the origin; magnets need no TroubleSource.
        o.transform.position = (UnityEngine.Random.onUnitSphere.FlattenXZ().SafeNormalize()) * 100.0f + Vector3.up * -20.0f;
        SingletonMonoBehaviourOnDemand<NotificationManager>.Instance.Notify(o.transform, NotificationType.Danger);
    }

    public void MakeTroubleBanditMissileLauncher()
    {
        var lander = TypedObjectTracking<Lander>.Instances[0];

        var zoneWithin = FindTroubleSourceWithNoTrouble();
        if (zoneWithin == null)
        {
            return;
        }

        var dockingAreas = zoneWithin.banditDockingAreas;
        if (dockingAreas == null || dockingAreas.Length <= 0)
        {
            return;
        }
        var dockingArea = dockingAreas[UnityEngine.Random.Range(0, dockingAreas.Length)];

        // Parenting under the docking area is what makes TroubleSource.HasTrouble report this
        // source as busy for later picks.
        var o = PrefabManager.Instantiate(PrefabNames.BanditMissileLauncher, dockingArea, false);
        // Local position and rotation are reset so the launcher sits exactly on the docking area.
        o.transform.localPosition = Vector3.zero;
        o.transform.localRotation = Quaternion.identity;

        var launcher = o.GetComponent<BanditMissileLauncher>();
        if (launcher != null)
        {
            launcher.LandingSequence();
        }
    }

    public void MakeTroubleBanditMineDropper()
    {
        var lander = TypedObjectTracking<Lander>.Instances[0];

        var zoneWithin = FindTroubleSourceWithNoTrouble();
        if (zoneWithin == null)
        {
            return;
        }

        var dockingAreas = zoneWithin.banditDockingAreas;
        if (dockingAreas == null || dockingAreas.Length <= 0)
        {
            return;
        }
        var dockingArea = dockingAreas[UnityEngine.Random.Range(0, dockingAreas.Length)];

        // Same parenting as the launcher, so the source counts as busy while the dropper is there.
        var o = PrefabManager.Instantiate(PrefabNames.BanditMineDropper, dockingArea, false);
        o.transform.localPosition = Vector3.zero;
        o.transform.localRotation = Quaternion.identity;

        var dropper = o.GetComponent<BanditMineDropper>();
        if (dropper != null)
        {
            dropper.LandingSequence();
        }
    }
    #endregion
}
