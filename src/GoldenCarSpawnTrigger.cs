/*
 * A trigger volume that, during the Game and GameHard states, turns a passing friendly civilian
 * vehicle into the golden vehicle prefab when PickupManager allows a golden car. A roll on enable
 * decides whether the swap is tried when vehicles enter or when they leave. The roll is repeated
 * after each successful swap. DebugSpawnGoldenCar forces a swap on a random tracked civilian
 * vehicle.
 */
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class GoldenCarSpawnTrigger : MonoBehaviour
{
	public GameObject pfbGoldenVehicle;
	public GameObject pfbRegularVehicle;

	private bool isSpawnOnExit = false;

	public void OnEnable()
	{
		isSpawnOnExit = RandomExtension.Roll(0.5f);
	}

	private void DoTriggerCheck(Collider collider)
	{
		if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.Game && SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard) return;
		if (!SingletonMonoBehaviourOnDemand<PickupManager>.Instance.GoldenCarCanSpawn()) return;

		// The layer mask is looked up by name on each check.
		int FriendlyVehicleMask = LayerMask.GetMask("Friendly");

		GameObject go = collider.gameObject;

		if (!GameObjectExtension.IsInLayerMask(go, FriendlyVehicleMask)) return;
		CivilianVehicle cRegularVehicle = go.GetComponent<CivilianVehicle>();

		if (!cRegularVehicle) return;

		// Vehicles that are already golden are skipped, and so are busy ones below.
		CivilianVehicleGold goldVehicle = go.GetComponent<CivilianVehicleGold>();
		if(goldVehicle != null) return;

		if (cRegularVehicle.IsBusy) return;

		bool success = cRegularVehicle.TrySwapWithNewVehicle(pfbGoldenVehicle);

		if (success)
		{
			// The chance is reset only after a successful swap, so a failed swap leaves it
			// unchanged.
			SingletonMonoBehaviourOnDemand<PickupManager>.Instance.ResetGoldenCarSpawnChance();
			isSpawnOnExit = RandomExtension.Roll(0.5f);
		}
	}

	public void OnTriggerEnter(Collider collider)
	{
		if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.Game && SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard) return;
		// With the roll set, entry is ignored and OnTriggerExit does the check instead.
		if (isSpawnOnExit) return;
		DoTriggerCheck(collider);
	}

	public void OnTriggerExit(Collider collider)
	{
		if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.Game && SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard) return;
		if (!isSpawnOnExit) return;
		DoTriggerCheck(collider);
	}

	public void DebugSpawnGoldenCar()
	{
		List<CivilianVehicle> regularVehicles = TypedObjectTracking<CivilianVehicle>.Instances;

		if (regularVehicles.Count <= 0) return;

		CivilianVehicle vehicle = regularVehicles[Random.Range(0, regularVehicles.Count)];
		// Unlike the trigger path, this skips the game-state, PickupManager, layer and busy
		// checks.
		if (vehicle.GetComponent<CivilianVehicleGold>() != null) return;

		bool success = vehicle.TrySwapWithNewVehicle(pfbGoldenVehicle, true);

		if (success)
		{
			SingletonMonoBehaviourOnDemand<PickupManager>.Instance.ResetGoldenCarSpawnChance();
		}
	}
}
