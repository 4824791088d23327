/*
 * A golden bird that, when a lander touches it, splits into three collectable birds and runs a
 * 60-second challenge through EventManager events. The touch raises EventLanderGoldenBirdStart.
 * OnGoldenBirdStart then hides the visual, plays effects, and starts the spawn and timeout
 * coroutines. Each collected bird raises the static count and drops PickupCount random pickups
 * into the lander's collection volume. Once every spawned bird is collected it raises the end
 * event; the timeout raises the failed event instead. End, failure, a game-state change or disable
 * all despawn the remaining birds and reset the counters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class GoldenBird : MonoBehaviour
{
	public LayerMask LanderMask;
	public GameObject PfbGoldBirdCollectable;
	public ParticleSystem RingsParticles;
	public int PickupCount;
	public GameObject[] PickupPrefabs;

	/// <summary>
	/// These counters are static, so every GoldenBird shares them. DespawnRemainingBirds resets
	/// both to zero.
	/// </summary>
	public static int CollectedBirds = 0;
	public static int SpawnedBirdsTotal = 0;

	private List<GoldBirdCollectable> Spawned = new List<GoldBirdCollectable>();

	private bool Triggered = false;

	public Transform visual;

	private void OnTriggerEnter(Collider other)
	{
		if (!GameObjectExtension.IsInLayerMask(other.gameObject, LanderMask)) return;

		Lander lander = other.GetComponentInParent<Lander>();
		if (lander == null) return;

		// The latch lets a given bird start the challenge at most once.
		if (Triggered) return;
		Triggered = true;

		// This is invoked without a null check. The handler this object subscribes in OnEnable
		// keeps the event non-null while it is enabled.
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderGoldenBirdStart(lander);
	}

	public void OnEnable()
	{
		// The handlers are instance methods on shared events, so every enabled GoldenBird receives
		// every start, end, failed and collected event, not only the ones it raised.
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderGoldenBirdCollected += OnGoldenBirdCollected;
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderGoldenBirdStart += OnGoldenBirdStart;
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderGoldenBirdEnd += OnGoldenBirdEnd;
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderGoldenBirdFailed += OnGoldenBirdFailed;

		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;

		AudioManager.PlayEvent("gold_bird_spawn", transform.position);

		StartCoroutine(TurnOnParticlesDelayed());
		TypedObjectTracking<GoldenBird>.OnEnable(this);

		if (AnalyticsManager.CurrentSession != null)
		{
			AnalyticsManager.CurrentSession.GoldenEggsSpawned++;
		}
	}

	private IEnumerator TurnOnParticlesDelayed()
	{
		Collider[] colliders = GetComponents<Collider>();

		// All colliders stay off for the first two seconds, so no trigger fires right after the
		// bird appears.
		foreach (Collider collider in colliders) collider.enabled = false;

		yield return new WaitForSeconds(2.0f);

		foreach (Collider collider in colliders) collider.enabled = true;
	}

	public void OnDisable()
	{
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderGoldenBirdCollected -= OnGoldenBirdCollected;
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderGoldenBirdStart -= OnGoldenBirdStart;
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderGoldenBirdEnd -= OnGoldenBirdEnd;
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderGoldenBirdFailed -= OnGoldenBirdFailed;

		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;

		DespawnRemainingBirds();
		TypedObjectTracking<GoldenBird>.OnDisable(this);
	}

	private void OnGameStateChanged(GameState oldState, GameState newState)
	{
		DespawnRemainingBirds();
		Destroy(gameObject);
	}

	private void OnGoldenBirdStart(Lander lander)
	{
		RingsParticles.Stop(true);
		if (lander.controller != null) lander.controller.DoHapticPulsateShort(1.0f);
		AudioManager.PlayEvent("gold_bird_fly", transform.position);
		AudioManager.PlayEvent("gold_bird_split", transform.position);

		StartCoroutine(DoSpawnCollectableGoldenBirds(lander));
		StartCoroutine(DoGoldenBirdTimeout(lander));

		ParticleManager.PlayEffect("ParticleGoldenBurst", transform.position);

		visual.transform.DOScale(0, 0.1f);

		if (AnalyticsManager.CurrentSession != null)
		{
			AnalyticsManager.CurrentSession.GoldBirdEggsTriggered++;
		}
	}

	private void OnGoldenBirdEnd(Lander lander)
	{
		DespawnRemainingBirds();
		Destroy(gameObject);
	}

	private void OnGoldenBirdFailed(Lander lander)
	{
		DespawnRemainingBirds();
		Destroy(gameObject);
	}

	private void DespawnRemainingBirds()
	{
		foreach (GoldBirdCollectable collectable in Spawned)
		{
			if (collectable != null) collectable.DoDespawn();
		}

		Spawned.Clear();

		// The counters also reset here, so a despawn in the middle of a challenge leaves both at
		// zero.
		SpawnedBirdsTotal = 0;
		CollectedBirds = 0;
	}

	private void OnGoldenBirdCollected(Lander lander, GoldBirdCollectable bird)
	{
		if (AnalyticsManager.CurrentSession != null)
		{
			AnalyticsManager.CurrentSession.GoldBirdsCollected++;
		}

		CollectedBirds++;
		AudioManager.PlayEvent("gold_bird_hit", bird.transform.position);
		ParticleManager.PlayEffect("ParticleGoldenBurst", bird != null ? bird.transform.position : transform.position);

		if (lander != null && lander.controller != null) lander.controller.DoHapticPulsateShort(1.0f);

		// Each pickup is spawned at the bird's position and handed directly to the lander's
		// collection volume.
		for (int i = 0; i < PickupCount; i++)
		{
			GameObject rPickup = PickupPrefabs[Random.Range(0, PickupPrefabs.Length)];
			GameObject pickup = Instantiate(rPickup, bird != null ? bird.transform.position : transform.position, Quaternion.identity);
			Pickup c_pickup = pickup.GetComponent<Pickup>();

			if (lander != null)
			{
				PickupCollectionVolume collectionVolume = lander.pickupCollectionVolume;
				collectionVolume.Collect(c_pickup);
			}
		}

		// With 3 birds spawned, the third collection makes 3 >= 3 and raises the end event.
		if (CollectedBirds >= SpawnedBirdsTotal)
		{
			if (SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderGoldenBirdEnd != null)
			{
				SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderGoldenBirdEnd.Invoke(lander);
			}
		}

		if (bird != null)
		{
			bird.DoDespawn();
		}
	}

	private IEnumerator DoSpawnCollectableGoldenBirds(Lander lander)
	{
		// Waits one frame before setting the counters and spawning.
		yield return null;

		CollectedBirds = 0;
		SpawnedBirdsTotal = 3;

		float angleBetween = 90f;
		// An offset of up to 270 with 90-degree spacing fans the three birds across 180 degrees.
		// For example, offset 40 gives headings 40, 130 and 220.
		float offset = Random.Range(0f, 360f - angleBetween);

		for (int i = 0; i < SpawnedBirdsTotal; i++)
		{
			GameObject spawn = Instantiate(PfbGoldBirdCollectable, this.transform.position + (Vector3.up*2f), Quaternion.Euler(0, i * angleBetween + offset, 0));
			GoldBirdCollectable goldBird = spawn.GetComponent<GoldBirdCollectable>();
			Rigidbody rb = goldBird.GetComponent<Rigidbody>();
			rb.velocity = Vector3.zero;

			Spawned.Add(goldBird);
		}

	}


	private IEnumerator DoGoldenBirdTimeout(Lander lander)
	{
		yield return new WaitForSeconds(60.0f);

		// If every bird was collected within the 60 s, no failure event is raised.
		if (CollectedBirds >= SpawnedBirdsTotal)
		{
			yield break;
		}

		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderGoldenBirdFailed(lander);
	}
}
