/*
 * Forwards Lander enter and exit events from this trigger collider to the RefuelPad among its
 * parents.
 */
using UnityEngine;

//-----------------------------------------------------------------------------
//-----------------------------------------------------------------------------
public class RefuelPadTrigger : MonoBehaviour
{
    private RefuelPad parent;
    //--------------------------------------------------------
    public void OnEnable()
    {
        parent = GetComponentInParent<RefuelPad>();
    }

    //--------------------------------------------------------
    public void OnTriggerEnter(Collider collider)
    {
        // Only a Lander on the collider's own GameObject counts; Unity's boolean test also rejects
        // a destroyed component.
        var script = collider.gameObject.GetComponent<Lander>();
        if (!script)
        {
            return;
        }
        parent.RefuelStart(script);
    }

    //--------------------------------------------------------
    public void OnTriggerExit(Collider collider)
    {
        var script = collider.gameObject.GetComponent<Lander>();
        if (!script)
        {
            return;
        }
        // Leaving stops refuelling at once, even partway through.
        parent.RefuelStop(script);
    }
}
