/*
 * Runs a missile turret whose looping AI coroutine glances around at random, picks the nearest
 * Lander in scan range with a clear line, flags it with an exclamation pop-up, turns toward it and
 * fires a barrage of BanditMissile projectiles. A DOTween delayed call starts a self-destruct
 * after the configured stay time. That self-destruct waits on canDespawnNow, which the AI loop
 * raises only during its idle second between glances, so removal never cuts into a volley.
 * LandingSequence drops the launcher in from above, holding the AI until it lands and pushing
 * nearby Bears off the spot. A hit from any BanditMissile switches it to the death sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;




[SelectionBase]
public class BanditMissileLauncher : MonoBehaviour 
{
	public GameObject pfbDestroyReward;
	
	public Transform tfmTurretPivot;
	public Transform tfmLaunchPoint;
	public Transform tfmExclamationPoint;
	
	public Animator animator;

	/// <summary>
	/// Created on the first LandingSequence call and reused afterwards; bearPushMask is filled in
	/// at the same time.
	/// </summary>
	WorldQuery bearPushQuery;
	LayerMask bearPushMask;

	public void OnEnable() 
	{
		TypedObjectTracking<BanditMissileLauncher>.OnEnable(this);
		
		// Started by name so the StopCoroutine("DoAI") calls in LandingSequence and DoSelfDestruct
		// can stop it.
		StartCoroutine("DoAI");

		// Launchers will self-delete after a prescribed alotted amount of time if they aren't killed already. Fixes cases where
		// either landers entirely avoid them, or this thing gets stuck in an unshootable state.
		float stayTime = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.BanditMissileLauncherStayTime;

		
		// The lambda uses Unity's overloaded null check on this captured reference, so a call that
		// fires after the launcher is destroyed returns without doing anything.
		BanditMissileLauncher behavior = this;
		DOVirtual.DelayedCall(stayTime, () => {
			if (behavior == null)
			{
				return;
			}
			behavior.StartCoroutine(behavior.DoSelfDestruct());
		});
		
		tfmExclamationPoint.gameObject.SetActive(false);

		if (animator != null)
		{
			animator.SetTrigger("SittingIdle");
		}
	}


	public void OnDisable()
	{
		transform.DOKill();
		TypedObjectTracking<BanditMissileLauncher>.OnDisable(this);
	}

	public void LandingSequence()
	{
		// The spot it was placed at is captured before the shift so the drop tween returns to it,
		// e.g. placed at y=10 it starts at y=210 and falls 200 units in 4 s, fast at first with
		// OutCirc.
		Vector3 origPos = transform.localPosition;

		Vector3 tallPos = transform.localPosition + Vector3.up * 200.0f;
		transform.localPosition = tallPos;

		// OnEnable has already started the AI, so it is stopped here to keep the launcher from
		// scanning or firing while it falls, and restarted when the drop completes.
		StopCoroutine("DoAI");

		transform.DOLocalMove(origPos, 4.0f).SetEase(Ease.OutCirc)
		.OnComplete(()=>
			{
				StartCoroutine("DoAI");
			});

		if (bearPushQuery == null)
		{
			bearPushQuery = new WorldQuery();

			bearPushMask = LayerMask.GetMask(
				"Friendly" 
			);
		}

		float radius = 2.5f;
		// The push is centred on the landing spot, not on the raised current position, so Bears
		// within 2.5 units of where it will touch down are moved.
		Vector3 center = origPos;
		bearPushQuery.ScanSphereByComponent<Bear>(center, radius, bearPushMask, QueryTriggerInteraction.Ignore);

		foreach(GameObject resultBear in bearPushQuery.results)
		{
			Bear bear = resultBear.GetComponent<Bear>();
			bear.SoftPushAway(center, radius);
		}	
	}

	
	/// <summary>
	/// Stops the AI and the transform tweens, so a landing drop can't fight the exit, then hops up
	/// 3 units in 0.3 s with InBack (a small dip before rising) and destroys the object when the
	/// hop ends.
	/// </summary>
	public IEnumerator DoSelfDestruct()
	{
		// There's not much more bad occurring to the player by the time this thing
		// actually _does_ self-destruct, so it's OK to just force it to wait.
		while (canDespawnNow == false)
		{
			yield return null;
		}
		
		StopCoroutine("DoAI");
		transform.DOKill();

		transform.DOMoveY(transform.position.y + 3.0f, 0.3f).SetEase(Ease.InBack)
			.OnComplete(()=>
			{
				Destroy(gameObject);
			});

		// Whistle disappear effect
		{
			// The hop tween keeps running during this wait, so the sound and particles fire 0.1 s
			// in, at the partly raised position.
			yield return new WaitForSeconds(0.1f);

			AudioManager.PlayEvent("bandit_disappear", transform.position);
			ParticleManager.PlayEffect("BlipEnemy", transform.position);
		}
	}

	/// <summary>
	/// True only for the one-second pause after each random glance; it is false while a target is
	/// being engaged and fired at.
	/// </summary>
	bool canDespawnNow = false;

	public IEnumerator DoAI()
	{
		// A random 1–2 s start delay keeps launchers that spawn together from acting in lockstep.
		yield return new WaitForSeconds(UnityEngine.Random.Range(1.0f, 2.0f));
		
		// The query and masks are built once per AI run and reused on every pass of the loop.
		WorldQuery query = new WorldQuery();
		int mask = LayerMask.GetMask("Lander");
		int rayMask = LayerMask.GetMask("WorldSolid");
		float radius = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.BanditMissileLauncherScanRange;

		while(true)
		{
			yield return LookRandom();
			canDespawnNow = true;

			yield return new WaitForSeconds(1.0f);
		
			canDespawnNow = false;
			
		

			// Collide lets trigger colliders on the Lander layer count as hits; after
			// FilterNearest the loop takes the first result that has a clear line.
			query.ScanSphereByComponent<Lander>(gameObject, radius, mask, QueryTriggerInteraction.Collide);
			query.FilterNearest(gameObject);

			GameObject landerObj = null;
			foreach(GameObject cand in query.results)
			{
				// Direction and distance are measured from the base raised to launch-point height,
				// while the raycast itself starts at the base position.
				Vector3 launchPos = this.transform.position;
				Vector3 candPos = cand.transform.position;
				launchPos.y = tfmLaunchPoint.position.y;
				Vector3 candOfs = candPos - launchPos;
				Vector3 candDir = candOfs.SafeNormalize();
				float dist = candOfs.SafeMagnitude();
				// Any WorldSolid hit within that distance rejects this candidate, and the next one
				// is tried.
				if (Physics.Raycast(this.transform.position, candDir, dist, rayMask, QueryTriggerInteraction.Ignore))
				{
					// Something's in the way, abort.
					continue;
				}

				// We have a valid target, jump out.
				landerObj = cand;
				break;
			}

			
			if (landerObj == null)
			{
				// With no visible lander the loop goes round again: another glance and another
				// idle second in which a pending self-destruct can run.
				continue;
			}
			
			
			if (animator != null)
			{
				// The alert animation plays before the state check, so a lander that isn't flying
				// still alerts the launcher, but it isn't fired on.
				animator.SetTrigger("SittingAlert");
			}

			Lander lander = landerObj.GetComponent<Lander>();
			// Only a flying lander is engaged; any other state sends the loop back to glancing.
			if (lander.landerState != Lander.LanderState.Flying)
			{
				continue;
			}
			
			tfmExclamationPoint.gameObject.SetActive(true);
			tfmExclamationPoint.DOPunchPosition(Vector3.up * 0.5f, 0.3f, 6, 0.5f);
			// Squashed to (0.5, 0, 1) so the next tween grows it from flat to full size in 0.3 s,
			// holds it for 1.5 s, shrinks it over 0.25 s and hides it.
			tfmExclamationPoint.localScale = new Vector3(0.5f, 0.0f, 1.0f);

			AudioManager.PlayEvent("bandit_alert", transform.position);
			// Existing turret tweens, such as a glance rotation still settling, are killed so they
			// can't fight the recoil punch.
			tfmTurretPivot.DOKill();
			tfmTurretPivot.DOPunchRotation(Vector3.right * 10.0f, 0.3f, 10);

			tfmExclamationPoint.DOScale(1.0f, 0.3f).SetEase(Ease.OutBack)
			.OnComplete(()=>
				{
			tfmExclamationPoint.DOScale(0.0f, 0.25f).SetEase(Ease.InBack).SetDelay(1.5f)
				.OnComplete(()=>
					{
						tfmExclamationPoint.gameObject.SetActive(false);
					});
				});


			// This should look like the 'center' of this thing is always the rear part, not the front, just so we're sure it never hits the ground while looking at the player.
			// So look straight at the lander horizontally.
			yield return new WaitForSeconds(1.0f);

			// The offset uses the lander's position after the one-second alert, and flattening it
			// to XZ makes the turret turn only about the vertical axis.
			Vector3 ofs = lander.transform.position - this.transform.position;
			Vector3 ofsXZ = ofs.FlattenXZ();
			Vector3 dir = ofsXZ.SafeNormalize();
			Quaternion rot = Quaternion.LookRotation(dir, Vector3.up);
			tfmTurretPivot.DOKill();
			tfmTurretPivot.DORotate(rot.eulerAngles, 0.7f, RotateMode.FastBeyond360).SetEase(Ease.OutCubic);

			AudioManager.PlayEvent("missile_launcher_turn", transform.position);

			// Firing starts after 0.6 s, just before the 0.7 s turn finishes easing in.
			yield return new WaitForSeconds(0.6f);

			// The barrage size is the configured base plus the trouble level divided by six, so
			// volleys grow as trouble rises.
			var shots = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.BanditMissileLauncherBarrageShots;
			shots += (SingletonMonoBehaviourOnDemand<TroubleManager>.Instance.TroubleLevel / 6);
			for(int i = 0; i < shots; ++i)
			{
				// Every shot of the volley chases the same lander object, wherever it has moved
				// since the launcher aimed.
				Shoot(landerObj);
				yield return new WaitForSeconds(SingletonMonoBehaviourOnDemand<GameSettings>.Instance.BanditMissileLauncherBarrageShotInterval);
			}

			// After firing its rockets, it just looks down as if to say (well these are away now.), then looks back up again, and act as if it were just 'resetting'.
			Vector3 lookSrc = tfmTurretPivot.position + tfmTurretPivot.forward * 1.0f; 
			// Both points sit 1 unit ahead of the pivot and this one is 0.25 lower, so looking at
			// it tips the turret down by about 14 degrees; looking at lookSrc brings it back
			// level.
			Vector3 lookDst = tfmTurretPivot.position + tfmTurretPivot.forward * 1.0f + Vector3.down * 0.25f; 
			tfmTurretPivot.DOKill();
			tfmTurretPivot.DOLookAt(lookDst, 0.2f);
			yield return new WaitForSeconds(SingletonMonoBehaviourOnDemand<GameSettings>.Instance.BanditMissileLauncherBarrageInterval);
			tfmTurretPivot.DOLookAt(lookSrc, 0.2f);
			yield return new WaitForSeconds(0.2f);
		}
	}

	/// <summary>
	/// Picks a random yaw by flattening a random unit-sphere direction to XZ, swings the turret
	/// there over 1.5 s with an OutBack overshoot, and returns after 1.75 s, once the swing has
	/// settled.
	/// </summary>
	public IEnumerator LookRandom()
	{
		// Look around, randomly.
		Vector3 ofs = UnityEngine.Random.onUnitSphere;
		Vector3 ofsXZ = ofs.FlattenXZ();
		Vector3 dir = ofsXZ.SafeNormalize();
		Quaternion rot = Quaternion.LookRotation(dir, Vector3.up);
		tfmTurretPivot.DOKill();
		tfmTurretPivot.DORotate(rot.eulerAngles, 1.5f, RotateMode.FastBeyond360).SetEase(Ease.OutBack);


		// Very small random chance to add a vocalization event. 
		if (RandomExtension.Roll(0.1f))
		{
			AudioManager.PlayEvent("bandit_evil_laugh", transform.position);
		}
		
		yield return new WaitForSeconds(1.75f);
	}

	/// <summary>
	/// Any collision with a BanditMissile kills the launcher; stopping all coroutines ends the AI
	/// and any pending self-destruct, and disabling the collider stops further hits from starting
	/// the death sequence again.
	/// </summary>
	public void OnCollisionEnter(Collision collision)
	{
		var missile = collision.collider.GetComponent<BanditMissile>();
		if (missile != null)
		{
			StopAllCoroutines();
			GetComponent<Collider>().enabled = false;
			StartCoroutine("DoDeathSequence");
		}
	}

	public IEnumerator DoDeathSequence()
	{
		// Some rings.
		ParticleManager.PlayEffect("placeholder", transform.position);
		
		// Some rewards.
		var rewards = UnityEngine.Random.Range(8, 12);
		rewards = 0;
		// Each reward spawns about 1 unit up with up to 0.5 units of jitter and is launched upward
		// at 5–10 plus a 7.5 push in a random direction, one per frame.
		for(int i = 0; i < rewards; ++i)
		{
			GameObject obj = Instantiate(pfbDestroyReward);
			obj.transform.position = transform.position + 
									 Vector3.up * 1.0f + 
									 UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(0.0f, 0.5f);
			
			Rigidbody body = obj.GetComponent<Rigidbody>();
			body.isKinematic = false;
			body.velocity = Vector3.up * UnityEngine.Random.Range(5.0f, 10.0f) + 
							UnityEngine.Random.onUnitSphere * 7.5f;
						
			yield return null;
		}

		// Destroyed only after every reward has been spawned, since the loop yields a frame per
		// reward.
		Destroy(gameObject);
	}
	
	public void DebugDoExit()
	{
		// Still waits for canDespawnNow, like the timed self-destruct.
		StartCoroutine(DoSelfDestruct());
	}

	public void DebugShoot()
	{
		// Needs at least one tracked Lander and always shoots at the first.
		var lander = TypedObjectTracking<Lander>.Instances[0];
		Shoot(lander.gameObject);
	}

	/// <summary>
	/// Spawns a missile at the launch point's position and rotation, plays the launch effects and a
	/// 35-degree recoil, then hands the target to the BanditMissile. Setting parentLauncher lets
	/// BanditMissileMissTrigger play its miss line at this launcher.
	/// </summary>
	public void Shoot(GameObject target)
	{
		GameObject projectile = PrefabManager.Instantiate(PrefabNames.BanditMissile, 
			tfmLaunchPoint.transform.position, tfmLaunchPoint.transform.rotation);
		projectile.transform.DOPunchScale(-Vector3.one * 2.0f, 0.3f, 10);
		
		ParticleManager.PlayEffect("HitSurface", tfmLaunchPoint.transform.position);
		ParticleManager.PlayEffect("SingleRingWorldAligned", tfmLaunchPoint.transform.position, 
			tfmLaunchPoint.transform.rotation);
		ParticleManager.PlayEffect("LanderBurstRays", tfmLaunchPoint.transform.position,
			tfmLaunchPoint.transform.rotation);
		
		AudioManager.PlayEvent("missile_launched", this.transform.position);

		tfmTurretPivot.DOPunchRotation(Vector3.right * 35.0f, 0.5f, 10);

		// Use a coroutine to avoid the now unused 'disableMissileCollider' on the missile.
		StartCoroutine(DoTemporarilyDisableMissileCollider(projectile));
		
		BanditMissile antiLanderMsl = projectile.GetComponent<BanditMissile>();
		if(antiLanderMsl)
		{
			antiLanderMsl.parentLauncher = this;
			antiLanderMsl.ChaseTarget(target);
		}		
	}
 
	/// <summary>
	/// The missile spawns at the launch point, and a BanditMissile touching the launcher kills it,
	/// so the missile's colliders stay off for 0.25 s while it clears the launcher.
	/// </summary>
	IEnumerator DoTemporarilyDisableMissileCollider(GameObject projectile)
	{
		Collider[] missileColliders = projectile.GetComponentsInChildren<Collider>();
		foreach(Collider collider in missileColliders)
		{
			collider.enabled = false;
		}
		yield return new WaitForSeconds(0.25f);

		foreach(Collider collider in missileColliders)
		{
			// The missile may be destroyed within the 0.25 s, so destroyed colliders fail this
			// check and are skipped.
			if(collider)
			{
				collider.enabled = true;
			}
		}
	}
}
