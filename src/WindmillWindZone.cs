/*
 * Passes trigger enter and exit events on to a BearPassengerOnFire component on colliders in the
 * passenger or lander layers, and other colliders are ignored.
 */
using UnityEngine;

public class WindmillWindZone : MonoBehaviour
{
    public LayerMask PassengerMask;
    public LayerMask LanderMask;

    private void OnTriggerEnter(Collider other)
    {
        if (!other.gameObject.IsInLayerMask(PassengerMask) && !other.gameObject.IsInLayerMask(LanderMask))
        {
            return;
        }

        // The component is looked up on the collider's own object only, so colliders without it
        // pass through with no effect.
        BearPassengerOnFire bearOnFire = other.GetComponent<BearPassengerOnFire>();
        if (bearOnFire != null)
        {
            bearOnFire.OnWindZoneEntered();
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.gameObject.IsInLayerMask(PassengerMask) && !other.gameObject.IsInLayerMask(LanderMask))
        {
            return;
        }

        BearPassengerOnFire bearOnFire = other.GetComponent<BearPassengerOnFire>();
        if (bearOnFire != null)
        {
            bearOnFire.OnWindZoneExited();
        }
    }
}
