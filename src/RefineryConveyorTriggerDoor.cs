/*
 * Trigger volume that passes any RocketPiece entering it to the parent conveyor's OnDoor, which
 * shrinks and destroys it without refining.
 */
using UnityEngine;

//-----------------------------------------------------------------------------
//-----------------------------------------------------------------------------
[SelectionBase]
public class RefineryConveyorTriggerDoor : MonoBehaviour
{
    public RefineryConveyor parent;

    public void OnEnable()
    {
        // Overwrites any inspector value with the nearest RefineryConveyor up the hierarchy.
        parent = GetComponentInParent<RefineryConveyor>();
    }

    public void OnTriggerEnter(Collider collider)
    {
        var layerMask = LayerMask.GetMask("RocketPiece");
        if (!collider.gameObject.IsInLayerMask(layerMask))
        {
            return;
        }

        // The component must sit on the collider's own object; a collider on a child of the piece
        // is ignored.
        var script = collider.GetComponent<RocketPiece>();
        if(script == null)
        {
            return;
        }
        parent.OnDoor(script.gameObject);
    }
}
