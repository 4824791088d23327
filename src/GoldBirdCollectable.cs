/*
 * A collectable bird that circles the level until a lander touches it. On enable it picks its
 * trigger collider and starts sparkle effects whose emission stays off for one second. It also
 * runs a spawn sequence that starts flight, keeps the trigger off for two seconds, then steers
 * toward a point moving around a 45-unit circle. A lander entering the trigger raises
 * EventLanderGoldenBirdCollected once. Any game-state change, or a direct DoDespawn call, shrinks
 * the bird and destroys it.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class GoldBirdCollectable : BirdUnit
{
	public LayerMask LanderMask;
	public LayerMask WorldMask;

	private Collider TriggerSphere;
	private bool Triggered = false;

	private ParticleSystem SparklesSelf;
	private ParticleSystem SparklesTrail;

	/// <summary>
	/// The offset is static, so each new bird starts its circle 90 degrees further round than the
	/// bird spawned before it.
	/// </summary>
	static float CirlceOffset = 0;

	Coroutine CruiseRoutine;
	Coroutine CruiseFlapRoutine;

	public override void OnEnable()
	{
		base.OnEnable();

		Collider[] allColliders = GetComponents<Collider>();

		// If several trigger colliders exist, the last one found is kept.
		foreach (Collider col in allColliders)
		{
			if (col.isTrigger)
			{
				TriggerSphere = col;
			}
		}

		StartCoroutine(TurnOnParticlesDelayed());
		StartCoroutine(HandleSpawnSequence());

		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;
	}

	private IEnumerator TurnOnParticlesDelayed()
	{
		SparklesSelf = ParticleManager.PlayEffectAttachTransform("GoldSparklesLoop", transform);
		SparklesTrail = ParticleManager.PlayEffectAttachTransform("GoldSparklesTrail", transform);

		// If either effect is missing, the routine ends before any emitter is touched.
		if (SparklesTrail == null || SparklesSelf == null)
			yield break;

		Vector3 transformOffset = new Vector3(0, 0.5f, 0);
		SparklesTrail.transform.localPosition += transformOffset;

		ParticleSystem.EmissionModule sparklesEmitter = SparklesSelf.emission;
		ParticleSystem.EmissionModule trailEmitter = SparklesTrail.emission;

		// Particles already emitted are cleared and emission stays off for a second, so the
		// sparkles first appear after the delay.
		SparklesSelf.Clear();
		SparklesTrail.Clear();

		sparklesEmitter.enabled = false;
		trailEmitter.enabled = false;
		yield return new WaitForSeconds(1.0f);

		sparklesEmitter.enabled = true;
		trailEmitter.enabled = true;
	}

	public override void OnDisable()
	{
		base.OnDisable();
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
	}


	private void OnGameStateChanged(GameState oldState, GameState newState)
	{
		DoDespawn();
	}

	public void DoDespawn()
	{
		// Scales to 0.01 over 0.1 s with DOTween, then destroys the object when the tween
		// completes.
		transform.DOScale(0.01f, 0.1f).OnComplete(() =>
		{
			Destroy(gameObject);
		});
	}

	private IEnumerator HandleSpawnSequence()
	{
		yield return null;
		state = BirdState.FLYING;

		animator.SetTrigger("TriggerAnimFlap");

		CruiseRoutine = StartCoroutine(DoCruise());
		CruiseFlapRoutine = StartCoroutine(DoCruiseFlap());

		TriggerSphere.enabled = false;

		Rigidbody rb = GetComponent<Rigidbody>();
		// Velocity is zeroed now and again one frame later, cancelling motion picked up across the
		// spawn frames.
		rb.velocity = Vector3.zero;

		yield return null;
		rb.velocity = Vector3.zero;

		yield return new WaitForSeconds(2.0f);

		TriggerSphere.enabled = true;

		StartCoroutine(HandleFindPerchLocation());
	}

	private IEnumerator HandleFindPerchLocation()
	{
		CirlceOffset += 90;
		Rigidbody rb = GetComponent<Rigidbody>();
		float targetDegrees = CirlceOffset;

		while (true)
		{
			yield return null;
			// The target angle advances 10 degrees per second. At radius 45 that moves the target
			// about 7.9 units per second.
			targetDegrees += Time.deltaTime * 10f;

			Vector3 targetPos = VectorExtension.UnitCircleXZ(targetDegrees) * 45f;
			// The direction is flattened to XZ, so the rotation only turns the bird about the
			// vertical axis.
			Vector3 targetDir = (targetPos - transform.position).FlattenXZ().normalized;
			Quaternion targetRot = Quaternion.LookRotation(targetDir, Vector3.up);

			rb.MoveRotation(targetRot);
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!GameObjectExtension.IsInLayerMask(other.gameObject, LanderMask)) return;

		Lander lander = other.GetComponentInParent<Lander>();
		if (lander == null) return;

		// The latch comes after the lander checks, so only a real lander uses up the single
		// collection.
		if (Triggered) return;
		Triggered = true;

		if (lander.controller != null) lander.controller.DoHapticPulsateShort(0.5f);

		if (SparklesTrail != null && SparklesSelf != null)
		{

			// The effects are unparented and given one second to fade, so they are not destroyed
			// along with the bird.
			SparklesSelf.transform.SetParent(null);
			ParticleSystem.EmissionModule SparkclesSelfEmission = SparklesSelf.emission;
			SparkclesSelfEmission.enabled = false;
			Destroy(SparklesSelf.gameObject, 1.0f);

			SparklesTrail.transform.SetParent(null);
			ParticleSystem.EmissionModule SparkclesTrailEmission = SparklesTrail.emission;
			SparkclesTrailEmission.enabled = false;
			Destroy(SparklesTrail.gameObject, 1.0f);
		}
		

		// The event is only invoked when it has subscribers.
		if (SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderGoldenBirdCollected != null)
		{
			SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderGoldenBirdCollected.Invoke(lander, this);
		}
	}
}
