/*
 * Each time it is enabled, it looks up the nearest RefineryConveyor among its parents and keeps it
 * in parent.
 */
using UnityEngine;

//-----------------------------------------------------------------------------
//-----------------------------------------------------------------------------
[SelectionBase]
public class RefineryConveyorTriggerPad : MonoBehaviour
{
    public RefineryConveyor parent;

    public void OnEnable()
    {
        parent = GetComponentInParent<RefineryConveyor>();
    }
}
