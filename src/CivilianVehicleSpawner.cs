/*
 * Spawns endless waves of civilian vehicles along a fixed route while enabled. Each wave picks a
 * vehicle count, gap and shared speed, then instantiates random prefabs at the first route point
 * and hands each one the route positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class CivilianVehicleSpawner : MonoBehaviour
{
    //============================================================================
    // FIELD INFO
    //============================================================================

    public GameObject[] pfbVehicles;
    /// <summary>
    /// Route points in driving order; the first one is also the spawn position, so the array needs
    /// at least one entry.
    /// </summary>
    public Transform[] tfmRoute;


    //============================================================================
    // METHODS 
    //============================================================================

    public void OnEnable()
    {
        // Every enable starts a new wave loop; Unity stops the running one when the object is
        // disabled.
        StartCoroutine(DoSequence());
    }

    public void OnDrawGizmos()
    {
    }

    //============================================================================
    // METHODS (IEnumerators)
    //============================================================================

    public IEnumerator DoSequence()
    {
        while (true)
        {
            // The integer Range excludes its maximum, so a wave holds 3 to 7 vehicles.
            var count = UnityEngine.Random.Range(3, 8);
            var spacing = UnityEngine.Random.Range(0.4f, 1.50f);
            // One speed is chosen per wave, so all cars in a wave share it and keep their spacing.
            var speed = UnityEngine.Random.Range(0.7f, 1.3f);
            for (int i = 0, ilen = count; i < ilen; i++)
            {
                var pfb = pfbVehicles[UnityEngine.Random.Range(0, pfbVehicles.Length)];
                var vehicle = UnityEngine.Object.Instantiate(pfb);
                vehicle.transform.position = tfmRoute[0].transform.position;
                
                var driver = vehicle.GetComponent<CivilianVehicle>();
                // A new list per vehicle gives each driver its own copy, built from the route
                // transforms' current positions.
                var route = new List<Vector3>();
                foreach (var point in tfmRoute)
                {
                    route.Add(point.transform.position);
                }

                driver.DriveRoute(route, speed);
                yield return new WaitForSeconds(spacing);
            }

            // Pause of 5 to 14 seconds between waves.
            yield return new WaitForSeconds(UnityEngine.Random.Range(5.0f, 14.0f));
        }
    }
}
