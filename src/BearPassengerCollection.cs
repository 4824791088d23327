/*
 * Runs a honeypot collection task. On pickup it places up to three pickups above randomly chosen
 * dropoff zones other than the mission's own, shows a slot UI, and subscribes one callback to two
 * volumes: the passenger's and the one following the lander. Honey pickups only pay money and play
 * a coin sound. Honeypots fill UI slots, and each one the UI accepts as a bonus lowers
 * pickupsRemaining. DoWaitForTaskComplete readies dropoff when none remain or every spawned object
 * is gone. Dropoff or failure unsubscribes the callback and shrinks away leftover pickups.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class BearPassengerCollection : BearPassenger
{
	public GameObject[] pfbPickups;
	public PickupCollectionVolume pickupCollectionVolume;
	public PickupCollectionVolume pickupCollectionVolumeLander;
	Coroutine ProgressFollowRoutine;
	/// <summary>
	/// Kept as the IEnumerator instance so OnLanderDropoffFail can stop the same routine.
	/// </summary>
	IEnumerator taskWaitCoroutine;

	List<GameObject> uncollectedPickups;
	/// <summary>
	/// Set by spawning and decremented only when the UI reports a bonus.
	/// </summary>
	int pickupsRemaining = 0;
	/// <summary>
	/// Cycles through 0 to 2 to choose the next honeypot_spawn_strings entry.
	/// </summary>
	int pickupSoundCounter = 0;

	static readonly string[] honeypot_spawn_strings = {"honeypot_spawn_note_1", "honeypot_spawn_note_2", "honeypot_spawn_note_3"};
	public GameObject pfbPickupUI;

	public GameObject containerTop;
	public GameObject containerBottom;

	/// <summary>
	/// Stored so the same delegate instance can be removed from both volumes.
	/// </summary>
	PickupCollectionVolume.CollectDelegate onCollectCallback;

	public bool mobileDestroy = false;
	public Transform mobilePassengerMesh;

	protected override void OnEnable()
	{
		base.OnEnable();
		pickupCollectionVolume.onFilter += OnPickupFilter;
		pickupCollectionVolumeLander.onFilter += OnPickupFilter;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
	}

	protected override void Update()
	{
		base.Update();
		// The lander volume is active only while a lander is connected. It is moved onto the
		// lander each frame, so it collects around the lander rather than the passenger.
		if (ConnectedLander)
		{
			var pickupCoordVol = pickupCollectionVolumeLander.gameObject;
			pickupCoordVol.SetActive(true);
			pickupCoordVol.transform.position = ConnectedLander.transform.position;
		}
		else
		{
			var pickupCoordVol = pickupCollectionVolumeLander.gameObject;
			pickupCoordVol.SetActive(false);
		}
	}

	public void OnPickupFilter(PickupCollectionVolume volume, Pickup pickup, out bool canPickup)
	{
		canPickup = true;
	}

	public override void StartMission(DropoffZone pickup, DropoffZone dropoff)
	{
		base.StartMission(pickup, dropoff);
	}

	/// <summary>
	/// Measures from the passenger, not from the from argument, and ignores pickups beyond about
	/// 316 units (the square root of 100000). Falls back to the base goal when none remain or all
	/// are destroyed or out of range.
	/// </summary>
	public override bool FindNearestArrowGoal(Vector3 from, ref Transform result)
	{
		if (pickupsRemaining > 0)
		{
			GameObject closestPickup = null;
			float closestDistSq = 100000;
			foreach (var pickup in uncollectedPickups)
			{
				if (pickup == null) {continue;}
				var delta = pickup.transform.position - transform.position;
				var distSq = delta.sqrMagnitude;
				if (distSq < closestDistSq)
				{
					closestPickup = pickup;
					closestDistSq = distSq;
				}
			}

			if (closestPickup != null)
			{
				result = closestPickup.transform;
				return true;
			}

			return base.FindNearestArrowGoal(from, ref result);
		}
		else
		{
			return base.FindNearestArrowGoal(from, ref result);
		}
	}

	public override void OnLanderPickup(Lander lander)
	{
		base.OnLanderPickup(lander);

		var arrow = NotificationManager.Instance.Notify(transform, NotificationType.Suitcase, true, false, false, false);
		StartCoroutine(DoUpdateGoalArrow(arrow));

		if (pfbPickups != null && pfbPickups.Length > 0)
		{
			var pickupObject = pfbPickups[Random.Range(0, pfbPickups.Length)];
			var pickupListStart = Pickup.transform.position;
			var pickupListEnd = Dropoff.transform.position;
			var zones = new List<DropoffZone>(TypedObjectTracking<DropoffZone>.Instances);
			var pickupCount = 3;
			// The mission's own zones are removed so honeypots appear elsewhere.
			zones.Remove(Pickup);
			zones.Remove(Dropoff);
			// Clears any pickups from an earlier run before the list is replaced.
			DestroyPickups();
			uncollectedPickups = new List<GameObject>();
			pickupsRemaining = 0;
			AudioManager.PlayEvent("honeypot_spawn_vo", transform.position);
			for (int i = 0; i < pickupCount; i++)
			{
				// When zones run out, Dropoff is put back as a candidate, Pickup and Dropoff swap,
				// and pickupCount becomes 1 so the loop ends after this pass. Example with one
				// other zone: i=0 uses it, then i=1 re-adds the old Dropoff, swaps, and spawns
				// above it.
				if (zones.Count <= 0)
				{
					zones.Add(Dropoff);
					var tmp1 = Pickup;
					Pickup = Dropoff;
					Dropoff = tmp1;
					pickupCount = 1;
				}

				var pickupIndex = Random.Range(0, zones.Count);
				var pickupPickup = zones[pickupIndex];
				Vector3 pos = pickupPickup.transform.position + Vector3.up * 5;
				// A zone below y = -20 is skipped without being counted or removed, so fewer than
				// three may spawn.
				if (pos.y < -15)
				{
					continue;
				}

				var pickupObject2 = Instantiate(pickupObject, pos, Quaternion.identity);
				var pickup = pickupObject2.GetComponent<Pickup>();
				// Each pickup starts nearly invisible and pops in 0.35 s per index later (0.35,
				// 0.7 and 1.05 s), bouncing up to full size.
				pickup.transform.localScale = Vector3.one * 0.01f;
				DOVirtual.DelayedCall(((float)i + 1) * 0.35f, () =>
				{
				    if (pickup != null)
				    {
					    pickup.transform.DOScale(1, 0.6f).SetEase(Ease.OutBounce);
				    }

				    ParticleManager.PlayEffect("ShinyBurstLarge", pos);
					AudioManager.PlayEvent("honeypot_spawn_new", pos);
				});
				pickupsRemaining++;
				uncollectedPickups.Add(pickupObject2);
				zones.Remove(pickupPickup);
			}

			// If nothing spawned, the trail plays at once, and DoWaitForTaskComplete also sees
			// zero remaining and readies dropoff.
			if (pickupsRemaining <= 0)
			{
				Vector3 startPos = transform.position;
				Vector3 endPos = Dropoff.DropoffRing.transform.position;
				StartCoroutine(DoTrailAnimationSeq(startPos, endPos, 0.25f));
			}

			taskWaitCoroutine = DoWaitForTaskComplete();
			StartCoroutine(taskWaitCoroutine);

			// The UI slot count equals the number of pickups actually spawned.
			var pickupUiObject = Instantiate(pfbPickupUI);
			pickupUiObject.transform.localScale = Vector3.one * 1.25f;
			var pickupUi = pickupUiObject.GetComponent<PickupUI>();
			if (pickupUi != null)
			{
				pickupUi.SetSlotsCount(pickupsRemaining);
			}

			// Captured so the callback can null-check the transform after this object is
			// destroyed.
			var thisTransform = this.transform;
			onCollectCallback = (volume, pickup) =>
			{
				if (pickup.dontPickup)
				{
					Debug.LogError("Dont pick up this item!");
					return;
				}

				// Honey pays money and plays a coin sound at the next pitch from PickupHoney, but
				// never counts toward the task.
				if (pickup.GetComponent<PickupHoney>() != null)
				{
					if (pickup.ValueMoney != 0)
					{
						GameStatusManager.Instance.AddMoney(pickup.ValueMoney);
					}
					if (thisTransform != null)
					{
						var source = AudioManager.PlayEvent("collect_coin", thisTransform.position);
						var newPitch = PickupHoney.NextPickupPitch();
						if (source != null)
						{
							source.pitch = newPitch;
						}
					}
					return;
				}

				if (pickup.GetComponent<PickupHoneyPot>() == null)
				{
					Debug.LogError("Pickup not a honeypot!");
					return;
				}

				if (lander != null && lander.controller != null)
				{
					lander.controller.DoHapticPulsateShort(0.5f);
				}

				// A honeypot counts only when AddPoint reports a bonus; otherwise the haptic pulse
				// is the only response.
				var hitBonus = pickupUi.AddPoint();
				if (!hitBonus)
				{
					return;
				}

				// Later collect events for this pickup stop at the dontPickup check.
				pickup.dontPickup = true;
				AudioManager.PlayEvent("collect_coin", transform.position);
				// The increment comes before the lookup, so the first honeypot plays note 2, then
				// note 3, then note 1.
				pickupSoundCounter++;
				pickupSoundCounter %= 3;
				var soundString = honeypot_spawn_strings[pickupSoundCounter];
				AudioManager.PlayEvent(soundString, transform.position);
				lander.PlayEffectBodyFlash(1f);
				lander.PlayEffectRingOutFacingCamera();
				lander.OnPickupCollectTime(GameSettings.Instance.PassengerCollectItemTimeBonus);
				ParticleManager.PlayEffectAttachTransform("SingleRingOut", volume.transform);
				ParticleManager.PlayEffect("LanderBurstRays", pickup.transform.position, pickup.transform.rotation);
				ParticleManager.PlayEffect("ShinyBurstLarge", pickup.transform.position);
				ParticleManager.PlayEffect("SingleRingOut", pickup.transform.position);
				pickupsRemaining--;
				// Integer Random.Range excludes 9, so the keys run from 0 to 8.
				var emote = $"TAXI/BEAR_EMOTE_YUMMY_{Random.Range(0, 9)}";
				GamePopupMessage.PopupLOC(pickup.transform.position + Vector3.up * 0.5f, emote, Color.white, 0.8f)
					.Lift(2.5f, 1.35f)
					.Timer(1.5f);
				if (pickupsRemaining <= 0)
				{
					Vector3 startPos = transform.position;
					Vector3 endPos = Dropoff.DropoffRing.transform.position;
					StartCoroutine(DoTrailAnimationSeq(startPos, endPos, 0.25f));
				}
			};
			pickupCollectionVolume.onCollected += onCollectCallback;
			pickupCollectionVolumeLander.onCollected += onCollectCallback;
		}
	}

	public override void DropoffContainerAnimationBeforeMove()
	{
	}

	/// <summary>
	/// In mobile mode the mesh just shrinks. Otherwise both halves are detached, made physical with
	/// colliders on, and launched upward in opposite horizontal directions with random spin. They
	/// shrink away after 1.2 s and are then destroyed.
	/// </summary>
	public override void DropoffContainerAnimationAfterMove()
	{
		if (mobileDestroy)
		{
			mobilePassengerMesh.DOScale(Vector3.zero, 0.2f);
		}
		else
		{
			containerTop.transform.SetParent(null);
			containerBottom.transform.SetParent(null);
			var top = containerTop.GetComponent<Rigidbody>();
			var bottom = containerBottom.GetComponent<Rigidbody>();
			top.isKinematic = false;
			bottom.isKinematic = false;
			var topCollider = containerTop.GetComponent<Collider>();
			var bottomCollider = containerBottom.GetComponent<Collider>();
			topCollider.enabled = true;
			bottomCollider.enabled = true;
			top.AddForce(Vector3.up * 1500, ForceMode.Acceleration);
			bottom.AddForce(Vector3.up * 1500, ForceMode.Acceleration);
			var direction = Random.onUnitSphere.FlattenXZ().SafeNormalize() * 750;
			top.AddForce(direction, ForceMode.Acceleration);
			bottom.AddForce(-direction, ForceMode.Acceleration);
			top.AddTorque(Random.onUnitSphere * 1500, ForceMode.Acceleration);
			bottom.AddTorque(Random.onUnitSphere * 1500, ForceMode.Acceleration);
			containerTop.transform.DOScale(0, 0.25f).SetDelay(1.2f).OnComplete(() =>
			{
				Destroy(containerTop.gameObject);
			});

			containerBottom.transform.DOScale(0, 0.25f).SetDelay(1.2f).OnComplete(() =>
			{
				Destroy(containerBottom.gameObject);
			});
		}
	}

	/// <summary>
	/// Unlike OnLanderDropoff, this also stops the wait coroutine, so it cannot later call
	/// ConfigureReadyForDropoff.
	/// </summary>
	protected override void OnLanderDropoffFail()
	{
		base.OnLanderDropoffFail();
		DestroyPickups();
		if (onCollectCallback != null)
		{
			// Both volumes' subscriptions are removed here.
			pickupCollectionVolume.onCollected -= onCollectCallback;
			pickupCollectionVolumeLander.onCollected -= onCollectCallback;
			onCollectCallback = null;
		}

		if (taskWaitCoroutine != null)
		{
			StopCoroutine(taskWaitCoroutine);
			taskWaitCoroutine = null;
		}
	}

	public override void OnLanderDropoff(DropoffZone zone)
	{
		base.OnLanderDropoff(zone);
		if (onCollectCallback != null)
		{
			pickupCollectionVolume.onCollected -= onCollectCallback;
			pickupCollectionVolumeLander.onCollected -= onCollectCallback;
			onCollectCallback = null;
		}

		DestroyPickups();
		// Disables every child collider on the delivered passenger.
		foreach (var coll in GetComponentsInChildren<Collider>())
		{
			coll.enabled = false;
		}
	}

	IEnumerator DoWaitForTaskComplete()
	{
		yield return null;
		// Leaves the loop early when every tracked pickup is destroyed, even with pickupsRemaining
		// above zero, so lost pickups don't block dropoff. A null list keeps polling.
		while (pickupsRemaining > 0)
		{
			if (uncollectedPickups != null)
			{
				bool pickupsGood = false;
				for (int i = 0; i < uncollectedPickups.Count; i++)
				{
					if (uncollectedPickups[i] != null)
					{
						pickupsGood = true;
					}
				}

				if (!pickupsGood)
				{
					break;
				}
			}

			yield return null;
		}

		ConfigureReadyForDropoff();
	}

	protected override void OnDestroy()
	{
		DestroyPickups();
		base.OnDestroy();
	}

	void DestroyPickups()
	{
		if (uncollectedPickups != null)
		{
			for (int i = 0; i < uncollectedPickups.Count; i++)
			{
				var pickup = uncollectedPickups[i];
				if (pickup != null)
				{
					// Colliders go first so a pickup can't be collected during its 0.2 s shrink.
					pickup.DisableCollidersInChildren();
					pickup.transform.DOScale(0, 0.2f).OnComplete(() =>
					{
						Destroy(pickup.gameObject);
					});
				}
			}
		}
	}

	/// <summary>
	/// Destroys the passenger once the game state is neither Game nor GameHard. The first loop
	/// covers roughly the first second and the second loop runs every frame after that.
	/// </summary>
	IEnumerator DoProgressFollowLander(Lander lander)
	{
		float reached = 0;
		while (reached < 1)
		{
			yield return null;
			reached += Time.deltaTime;
			if (GameStateManager.Instance.gameState != GameState.Game &&
				GameStateManager.Instance.gameState != GameState.GameHard)
			{
				Destroy(gameObject);
				yield break;
			}
		}

		while (true)
		{
			yield return null;
			if (GameStateManager.Instance.gameState != GameState.Game &&
				GameStateManager.Instance.gameState != GameState.GameHard)
			{
				Destroy(gameObject);
				yield break;
			}
		}
	}

	public override int CalculateRewardTime()
	{
		// The cast truncates: a base of 10 gives 15, and a base of 5 gives 7.
		return (int)(base.CalculateRewardTime() * 1.5f);
	}

	public override int CalculateRewardCount()
	{
		return (int)(base.CalculateRewardCount() * 2f);
	}
}
