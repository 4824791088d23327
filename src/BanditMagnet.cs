/*
 * A bandit vehicle that patrols drop-off zones and, once its scan sphere reports a lander, aims at
 * it, pulls it with a magnet beam and drains money one coin at a time before flying away. Three
 * coroutine handles hold its state: thinkingFunc runs the idle or detected behaviour, trackingFunc
 * watches sight and distance, and magnetFunc runs the beam start or stop visuals. Each transition
 * stops the handles it replaces before starting new ones. Losing the lander returns it to patrol,
 * a crash shuts the beam down, and it departs when its timer runs out, after a pull, or once it
 * has stolen enough.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;

[SelectionBase]
public class BanditMagnet : CivilianVehicle
{
	[Header("References")]
	public GameObject pfbRewardPickup;
	public ParticleSystem MagnetEffectParticles;
	public Transform MagnetTransform;
	public Renderer MagnetEffectRenderer;
	Material MagnetEffectMaterial;
	public Renderer ScanSphere;

	float spawnTime;
	float departTime;
	[NonSerialized]
	public bool departing = false;

	Coroutine thinkingFunc;
	Coroutine trackingFunc;
	Coroutine magnetFunc;

	[NonSerialized]
	public Lander detectedLander;
	public Transform ExclamationPoint;

	public Animator animator;

	[NonSerialized]
	public int stolenTotal;

	[NonSerialized]
	public bool blackHoled = false;
	AudioSource MagnetAudio;

	public override void OnEnable()
	{
		spawnTime = Time.time;
		// Gives a lifetime of 30 to 60 seconds after each enable. The idle loop only checks it at
		// the top of each patrol pass.
		departTime = Time.time + UnityEngine.Random.Range(30f, 60f);

		base.OnEnable();

		TypedObjectTracking<BanditMagnet>.OnEnable(this);

		// The handles are reset before idle AI starts, so each enable begins with just the idle
		// coroutine.
		this.StopAndNullify(ref thinkingFunc);
		this.StopAndNullify(ref trackingFunc);
		this.StopAndNullify(ref magnetFunc);
		thinkingFunc = StartCoroutine(DoIdleAI());

		// Reading .material gives this renderer its own material instance, so _On and _Scale
		// changes affect only this bandit.
		MagnetEffectMaterial = MagnetEffectRenderer.material;
		MagnetEffectMaterial.SetFloat("_On", 0f);

		var emitter = MagnetEffectParticles.emission;
		emitter.rateOverTime = 0f;

		if (animator != null) {
			animator.SetTrigger("SittingIdleMagnet");
		}

		ExclamationPoint.gameObject.SetActive(false);

		var rings = transform.Find("ExhaustRings");
		if (rings != null) {
			rings.transform.localPosition = new Vector3(0f, -0.8f, -1.6f);
		}
	}

	public override void OnDisable()
	{
		base.OnDisable();
		TypedObjectTracking<BanditMagnet>.OnDisable(this);
	}

	public override void Crash()
	{
		// Guard keeps a second crash call from restarting the beam shutdown.
		if (crashed) {
			return;
		}

		base.Crash();

		ScanSphere.material.DOFloat(0f, "_GridFade", 0.25f);

		this.StopAndNullify(ref thinkingFunc);
		this.StopAndNullify(ref trackingFunc);
		this.StopAndNullify(ref magnetFunc);

		magnetFunc = StartCoroutine(DoStopMagnetEffect());
	}

	public IEnumerator DoDetectedAI()
	{
		this.StopAndNullify(ref trackingFunc);
		trackingFunc = StartCoroutine(DoTrackingLander());
		this.StopAndNullify(ref magnetFunc);

		var target = detectedLander;
		var targetBody = detectedLander.GetComponent<Rigidbody>();


		AudioManager.PlayEvent("bandit_alert", transform.position);

		ExclamationPoint.gameObject.SetActive(true);
		ExclamationPoint.localScale = new Vector3(0.25f, 0f, 1f);
		ExclamationPoint
			.DOScale(1f, 0.3f)
			.SetEase(Ease.OutBack)
			.OnComplete(() => {
				ExclamationPoint
					.DOScale(0f, 0.25f)
					.SetEase(Ease.InBack)
					.SetDelay(0.5f)
					.OnComplete(() => {
						ExclamationPoint.gameObject.SetActive(false);
					});
			});

		// When detected, wait a little bit to "aim"
		float timeStop = 0.5f;
		float timePull = 5f;
		float timePullHard = 0.5f;
		// The boost window is 0.5 s plus 0.05 s per trouble level; e.g. trouble 4 gives 0.7 s in
		// which the pull adds the boost force, scaled by Clamp01 of the time left.
		timePullHard += SingletonMonoBehaviourOnDemand<TroubleManager>.Instance.TroubleLevel * 0.05f;
		// Aim phase of 0.5 s: the bandit turns fast (rate 10) and loses velocity at 10×dt per
		// frame, so it nearly stops before pulling.
		while (timeStop > 0f) {
			var magnetOfs = targetBody.position - MagnetTransform.position;
			var magnetDir = magnetOfs.SafeNormalize();
			// The magnet's forward is turned away from the lander, along -magnetDir.
			var magnetLook = Quaternion.LookRotation(-magnetDir, Vector3.up);

			// The body faces a direction 75% flattened onto the horizontal plane, so it mostly
			// yaws rather than pitching fully at the lander. Vector3.forward is the fallback when
			// the lander is straight above or below.
			var bodyDirFlat = magnetDir.FlattenXZ().SafeNormalizeOr(Vector3.forward);
			var bodyDir = Vector3.Lerp(magnetDir, bodyDirFlat, 0.75f);
			var bodyLook = Quaternion.LookRotation(bodyDir, Vector3.up);

			MagnetTransform.rotation = Quaternion.Slerp(MagnetTransform.rotation, magnetLook, 10f * Time.deltaTime);
			body.MoveRotation(Quaternion.Slerp(body.rotation, bodyLook, 10f * Time.deltaTime));

			body.velocity -= body.velocity * 10f * Time.deltaTime;

			timeStop -= Time.deltaTime;

			yield return null;
		}

		if (detectedLander != null) {
			if (detectedLander.controller != null) {
				detectedLander.controller.DoHapticPulsate(1f);
			}
		}

		this.StopAndNullify(ref magnetFunc);
		magnetFunc = StartCoroutine(DoStartMagnetEffect());

		float stealLimit = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.BanditMagnetCoinsSteal;
		// The first coin is taken 1 s into the pull, then one every 0.125 s.
		float stealCounter = 1f;
		float stealInterval = 0.125f; 
		stealLimit += SingletonMonoBehaviourOnDemand<TroubleManager>.Instance.TroubleLevel / 3;
		stealLimit -= stolenTotal;
		// Coins this catch may take: the setting plus trouble/3 minus those already stolen, never
		// below 5. E.g. setting 20, trouble 6 and 18 stolen gives 20+2-18=4, which is raised to 5.
		stealLimit = Mathf.Max(5, stealLimit);

		if (AnalyticsManager.CurrentSession != null) {
			++AnalyticsManager.CurrentSession.CaughtByMagnet;
		}

		// The pull lasts up to 5 s of eligible frames. Frames where the lander is not flying or is
		// invincible are skipped without using up the timer.
		while (timePull > 0f) {
			if (detectedLander == null) break;
			if (blackHoled) break;
			if (detectedLander.landerState != Lander.LanderState.Flying || detectedLander.Invincible) {
				yield return null;
				continue;
			}

			var magnetOfs = targetBody.position - MagnetTransform.position;
			var magnetDir = magnetOfs.SafeNormalize();
			var magnetLook = Quaternion.LookRotation(-magnetDir, Vector3.up);

			var bodyDirFlat = magnetDir.FlattenXZ().SafeNormalizeOr(Vector3.forward);
			var bodyDir = Vector3.Lerp(magnetDir, bodyDirFlat, 0.75f);
			var bodyLook = Quaternion.LookRotation(bodyDir, Vector3.up);

			MagnetTransform.rotation = Quaternion.Slerp(MagnetTransform.rotation, magnetLook, 10f * Time.deltaTime);
			// During the pull the body turns slower (2.5) and damps far less than while aiming.
			body.MoveRotation(Quaternion.Slerp(body.rotation, bodyLook, 2.5f * Time.deltaTime));

			body.velocity -= body.velocity * 1f * Time.deltaTime;

			float pullForceValue = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.BanditMagnetPullForce
				+ (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.BanditMagnetPullForceBoost * Mathf.Clamp01(timePullHard));
			// -magnetDir points from the lander toward the magnet. The force is scaled by
			// deltaTime and applied every frame.
			var pullForce = -magnetDir * pullForceValue * Time.deltaTime;

			targetBody.AddForce(pullForce);

			timePullHard = Mathf.Max(0f, timePullHard - Time.deltaTime);
			timePull -= Time.deltaTime;
			stealCounter -= Time.deltaTime;

			if (stealCounter < 0f) {
				// Adding the interval rather than resetting keeps the schedule from drifting,
				// though at most one coin is taken per frame.
				stealCounter += stealInterval;

				// Once the limit is spent, the pull ends early and the bandit departs.
				if (stealLimit <= 0f) {
					break;
				}

				// Take the money from the lander!
				SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.money--;
				if (SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.money <= 0) {
					SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.money = 0;
				}

				if (detectedLander.controller != null) {
					detectedLander.controller.DoHapticPulsateShort(0.5f);
				}

				ParticleManager.PlayEffect("SingleRingOut", detectedLander.transform.position);

				// The spawned coin is only a visual: it flies into the magnet, shrinks and is
				// destroyed after 0.25 s.
				var coin = Instantiate(pfbRewardPickup, targetBody.position, Quaternion.identity);
				var coinPickup = coin.GetComponent<Pickup>();
				coinPickup.collected = true;

				// Captured so the delayed call can skip the effects if the bandit has been
				// destroyed; Unity's null check treats destroyed objects as null.
				var originalGO = gameObject;
				coin.transform.DOMove(MagnetTransform.position + MagnetTransform.forward * 0.5f, 0.25f);
				DOVirtual.DelayedCall(0.25f, () => {
					if (originalGO != null) {
						ParticleManager.PlayEffect("ShinyBurst", originalGO.transform.position);
						ParticleManager.PlayEffect("SingleRingOut", originalGO.transform.position);
					}
				});
				coin.transform.DOScale(0f, 0.4f).SetEase(Ease.InBack);
				Destroy(coin, 0.25f);

				--stealLimit;
				++stolenTotal;

				if (AnalyticsManager.CurrentSession != null) {
					++AnalyticsManager.CurrentSession.StolenByMagnet;
				}
			}

			var magnetLen = magnetOfs.SafeMagnitude();
			// The beam is stretched in Y by distance/16; e.g. a lander 8 units away gives scale
			// 0.5.
			var magnetVisualScale = magnetLen / 16f;
			MagnetEffectRenderer.transform.parent.localScale = new Vector3(1f, magnetVisualScale, 1f);
			MagnetEffectMaterial.SetFloat("_Scale", magnetVisualScale);

			yield return null;
		}

		// However the pull ends (timeout, lander gone, black hole or limit reached), the bandit
		// shuts the beam, waits 1 s, laughs and departs.
		ExclamationPoint.gameObject.SetActive(false);

		// Stop!
		this.StopAndNullify(ref trackingFunc);
		this.StopAndNullify(ref magnetFunc);
		magnetFunc = StartCoroutine(DoStopMagnetEffect());
		
		// Wait a bit
		yield return new WaitForSeconds(1f);

		// Play evil laugh
		AudioManager.PlayEvent("bandit_evil_laugh", transform.position);

		// Depart
		Depart();
	}

	public void Depart()
	{
		// Public flag for other code; the coroutines below do not read it.
		departing = true;

		this.StopAndNullify(ref thinkingFunc);
		this.StopAndNullify(ref trackingFunc);
		this.StopAndNullify(ref magnetFunc);

		magnetFunc = StartCoroutine(DoStopMagnetEffect());
		// DoDepart is started without a stored handle, so the StopAndNullify calls on the three
		// handles do not cancel it.
		StartCoroutine(DoDepart());
	}
	public IEnumerator DoDepart()
	{
		// Flies toward a random point 200 units from the world origin, then removes the bandit.
		yield return StartCoroutine(DoFlyTo(UnityEngine.Random.onUnitSphere * 200f, 75f, 1f, 20f));
		Destroy(gameObject);
	}

	public IEnumerator DoIdleAI()
	{
		ExclamationPoint.gameObject.SetActive(false);

		float stealLimit = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.BanditMagnetCoinsSteal;
		stealLimit += SingletonMonoBehaviourOnDemand<TroubleManager>.Instance.TroubleLevel / 3;
		// A bandit that has stolen at least half its base limit leaves instead of patrolling. E.g.
		// setting 20 and trouble 6 give 22, so 11 stolen coins make it depart.
		if (stolenTotal >= stealLimit / 2f) {
			yield return new WaitForSeconds(1f);

			// Play evil laugh
			AudioManager.PlayEvent("bandit_evil_laugh", transform.position);

			Depart();
			yield break;
		}

		// Each pass waits 1 s, departs if past departTime, and otherwise flies a path to a random
		// drop-off zone, 12.5 units above it. With no zones it just waits and checks again.
		for (;;) {
			yield return new WaitForSeconds(1f);

			if (Time.time > departTime) {
				Depart();
				break;
			}

			float moveSpeed = 15f;
			float moveRange = 6f;
			float moveTime = 30f;

			var dropoffs = TypedObjectTracking<DropoffZone>.Instances;
			if (dropoffs.Count > 0) {
				var dropoff = dropoffs[UnityEngine.Random.Range(0, dropoffs.Count)];
				var offset = Vector3.up * 12.5f;
				var moveFunc = DoFlyToPath(dropoff.gameObject, offset, true, moveSpeed, moveRange, moveTime, null);
				// Steps the inner iterator by hand and yields its values, so the flight runs
				// inside this coroutine and stops with thinkingFunc.
				while (moveFunc.MoveNext()) {
					yield return moveFunc.Current;
				}
			}
		}
	}

	public IEnumerator DoTrackingLander()
	{
		// Track for a bit
		for (;;) {
			// Checked every 0.1 s. Tracking ends, and OnLostLander runs, when the lander is gone,
			// out of sight, or more than 20 units away (compared squared, against 400).
			yield return new WaitForSeconds(0.1f);

			if (detectedLander == null) {
				break;
			}

			if (!HasLanderSight(detectedLander)) {
				break;
			}

			var ofs = detectedLander.transform.position - MagnetTransform.position;
			var lsq = ofs.sqrMagnitude;

			var limit = 20f;
			if (lsq > limit * limit) {
				if (detectedLander != null) {
					if (detectedLander.controller != null) {
						detectedLander.controller.DoHapticPulsate(1f);
					}
				}

				break;
			}
		}

		OnLostLander();
		yield break;
	}
	/// <summary>
	/// Stopping thinkingFunc here cancels DoDetectedAI, so a lost lander sends the bandit back to
	/// patrol rather than departing. Clearing detectedLander lets ScanSphereTriggered accept a new
	/// lander.
	/// </summary>
	public void OnLostLander()
	{
		if (crashed) {
			return;
		}

		this.StopAndNullify(ref thinkingFunc);
		this.StopAndNullify(ref trackingFunc);
		this.StopAndNullify(ref magnetFunc);
		magnetFunc = StartCoroutine(DoStopMagnetEffect());

		detectedLander = null;

		thinkingFunc = StartCoroutine(DoIdleAI());

		ScanSphere.material.DOFloat(0.5f, "_GridFade", 0.15f);

		if (RandomExtension.Roll(0.25f)) {
			AudioManager.PlayEvent("bandit_miss_vo", transform.position);
		}
	}

	/// <summary>
	/// Ignored after a crash or while a lander is already held, so a second lander entering
	/// mid-chase does not take over.
	/// </summary>
	public void ScanSphereTriggered(Lander lander)
	{
		if (crashed) {
			return;
		}

		if (detectedLander != null) {
			return;
		}

		this.StopAndNullify(ref thinkingFunc);
		this.StopAndNullify(ref trackingFunc);
		this.StopAndNullify(ref magnetFunc);

		detectedLander = lander;
		thinkingFunc = StartCoroutine(DoDetectedAI());

		if (ScanSphere != null) {
			ScanSphere.material.DOFloat(0f, "_GridFade", 0.15f);
		}
	}

	IEnumerator DoStartMagnetEffect()
	{
		var emitter = MagnetEffectParticles.emission;
		emitter.rateOverTime = 15f;

		// Completing earlier material tweens first stops an unfinished stop-fade from fighting the
		// new _On fade.
		MagnetEffectMaterial.DOComplete();
		MagnetTransform.DOKill();

		if (RandomExtension.Roll(0.5f)) {
			AudioManager.PlayEvent("bandit_evil_laugh", transform.position);
		}

		// The beam sound starts muted and ramps to volume 0.5 and pitch 1.5; the coroutine then
		// waits for _On to reach 1 over 1 s.
		MagnetAudio = AudioManager.PlayEventAttachTransform("bandit_magnet_beam", transform);
		if (MagnetAudio != null) {
			MagnetAudio.volume = 0f;
			MagnetAudio.pitch = 1f;
			MagnetAudio.Play();
			MagnetAudio.DOFade(0.5f, 0.25f);
			MagnetAudio.DOPitch(1.5f, 1f);
		}
		yield return MagnetEffectMaterial.DOFloat(1f, "_On", 1f).WaitForCompletion();
	}

	IEnumerator DoStopMagnetEffect()
	{
		var emitter = MagnetEffectParticles.emission;
		emitter.rateOverTime = 0f;

		MagnetEffectMaterial.DOComplete();
		MagnetTransform.DOComplete();

		// Collapses the beam's width to zero and fades it out over 0.25 s, then returns the magnet
		// to its rest local rotation.
		MagnetEffectRenderer.transform.parent.DOScale(new Vector3(0f, 1f, 0f), 0.25f);
		MagnetEffectMaterial.DOFloat(0f, "_Scale", 0.25f);

		if (MagnetAudio != null) {
			MagnetAudio.DOFade(0f, 0.25f).OnComplete(() => {
				Destroy(MagnetAudio.gameObject);
			});
		}

		yield return MagnetEffectMaterial.DOFloat(0f, "_On", 0.25f).WaitForCompletion();
		MagnetTransform.DOKill();
		MagnetTransform.DOLocalRotateQuaternion(Quaternion.identity, 0.25f);

		yield break;
	}

	bool HasLanderSight(Lander lander)
	{
		var target = lander.transform.position - transform.position;
		var dir = target.SafeNormalize();
		var len = target.SafeMagnitude();

		// Only the WorldSolid layer blocks sight, and triggers are ignored. The ray starts from
		// the body's position, not from the magnet.
		int layerMask = LayerMask.GetMask("WorldSolid");
		bool blocked = Physics.Raycast(transform.position, dir, len, layerMask, QueryTriggerInteraction.Ignore);
		if (blocked) return false;

		return true;
	}
}
