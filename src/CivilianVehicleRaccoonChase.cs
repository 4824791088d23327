/*
 * Makes a special civilian vehicle that keeps flying to the farthest tracked civilian vehicle
 * until Escaped is set, then flies off to a random distant point, shrinks and destroys itself. Its
 * crash behaviour is replaced with an empty override.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CivilianVehicleRaccoonChase : CivilianVehicle
{
    //============================================================================
    // POSTFIELDS
    //============================================================================

    private Coroutine IdleRoutine;

    /// <summary>
    /// Read only between flights, so setting it mid-flight lets the current flight finish before
    /// the escape begins.
    /// </summary>
    public bool Escaped;
    
    //============================================================================
    // METHODS 
    //============================================================================

    public override void Crash()
    {
        // instantly disable crash behahviour
    }

    /// <summary>
    /// Stopping any earlier routine keeps a re-enabled vehicle from running two flight loops at
    /// once.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        if (IdleRoutine != null)
        {
            StopCoroutine(IdleRoutine);
        }
        IdleRoutine = StartCoroutine(DoFlyToRandomPlaces());
    }

    //============================================================================
    // METHODS (IEnumerators)
    //============================================================================

    IEnumerator DoFlyToRandomPlaces()
    {
        var cars = TypedObjectTracking<CivilianVehicle>.Instances;

        while (!Escaped)
        {
            yield return new WaitForSeconds(1.25f);
            
            // The bounds 0 and 100 are passed as search limits; with no match the loop waits
            // another 1.25 seconds and tries again.
            var randomCar = TypedObjectTracking<CivilianVehicle>.FindFarthest(transform.position, 0.0f, 100.0f);
            
            if (randomCar == null)
                continue;

            // Waiting on the nested coroutine means the next target is chosen only after this
            // flight completes.
            yield return StartCoroutine(DoFlyTo(randomCar.transform.position, 30.0f, 10.0f, 60.0f));
        }

        // fly off away into the sun and die
        yield return StartCoroutine(DoFlyTo(UnityEngine.Random.onUnitSphere * 200.0f, 45.0f, 10.0f, 60.0f));
        // The quick shrink to near zero scale hides the vehicle before it is destroyed.
        yield return transform.DOScale(0.01f, 0.25f).WaitForCompletion();
        Destroy(gameObject);
    }
}
