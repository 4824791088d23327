/*
 * Holds a start and current traffic node, and on SetNode moves to that node, clears its child
 * trails and restarts its trace coroutine. The trails array is gathered in OnEnable, which must
 * run before SetNode calls ClearTrails.
 */
using System.Collections;
using UnityEngine;

[SelectionBase]
public class TrafficNodeTracer : MonoBehaviour
{
    private TrafficNode start;
    private TrafficNode current;
    private TrailRenderer[] trails;

    public void OnEnable()
    {
        trails = GetComponentsInChildren<TrailRenderer>();
    }

    public void SetNode(TrafficNode node)
    {
        start = node;
        current = node;
        transform.position = node.transform.position;
        ClearTrails();
        // Stopping first keeps a single trace coroutine running after repeated SetNode calls.
        StopAllCoroutines();
        StartCoroutine(DoTrace());
    }

    void ClearTrails()
    {
        foreach(var trail in trails)
        {
            trail.Clear();
        }
    }

    public IEnumerator DoTrace()
    {
        yield break;
    }
}
