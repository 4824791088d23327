/*
 * Controls the civilian traffic tracked by TypedObjectTracking. It picks random cars to crash or
 * road-rage and spawns new cars through a random TrafficNodeSpawner. It clears all cars whenever
 * the game state moves away from Title or None.
 */
using UnityEngine;
using DG.Tweening;
using System.Linq;

[SelectionBase]
public class TrafficManager : SingletonMonoBehaviourOnDemand<TrafficManager>
{
    public void OnEnable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;
    }
    public void OnDisable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
    }
    public void OnGameStateChanged(GameState oldState, GameState newState)
    {
        if (oldState == GameState.Title || oldState == GameState.None)
        {
            // Leaving the title screen or the initial state wipes traffic, whatever the new state
            // is.
            DespawnAllCars();
        }
    }

    public void MakeCrash()
    {
        var cars = TypedObjectTracking<CivilianVehicle>.Instances;
        if(cars.Count > 0)
        {
            // Integer Random.Range excludes the max, so any index from 0 to Count - 1 can be
            // chosen.
            var chosenCar = cars[UnityEngine.Random.Range(0, cars.Count)];
            chosenCar.Crash();
        }
    }
    public void MakeRoadRage()
    {
        var cars = TypedObjectTracking<CivilianVehicle>.Instances;
        if (cars.Count > 0)
        {
            var chosenCar = cars[UnityEngine.Random.Range(0, cars.Count)];
            chosenCar.ForceRoadRage();
        }
    }
    public GameObject SpawnCar()
    {
        // Spawners are looked up on every call; the result is null when none exist, otherwise
        // whatever TrySpawnSingle returns.
        var spawners = UnityEngine.Object.FindObjectsOfType<TrafficNodeSpawner>();
        if(spawners.Length > 0)
        {
            var spawner = spawners[UnityEngine.Random.Range(0, spawners.Length)];
            return spawner.TrySpawnSingle();
        }
        return null;
    }
    public void DespawnAllCars()
    {
        var cars = TypedObjectTracking<CivilianVehicle>.Instances;
        foreach(var car in cars)
        {
            ParticleManager.PlayEffect("ShinyBurstLarge", car.transform.position);
            var carGo = car.gameObject;
            // Stopping the car's coroutines freezes its behaviour during the 0.1-second shrink;
            // Destroy runs only when the tween finishes, after this loop has returned.
            car.StopAllCoroutines();
            car.transform.DOScale(Vector3.zero, 0.1f).OnComplete(() => {
                Destroy(carGo);
            });
        }
    }
}
