/*
 * Traffic node that lets vehicles pass only inside time windows of a repeating cycle.
 */
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class TrafficNodeLight : TrafficNode
{
    public float cycleTime;
    public float cycleOffset;

    public List<float> connectedAllowStart = new List<float>();
    public List<float> connectedAllowEnd = new List<float>();

    public void OnEnable()
    {

    }
    public override bool CanPass()
    {
        // With cycleTime 10, cycleOffset 2 and Time.time 15, the remainder is 7, which passes only
        // if some window such as (5, 9) contains it.
        float time = Time.time + cycleOffset;
        float cycleRemainder = time % cycleTime;
        // Window bounds are exclusive and paired by index, so connectedAllowEnd needs at least as
        // many entries as connectedAllowStart, and with no windows the result is always false.
        for (int i = 0; i < connectedAllowStart.Count; i++)
        {
            float start = connectedAllowStart[i];
            float end = connectedAllowEnd[i];
            
            if (cycleRemainder > start && cycleRemainder < end)
            {
                return true;
            }
        }
        return false;
    }
}
