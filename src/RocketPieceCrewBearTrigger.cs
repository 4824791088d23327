/*
 * Trigger on a crew capsule that boards any Bear entering it while the parent RocketPieceCrew has
 * room.
 */
using UnityEngine;

//-----------------------------------------------------------------------------
//-----------------------------------------------------------------------------
public class RocketPieceCrewBearTrigger : MonoBehaviour
{
    private RocketPieceCrew parent;
    //--------------------------------------------------------
    public void OnEnable()
    {
        parent = GetComponentInParent<RocketPieceCrew>();
    }

    //--------------------------------------------------------
    public void OnTriggerEnter(Collider collider)
    {
        if (!collider.gameObject)
        {
            return;
        }
        // A full capsule returns before any component lookup.
        if(parent.IsFull())
        {
            return;
        }
        // The Bear component must be on the collider's own GameObject.
        var script = collider.gameObject.GetComponent<Bear>();
        if (script == null)
        {
            return;
        }
        if (!parent.CanBoard(script))
        {
            return;
        }
        parent.Board(script);
        return;
    }
}
