/*
 * A spotlight cone trigger for a police-chase passenger. Colliders on RobberMask that belong to a
 * raccoon-chase robber car are reported to the BearPassengerPoliceChaseRobber above it, as found
 * on entry and lost on exit.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

public class SpotlightPoliceChaseRobber : MonoBehaviour
{
    public LayerMask RobberMask;
    private BearPassengerPoliceChaseRobber Parent;

    private void OnEnable()
    {
        Parent = GetComponentInParent<BearPassengerPoliceChaseRobber>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.IsInLayerMask(RobberMask) == false)
        {
            return;
        }
        // Searching the parents lets a hit on any child collider of the robber car resolve to the
        // car; other masked objects are ignored.
        var robberCar = other.GetComponentInParent<CivilianVehicleRaccoonChase>();
        if (robberCar == null)
        {
            return;
        }

        Parent.Found(robberCar);
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.IsInLayerMask(RobberMask) == false)
        {
            return;
        }

        var robberCar = other.GetComponentInParent<CivilianVehicleRaccoonChase>();
        if (robberCar == null)
        {
            return;
        }

        Parent.Lost(robberCar);
    }
}
