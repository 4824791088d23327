/*
 * Pulls nearby rigidbodies toward this object every physics step. Non-trigger colliders on Mask
 * within Distance get an acceleration of Speed aimed at the centre, regardless of their mass or
 * distance.
 */
using UnityEngine;

public class BlackholeBomb : MonoBehaviour
{
    public float Speed;
    public float Distance;
    public LayerMask Mask;
    /// <summary>
    /// Holds up to 256 hits per step; any further colliders in range are left out.
    /// </summary>
    private Collider[] cache = new Collider[256];
    private void FixedUpdate()
    {
        int count = Physics.OverlapSphereNonAlloc(this.transform.position, this.Distance, this.cache, (int)this.Mask, QueryTriggerInteraction.Ignore);
        var position = this.transform.position;
        for (int i = 0; i < count; ++i)
        {
            var found = this.cache[i];
            var body = found.GetComponent<Rigidbody>();
            if (body == null)
            {
                continue;
            }
            var diff = (position - body.position).normalized;
            var localForce = diff * this.Speed;
            body.AddForce(localForce, ForceMode.Acceleration);
        }
    }
}
