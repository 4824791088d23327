/*
 * Runs a catching task. On pickup it spawns an item spawner 35 units above the world origin,
 * points an arrow at it, and starts a coroutine that keeps the detached basket hovering above the
 * lander. Each newly caught item is hung from a freshly built winch on the passenger and pays time
 * and reward pickups. The third catch removes the spawner, the arrow, the basket and the loose
 * joint bodies, then readies dropoff. Both successful and failed dropoff tear down the same
 * objects before calling the base.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class BearPassengerBasket : BearPassenger
{
	/// <summary>
	/// Sizes AlreadyCollected, the record of distinct items caught so far.
	/// </summary>
	const int MaxBabiesInBasket = 6;

	public GameObject PfbItemSpawner;
	public Transform Basket;
	Coroutine BasketRoutine;
	GameObject ItemSpawner;
	GameObject Arrow;

	[System.NonSerialized] public GameObject[] AlreadyCollected = new GameObject[MaxBabiesInBasket];
	[System.NonSerialized] public int AlreadyCollectedIndex = 0;
	int CurrentCaught = 0;
	/// <summary>
	/// Catch count at which OnItemCaught finishes the task.
	/// </summary>
	private int MaxCaught = 3;
	List<Rigidbody> Disconnectedjoints = new List<Rigidbody>();

	public GameObject PfbWinch;
	private void Start()
	{
		// Non-kinematic jointed children are unparented so they simulate in world space rather
		// than moving with the passenger. Because they no longer die with this object, they are
		// kept in a list so teardown can destroy them.
		var allJoints = GetComponentsInChildren<ConfigurableJoint>();
		foreach (var joint in allJoints)
		{
			var rb = joint.GetComponent<Rigidbody>();
			if (rb.isKinematic)
			{
				continue;
			}

			joint.transform.SetParent(null);
			Disconnectedjoints.Add(rb);
		}
	}

	public override void OnLanderPickup(Lander lander)
	{
		// Set before the base call; DoReward reads its position and pickupCollectionVolume.
		ConnectedLander = lander;
		base.OnLanderPickup(lander);
		BasketRoutine = StartCoroutine(HandleBasket(lander));
		ItemSpawner = Instantiate(PfbItemSpawner, Vector3.up * 35, Quaternion.identity);
		Arrow = NotificationManager.Instance.Notify(ItemSpawner.transform, NotificationType.Destination, true, true, false, false).gameObject;
	}

	public override void OnLanderDropoff(DropoffZone zone)
	{
		// Each reference is null-checked because OnItemCaught may already have destroyed the
		// spawner and arrow after the final catch.
		if (BasketRoutine != null)
		{
			StopCoroutine(BasketRoutine);
		}

		if (ItemSpawner != null)
		{
			Destroy(ItemSpawner);
		}

		if (Arrow != null)
		{
			Destroy(Arrow);
		}

		if (Basket != null)
		{
			Destroy(Basket.gameObject);
		}

		foreach (var joint in Disconnectedjoints)
		{
			Destroy(joint.gameObject, 0.01f);
		}

		Disconnectedjoints.Clear();
		base.OnLanderDropoff(zone);
	}

	protected override void OnLanderDropoffFail()
	{
		if (BasketRoutine != null)
		{
			StopCoroutine(BasketRoutine);
		}

		if (ItemSpawner != null)
		{
			Destroy(ItemSpawner);
		}

		if (Arrow != null)
		{
			Destroy(Arrow);
		}

		if (Basket != null)
		{
			Destroy(Basket.gameObject);
		}

		foreach (var joint in Disconnectedjoints)
		{
			Destroy(joint.gameObject, 0.01f);
		}

		Disconnectedjoints.Clear();
		base.OnLanderDropoffFail();
	}

	/// <summary>
	/// Builds a winch from PfbWinch at the passenger's origin and snaps its male slot onto the
	/// item's host female slot. It wakes every chain link from kinematic with zero velocity, then
	/// places the item 1.5 units past the last link with its up axis opposite the link's forward.
	/// That link's joint is limited to ±20 degrees on X and Y with Z locked, so the item swings but
	/// doesn't twist.
	/// </summary>
	public void ForceWinchItem(GameObject item)
	{
		var winchObject = Instantiate(PfbWinch);
		winchObject.transform.SetParent(transform);
		winchObject.transform.localPosition = Vector3.zero;
		winchObject.transform.localRotation = Quaternion.identity;
		var winch = winchObject.GetComponent<LanderWeapon>();
		winch.SetParent(transform);
		var cable = winchObject.GetComponentInChildren<LanderWinch>();
		var connection = cable.tfmWinchSlot.GetComponent<ConnectionSlotMale>();
		connection.OnTouch(item.GetComponent<ConnectionSlotHost>().hostFemale);
		var chain = cable.winchChain;
		foreach (var link in chain)
		{
			var linkRigidbody = link.GetComponent<Rigidbody>();
			linkRigidbody.isKinematic = false;
			linkRigidbody.velocity = Vector3.zero;
			linkRigidbody.angularVelocity = Vector3.zero;
		}

		var lastLink = chain[chain.Length - 1];
		item.transform.position = lastLink.transform.position + lastLink.transform.forward * 1.5f;
		item.transform.up = -lastLink.transform.forward;
		var low = new SoftJointLimit { limit = -20 };
		var high = new SoftJointLimit { limit = 20 };
		var joint = lastLink.GetComponent<ConfigurableJoint>();
		joint.angularXMotion = ConfigurableJointMotion.Limited;
		joint.angularYMotion = ConfigurableJointMotion.Limited;
		joint.angularZMotion = ConfigurableJointMotion.Locked;
		joint.lowAngularXLimit = low;
		joint.highAngularXLimit = high;
		joint.angularYLimit = high;
	}

	/// <summary>
	/// Items already in the first AlreadyCollectedIndex slots return early, so repeated reports of
	/// the same item are neither re-winched nor rewarded.
	/// </summary>
	public void OnItemCaught(GameObject item)
	{
		for (int i = 0; i < AlreadyCollectedIndex; i++)
		{
			if (item == AlreadyCollected[i])
			{
				return;
			}
		}

		AlreadyCollected[AlreadyCollectedIndex++] = item;
		ForceWinchItem(item);
		var baby = item.GetComponent<BearBabyPickup>();
		baby.CancelDespawn = true;
		baby.HideParachute();
		// Completing any running basket tween first keeps punches from stacking on a half-scaled
		// basket.
		Basket.DOComplete();
		Basket.DOPunchScale(Vector3.one * 1.25f, 0.25f, 2, 0.5f);
		StartCoroutine(DoReward());
		CurrentCaught++;
		// With MaxCaught at 3, the first two catches return here and the third runs the completion
		// below.
		if (CurrentCaught < MaxCaught)
		{
			return;
		}

		if (ItemSpawner != null)
		{
			Destroy(ItemSpawner);
		}

		if (Arrow != null)
		{
			Destroy(Arrow);
		}

		Basket.DOScale(Vector3.one * 0.01f, 0.25f).SetEase(Ease.InBack).OnComplete(() =>
		{
			Destroy(Basket.gameObject);
		});

		foreach (var joint in Disconnectedjoints)
		{
			Destroy(joint.gameObject, 0.01f);
		}

		Disconnectedjoints.Clear();
		ConfigureReadyForDropoff();
	}

	/// <summary>
	/// Unparents the basket, then each frame eases it toward 5 units above the lander body. It is
	/// pushed 2 units along the direction from the passenger to the nearest baby and turned to face
	/// it; with no baby it levels to the identity rotation. A factor of deltaTime*3 closes about 5%
	/// of the gap per frame at 60 fps. The loop ends once the basket is destroyed.
	/// </summary>
	IEnumerator HandleBasket(Lander lander)
	{
		var landerBody = lander.body;
		Basket.SetParent(null);
		while (true)
		{
			yield return null;
			if (Basket == null)
			{
				yield break;
			}

			var landerPos = landerBody.position;
			var targetPos = landerPos + Vector3.up * 5;
			var targetRot = Quaternion.identity;
			BearBabyPickup nearestBaby = TypedObjectTracking<BearBabyPickup>.FindNearest(transform.position);
			if (nearestBaby != null)
			{
				var nearestPosition = nearestBaby.transform.position;
				var direction = (nearestPosition - transform.position).normalized;
				targetPos += direction * 2;
				targetRot = Quaternion.LookRotation(direction, Vector3.up);
			}

			Basket.position = Vector3.Lerp(Basket.position, targetPos, Time.deltaTime * 3);
			Basket.rotation = Quaternion.Slerp(Basket.rotation, targetRot, Time.deltaTime * 3);
		}
	}

	public override int CalculateRewardTime()
	{
		// The cast truncates: a base of 10 gives 25, and a base of 3 gives 7.
		return (int)(base.CalculateRewardTime() * 2.5f);
	}

	public override int CalculateRewardCount()
	{
		return (int)(base.CalculateRewardCount() * 2.5f);
	}

	/// <summary>
	/// Runs once per catch. It shows a +5s popup, then a +4$ popup 0.75 s later, extends game time
	/// by 5 seconds, and spawns four reward pickups 0.05 s apart. Each pickup is handed straight to
	/// the lander's collection volume.
	/// </summary>
	IEnumerator DoReward()
	{
		var center = ConnectedLander.transform.position;
		var landerVolume = ConnectedLander.pickupCollectionVolume;
		const float rewardTime = 5.0f;
		const int rewardCount = 4;
		GamePopupMessage.Popup(center + Vector3.up * 0.5f, $"+{rewardTime}s", Color.green, 2.0f)
			.Lift(4.5f, 1.5f)
			.Timer(2.0f);
		DOVirtual.DelayedCall(0.75f, () =>
		{
			GamePopupMessage.Popup(center + Vector3.up * 0.5f, $"+{rewardCount}$", Color.yellow, 2.0f)
				.Lift(4.5f, 1.75f)
				.Timer(2.5f);
		});

		GameStatusManager.Instance.ExtendGametime(rewardTime);
		for (int i = 0; i < rewardCount; i++)
		{
			var pickupObject = Instantiate(pfbRewardPickup, transform.position, Quaternion.identity);
			var pickup = pickupObject.GetComponent<Pickup>();
			var volume = landerVolume;
			volume.Collect(pickup);
			yield return new WaitForSeconds(0.05f);
		}
	}
}
