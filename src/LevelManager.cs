using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a weighted lottery of platform types and fills free anchors from it in a coroutine loop
/// while the game state is Game or GameHard.
/// </summary>
public class LevelManager : SingletonMonoBehaviourOnDemand<LevelManager> {

	//Begin the loop with this many platforms in
	public int StartingPlatformsCount;

	//When another player is finished, spawn this many more
	public int PlatformsPerTrip;

	public InteractiveRing RingStartGame;
	public InteractiveRing RingExitGame;

	// If you need a new platform, add it to the array below, done
	public PlatformAnchor[] PlatformAnchors;
	public Platform[] PossiblePlatforms;



    #region Calculated internals

    /// <summary>
    /// Each Platform appears Chance times; entries
    /// 0..LotteryMaxValue are the ones that can currently be drawn.
    /// </summary>
    private Platform[] PlatformLottery;
	private int LotteryMaxValue;

	// The loop function is used to stop the gameloop at start and finish
	private IEnumerator loopFunc;

	private int CurrentDropoffCount;

	private EventManager.DropoffEvent dropoffHandler;

	#endregion



	#region debug

	[ConsoleCommand(name: "level.spawn", aliasFor: null)]
	public static void ConsoleDebugPlatformSpawn() {
		SingletonMonoBehaviourOnDemand<LevelManager>.Instance.SpawnRandom();
	}

	[ConsoleCommand(name: "level.despawn", aliasFor: null)]
	public static void ConsoleDebugPlatformDespawn() {
		SingletonMonoBehaviourOnDemand<LevelManager>.Instance.DespawnRandom();
	}

	#endregion //Debug

	#region Balancer

	/// <summary>
	/// Lowers the smallest AppearAfterDropoffCount to 0 so at least one type is drawable from the
	/// start; with an empty PossiblePlatforms nothing changes.
	/// </summary>
	public void EnsureDropoffs()
    {
		float cheapestDropoff = float.MaxValue;
		Platform cheapestPlatform = null;
		foreach(Platform platform in this.PossiblePlatforms)
        {
			if(platform.AppearAfterDropoffCount < cheapestDropoff)
            {
				 cheapestDropoff = platform.AppearAfterDropoffCount;
				cheapestPlatform = platform;

			}
        }

		if(cheapestDropoff > 0f && cheapestPlatform != null)
        {
			cheapestPlatform.AppearAfterDropoffCount = 0;
        }
    }

	/// <summary>
	/// Tops up each LimitCount so the limits together can cover the anchors; the shortfall is split
	/// by integer division, so 7 missing over 3 types adds 2 each and leaves 1 uncovered. Throws on
	/// an empty PossiblePlatforms.
	/// </summary>
	public void EnsureCountsAddUp()
    {
		int totalAnchorCount = this.PlatformAnchors.Length - 1; // The bottom one is never in lottery
		int totalLimitCount = 0;
		foreach (var platform in this.PossiblePlatforms)
		{
			totalLimitCount += platform.LimitCount;
		}

		int overshoot = Mathf.Max(0, totalAnchorCount - totalLimitCount);
		int shootPerPlatform = overshoot / this.PossiblePlatforms.Length;
		foreach (var platform in this.PossiblePlatforms)
		{
			platform.LimitCount += shootPerPlatform;
		}
	}

	/// <summary>
	/// Same split as EnsureCountsAddUp, applied to Chance, so chances below the anchor count are
	/// raised evenly.
	/// </summary>
	public void EnsureChancesAddUp()
    {
		int totalAnchorCount = this.PlatformAnchors.Length - 1; // The bottom one is never in lottery
		int totalChanceCount = 0;
		foreach (var platform in this.PossiblePlatforms)
		{
			totalChanceCount += platform.Chance;
		}

		int overshoot = Mathf.Max(0, totalAnchorCount - totalChanceCount);
		int shootPerPlatform = overshoot / this.PossiblePlatforms.Length;
		foreach (var platform in this.PossiblePlatforms)
		{
			platform.Chance += shootPerPlatform;
		}
	}
	#endregion //Balancer


