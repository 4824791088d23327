/*
 * Node in a directed graph of traffic paths. It registers with object tracking while enabled,
 * reports whether traffic may pass (always here, with virtual overrides) and chooses the next node
 * among its connections.
 */
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class TrafficNode : MonoBehaviour
{
    public bool isTracerTerminalNode;
    public List<TrafficNode> connected = new List<TrafficNode>();

    void OnEnable()
    {
        TypedObjectTracking<TrafficNode>.OnEnable(this);
    }
    void OnDisable()
    {
        TypedObjectTracking<TrafficNode>.OnDisable(this);
    }

    public virtual bool CanPass()
    {
        return true;
    }

    public bool IsTerminal()
    {
        // A null or empty connection list marks the end of a path.
        return connected == null || connected.Count <= 0;
    }

    public virtual TrafficNode GetNextNode()
    {
        if (connected.Count <= 0)
        {
            return null;
        }
        // The chosen index advances every 2 s of game time; with 3 connections, times 0–2 give 0,
        // 2–4 give 1, 4–6 give 2, and 6–8 give 0 again.
        int index = (int)(Time.time * 0.5f) % connected.Count;

        if (name.Contains("DEBUG") && connected[index] == null)
        {
            Debug.Log("FAIL");
        }

        return connected[index];
    }
}
