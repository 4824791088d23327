/*
 * Runs a police chase passenger. On pickup it swaps a random civilian vehicle for a bandit and
 * points the guidance arrow at it. When the bandit car reports Found, DoWatchRobber aims the
 * spotlight, pulls the car in and counts down 3.5 seconds. It then hangs the car from a spawned
 * winch, readies the dropoff and pays out coins and time. Lost switches back to DoIdle, which only
 * turns toward the bandit. A dropoff destroys the bandit, and a failed dropoff marks it escaped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class BearPassengerPoliceChaseRobber : BearPassenger
{
	public GameObject PfbBanditToChase;
	public GameObject PfbWinch;
	public Transform Spotlight;
	public Renderer MagnetRenderer;

	private Transform TargetBandit;
	private Coroutine WatchRobberRoutine;
	private Coroutine IdleRoutine;
	private Material MagnetMaterial;
	private GameObject SearchArrow;

	protected override void OnEnable()
	{
		base.OnEnable();
		
		// Renderer.material gives this renderer its own copy, so fading _On does not touch other
		// renderers sharing the material.
		MagnetMaterial = MagnetRenderer.material;
		MagnetMaterial.SetFloat("_On", 0f);
		IdleRoutine = StartCoroutine(DoIdle());
	}

	public override void OnLanderPickup(Lander lander)
	{
		base.OnLanderPickup(lander);

		//POLICE CHASE
		//spawn bandit, make it look for this lander/bear

		var civs = TypedObjectTracking<CivilianVehicle>.Instances;
		// At least one tracked civilian vehicle is needed. The int Range excludes Count, so any
		// result is a valid index.
		var random = civs[UnityEngine.Random.Range(0, civs.Count)];
		var inst = GameObject.Instantiate(PfbBanditToChase, random.transform.position, random.transform.rotation);
		TargetBandit = inst.transform;

		// The bandit takes the civilian's position and rotation, so it appears in the civilian's
		// place.
		GameObject.Destroy(random.gameObject);

		// The arrow object is kept so DoWatchRobber can destroy it at the catch.
		SearchArrow = SingletonMonoBehaviourOnDemand<NotificationManager>.Instance.Notify(
			TargetBandit,
			NotificationType.Destination, 
			true, true, false, false).gameObject;
	}

	public override void OnLanderDropoff(DropoffZone zone)
	{
		
		if (TargetBandit != null)
		{
			GameObject.Destroy(TargetBandit.gameObject);
		}

		base.OnLanderDropoff(zone);
	}

	protected override void OnLanderDropoffFail()
	{

		if (TargetBandit != null)
		{
			var chase = TargetBandit.GetComponent<CivilianVehicleRaccoonChase>();
			chase.Escaped = true;
		}

		base.OnLanderDropoffFail();
	}

	public override bool FindNearestArrowGoal(Vector3 from, ref Transform tfm)
	{
		// Once the bandit is destroyed, Unity's null comparison makes this return false and the
		// arrow has no goal.
		tfm = TargetBandit;
		return tfm != null;
	}

	/// <summary>
	/// called from the CivilianVehicleRaccoonChase car when it sees us
	/// </summary>
	/// <param name="robber"></param>
	public void Found(CivilianVehicleRaccoonChase robber)
	{
		if (IdleRoutine != null)
		{
			StopCoroutine(IdleRoutine);
		}
		WatchRobberRoutine = StartCoroutine(DoWatchRobber(robber));
	}

	public void Lost(CivilianVehicleRaccoonChase robber)
	{
		if (WatchRobberRoutine != null)
		{
			StopCoroutine(WatchRobberRoutine);
		}
		// Restarting DoIdle fades the magnet off and hides the spotlight when that fade ends.
		IdleRoutine = StartCoroutine(DoIdle());
	}

	private IEnumerator DoWatchRobber(CivilianVehicleRaccoonChase robber)
	{
		Spotlight.gameObject.SetActive(true);
		MagnetMaterial.DOFloat(1f, "_On", 0.25f);

		Rigidbody carBody = robber.GetComponent<Rigidbody>();

		bool shownThree = false;
		bool shownTwo = false;
		bool shownOne = false;

		// Timeline from the start: "3" at 0.5 s, "2" at 1.5 s, "1" at 2.5 s and the catch at 3.5
		// s. Each flag limits its popup and sound to a single frame.
		float catchAfter = Time.time + 3.5f;

		while (true)
		{
			yield return null;
			var carToRobber = (robber.transform.position - transform.position).FlattenXZ().normalized;
			transform.rotation = Quaternion.LookRotation(carToRobber, Vector3.up);

			var dirToRobber = (robber.transform.position - Spotlight.position);
			var rot = Quaternion.LookRotation(dirToRobber.normalized, Vector3.up);
			Spotlight.rotation = rot;

			// dirToRobber points from the spotlight to the robber, so the negated vector pulls the
			// car toward the spotlight. The pull grows with distance: 10 units away gives 20 units
			// per second squared.
			carBody.AddForce(-dirToRobber * 2f, ForceMode.Acceleration);

			if (!shownThree && Time.time > catchAfter - 3f)
			{
				GamePopupMessage.Popup(transform.position + Vector3.up * 2f, "3", Color.white, 3f)
					.Lift(2.5f, 1.35f)
					.Timer(1.5f);

				// Pitch climbs through 1, 1.25 and 1.5 over the countdown and reaches 2 at the
				// catch.
				AudioManager.PlayEvent("collect_coin", transform.position).pitch = 1f;

				shownThree = true;
			}

			if (!shownTwo && Time.time > catchAfter - 2f)
			{
				GamePopupMessage.Popup(transform.position + Vector3.up * 2f, "2", Color.white, 3f)
					.Lift(2.5f, 1.35f)
					.Timer(1.5f);

				AudioManager.PlayEvent("collect_coin", transform.position).pitch = 1.25f;

				shownTwo = true;
			}

			if (!shownOne && Time.time > catchAfter - 1f)
			{
				GamePopupMessage.Popup(transform.position + Vector3.up * 2f, "1", Color.white, 3f)
					.Lift(2.5f, 1.35f)
					.Timer(1.5f);

				AudioManager.PlayEvent("collect_coin", transform.position).pitch = 1.5f;

				shownOne = true;
			}

			if (Time.time > catchAfter)
			{
				//time to grab the robber!
				break; 
			}
		}

		AudioManager.PlayEvent("collect_coin", transform.position).pitch = 2;
		Destroy(SearchArrow);
		Spotlight.DOScale(0.01f, 0.25f)
			.OnComplete(() => {
				Spotlight.gameObject.SetActive(false);
			});

		var weaponObj = Instantiate(PfbWinch);
		weaponObj.transform.SetParent(transform);
		weaponObj.transform.localPosition = Vector3.zero;
		weaponObj.transform.localRotation = Quaternion.identity;
		var weapon = weaponObj.GetComponent<LanderWeapon>();
		weapon.SetParent(transform);
		var winch = weaponObj.GetComponentInChildren<LanderWinch>();

		var maleSlot = winch.tfmWinchSlot.GetComponent<ConnectionSlotMale>();
		// Links the winch slot to the slot hosted on the robber's car.
		maleSlot.OnTouch(robber.GetComponent<ConnectionSlotHost>().hostFemale);

		foreach (var chain in winch.winchChain)
		{
			var chainRb = chain.GetComponent<Rigidbody>();
			// Chain links become non-kinematic with zero velocity, so physics takes them from
			// rest.
			chainRb.isKinematic = false;
			chainRb.velocity = Vector3.zero;
			chainRb.angularVelocity = Vector3.zero;
		}
		var lastLink = winch.winchChain[winch.winchChain.Length - 1];
		// Places the car 1.5 units past the last link along its forward, with the car's up
		// pointing back at the chain.
		robber.transform.position = lastLink.transform.position + lastLink.transform.forward * 1.5f;
		robber.transform.up = -lastLink.transform.forward;

		var softJointLimitMin = new SoftJointLimit { limit = -20 };
		var softJointLimit = new SoftJointLimit { limit = 20 };

		// The last link can swing at most 20 degrees either way on X and on Y, and cannot twist
		// around Z.
		var joint = lastLink.GetComponent<ConfigurableJoint>();
		joint.angularXMotion = ConfigurableJointMotion.Limited;
		joint.angularYMotion = ConfigurableJointMotion.Limited;
		joint.angularZMotion = ConfigurableJointMotion.Locked;

		joint.lowAngularXLimit = softJointLimitMin;
		joint.highAngularXLimit = softJointLimit;
		joint.angularYLimit = softJointLimit;

		ConfigureReadyForDropoff();

		//REWARD TIMER AND COINS
		Lander lander = TypedObjectTracking<Lander>.Instances[0];
		PickupCollectionVolume pickupVolume = lander.pickupCollectionVolume;

		float rewardTime = 5;
		int rewardCount = 5;

		GamePopupMessage.Popup(lander.transform.position + Vector3.up * 0.5f, string.Format("+{0}s", rewardTime), Color.green, 2f)
			.Lift(4.5f, 1.5f)
			.Timer(2f);
		DOVirtual.DelayedCall(0.75f, () =>
		{
			GamePopupMessage.Popup(lander.transform.position + Vector3.up * 0.5f, string.Format("+{0}$", rewardCount), Color.yellow, 2f)
				.Lift(4.5f, 1.75f)
				.Timer(2.5f);
		});

		// Five pickups spawn at this passenger 0.05 s apart, and each goes straight into the
		// lander's collection volume.
		for (int i = 0; i < rewardCount; i++)
		{
			var pickupObject = Instantiate(pfbRewardPickup, transform.position, Quaternion.identity);
			var pickup = pickupObject.GetComponent<Pickup>();
			pickupVolume.Collect(pickup);
			yield return new WaitForSeconds(0.05f);
		}

		// Adds 5 seconds of game time, matching the +5s popup.
		SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.ExtendGametime(5f);

		yield return MagnetMaterial.DOFloat(0f, "_On", 0.25f).WaitForCompletion();
		Spotlight.gameObject.SetActive(false);
	}

	private IEnumerator DoIdle()
	{
		MagnetMaterial.DOFloat(0f, "_On", 0.25f)
			.OnComplete(() => { Spotlight.gameObject.SetActive(false); });

		while (true)
		{
			yield return null;

			// Ends the idle loop once the bandit has been destroyed, for example by a dropoff.
			if (TargetBandit == null)
			{
				break;
			}

			var carToRobber = (TargetBandit.position - transform.position).FlattenXZ().normalized;
			transform.rotation = Quaternion.LookRotation(carToRobber, Vector3.up);
		}
	}

	public override int CalculateRewardTime()
	{
		// Triples the base reward. An int times 3 is whole, so the cast loses nothing: a base of 4
		// gives 12.
		return (int)(base.CalculateRewardTime() * 3f);
	}

	public override int CalculateRewardCount()
	{
		return (int)(base.CalculateRewardCount() * 3f);
	}
}
