/*
 * Forwards delivery notices to the nearest BearDelivery on this object or its parents.
 */
using UnityEngine;
public class BearDeliveryTrigger : MonoBehaviour
{
    BearDelivery parent;

    public BearDeliveryTrigger()
    {
    }

    public void OnEnable()
    {
        parent = this.GetComponentInParent<BearDelivery>();
    }

    public void NotifyDeliver()
    {
        parent.OnDeliver();
    }
}
