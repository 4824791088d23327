/*
 * Adds a friendly drone that registers itself with the drone tracker while enabled and wanders
 * endlessly, flying to a random other civilian vehicle each second, or to a random point near the
 * origin when there is none.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DroneFriend : CivilianVehicle
{
    //============================================================================
    // FIELDS
    //============================================================================

    public Animator AnimatorController;
    
    //============================================================================
    // METHODS
    //============================================================================
    
    public override void OnEnable()
    {
        // Base enable runs first; the idle loop stops with the object on disable, and enabling
        // again starts a new one.
        base.OnEnable();
        StartCoroutine(DoIdle());
        TypedObjectTracking<DroneFriend>.OnEnable(this);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        TypedObjectTracking<DroneFriend>.OnDisable(this);
    }

    //============================================================================
    // METHODS ENUMERATORS
    //============================================================================
    
    IEnumerator DoIdle()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f);
            // Excluding this drone stops it from picking itself as a destination.
            var random = TypedObjectTracking<CivilianVehicle>.FindRandomExclude(this);
            // With no other vehicle, a point within 25 units of the world origin is used.
            Vector3 flyToPos = random != null ? random.transform.position : UnityEngine.Random.insideUnitSphere * 25.0f;
            
            // The next destination is picked only after this flight finishes.
            yield return StartCoroutine(DoFlyTo(flyToPos, 10.0f, 10.0f, 60.0f));
        }
    }
}
