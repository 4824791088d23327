/*
 * Runs the delivery-order loop during play. It listens for game-state, pickup, dropoff and abort
 * events, resets dropoff zones when play starts or ends, and runs a polling coroutine that spawns
 * new orders while none are outstanding. The event handlers and the coroutine share
 * missionSpawnStatus and the last source zone, destination zone and dropoff time. The handlers
 * write these, and the coroutine reads them on its next pass. Entering play calls ResetMissions,
 * which waits two frames before restarting the watcher and clearing every zone's order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class DropoffManager : SingletonMonoBehaviourOnDemand<DropoffManager>
{
    public GameObject pfbDebugTaxi;

    public GameObject pfbDebugCollection;

    public GameObject pfbDebugWrecking;

    public GameObject[] permanentDropoffObjs;
    
    public GameObject firstDropoffZoneParent;

    /// <summary>
    /// Handle to the running DoWatchMissionSpawn coroutine, kept so it can be stopped before a
    /// replacement starts; it is nulled whenever play starts or ends.
    /// </summary>
    private IEnumerator watchMissionSpawnFunc;

    /// <summary>
    /// Only OrdersEmpty makes the watcher spawn orders. OrdersPending and MissionRunning leave it
    /// idle until a dropoff or abort sets OrdersEmpty again.
    /// </summary>
    [System.Serializable]
    enum MissionSpawnStatus
    {
        OrdersEmpty,
        OrdersPending,
        MissionRunning
    }
    [SerializeField]
    private MissionSpawnStatus missionSpawnStatus;


    /// <summary>
    /// Source and destination of the last completed delivery; SpawnMissions skips both when it runs
    /// within 8 seconds of lastDropoffTime.
    /// </summary>
    DropoffZone lastDropoffZoneSrc;

    DropoffZone lastDropoffZoneDst;

    float lastDropoffTime;

    void Start()
    {
    }

    public void OnEnable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff += OnDropoff;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnPickup += OnPickup;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnAbort += OnAbort;
    }

    public void OnDisable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff -= OnDropoff;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnPickup -= OnPickup;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnAbort -= OnAbort;
    }

    public void OnGameStateChanged(GameState oldState, GameState newState)
    {
        // Leaving play disables every tracked zone, then re-enables only zones under
        // permanentDropoffObjs, so other zones stay off. Passing true to GetComponentsInChildren
        // is needed to reach zones that are already inactive.
        if (oldState == GameState.Game || oldState == GameState.GameHard)
        {
            TypedObjectTracking<DropoffZone>.DisableAll();

            foreach (var permanentObj in permanentDropoffObjs)
            {
                foreach (var dropoffZone in permanentObj.GetComponentsInChildren<DropoffZone>(true))
                {                    
                    dropoffZone.SetStatus(DropoffStatus.Empty);

                    dropoffZone.gameObject.SetActive(true);
                }

            }

            TypedObjectTracking<BearPassenger>.DestroyAll();

            TypedObjectTracking<BearOrder>.DestroyAll();

            if(watchMissionSpawnFunc != null)
            {
                StopCoroutine(watchMissionSpawnFunc);
            }
            watchMissionSpawnFunc = null;

            // StopAllCoroutines also ends a DoFirstTimeSetup that is still waiting out its two
            // frames.
            StopAllCoroutines();
        }

       

        // A change between Game and GameHard runs both branches, so zones are reset and missions
        // restart.
        if (newState == GameState.Game || newState == GameState.GameHard)
        {
            foreach (var permanentObj in permanentDropoffObjs)
            {
                foreach (var dropoffZone in permanentObj.GetComponentsInChildren<DropoffZone>(true))
                {
                    dropoffZone.gameObject.SetActive(true);                    

                    dropoffZone.SetStatus(DropoffStatus.Empty);
                }

            }

            if (watchMissionSpawnFunc != null)
            {
                StopCoroutine(watchMissionSpawnFunc);
            }
            watchMissionSpawnFunc = null;

            StopAllCoroutines();

            ResetMissions();
        }

    }

    public void DebugMakeOrderTaxi()
    {
        // Integer Random.Range excludes its upper bound, so the index picks any tracked zone with
        // equal chance.
        var fromZone = TypedObjectTracking<DropoffZone>.Instances[UnityEngine.Random.Range(0, TypedObjectTracking<DropoffZone>.Instances.Count)];
        fromZone.DebugSpawnOrder(pfbDebugTaxi);
    }


    public void DebugMakeOrderCollection()
    {
        var fromZone = TypedObjectTracking<DropoffZone>.Instances[UnityEngine.Random.Range(0, TypedObjectTracking<DropoffZone>.Instances.Count)];
        fromZone.DebugSpawnOrder(pfbDebugCollection);
    }

    public void DebugMakeOrderWrecking()
    {
        var fromZone = TypedObjectTracking<DropoffZone>.Instances[UnityEngine.Random.Range(0, TypedObjectTracking<DropoffZone>.Instances.Count)];
        fromZone.DebugSpawnOrder(pfbDebugWrecking);
    }

    public void ResetMissions()
    {
        StartCoroutine(DoFirstTimeSetup());
    }

    /// <summary>
    /// Runs two frames after ResetMissions. It restarts the watcher, which begins with a fresh
    /// one-second delay, then strips any order from every tracked zone.
    /// </summary>
    IEnumerator DoFirstTimeSetup()
    {
        yield return null;
        yield return null;

        missionSpawnStatus = MissionSpawnStatus.OrdersEmpty;

        lastDropoffZoneSrc = null;
        lastDropoffZoneDst = null;
        lastDropoffTime = Time.time;

        if(watchMissionSpawnFunc != null)
        {
            StopCoroutine(watchMissionSpawnFunc);
        }

        watchMissionSpawnFunc = DoWatchMissionSpawn();
        StartCoroutine(watchMissionSpawnFunc);

        foreach (DropoffZone dropoffZone in TypedObjectTracking<DropoffZone>.Instances)
        {
            dropoffZone.RemoveExistingOrder();

            dropoffZone.SetStatus(DropoffStatus.Empty);
        }
    }

    /// <summary>
    /// Loops once per frame and idles while the game state is neither Game nor GameHard. In
    /// OrdersEmpty it waits one more second and then spawns without rechecking the status, so a
    /// pickup during that second does not stop the spawn.
    /// </summary>
    IEnumerator DoWatchMissionSpawn()
    {
        yield return new WaitForSeconds(1f);

        while (true)
        {
            if(SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.Game &&
                SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard)
            {
                yield return null;
                continue;
            }

            switch (missionSpawnStatus)
            {
                case MissionSpawnStatus.OrdersEmpty:
                    yield return new WaitForSeconds(1f);

                    {
                        var prevSrc = lastDropoffZoneSrc;
                        var prevDst = lastDropoffZoneDst;
      
                        // Example: a dropoff at t=100 checked at t=109 gives 9 > 8, so the
                        // previous zones become eligible again.
                        if (Time.time - lastDropoffTime > 8f)
                        {
                            prevSrc = null;
                            prevDst = null;
                        }

                        // Example: 0 completed orders spawns 1 order, 2 spawns 2, and 7 is capped
                        // at 4.
                        var missionCount = Mathf.Clamp(SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.OrdersCompleted, 1, 4);

                        SpawnMissions(prevSrc, prevDst, missionCount);
                    }

                    break;
                default:
                    break;

            }

            yield return null;

        }

    }

    /// <summary>
    /// Pickup a package... mission started
    /// </summary>
    public void OnPickup(Lander lander, DropoffZone fromZone, DropoffZone toZone)
    {
        //remove all other immediate pickup zones, except our destination

        var dropoffZones = TypedObjectTracking<DropoffZone>.Instances;

        // Only zones still marked PickupReady are cleared; zones in any other status keep their
        // state.
        foreach (var dropoffZone in dropoffZones)
        {
            if (dropoffZone.Status == DropoffStatus.PickupReady)
            {
                dropoffZone.RemoveExistingOrder();
                dropoffZone.SetStatus(DropoffStatus.Empty);
            }
        }

        // MissionRunning keeps the watcher from spawning until OnDropoff or OnAbort sets
        // OrdersEmpty.
        missionSpawnStatus = MissionSpawnStatus.MissionRunning;

        lastDropoffZoneSrc = null;
        lastDropoffZoneDst = null;
        lastDropoffTime = 0f;
    }

    /// <summary>
    /// Builds candidate zones in tiers. The first tier excludes the last source, the last
    /// destination and zones within 20 units of the lander. If that is empty, the next tier drops
    /// the last-zone rule, and after that any tracked zone qualifies. It then tries up to count
    /// distinct random zones.
    /// </summary>
    void SpawnMissions(DropoffZone lastSrcZone, DropoffZone lastDstZone, int count)
    {
        var landersTracked = TypedObjectTracking<Lander>.Instances;

        // With no lander, nothing spawns and the status stays OrdersEmpty, so the watcher retries
        // on its next pass.
        if (landersTracked.Count <= 0)
        {
            return;
        }

        // Distances are measured from the first tracked lander only.
        var lander = landersTracked[0];

        var dropoffZones = TypedObjectTracking<DropoffZone>.Instances;

        var validSpawns = new List<DropoffZone>();

        //first time mission helper
        if (    SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameOptionFirstDeliveryFromSpawn == true
            &&  SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.OrdersCompleted == 0
            &&  firstDropoffZoneParent != null)
        {
            var firstDropoffZone = firstDropoffZoneParent.GetComponentInChildren<DropoffZone>();

            if(firstDropoffZone != null)
            {
                // If this spawn fails, the normal search below still runs with count forced to 1.
                count = 1;

                var spawnSuccess = firstDropoffZone.TrySpawnOrder();

                if(spawnSuccess)
                {
                    missionSpawnStatus = MissionSpawnStatus.OrdersPending;

                    return;
                }
            }
        
        }



        foreach (var dropoffZone in dropoffZones)
        {
            //source zone
            if (dropoffZone == lastSrcZone)
            {
                continue;
            }

            //dest zone
            if (dropoffZone == lastDstZone)
            {
                continue;
            }

            //too close to us zone
            var distLander = Vector3.Distance(lander.transform.position, dropoffZone.transform.position);

            if (distLander < 20f)
            {
                continue;
            }

            validSpawns.Add(dropoffZone);
        }

        //if no valid ones, choose the first valid single
        if (validSpawns.Count <= 0)
        {
            foreach (var dropoffZone in dropoffZones)
            {
                //too close to us zone
                var distLander = Vector3.Distance(lander.transform.position, dropoffZone.transform.position);

                if (distLander < 20f)
                {
                    continue;
                }

                validSpawns.Add(dropoffZone);
            }
        }

        //if no valid ones, choose any zone
        if (validSpawns.Count <= 0)
        {
            validSpawns.Clear();

            foreach (var dropoffZone in dropoffZones)
            {
                validSpawns.Add(dropoffZone);
            }
        }

        //invalid zones
        if(validSpawns.Count <= 0)
        {
            return;
        }

        // Each pick is removed whether or not its spawn succeeded, so fewer than count orders may
        // appear. If none succeed, the status stays OrdersEmpty. Example: count 3 with 2
        // candidates makes two attempts, then the empty list ends the loop.
        for (int i = 0; i < count; i++)
        {
            var dropoffZone = validSpawns[UnityEngine.Random.Range(0, validSpawns.Count)];

            var spawnSuccess = dropoffZone.TrySpawnOrder();

            if(spawnSuccess == true)
            {
                missionSpawnStatus = MissionSpawnStatus.OrdersPending;
            }

            //remove from list
            validSpawns.Remove(dropoffZone);

            if(validSpawns.Count <= 0)
            {
                break;
            }
        }


    }

    /// <summary>
    /// Clears the destination and hides its ring. Nulling the last zones lets the next spawn use
    /// any zone.
    /// </summary>
    public void OnAbort(Lander lander, DropoffZone fromZone, DropoffZone toZone)
    {
        toZone.SetStatus(DropoffStatus.Empty);
        toZone.DropoffRing.gameObject.SetActive(false);

        missionSpawnStatus = MissionSpawnStatus.OrdersEmpty;

        lastDropoffZoneSrc = null;
        lastDropoffZoneDst = null;
        lastDropoffTime = 0f;
    }

    /// <summary>
    /// Records the finished delivery so the next spawn, if it comes within 8 seconds, avoids both
    /// zones.
    /// </summary>
    public void OnDropoff(Lander lander, DropoffZone fromZone, DropoffZone toZone)
    {
        //dropoff...
        missionSpawnStatus = MissionSpawnStatus.OrdersEmpty;

        lastDropoffZoneSrc = fromZone;
        lastDropoffZoneDst = toZone;
        lastDropoffTime = Time.time;
    }


}
