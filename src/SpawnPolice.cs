/*
 * Spawns circling police cars around the destination zone when cargo is picked up, and removes
 * them on delivery or abort. The spawned objects are kept in SpawnedPolice between those events.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnPolice : MonoBehaviour
{
    public GameObject PfbPolicePatrol;
    public GameObject PfbPoliceCircle;

    private List<GameObject> SpawnedPolice = new List<GameObject>();

    private void Start()
    {
        var em = SingletonMonoBehaviourOnDemand<EventManager>.Instance;
        em.EventOnPickup += OnPickup;
        em.EventOnDropoff += OnDelivery;
        em.EventOnAbort += OnAbort;
    }

    private void OnAbort(Lander lander, DropoffZone start, DropoffZone end)
    {
        // An abort cleans up the same way as a delivery.
        OnDelivery(lander, start, end);
    }
    private void OnPickup(Lander lander, DropoffZone start, DropoffZone end)
    {
        int max = 6;
        // Six levels with two cars each, so 12 cars per pickup.
        for (int i = 0; i < max; i++)
        {
            {
                var go = Instantiate(PfbPoliceCircle);
                var scc = go.GetComponent<SearchlightCarCircle>();

                // Levels step down 100/6 units from 25 above the zone: i = 0 sits at +25 and i = 5
                // at about -58.3.
                scc.TargetCenter = end.transform.position - Vector3.up * i * 100.0f / (float)max + Vector3.up * 25.0f;
                scc.Distance = 25.0f + Random.Range(-2.0f, 2.0f);
                // Offsets are spaced 60 apart; the paired car below adds 180 to sit opposite.
                scc.TimeOffset = i * (360.0f / max);

                SpawnedPolice.Add(go);
            }
            {
                var go = Instantiate(PfbPoliceCircle);
                var scc = go.GetComponent<SearchlightCarCircle>();

                scc.TargetCenter = end.transform.position - Vector3.up * i * 100.0f / (float)max + Vector3.up * 25.0f;
                scc.Distance = 25.0f + Random.Range(-2.0f, 2.0f);
                scc.TimeOffset = i * (360.0f / max) + 180.0f;

                SpawnedPolice.Add(go);
            }
        }
    }

    private void OnDelivery(Lander lander, DropoffZone start, DropoffZone end)
    {
        foreach (var go in SpawnedPolice)
        {
            Destroy(go);
        }
        // Cars from repeated pickups accumulate in the list, and all of them are destroyed
        // together here.
        SpawnedPolice.Clear();
    }

}
