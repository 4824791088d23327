/*
 * Trigger volume that turns the parent conveyor's switch to green whenever any collider enters,
 * with no layer or component filter. A repeat entry does nothing because SetSwitch ignores an
 * unchanged state.
 */
using UnityEngine;

//-----------------------------------------------------------------------------
//-----------------------------------------------------------------------------
[SelectionBase]
public class RefineryGreenSwitchTrigger : MonoBehaviour
{
    private RefineryConveyor parent;
    //--------------------------------------------------------
    public void OnEnable()
    {
        parent = GetComponentInParent<RefineryConveyor>();
    }

    //--------------------------------------------------------
    public void OnTriggerEnter(Collider collider)
    {
        parent.SetSwitch(false);
    }
}