	private void OnEnable() {
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;
        if (RingStartGame != null)
        {
			RingStartGame.EventLanderEntered += OnRingStart;
        }
        if (RingExitGame != null)
        {
			RingExitGame.EventLanderEntered += OnRingExit;
			// The exit ring starts scaled to zero with its collider off, so it cannot be entered
			// until the Title state scales it in.
			RingExitGame.transform.localScale = Vector3.zero;
			RingExitGame.GetComponent<Collider>().enabled = false;
        }
	}

	private void OnDisable() {
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
	}



	#region Events

	private void OnRingStart(Lander lander, InteractiveRing ring)
    {
		AudioManager.PlayEvent("game_start", ring.transform.position);
		SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.ChangeGameState(GameState.Game);
	}


	private void OnRingExit(Lander lander, InteractiveRing ring)
    {
        ApplicationQuitWrapper.Quit();
    }


    private void OnGameStateChanged(GameState oldState, GameState newState) {
		if (oldState == GameState.Game || oldState == GameState.GameHard) {
            DespawnAll();
			// Stopping the loop here ends spawning, and the dropoff handler added in DoGameLoop goes
			// with it.
			loopFunc.StopAndNullify(this);
			SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff -= dropoffHandler;

			// Cleanup dead birds
			var instances = TypedObjectTracking<BirdUnit>.Instances;
			foreach (var bird in instances)
			{
				bird.StageFinishFlyAway();
			}
		}

		if (newState == GameState.Game || newState == GameState.GameHard) {
			if (RingStartGame != null && RingStartGame.gameObject.activeSelf)
            {
				RingStartGame.ScaleDown();
			}

			if (RingExitGame != null && RingExitGame.gameObject.activeSelf)
			{
				RingExitGame.ScaleDown();
			}

			// A new coroutine is made on each start so the stopped one is never resumed.
			loopFunc = DoGameLoop();
			StartCoroutine(loopFunc);
		}

		if(newState == GameState.Title)
        {
			if (RingStartGame != null)
			{
				RingStartGame.gameObject.SetActive(true);
				RingStartGame.ScaleIn();
			}
			if (RingExitGame != null)
			{
				RingExitGame.gameObject.SetActive(true);
				RingExitGame.ScaleIn();
			}
        }

		if(newState == GameState.Finish)
        {
			if (RingStartGame != null && RingStartGame.gameObject.activeSelf)
			{
				RingStartGame.ScaleDown();

			}

			if (RingExitGame != null && RingExitGame.gameObject.activeSelf)
			{
				RingExitGame.ScaleDown();
			}
		}
	}

	#endregion //Events



	#region Loop

	// Spawn the starting platforms, then after each dropoff
	// spawn or despawn a few more platforms
	IEnumerator DoGameLoop() {
		BuildLottery();
		SortLottery();

		bool spawnAnother = false;
		// The lottery is re-sorted only when OrdersCompleted equals some type's
		// AppearAfterDropoffCount, which is the moment that type becomes drawable.
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff += dropoffHandler = (lander, fromZone, toZone) => {
			++CurrentDropoffCount;
			foreach (Platform platform in this.PossiblePlatforms) {
				if (platform.AppearAfterDropoffCount == SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.OrdersCompleted)
                {
					SortLottery();
					break;
                }
			}


			// This flag only marks that a batch is due; the loop below consumes it on its next
			// frame, so several dropoffs in one frame still give one batch.
			spawnAnother = true;
		};
		var status = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance;

		for(int i = 0; i < StartingPlatformsCount; i++) {
			yield return new WaitForSeconds(0.6f);

			SpawnRandom();
		}

		while (true) {

			yield return null;

			if (spawnAnother) {
				spawnAnother = false;

				for(int i = 0; i < PlatformsPerTrip; i++)
                {
					yield return new WaitForSeconds(0.6f);

					// Each step in the batch either removes the lowest-index building or adds one,
					// by the configured despawn chance.
					bool despawn = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameOptionPlatformDespawnChance.Roll();
					if (despawn)
					{
						DespawnRandom();
					}
					else
					{
						SpawnRandom();
					}
				}
				
			}
		}
	}

	#endregion //Loop



	#region Spawn/Despawn

