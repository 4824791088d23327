/*
 * Hands any collider on the RocketPiece layer that enters this trigger to the parent Recycler.
 */
using UnityEngine;

[SelectionBase]
public class RecyclerTrigger : MonoBehaviour
{
    Recycler parent;

    public void OnEnable()
    {
        parent = GetComponentInParent<Recycler>();
    }

    public void OnTriggerEnter(Collider collider)
    {
        int mask = LayerMask.GetMask("RocketPiece");
        if (collider.gameObject.IsInLayerMask(mask))
        {
            // Passes the collider's own GameObject, so only that object is destroyed and not a
            // parent it belongs to.
            parent.Recycle(collider.gameObject);
        }
    }
}
