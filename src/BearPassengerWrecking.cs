/*
 * Runs a wrecking passenger that dangles from the lander as a ball on a tether. On pickup it
 * spawns up to three crates at other drop-off zones, points the goal arrow at the nearest one and,
 * if enabled, spins itself around the lander. Every frame it sphere-casts along the tether: crates
 * always take damage, while birds, vehicles and missiles are affected only during the auto spin or
 * above 3 units per second. Breaking its own crates removes them from SpawnedCrates, and
 * DoWaitForTaskComplete marks the passenger ready for drop-off once they are gone. Reward time and
 * count are raised over the base passenger.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class BearPassengerWrecking : BearPassenger
{
	public GameObject PfbCrate;

	/// <summary>
	/// Holds only the crates this passenger spawned; TryCrateDamage removes an entry when its crate
	/// breaks, and the goal arrow and task completion both read it.
	/// </summary>
	public List<GameObject> SpawnedCrates = new List<GameObject>();

	public LayerMask CollisionMask;

	public LayerMask CrateMask;

	public LayerMask MissileMask;

	public GameObject WreckingBall;

	public GameObject BearWreckingModel;

	/// <summary>
	/// True only while DoAutoSpin is driving the spin; it lets Update apply wrecking effects at any
	/// speed.
	/// </summary>
	[HideInInspector]
	private bool Wrecking;

	[HideInInspector]
	private IEnumerator taskWaitCoroutine;

	[HideInInspector]
	private Rigidbody Body;

	private static float LastPickupCalled;

	/// <summary>
	/// Fixed buffer for the tether cast; hits beyond 32 in one frame are not seen.
	/// </summary>
	private RaycastHit[] CollisionCache = new RaycastHit[32];

	public GameObject pfbPickupUI;

	private PickupUI pickupUi;

	protected override void OnEnable()
	{
		base.OnEnable();
		TypedObjectTracking<BearPassengerWrecking>.OnEnable(this);
		LastPickupCalled = Time.time;
		Body = GetComponent<Rigidbody>();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		TypedObjectTracking<BearPassengerWrecking>.OnDisable(this);
	}

    protected override void Update()
    {
        // No cast happens until a lander has picked the passenger up.
        if (ConnectedLander == null)
        {
            return;
        }
        Vector3 position = ConnectedLander.transform.position;
        Vector3 tether = base.transform.position - position;
        // A radius-1 sphere sweeps from the lander to the passenger, covering the whole tether and
        // the ball, and includes trigger colliders.
        int hitCount = Physics.SphereCastNonAlloc(position, 1f, tether.normalized, CollisionCache, tether.magnitude, CollisionMask, QueryTriggerInteraction.Collide);
        for (int i = 0; i < hitCount; i++)
        {
            Collider collider = CollisionCache[i].collider;
            TryCrateDamage(collider);
            // Crates are damaged by any contact, but the other effects need either the auto spin
            // or a speed above 3.
            if (Wrecking || Body.velocity.magnitude > 3f)
            {
                TryDestroyBird(collider);
                TryCarDestroy(collider);
                TryMissileDeflect(collider);
            }
        }
    }

    public override bool FindNearestArrowGoal(Vector3 from, ref Transform result)
	{
		// While crates are tracked the arrow always targets one; the base goal is used only once
		// the list is empty.
		if (SpawnedCrates.Count > 0)
		{
			GameObject nearestCrate = null;
			// Starting at 100000 squared means crates farther than about 316 units from this
			// passenger are ignored; distance is measured from the passenger, not from the given
			// point.
			float nearestSqrDistance = 100000f;
			foreach (GameObject spawnedCrate in SpawnedCrates)
			{
				if (spawnedCrate != null)
				{
					float sqrMagnitude = (spawnedCrate.transform.position - base.transform.position).sqrMagnitude;
					if (sqrMagnitude < nearestSqrDistance)
					{
						nearestCrate = spawnedCrate;
						nearestSqrDistance = sqrMagnitude;
					}
				}
			}
			if (nearestCrate != null)
			{
				result = nearestCrate.transform;
				return true;
			}
			// Returns false if every tracked entry was null.
			return false;
		}
		return base.FindNearestArrowGoal(from, ref result);
	}

	public override void OnLanderPickup(Lander lander)
    {
        base.OnLanderPickup(lander);
        GameObject obj = Object.Instantiate(pfbPickupUI);
        obj.transform.localScale = Vector3.one * 1.25f;
        pickupUi = obj.GetComponent<PickupUI>();
        NotificationArrow goalArrow = SingletonMonoBehaviourOnDemand<NotificationManager>.Instance.Notify(base.transform, NotificationType.Crate, true, false, false, false);
        StartCoroutine(DoUpdateGoalArrow(goalArrow));
        LastPickupCalled = Time.time;
        List<DropoffZone> instances = TypedObjectTracking<DropoffZone>.Instances;
        // Zones are visited from a random index with wrap-around; with 5 zones and a start of 3
        // the order is 3, 4, 0, 1, 2.
        int startIndex = Random.Range(0, instances.Count);
        int maxCrates = 3;
        int count = instances.Count;
        for (int i = 0; i < count; i++)
        {
            DropoffZone dropoffZone = instances[(startIndex + i) % instances.Count];
            // With more than two zones, the pickup and drop-off zones are skipped so crates appear
            // elsewhere.
            if (count > 2)
            {
                if (dropoffZone == Pickup || dropoffZone == Dropoff)
                {
                    continue;
                }
            }
            else
            {
                // With two or fewer zones, one crate goes at the drop-off zone, pickup and
                // drop-off are swapped, and setting count to 1 ends the loop after this crate.
                dropoffZone = Dropoff;
                DropoffZone previousPickup = Pickup;
                Pickup = Dropoff;
                Dropoff = previousPickup;
                count = 1;
            }
            DropoffRing dropoffRing = dropoffZone.DropoffRing;
            // Spawn point is 3.5 units above the ring, pushed 0.5 to 1.25 units sideways in a
            // random horizontal direction.
            Vector3 position = dropoffRing.transform.position + Vector3.up * 3.5f + (Random.onUnitSphere.FlattenXZ().SafeNormalize() * Random.Range(0.5f, 1.25f));
            int mask = LayerMask.GetMask("WorldSolid", "Default");
            Vector3 ejectSpawn = Helpers.IterativeCollisionEject(position, 7.5f, mask, 24, 1f);
            GameObject crate = Object.Instantiate(PfbCrate, ejectSpawn, Quaternion.identity);
            Vector3 localScale = crate.transform.localScale;
            // The crate starts tiny and springs to its prefab scale.
            crate.transform.localScale = Vector3.one * 0.01f;
            crate.transform.DOScale(localScale, 0.25f).SetEase(Ease.OutBack);
            ParticleManager.PlayEffect("ShinyBurstRing", position);
            SpawnedCrates.Add(crate);
            // Spawn sounds are staggered by the loop index, so a skipped zone still adds a
            // 0.25-second gap.
            DOVirtual.DelayedCall(i * 0.25f, delegate
            {
                AudioManager.PlayEvent("crates_spawn", ejectSpawn);
            });
            // The loop stops once three crates are listed, even if zones remain.
            if (SpawnedCrates.Count >= maxCrates)
            {
                break;
            }
        }
        DOVirtual.DelayedCall(0.01f, delegate
        {
            // The UI slot count is read from the list when the delayed call fires.
            pickupUi.SetSlotsCount(SpawnedCrates.Count);
        });
        // Kept in a field so a failed drop-off can stop it.
        taskWaitCoroutine = DoWaitForTaskComplete();
        StartCoroutine(taskWaitCoroutine);
        StartCoroutine(DoAutoSpin(lander));
	}

	public override void DropoffContainerAnimationBeforeMove()
	{
		WreckingBall.transform.DOScale(0f, 0.25f);
	}

	public override void OnLanderDropoff(DropoffZone zone)
	{
		BearWreckingModel.transform.DOLocalMove(Vector3.zero, 0.25f);
		base.OnLanderDropoff(zone);
	}

	protected override void OnLanderDropoffFail()
	{
		base.OnLanderDropoffFail();
        // Crates already destroyed are still in the list only if they were not removed on
        // breaking; each one still present shrinks and is then destroyed.
        foreach (GameObject crate in SpawnedCrates)
        {
            if (crate == null)
            {
                continue;
            }
            crate.transform.DOScale(0f, 0.2f).OnComplete(delegate
            {
                Object.Destroy(crate.gameObject);
            });
        }
        SpawnedCrates.Clear();
        // Stopping this matters because the list is now empty, which would otherwise let the wait
        // finish and mark the passenger ready for drop-off.
        if (taskWaitCoroutine != null)
        {
            StopCoroutine(taskWaitCoroutine);
            taskWaitCoroutine = null;
        }
	}

	private IEnumerator DoWaitForTaskComplete()
    {
        yield return null; // Wait one more frame to destroy the last crate if need be.
        // The wait ends when this passenger's list empties or when no destructible crate of any
        // owner remains.
        while (SpawnedCrates.Count > 0 && TypedObjectTracking<DestructableCrate>.Instances.Count > 0)
        {
            yield return null;
        }
        ConfigureReadyForDropoff();
    }

	private IEnumerator DoAutoSpin(Lander lander)
	{
		if (!SingletonMonoBehaviourOnDemand<GameSettings>.Instance.WreckingBearAutoSpin)
		{
			yield break;
		}
		yield return null;
		Rigidbody body = GetComponent<Rigidbody>();
		// Gravity is turned off during the spin so the pushes alone drive the orbit.
		body.useGravity = false;
		body.mass = 2f;
		Rigidbody landerBody = lander.GetComponent<Rigidbody>();
		float warmup = 0f;
		float warmupTime = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.WreckingBearSpinWarmupTime;
        AudioSource spinLoopSfx = AudioManager.PlayEventAttachTransform("wreck_bear_spinning", body.transform);
        spinLoopSfx.volume = 0f;
		Wrecking = true;
		int destructableMask = LayerMask.GetMask("Destructable");
		while (lander != null && lander.CurrentPassenger == this)
		{
			// The spin only pushes while the lander is flying; on the ground the loop idles
			// without advancing the warm-up.
			if (lander.landerState != Lander.LanderState.Flying)
			{
				yield return null;
				continue;
			}
			Vector3 landerDelta = base.transform.position - lander.transform.position;
			Vector3 dirToLander = landerDelta.normalized;
			// Crossing the tether direction with the lander's up axis gives a sideways direction,
			// so the pushes swing the passenger around the lander.
			Vector3 rightOfLander = Vector3.Cross(dirToLander, lander.transform.up).normalized;
			float force = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.WreckingBearSpinSpeed * Time.deltaTime;
			// The warm-up counts at four times real time, so full force arrives after a quarter of
			// WarmupTime; with 2 seconds that is 0.5 seconds.
			warmup += Time.deltaTime * 4f;
			if (warmupTime > 0f)
			{
				force *= Mathf.Clamp01(warmup / warmupTime);
			}
			// The check uses squared length, so pushing stops while the passenger is more than
			// about 8.9 units from the lander.
			if (landerDelta.sqrMagnitude > 79.20999f)
			{
				force = 0f;
			}
			Vector3 forceToApply = rightOfLander * force;
			body.AddForce(forceToApply, ForceMode.VelocityChange);
			// Loop volume follows speed and reaches full at about 6.7 units per second.
			spinLoopSfx.volume = Mathf.Clamp01(body.velocity.magnitude * 0.15f);
            // The spin ends once every spawned crate is broken.
            if (SpawnedCrates.Count <= 0)
                break;
			yield return null;
		}
		// After the loop, the sound stops, Wrecking is cleared and gravity returns.
		spinLoopSfx.Stop();
		Wrecking = false;
		body.useGravity = true;
	}

    private void TryDestroyBird(Collider collider)
    {
        GameObject other = collider.gameObject;
        // Checks run from gold bird to gold collectable to plain bird, and the first match
        // returns, so a collider triggers at most one of them.
        GoldenBird goldenBird = other.GetComponent<GoldenBird>();
        if (goldenBird != null)
        {
            AudioManager.PlayEvent("wreck_gold_egg", other.transform.position);
            ParticleManager.PlayEffect("ParticleGoldenBurst", other.transform.position);
            // Destroying is handed to DoSecretReward, which removes the bird after reading its
            // position.
            StartCoroutine(DoSecretReward(other, 15, true));
            if (ConnectedLander != null && ConnectedLander.controller != null)
            {
                ConnectedLander.controller.DoHapticPulsateShort(0.5f);
            }
            if (AnalyticsManager.CurrentSession != null)
            {
                AnalyticsManager.CurrentSession.GoldEggsWreckingBalled++;
            }
            return;
        }
        GoldBirdCollectable goldCollectable = other.GetComponent<GoldBirdCollectable>();
        if (goldCollectable != null)
        {
            AudioManager.PlayEvent("wreck_bear_bird", other.transform.position);
            ParticleManager.PlayEffect("ParticleGoldenBurst", other.transform.position);
            StartCoroutine(DoSecretReward(other, 5, true));
            if (ConnectedLander != null && ConnectedLander.controller != null)
            {
                ConnectedLander.controller.DoHapticPulsateShort(0.5f);
            }
            if (AnalyticsManager.CurrentSession != null)
            {
                AnalyticsManager.CurrentSession.GoldBirdsWreckingBalled++;
            }
            return;
        }
        BirdUnit bird = other.GetComponent<BirdUnit>();
        if (bird != null)
        {
            if (AnalyticsManager.CurrentSession != null)
            {
                AnalyticsManager.CurrentSession.BirdWreckingBalled++;
            }
            if (ConnectedLander != null && ConnectedLander.controller != null)
            {
                ConnectedLander.controller.DoHapticPulsateShort(0.25f);
            }
            ParticleManager.PlayEffect("FeatherBurst", bird.transform.position);
            AudioManager.PlayEvent("wreck_bear_bird", other.transform.position);
            Object.Destroy(bird.gameObject);
        }
    }

    private void TryCarDestroy(Collider collider)
    {
        GameObject gameObject = collider.gameObject;
        CivilianVehicle civilianVehicle = gameObject.GetComponent<CivilianVehicle>();
        if (civilianVehicle != null)
        {
            BanditMagnet banditMagnet = civilianVehicle as BanditMagnet;
            // Stolen money is returned as reward pickups and zeroed so later hits on the same
            // magnet pay nothing; the vehicle itself is not destroyed here.
            if (banditMagnet != null && banditMagnet.stolenTotal > 0)
            {
                if (AnalyticsManager.CurrentSession != null)
                {
                    AnalyticsManager.CurrentSession.RecoveredByMagnet += banditMagnet.stolenTotal;
                }
                StartCoroutine(DoSecretReward(banditMagnet.gameObject, banditMagnet.stolenTotal, false));
                banditMagnet.stolenTotal = 0;
                AudioManager.PlayEvent("wreck_bear_magnet", gameObject.transform.position);
            }
            CivilianVehicleGold civilianVehicleGold = civilianVehicle as CivilianVehicleGold;
            if (civilianVehicleGold != null)
            {
                // A gold car pays 50 pickups and is destroyed.
                StartCoroutine(DoSecretReward(civilianVehicleGold.gameObject, 50, true));
                if (ConnectedLander != null && ConnectedLander.controller != null)
                {
                    ConnectedLander.controller.DoHapticPulsateShort(0.5f);
                }
                if (AnalyticsManager.CurrentSession != null)
                {
                    AnalyticsManager.CurrentSession.GoldCarsWreckingBalled++;
                }
                AudioManager.PlayEvent("wreck_gold_car", gameObject.transform.position);
            }
            else
            {
                if (ConnectedLander != null && ConnectedLander.controller != null)
                {
                    ConnectedLander.controller.DoHapticPulsateShort(0.35f);
                }
                BlimpVehicle blimpVehicle = civilianVehicle as BlimpVehicle;
                // Blimps only play a sound; any other non-gold vehicle, including a magnet, is
                // crashed.
                if (blimpVehicle != null)
                {
                    AudioManager.PlayEvent("wreck_bear_blimp", gameObject.transform.position);
                }
                else
                {
                    AudioManager.PlayEvent("traffic_crash_hard", civilianVehicle.transform.position);
                    civilianVehicle.Crash();
                }
            }
        }
    }

    private IEnumerator DoSecretReward(GameObject other, int count, bool destroy)
	{
		// Pickups are always sent to the first tracked lander.
		Lander lander = TypedObjectTracking<Lander>.Instances[0];
		// The position is read first because the object may be destroyed on the next line.
		Vector3 otherPos = other.transform.position;
		if (destroy)
		{
			Object.Destroy(other);
		}
		// Pickups appear 0.025 seconds apart, so 50 take about 1.25 seconds to release.
		for (int i = 0; i < count; i++)
		{
			GameObject pickupObject = Object.Instantiate(pfbRewardPickup, otherPos, Quaternion.identity);
			Pickup pickup = pickupObject.GetComponent<Pickup>();
			if (lander != null)
			{
				lander.pickupCollectionVolume.Collect(pickup);
			}
			yield return new WaitForSeconds(0.025f);
		}
	}

	private void TryMissileDeflect(Collider collider)
    {
        GameObject gameObject = collider.gameObject;
        if (!gameObject.IsInLayerMask(MissileMask))
        {
            return;
        }
        BanditMissile missile = gameObject.GetComponent<BanditMissile>();
        if (missile == null)
        {
            return;
        }
        // The flag ensures each missile is deflected only once, even if the cast hits it on later
        // frames.
        if (missile.DeflectedAway)
        {
            return;
        }
        missile.DeflectedAway = true;
        Transform landerTransform = TypedObjectTracking<Lander>.Instances[0].transform;
        Vector3 fromLander = collider.transform.position - landerTransform.position;
        Rigidbody missileBody = missile.GetComponent<Rigidbody>();
        // Crossing the missile's heading with the direction from the lander gives an axis
        // perpendicular to both; the missile leaves along it at 1.5 times its speed.
        Vector3 deflectAxis = Vector3.Cross(missileBody.velocity.normalized, fromLander.normalized).normalized;
        missileBody.rotation = Quaternion.LookRotation(deflectAxis, Vector3.up);
        missileBody.velocity = -deflectAxis * missileBody.velocity.magnitude * 1.5f;
        // Zero drag stops the new speed from decaying.
        missileBody.drag = 0f;
        AudioManager.PlayEvent("traffic_crash_soft", missileBody.position);
        if (AnalyticsManager.CurrentSession != null)
        {
            AnalyticsManager.CurrentSession.MissilesWreckingBalled++;
        }
    }

    private void TryCrateDamage(Collider collider)
    {
        GameObject gameObject = collider.gameObject;
        if (!gameObject.IsInLayerMask(CrateMask))
        {
            return;
        }
        DestructableCrate crate = gameObject.GetComponent<DestructableCrate>();
        if (crate != null)
        {
            // Only this passenger's crates count toward its task; others still take damage and
            // trigger haptics.
            bool isOwnCrate = SpawnedCrates.Contains(crate.gameObject);
            if (ConnectedLander != null && ConnectedLander.controller != null)
            {
                ConnectedLander.controller.DoHapticPulsateShort(0.25f);
            }
            // Damage returns whether the hit broke the crate; only then is it removed and a UI
            // point added.
            bool destroyed = crate.Damage(1f);
            if (destroyed && isOwnCrate)
            {
                SpawnedCrates.Remove(gameObject);
                pickupUi.AddPoint();
            }
        }
    }

	public override int CalculateRewardTime()
	{
		// Allows 1.5 times the base time, truncated: 10 becomes 15, 7 becomes 10.
		return (int)(base.CalculateRewardTime() * 1.5f);
	}

	public override int CalculateRewardCount()
	{
		// Doubles the base reward count.
		return (int)(base.CalculateRewardCount() * 2f);
	}
}