	/// <summary>
	/// Lays each type out as a run of Chance copies; chances 2 and 3 give [A,A,B,B,B] and
	/// LotteryMaxValue 4.
	/// </summary>
	void BuildLottery() {
		int totalCount = 0;
		foreach(Platform platform in PossiblePlatforms) {
			totalCount += platform.Chance;
		}
		PlatformLottery = new Platform[totalCount];
		int lotteryIndex = 0;
		for (var i = 0; i < PossiblePlatforms.Length; i++) {
			var platform = PossiblePlatforms[i];
			for (var j = 0; j < platform.Chance; j++) {
				PlatformLottery[lotteryIndex+j] = platform;
			}
			lotteryIndex += platform.Chance;
		}
		LotteryMaxValue = totalCount - 1;
	}

	void SortLottery() {
		if (PlatformLottery == null || PlatformLottery.Length == 0) {
			return;
		}

		int swapCount = -1;

		// Move the platform lottery items that have been maxed out, or have their dropoff count not reached yet
		// to the maximum of the remaining lottery set so calculating the roll value is easier
		for (var i = 0; i <= LotteryMaxValue; i++)
		{
			var platform = PlatformLottery[i];
			if (platform.CurrentCount < platform.LimitCount
				&& SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.OrdersCompleted >= platform.AppearAfterDropoffCount) {
				swapCount = i;
				continue;
			}

			// Each entry is swapped on its own with the last drawable entry, so no run order is assumed.
			var lotteryEntry1 = PlatformLottery[i];
			var lotteryEntry2 = PlatformLottery[LotteryMaxValue];
			PlatformLottery[i] = lotteryEntry2;
			PlatformLottery[LotteryMaxValue] = lotteryEntry1;

			LotteryMaxValue -= 1;

			// Iteration has to start over, because the array state we had before swapping is not necessarily equal
			// to the array state after swapping, so we have no guarantee that index+1 is still the next valid platform to test
			i = swapCount; // start back with the first item we haven't handled
		}

		// Now move the lottery items that have hit their limit to the end, that don't fit

		swapCount = LotteryMaxValue + 1;
		// Second pass: types past the drawable range that are allowed again are swapped back to
		// just after it, and the range grows.
		for (var i = LotteryMaxValue + 1; i < PlatformLottery.Length; i++)
		{
			var platform = PlatformLottery[i];
			if (platform.CurrentCount >= platform.LimitCount
				|| SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.OrdersCompleted < platform.AppearAfterDropoffCount) {
				swapCount = i;
				continue;
			}

			var lotteryEntry1 = PlatformLottery[i];
			var lotteryEntry2 = PlatformLottery[LotteryMaxValue + 1];
			PlatformLottery[LotteryMaxValue + 1] = lotteryEntry1;
			PlatformLottery[i] = lotteryEntry2;

			LotteryMaxValue += 1;

			// Iteration has to start over, because the array state we had before swapping is not necessarily equal
			// to the array state after swapping, so we have no guarantee that index+1 is still the next valid platform to test
			i = LotteryMaxValue;
		}
	}

	public GameObject SpawnRandom() {
		// Draws only from the allowed range; if no type is allowed, LotteryMaxValue can be below
		// zero and this index is invalid.
		var value = Random.Range(0, LotteryMaxValue+1);
		var platformToSpawn = PlatformLottery[value];

		// Pick the next free anchor with the lowest index

		PlatformAnchor anchorToSpawn = null;
		// Anchors fill in array order, so the lowest free index is always taken first.
		foreach(PlatformAnchor anchor in PlatformAnchors) {
			if (anchor.InUse) {
				continue;
			}

			anchorToSpawn = anchor;
			break;
		}

		if (anchorToSpawn == null) {
			return null;
		}

		return SpawnBuilding(platformToSpawn, anchorToSpawn);
	}



