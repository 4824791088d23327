/*
 * A landing zone that runs bear orders. It spawns an order for pickup, lets an empty flying lander
 * collect the passenger, and, as a destination, takes the delivery through its ring. Status drives
 * all of it: SetStatus retargets the indicator tweens and the child DropoffRing, and both trigger
 * paths check Status before acting. LandRoutine holds the one pickup or dropoff coroutine in
 * flight, and it is stopped before another starts. Zones register with TypedObjectTracking while
 * enabled, and TrySpawnOrder searches that list for a destination by distance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[SelectionBase]
public class DropoffZone : LandingZone
{
	public LayerMask WorldMask;

	public LayerMask PlayerMask;

	public GameObject[] OrderPrefabs;

	public float[] OrderPrefabWeights;

	[NonSerialized]
	public DropoffStatus Status;

	public Renderer StatusRenderer;

	/// <summary>
	/// Maps each prefab index to its weight for a weighted random pick.
	/// </summary>
	RandomWeightedHelper<int> orderPrefabChoices;

	BearOrder Order;

	Coroutine LandRoutine;

	/// <summary>
	/// Reused across calls and cleared at the start of each TrySpawnOrder.
	/// </summary>
	List<DropoffZone> spawnTargetCache;

	public DropoffRing DropoffRing;

	Material StatusMaterial;

	Color statusMaterialColorTop;

	Color statusMaterialColorBot;

	public GameObject DropOffPlatformVisual;

	void OnEnable()
	{
		orderPrefabChoices = new RandomWeightedHelper<int>();
		for (int i=0; i < OrderPrefabs.Length; ++i)
		{
			// Uses the same index into OrderPrefabWeights, so that array needs at least as many
			// entries as OrderPrefabs.
			orderPrefabChoices.Add(i, OrderPrefabWeights[i]);
		}

		// An instance material. Its original top and bottom colours are kept so later status
		// changes can tween back to them.
		StatusMaterial = StatusRenderer.material;

		statusMaterialColorTop = StatusMaterial.GetColor("_ColorTop");

		statusMaterialColorBot = StatusMaterial.GetColor("_ColorBottom");

		DropoffRing.gameObject.SetActive(false);

		TypedObjectTracking<DropoffZone>.OnEnable(this);

		// Must run after the material fields above are set, because SetStatus tweens them and
		// stops the ring.
		SetStatus(DropoffStatus.Empty);
	}

	void OnDisable()
	{
		TypedObjectTracking<DropoffZone>.OnDisable(this);
	}

	public override void OnTriggerEnter(Collider other)
	{
		// Only a zone showing a pickup reacts to the lander body. Deliveries come through the ring
		// instead.
		if (Status != DropoffStatus.PickupReady)
			return;

		// check layer flags
		if (other.gameObject.IsInLayerMask((int)PlayerMask) == false)
			return;
		
		// check that this is the ship
		var lander = other.gameObject.GetComponent<Lander>();
		if (!lander)
			return;

		// check that the ship is valid for landing
		if (lander.landerState != Lander.LanderState.Flying)
			return;

		// check that the ship has no passengers
		if (lander.CurrentPassenger != null) 
			return;

		// Stops any pickup or dropoff coroutine still running, so only one runs at a time.
		this.StopAndNullify(ref LandRoutine);

		AudioManager.PlayEvent("ship_pick_up_touch", other.transform.position);

		// Integer Range(0, 4) returns 0 to 3, so one touch in four (25%) plays the compliment 0.3
		// s later.
		if (UnityEngine.Random.Range(0, 4) == 0) {
			DOVirtual.DelayedCall(0.3f, () => {
				AudioManager.PlayEvent("bear_pass_compliment", other.transform.position);
			});
		}

		// Without an order, the touch sound still plays but nothing is handed over.
		if (Order != null)
			LandRoutine = StartCoroutine(DoPickupPassenger(lander));
	}

	void OnTriggerExit(Collider other)
	{
	}

	public void OnDropoff(Lander lander)
	{
		this.StopAndNullify(ref LandRoutine);

		// A lander with no passenger leaves the zone unchanged.
		if (lander.CurrentPassenger != null)
			LandRoutine = StartCoroutine(DoDropoffPassenger(lander));
	}

	IEnumerator DoDropoffPassenger(Lander lander)
	{
		yield return new WaitForSeconds(0.1f);

		// The count rises before the passenger checks below, so it goes up even when those checks
		// end the coroutine. It also caps the prefab index in TrySpawnOrder.
		SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.OrdersCompleted++;

		var passenger = lander.CurrentPassenger;

		// Only the zone this passenger is bound for accepts it.
		if (passenger == null || passenger.Dropoff != this)
			yield break;

		if (lander.controller != null)
			lander.controller.DoHapticPulsateShort();
		
		// re-enable collider
		var passengerCollider = passenger.GetComponent<Collider>();
		if (passengerCollider != null)
			passengerCollider.enabled = true;
		
		// remove joint
		var winch = lander.GetComponentInChildren<LanderWinch>();
		var host = winch.GetComponentInChildren<ConnectionSlotHost>();
		// Breaking the joint at the winch's slot host frees the passenger from the chain.
		host.ForceJointBreak();

		// remove passenger reference
		lander.CurrentPassenger = null;

		lander.PlayEffectTwirlFlare();

		// event
		var fromZone = passenger.Pickup;
		var toZone = passenger.Dropoff;
		passenger.OnLanderDropoff(this);

		// update displays
		SetStatus(DropoffStatus.Empty);

		if (SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff != null)
			SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff(lander, fromZone, toZone);
	}

	IEnumerator DoPickupPassenger(Lander lander)
	{
		ParticleManager.PlayEffect("ShinyBurst", lander.transform.position);

		lander.LandInZone(this);

		// Waits one frame, then 0.2 s more, before the passenger exists.
		yield return null;
		
		// let the ship enter the zone for a bit
		yield return new WaitForSeconds(0.2f);
		
		// create passenger
		var passenger = Order.CreatePassenger();

		// remove the order here
		Destroy(Order.gameObject);
		// Cleared right after destruction, so RemoveExistingOrder and later touches see no order.
		Order = null;

		// attach to ship winch
		var winch = lander.GetComponentInChildren<LanderWinch>();
		var maleSlot = winch.tfmWinchSlot.GetComponent<ConnectionSlotMale>();
		
		// trigger joint logic
		maleSlot.OnTouch(passenger.Connector.hostFemale);

		// clean up the chain links
		foreach (var tfm in winch.winchChain)
		{
			var rigid = tfm.GetComponent<Rigidbody>();
			rigid.isKinematic = false;
			rigid.velocity = Vector3.zero;
			rigid.angularVelocity = Vector3.zero;
		}

		// set the passenger position and rotation
		var lastLink = winch.winchChain[winch.winchChain.Length-1];

		// Placed 1.5 m along the last link's forward, with the passenger's up pointing back along
		// the link.
		passenger.transform.position = lastLink.transform.position + (lastLink.transform.forward * 1.5f);
		passenger.transform.up = -lastLink.transform.forward;

		// With these limits the last link swings from -20 to 20 degrees on X and up to 20 on Y,
		// and Z is locked, so the passenger sways in a cone without twisting.
		var softJointLimitMin = new SoftJointLimit();
		softJointLimitMin.limit = -20f;

		var softJointLimit = new SoftJointLimit();
		softJointLimit.limit = 20f;

		// verify bone axis
		var joint = lastLink.GetComponent<ConfigurableJoint>();
		joint.angularXMotion = ConfigurableJointMotion.Limited;
		joint.angularYMotion = ConfigurableJointMotion.Limited;
		joint.angularZMotion = ConfigurableJointMotion.Locked;
		joint.lowAngularXLimit = softJointLimitMin;
		joint.highAngularXLimit = softJointLimit;
		joint.angularYLimit = softJointLimit;

		// update passenger
		passenger.OnLanderPickup(lander);

		// event
		var fromZone = passenger.Pickup;
		var toZone = passenger.Dropoff;
		if (SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnPickup != null)
			SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnPickup(lander, fromZone, toZone);

		// move the passenger to the side so the colliders aren't touching for a short while
		passenger.transform.position = lander.transform.position + (lander.transform.right * 1.5f) + (Vector3.up * 0.15f);

		// update displays
		fromZone.SetStatus(DropoffStatus.Empty);
		toZone.SetStatus(DropoffStatus.DropoffPending);
	}

	public Vector3 CalcSpawnPoint()
	{
		var p = transform.position;

		RaycastHit info;
		// Casts down from 10 m above the zone for 64 m, so ground up to 54 m below is found.
		// Triggers are ignored. On a miss the zone's own position is used.
		var hit = Physics.Raycast(p + (Vector3.up * 10f), Vector3.down, out info, 64f, WorldMask, QueryTriggerInteraction.Ignore);
		if (hit == false)
			return p;

		var tempResult = info.point;
		return tempResult;
	}

	public void DebugSpawnOrder(GameObject pfb)
	{
		var dest = TypedObjectTracking<DropoffZone>.FindRandomExclude(this);

		if (dest == null)
			dest = TypedObjectTracking<DropoffZone>.Instances[UnityEngine.Random.Range(0, TypedObjectTracking<DropoffZone>.Instances.Count)];

		var p = CalcSpawnPoint();

		// SafeNormalizeOr falls back to world forward when the destination is straight above or
		// below the spawn point.
		var dv = (dest.transform.position - p).FlattenXZ().SafeNormalizeOr(Vector3.forward);

		var r = Quaternion.LookRotation(dv, Vector3.up);

		var go = Instantiate(pfb, p, r);
		Order = go.GetComponent<BearOrder>();
		Order.StartOrderRequest(this, dest);

		SetStatus(DropoffStatus.PickupReady);
	}

	public bool TrySpawnOrder()
	{
		if (spawnTargetCache == null)
			spawnTargetCache = new List<DropoffZone>();

		spawnTargetCache.Clear();

		var instances = TypedObjectTracking<DropoffZone>.Instances;

		// find the furthest zones from me, so the orders take longer to complete

		// first, try to find orders that are at least 20 m away
		// if not available, try 10 m away
		// if not available, then recycle orders that are at least 0 m away
		const int kLoopSentry = 3;
		// Three passes with thresholds of 20, 10 and 0 m, and the first pass to find any zone
		// wins. With zones 5 m and 15 m away, pass 0 finds none and pass 1 keeps only the 15 m
		// zone. The test is strictly greater, so a zone at the exact same spot is never chosen.
		for (int c = 0; c < kLoopSentry; ++c) {

			for (int i = 0; i < instances.Count; ++i) {
				var zone = instances[i];
				if (zone == this)
					continue;

				var dist = Vector3.Distance(zone.transform.position, transform.position);

				float distThreshold = 20f - (c * 10);	// starts at 20, then becomes 10, then 0
				if (dist > distThreshold) {
					spawnTargetCache.Add(zone);
				}
			}

			if (spawnTargetCache.Count > 0) {
				break;
			}
		}		

		// Empty when this is the only tracked zone.
		if (spawnTargetCache.Count <= 0)
			return false;

		var ri = UnityEngine.Random.Range(0, spawnTargetCache.Count);

		var dest = spawnTargetCache[ri];
		if (dest == null)
			return false;

		if (OrderPrefabs.Length <= 0)
			return false;


		var pfbRi = orderPrefabChoices.GetRandom();

		// NOTE: special bears are not spawned early on, since there aren't any mechanics to distinguish them in game

		// based on game progress, figure out what the max bear index should be
		pfbRi = Mathf.Min(pfbRi, SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.OrdersCompleted);

		var pfb = OrderPrefabs[pfbRi];

		var p = CalcSpawnPoint();

		var dv = (dest.transform.position - p).FlattenXZ().SafeNormalizeOr(Vector3.forward);

		var r = Quaternion.LookRotation(dv, Vector3.up);

		var go = Instantiate(pfb, CalcSpawnPoint(), r);
		Order = go.GetComponent<BearOrder>();
		Order.StartOrderRequest(this, dest);

		// PickupReady is what lets OnTriggerEnter accept the lander.
		SetStatus(DropoffStatus.PickupReady);

		return true;
	}

	public void RemoveExistingOrder()
	{
		if (Order)
		{
			Destroy(Order.gameObject);
			Order = null;
		}
	}

	public void DoPlatformFlashAnimation()
	{
		if (DropOffPlatformVisual != null)
		{
			var dropOffMeshRenderer = DropOffPlatformVisual.GetComponent<MeshRenderer>();

			if (dropOffMeshRenderer != null)
			{
				// play particle
				ParticleManager.PlayEffect("ShinyBurstRing", transform.position, Quaternion.LookRotation(Vector3.up, Vector3.right));

				Material m = dropOffMeshRenderer.material;
				m.EnableKeyword("_EMISSION");
				// DOKill(true) completes any earlier flash first. The yoyo loop then goes to 0.4
				// white and back over 0.14 s in total.
				m.DOKill(true);
				m.DOColor(Color.white * 0.4f, "_EmissionColor", 0.07f).SetLoops(2, LoopType.Yoyo);
			}
		}
	}

	public void DoPlatformDipAnimation() {
		if (DropOffPlatformVisual != null)
		{
			// Completing the earlier dip before reading localPosition.y keeps repeated dips from
			// sinking the platform. Each dip goes 0.3 m down and back over 0.1 s.
			DropOffPlatformVisual.transform.DOKill(true);
			DropOffPlatformVisual.transform.DOLocalMoveY(DropOffPlatformVisual.transform.localPosition.y - 0.3f, 0.05f).SetLoops(2, LoopType.Yoyo);
		}
	}

	public void SetStatus(DropoffStatus status)
	{
		Status = status;

		// kill existing tweens
		StatusMaterial.DOKill(true);
		StatusRenderer.transform.DOKill(true);

		// Every status change stops the ring's spawn and turns off its Follow.
		DropoffRing.StopSpawnAnim();

		switch (Status)
		{
			case DropoffStatus.Empty:
				// Squashes the indicator to 1% depth over 0.1 s, then deactivates it once the
				// tween completes.
				StatusRenderer.transform.DOScaleZ(0.01f, 0.1f).OnComplete(() => StatusRenderer.gameObject.SetActive(false));
				DropoffRing.gameObject.SetActive(false);
				break;
			case DropoffStatus.PickupReady:
				StatusMaterial.DOColor(statusMaterialColorTop, "_ColorTop", 1f);
				StatusMaterial.DOColor(statusMaterialColorBot, "_ColorBottom", 1f);
				// The indicator is reactivated when this tween starts, after being hidden by the
				// squash.
				StatusRenderer.transform.DOScaleZ(0.5f, 1f).SetEase(Ease.OutElastic).OnStart(() => StatusRenderer.gameObject.SetActive(true));
				
				ParticleManager.PlayEffect("ShinyBurstLarge", transform.position + (Vector3.up * 0.5f));
				
				AudioManager.PlayEvent("new_pickup_spawn", transform.position);
				break;
			case DropoffStatus.DropoffPending:
				StatusRenderer.transform.DOScaleZ(0.01f, 0.1f).OnComplete(() => StatusRenderer.gameObject.SetActive(false));
				DropoffRing.gameObject.SetActive(false);
				break;
			case DropoffStatus.DropoffReady:
				// remove existing order, if any
				RemoveExistingOrder();

				StatusMaterial.DOColor(statusMaterialColorTop, "_ColorTop", 1f);
				StatusMaterial.DOColor(statusMaterialColorBot, "_ColorBottom", 1f);
				StatusRenderer.transform.DOScaleZ(0.01f, 0.1f).OnComplete(() => StatusRenderer.gameObject.SetActive(false));
				// Activated first, because a coroutine can't start on an inactive object.
				DropoffRing.gameObject.SetActive(true);
				DropoffRing.PlaySpawnAnim();
				break;
		}
	}
}
