/*
 * Trigger volume that turns the parent conveyor's switch to red on any collider entering. It
 * applies no filter, and entering again while already red changes nothing because SetSwitch
 * returns early.
 */
using UnityEngine;

//-----------------------------------------------------------------------------
//-----------------------------------------------------------------------------
[SelectionBase]
public class RefineryRedSwitchTrigger : MonoBehaviour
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
        parent.SetSwitch(true);
    }
}