	public GameObject SpawnBuilding(Platform platform, PlatformAnchor anchor) {
		var building = Object.Instantiate(platform.Prefab, anchor.Anchor);

		var anchorTransform = building.transform;
		var startPos = anchorTransform.transform.position;
        // The building starts 5 units below its anchor and rises to it; its drop zone stays off
        // until the rise completes, so no delivery lands mid-tween.
        anchorTransform.localPosition = new Vector3(0, -5f, 0);
        anchorTransform.localScale = Vector3.one;
        anchorTransform.localRotation = Quaternion.identity;

		var dropzone = building.GetComponentInChildren<DropoffZone>();
		dropzone.gameObject.SetActive(false);



		AudioManager.PlayEvent("platform_appears", startPos);

		anchorTransform.DOKill ();
        anchorTransform.DOLocalMove (Vector3.zero, 1.5f).SetEase (Ease.OutBack).OnComplete (() => {
			dropzone.gameObject.SetActive(true);
		});

		anchor.CurrentPlatform = platform;
		anchor.SpawnedPlatform = building;
		anchor.InUse = true;

		// CurrentCount is recounted from the anchors rather than incremented, so it always matches
		// what is placed.
		int spawnedCount = 0;
		foreach(PlatformAnchor otherAnchor in PlatformAnchors) {
			if (otherAnchor.CurrentPlatform == platform) {
				++spawnedCount;
			}
		}
		platform.CurrentCount = spawnedCount;
		// Reaching the limit removes the type from the drawable range right away.
		if (platform.CurrentCount >= platform.LimitCount)
		{
			SortLottery();
		}

		return building;
	}



	public void DespawnAll() {
		foreach(PlatformAnchor anchor in PlatformAnchors) {
			if (!anchor.InUse) {
				continue;
			}

			DespawnBuilding(anchor);
		}
	}



	public void DespawnRandom() {
		// Removes only the first anchor in use, so removals go in the same array order as spawns.
		foreach(PlatformAnchor anchor in PlatformAnchors) {
			if (!anchor.InUse) {
				// Look for an anchor in use to despawn
				continue;
			}

			DespawnBuilding(anchor);
			return;
		}

		return;
	}



	public void DespawnBuilding(PlatformAnchor anchor) {
		if (!anchor.InUse) {
			return;
		}

		// An anchor marked in use without an object is just freed, and counts are left alone.
		if (anchor.SpawnedPlatform == null) {
			anchor.InUse = false;
			return;
		}

		var dropoff = anchor.SpawnedPlatform.GetComponentInChildren<DropoffZone>();
		if (dropoff != null) {

			// Remove the multiplier if there was no success
			dropoff.RemoveExistingOrder();

			// Remove the targetable (light beam)
			dropoff.gameObject.SetActive(false);
		}

		var toDestroy = anchor.SpawnedPlatform;
		AudioManager.PlayEventAttachTransform("platform_drop", toDestroy.transform);

		var rb = toDestroy.GetComponent<Rigidbody>();

		// With a Rigidbody the fall is tweened on the body; otherwise the transform drops by 100
		// in local space. Either way the object is destroyed only when the tween completes.
		if (rb != null) {
			toDestroy.transform.DOKill();
			rb.DOKill();
			rb.DOMoveY(-25f, 1f).SetEase(Ease.InBack).OnComplete (() => {
				// If you get a warning about this callback, then 
				// the drag script doesnt work, see Platform.cs
				GameObject.Destroy(toDestroy, 0.01f);
			});
		} else {
			Debug.LogWarningFormat("The prefab {0} doesnt have a rigidbody on its root, put one on if you want the bears to fly upward", toDestroy.name);

			toDestroy.transform.DOKill();
			toDestroy.transform.DOLocalMoveY(-100f, 1f).SetEase(Ease.InBack).OnComplete (() => {
				// If you get a warning about this callback, then 
				// the drag script doesnt work, see Platform.cs
				GameObject.Destroy(toDestroy, 0.01f);
			});
		}

		var platform = anchor.CurrentPlatform;
		anchor.SpawnedPlatform = null;
		anchor.CurrentPlatform = null;

		int spawnedCount = 0;
		foreach(PlatformAnchor otherAnchor in PlatformAnchors) {
			if (otherAnchor.CurrentPlatform == platform) {
				++spawnedCount;
			}
		}
		platform.CurrentCount = spawnedCount;
		// Going back under the limit makes the type drawable again.
		if (platform.CurrentCount < platform.LimitCount)
		{
			SortLottery();
		}

		// Cleared last, after the counts and sort are done.
		anchor.InUse = false; // Set this to false after spawning, or interactive button wont trigger
	}

    #endregion //Spawn/Despawn

}
