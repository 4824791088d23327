/*
 * Spawns civilian vehicles from a traffic node. A pre-spawn pass scatters cars along random paths
 * through the graph up to the car limit. A wave loop then releases batches once enough orders are
 * completed. Every spawn goes through TrySpawnSingle, which does nothing outside Game/GameHard,
 * may swap in a golden car, points the vehicle toward the next node and hands it to
 * CivilianVehicle.Drive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class TrafficNodeSpawner : TrafficNode
{
    public GameObject[] pfbVehicles;
    public GameObject pfbTracer;
    public GameObject pfbGoldenVehicle;

    public bool noInitialSpawns = false;

    /// <summary>
    /// A value below zero turns the blimp cap off, and zero or more stops spawning once that many
    /// blimps are tracked.
    /// </summary>
    public int blimpLimit = -1;

    public bool noTracers;
    /// <summary>
    /// Random.Range with ints excludes the upper bound, so the defaults give waves of 4 to 11 cars.
    /// </summary>
    public int perWaveMin = 4;
    public int perWaveMax = 12;
    public float spacingMin = 0.5f;
    public float spacingMax = 2f;
    public float speedFactorMin = 0.9f;
    public float speedFactorMax = 1.1f;
    public float waveDelayMin = 5f;
    public float waveDelayMax = 10f;

    public void OnEnable()
    {
        StartCoroutine(DoPreSpawn());
        StartCoroutine(DoSequence());

        noTracers = true;
        // Setup tracer debug visualization
        if (!noTracers && pfbTracer != null)
        {
            var existing = GetComponentInChildren<TrafficNodeTracer>();
            if (existing)
            {
                Destroy(existing.gameObject);
            }
            var tracerGO = GameObject.Instantiate(pfbTracer);
            var tracer = tracerGO.GetComponent<TrafficNodeTracer>();
            tracer.SetNode(this);
            tracer.transform.SetParent(transform);
        }
    }

    public IEnumerator DoPreSpawn()
    {
        // Pre-spawning happens only when the settings enable it and this spawner does not opt out.
        if (!SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TrafficPreSpawn)
        {
            yield break;
        }

        if (noInitialSpawns)
        {
            yield break;
        }

        var instances = TypedObjectTracking<CivilianVehicle>.Instances;
        int limit = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TrafficCarLimit;
        // TrySpawnSingle returns null outside Game/GameHard, so attempts keep repeating one per
        // frame until play starts or the limit is reached.
        while (instances.Count < limit)
        {
            if (blimpLimit >= 0 && TypedObjectTracking<BlimpVehicle>.Instances.Count >= blimpLimit)
            {
                break;
            }

            // Traverse the roads and place cars along their paths, facing the right direction
            int steps = UnityEngine.Random.Range(0, 20);
            TrafficNode start = this;
            TrafficNode cursor = this;
            for (int i = 0; i < steps; i++)
            {
                if (cursor.connected.Count <= 0)
                {
                    cursor = start;
                }
                cursor = cursor.connected[UnityEngine.Random.Range(0, cursor.connected.Count)];
            }
            // A walk ending at a dead end has no segment to place a car on, so this attempt is
            // dropped for one frame.
            if (cursor.connected.Count <= 0)
            {
                yield return null;
                continue;
            }
            
            var srcNode = cursor;
            var dstNode = cursor.connected[UnityEngine.Random.Range(0, cursor.connected.Count)];

            Vector3 src = srcNode.transform.position;
            Vector3 dst = dstNode.transform.position;
            Vector3 ofs = dst - src;
            Vector3 dir = ofs.SafeNormalize();

            // The car lands at a random fraction of the way along the chosen segment and faces
            // along it.
            Vector3 pos = src + ofs * UnityEngine.Random.Range(0f, 1f);

            // Passing srcNode makes the car drive on from that node, and the position and rotation
            // set by TrySpawnSingle are overwritten below.
            var obj = TrySpawnSingle(srcNode);
            if (obj != null)
            {
                obj.transform.position = pos;
                obj.transform.rotation = Quaternion.LookRotation(dir);
            }

            yield return null;
        }
    }

    public IEnumerator DoSequence()
    {
        GameStatusManager gameStatus = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance;

        // Waves begin only after the completed-order count reaches the configured threshold.
        while (gameStatus.OrdersCompleted < SingletonMonoBehaviourOnDemand<GameSettings>.Instance.PassengerNumOrdersCompletedUntilCarsEnter)
        {
            yield return null;
        }

        while (true)
        {
            float wait = UnityEngine.Random.Range(waveDelayMin, waveDelayMax);
            // The countdown uses scaled deltaTime, so the delay stretches while time is slowed.
            while (wait > 0f)
            {
                wait -= Time.deltaTime;
                yield return null;
            }

            var count = UnityEngine.Random.Range(perWaveMin, perWaveMax);
            var spacing = UnityEngine.Random.Range(spacingMin, spacingMax);

            // Both limits are checked once before each wave, not per car, so a wave can go past
            // them; for example, limit 20 with 19 alive and a wave of 8 can reach 27.
            int aliveCount = TypedObjectTracking<CivilianVehicle>.Instances.Count;
            if (aliveCount >= SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TrafficCarLimit)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
                continue;
            }

            if (blimpLimit >= 0 && TypedObjectTracking<BlimpVehicle>.Instances.Count >= blimpLimit)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
                continue;
            }

            for (int i = 0; i < count; i++)
            {
                TrySpawnSingle();
                // The spacing is drawn once per wave and shared by every car in it.
                yield return new WaitForSeconds(spacing);
            }
            yield return null;
        }
    }

    public GameObject TrySpawnSingle(TrafficNode targetNode = null)
    {
        if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.Game && SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard)
        {
            return null;
        }

        if (targetNode == null)
        {
            targetNode = this;
        }

        // pfbVehicles must be non-empty, since Random.Range(0, 0) returns 0 and indexing an empty
        // array throws.
        var pfbVehicle = pfbVehicles[UnityEngine.Random.Range(0, pfbVehicles.Length)];

        // Each time a golden car is picked, the golden-car spawn chance is reset through the
        // PickupManager.
        if (pfbGoldenVehicle != null && SingletonMonoBehaviourOnDemand<PickupManager>.Instance.GoldenCarCanSpawn())
        {
            bool checkSpawn = RandomExtension.Roll(SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TrafficCarGoldenCarChance);
            if (checkSpawn)
            {
                pfbVehicle = pfbGoldenVehicle;
                // Must roll a new golden car chance after spawning one
                SingletonMonoBehaviourOnDemand<PickupManager>.Instance.ResetGoldenCarSpawnChance();
            }
        }

        var instance = GameObject.Instantiate(pfbVehicle);
        // The default range 0.9–1.1 with a multiplier of 1.5 gives a speed factor between 1.35 and
        // 1.65.
        float speedFactor = UnityEngine.Random.Range(speedFactorMin, speedFactorMax);
        speedFactor *= SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TrafficCarSpeedMultiplier;

        // The spawner's own position is used even when targetNode is another node, and the facing
        // is aimed from here at that node's next node.
        instance.transform.position = transform.position;

        var nextNode = targetNode.GetNextNode();

        // With no next node, the prefab's own rotation is kept.
        if (nextNode != null)
        {
            var towardsDir = nextNode.transform.position - transform.position;
            var towardsDirNormalized = towardsDir.SafeNormalize();
            var rotation = Quaternion.LookRotation(towardsDirNormalized);
            instance.transform.rotation = rotation;
        }

        var veh = instance.GetComponent<CivilianVehicle>();
        // The prefab must carry a CivilianVehicle, because Drive is called without a null check.
        veh.Drive(targetNode, speedFactor);

        return instance;
    }
}
