/*
 * Runs the platform layout for game sessions by revealing and hiding children of two side
 * containers, one matching group per side. Entering a game picks groups if none are chosen and
 * starts a coroutine that raises the initial platforms. It also subscribes OnDropoff, which later
 * adds one platform at a time, alternating sides. Returning to the title drops the groups and
 * clears the choice, so the next game picks again.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelManager2 : SingletonMonoBehaviourOnDemand<LevelManager2> {
	public GameObject randomGroupLeftObj;
	public GameObject randomGroupRightObj;

	GameObject chosenGroupLeft;
	GameObject chosenGroupRight;

	// The loop function is used to stop the gameloop at start and finish
	IEnumerator loopFunc;

	/// <summary>
	/// Running sum of the spawn chance from dropoffs since the last successful spawn.
	/// </summary>
	float spawnPlatformChanceAccumulate;
	GameObject spawnPlatformLastGroup;

	/// <summary>
	/// When set, SpawnSingle and DespawnAll do nothing.
	/// </summary>
	public bool disablePlatformAnimations;

	#region debug

	[ConsoleCommand(name: "level2.spawn", aliasFor: "Keypad8")]
	public static void ConsoleDebugPlatformSpawn() {
		SingletonMonoBehaviourOnDemand<LevelManager2>.Instance.DebugSpawnSingle();
	}

	[ConsoleCommand(name: "level2.despawn", aliasFor: "Keypad5")]
	public static void ConsoleDebugPlatformDespawn() {
		SingletonMonoBehaviourOnDemand<LevelManager2>.Instance.DespawnAll();
	}

	#endregion

	#region Events

	void OnEnable() {
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;
		DisableAll();
	}

	void OnDisable() {
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
	}

	/// <summary>
	/// Each check is independent, so one change can hit several branches; Game to Finish stops the
	/// loop, sends birds away and sets every bear dancing.
	/// </summary>
	void OnGameStateChanged(GameState oldState, GameState newState) {
		if (oldState == GameState.Title) {
			DisableAll();
		}

		if (oldState == GameState.Game || oldState == GameState.GameHard) {
			loopFunc.StopAndNullify(this);

			// Cleanup dead birds
			var instances = TypedObjectTracking<BirdUnit>.Instances;
			foreach (var bird in instances)
			{
				bird.StageFinishFlyAway();
			}
		}

		if (oldState == GameState.Finish) {
			if (SkyboxManager.Instance != null) {
				SkyboxManager.Instance.ConfigureSceneWithSetting(SkyboxSettingNames.Day);
			}
		}

		if (newState == GameState.GameHard) {
			if (SkyboxManager.Instance != null) {
				SkyboxManager.Instance.ConfigureSceneWithSetting(SkyboxSettingNames.Summer);
			}
		}

		if (newState == GameState.Game || newState == GameState.GameHard) {

			// Change the leaderboard api name automatically
			// based on normal or challenge mode
			var lb = FindObjectOfType<LeaderboardManager>();
			if (lb != null) {
				// Entering GameHard gives "challenge_" followed by the settings hash, so the name
				// differs by mode and settings.
				lb.LeaderBoardApiName = (newState == GameState.Game ? "normal_" : "challenge_") + SingletonMonoBehaviourOnDemand<GameSettings>.Instance.SettingsHash;
			}

			loopFunc = DoGameLoop();
			StartCoroutine(loopFunc);

			foreach (var bear in TypedObjectTracking<Bear>.Instances) {
				bear.StopThink();
				bear.StartThink();
			}
		}

		if (newState == GameState.Title) {
			DespawnAll();
		}

		if(newState == GameState.Finish) {
			foreach (var bear in TypedObjectTracking<Bear>.Instances) {
				bear.StopThink();
				bear.TrySetAnimation("Dance01");
			}
		}
	}

	void OnDropoff(Lander lander, DropoffZone from, DropoffZone to) {
		// Misses carry over: each dropoff adds the setting's chance to the sum that is rolled, and
		// only a successful roll resets it.
		spawnPlatformChanceAccumulate += SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameOptionPlatformSpawnChance;

		if (!spawnPlatformChanceAccumulate.Roll()) {
			return;
		}

		spawnPlatformChanceAccumulate = 0;

		// The spawn runs 1.5 s later; the true argument makes DOTween's delay ignore Unity's time
		// scale.
		DOVirtual.DelayedCall(1.5f, () => {
			var groupToSpawn = 0.5f.Roll() ? chosenGroupLeft : chosenGroupRight;

			// These two checks pick the side not used last time: if last was left and left is
			// rolled, the first switches to right and the second no longer matches. When the last
			// side matches neither group, the roll stands.
			if (groupToSpawn == spawnPlatformLastGroup && groupToSpawn == chosenGroupLeft) {
				groupToSpawn = chosenGroupRight;
			}

			if (groupToSpawn == spawnPlatformLastGroup && groupToSpawn == chosenGroupRight) {
				groupToSpawn = chosenGroupLeft;
			}

			spawnPlatformLastGroup = groupToSpawn;

			SpawnSingle(groupToSpawn);
		}, true);
	}

	#endregion //Events

	/// <summary>
	/// Uses one random index below the smaller group count for both sides, so left and right show
	/// the same-numbered group; unequal counts are logged as an error.
	/// </summary>
	void ChooseGroups() {
		var leftGroup = randomGroupLeftObj.GetComponent<RandomGroup>();
		var rightGroup = randomGroupRightObj.GetComponent<RandomGroup>();

		// Number of groups for the left and right side, see RandomGroup.cs
		var countLeft = leftGroup.GetCount();
		var countRight = rightGroup.GetCount();
		if (countLeft != countRight) {
			Debug.LogError("group count not equal");
		}
		var count = Mathf.Min(countLeft, countRight);

		// Chose random group
		var chooseGroup = Random.Range(0, count);
		leftGroup.SetActive(chooseGroup);
		rightGroup.SetActive(chooseGroup);
		chosenGroupLeft = leftGroup.GetActive();
		chosenGroupRight = rightGroup.GetActive();
	}

	#region Game loop

	/// <summary>
	/// Groups are chosen only when none are set, which keeps a choice made by ForceSelectGroup;
	/// removing OnDropoff before adding it keeps a single subscription across repeated game starts.
	/// </summary>
	IEnumerator DoGameLoop() {
		if (chosenGroupLeft == null || chosenGroupRight == null) {
			DisableAll();
			ChooseGroups();
		}
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff -= OnDropoff;
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff += OnDropoff;


		yield return new WaitForSeconds(0.5f);

		int count = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameOptionPlatformInitialCount;

		for (int i = 0; i < count; i++) {
			SpawnSingleRandomized();
			yield return new WaitForSeconds(0.25f);
		}
		yield break;
	}

	#endregion

	#region Control methods

	public void DebugSpawnSingle() {
		if (chosenGroupLeft == null || chosenGroupRight == null) {
			DisableAll();
			ChooseGroups();
		}
		if (0.5f.Roll()) {
			SpawnSingle(chosenGroupLeft);
		} else {
			SpawnSingle(chosenGroupRight);
		}
	}

	public void SpawnSingleRandomized() {
		if (0.5f.Roll()) {
			SpawnSingle(chosenGroupLeft);
		} else {
			SpawnSingle(chosenGroupRight);
		}
	}

	/// <summary>
	/// Reveals only the first inactive child of root, so a fully shown group gets nothing.
	/// DOComplete ends any running tween first, so the target is the resting position; the child
	/// starts 5 units below it and rises over 1.1 to 1.25 s.
	/// </summary>
	public void SpawnSingle(GameObject root) {
		if (disablePlatformAnimations) {
			return;
		}

		for (int i = 0; i < root.transform.childCount; i++) {
			Transform child = root.transform.GetChild(i);
			if (!child.gameObject.activeSelf) {
				AudioManager.PlayEvent("platform_appears", child.transform.position);

				child.transform.DOComplete();
				var targetPos = child.transform.localPosition;

				var startPos = child.transform.localPosition + Vector3.down * 5;

				child.transform.localPosition = startPos;

				child.transform.localScale = Vector3.one;
				var childRefCopy = child;

				// The child is activated only when the tween starts, and its dropoff zones stay
				// off until it lands.
				child.transform.DOLocalMove(targetPos, Random.Range(1.1f, 1.25f)).SetEase (Ease.OutBack).OnStart (() => {
					childRefCopy.gameObject.SetActive(true);

					foreach (var dropzone in child.transform.GetComponentsInChildren<DropoffZone>(true)) {
						dropzone.gameObject.SetActive(false);
					}
				}).OnComplete(() => {
					foreach (var dropzone in child.transform.GetComponentsInChildren<DropoffZone>(true)) {
						dropzone.gameObject.SetActive(true);
					}
				});

				return;
			}
		}

	}

	/// <summary>
	/// Hides every platform in every group of both sides and zeroes its scale; SpawnSingle sets the
	/// scale back to one.
	/// </summary>
	public void DisableAll() {
		for (int i = 0; i < randomGroupLeftObj.transform.childCount; i++) {
			Transform groupLeft = randomGroupLeftObj.transform.GetChild(i);
			for (int j = 0; j < groupLeft.transform.childCount; j++) {
				Transform child = groupLeft.transform.GetChild(j);
				child.gameObject.SetActive(false);
				child.localScale = Vector3.zero;
			}
		}

		for (int i = 0; i < randomGroupRightObj.transform.childCount; i++) {
			Transform groupRight = randomGroupRightObj.transform.GetChild (i);
			for (int j = 0; j < groupRight.transform.childCount; j++) {
				Transform child = groupRight.transform.GetChild (j);
				child.gameObject.SetActive (false);
				child.localScale = Vector3.zero;
			}
		}
	}


	/// <summary>
	/// Drops each child 30 units in 0.2 to 0.3 s, then restores its resting position, zero scale
	/// and inactive state so SpawnSingle can raise it again.
	/// </summary>
	void DeSpawnGroup(GameObject chosenGroup) {
		if (chosenGroup == null) {
			return;
		}

		for (var i = 0; i < chosenGroup.transform.childCount; i++) {
			var child = chosenGroup.transform.GetChild(i);

			child.transform.DOComplete();

			var initialLocalPos = child.transform.localPosition;

			var groundPos = child.transform.localPosition + Vector3.down * 30;
			child.transform.DOLocalMove(groundPos, Random.Range(0.2f, 0.3f)).OnComplete(() => {
				child.transform.localPosition = initialLocalPos;

				child.transform.localScale = Vector3.zero;
				child.transform.gameObject.SetActive(false);

			}).SetEase(Ease.InBack);
		}
	}

	/// <summary>
	/// Sets the chosen groups by index; being non-null, they are kept by the next DoGameLoop.
	/// </summary>
	public void ForceSelectGroup(int left, int right) {

		// Number of groups for the left and right side, see RandomGroup.cs
		var leftGroup = randomGroupLeftObj.GetComponent<RandomGroup>();
		var rightGroup = randomGroupRightObj.GetComponent<RandomGroup>();
		var countLeft = leftGroup.GetCount();
		var countRight = rightGroup.GetCount();

		leftGroup.SetActive(left);
		rightGroup.SetActive(right);
		chosenGroupLeft = leftGroup.GetActive();
		chosenGroupRight = rightGroup.GetActive();
	}

	public void DespawnAll() {
		if (disablePlatformAnimations) {
			return;
		}

		AudioManager.PlayEvent("platform_drop");

		DeSpawnGroup(chosenGroupLeft);
		DeSpawnGroup(chosenGroupRight);

		// Clearing the choice makes the next DoGameLoop or DebugSpawnSingle choose new groups.
		chosenGroupLeft = null;
		chosenGroupRight = null;

		foreach (var vehicle in TypedObjectTracking<CivilianVehicle>.Instances) {
			vehicle.Crash();
		}
	}


	#endregion
}
