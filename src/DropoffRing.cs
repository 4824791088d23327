/*
 * A ring that, once its zone is ready for a dropoff, turns its parent each frame to face a lander
 * and hands the delivery to the zone when the lander or a passenger touches it. The parent
 * DropoffZone drives it through PlaySpawnAnim and StopSpawnAnim when its status changes, and a
 * touch calls back into the zone's OnDropoff. Follow gates the facing logic in Update, and the
 * spawn and trigger coroutines switch it and the collider on and off. The collider is only turned
 * back on once the spawn scale tween has finished.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class DropoffRing : MonoBehaviour
{
	public GameObject PrefabLightRing;

	public Renderer Ring;

	public Transform TfmParent;

	Collider SelfCollider;

	Material RingMaterial;

	DropoffZone Zone;

	Transform tfwFaceTo;

	bool Follow;

	Vector3 startLocalPos;

	IEnumerator spawnAnimFunc;

	void OnEnable()
	{
		TypedObjectTracking<DropoffRing>.OnEnable(this);

		SelfCollider = base.GetComponent<Collider>();

		// Reading Renderer.material gives this renderer its own material instance, so the _Alpha
		// tweens below change only this ring.
		RingMaterial = Ring.material;

		Follow = true;

		Zone = base.GetComponentInParent<DropoffZone>();

		// Each spawn sequence puts the ring back at this local position.
		startLocalPos = base.transform.localPosition;
	}

	void OnDisable()
	{
		TypedObjectTracking<DropoffRing>.OnDisable(this);
	}

	void Start()
	{
		// The target is looked up once, so the ring keeps facing whichever lander was nearest when
		// it first started.
		tfwFaceTo = TypedObjectTracking<Lander>.FindNearest(transform.position).transform;
	}

	void Update()
	{
		if (!Follow) return;
		
		// Flattening to XZ means the parent only yaws. When the lander is straight above, the
		// direction is near zero and the check below skips rotating rather than give LookRotation
		// a zero vector.
		var dv = (tfwFaceTo.position - TfmParent.position).FlattenXZ().SafeNormalize();

		if (dv.IsZeroEpsilon() == false)
		{
			var r = Quaternion.LookRotation(dv, Vector3.up);

			// Slerp with t = deltaTime * 5 eases toward the target. At 60 fps t is about 0.083, so
			// each frame covers roughly 8% of the remaining angle.
			TfmParent.rotation = Quaternion.Slerp(TfmParent.rotation, r, Time.deltaTime * 5f);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (Zone.Status != DropoffStatus.DropoffReady)
			return;

		if (other.gameObject.IsInLayerMask((int)Zone.PlayerMask) == false)
			return;


		// handle crew
		var crew = other.gameObject.GetComponent<BearPassenger>();
		if (crew)
		{
			// A passenger touching the ring is credited to the first tracked lander, Instances[0].
			var ship = TypedObjectTracking<Lander>.Instances[0];

			ship.PlayEffectBodyFlash();
			ship.PlayEffectRingOutFacingCamera();

			// StartCoroutine runs DoTriggerAnim up to its first yield at once, so the collider is
			// already off before OnDropoff runs and a second contact can't fire again.
			StartCoroutine(DoTriggerAnim());
			Zone.OnDropoff(ship);

			return;
		}


		// handle lander
		var lander = other.gameObject.GetComponent<Lander>();
		if (lander)
		{
			lander.PlayEffectBodyFlash();
			lander.PlayEffectRingOutFacingCamera();

			StartCoroutine(DoTriggerAnim());
			Zone.OnDropoff(lander);

			return;
		}
	}

    public void StopSpawnAnim()
    {
	    if (spawnAnimFunc != null)
	    {
		    base.StopCoroutine(spawnAnimFunc);
		    spawnAnimFunc = null;
	    }
	    // With Follow off, Update stops turning the parent until a spawn or trigger sequence turns
	    // it back on.
	    Follow = false;
    }
	public void PlaySpawnAnim()
	{
		StopSpawnAnim();
		
		StartCoroutine(DoSpawnSeq());
	}

	IEnumerator DoSpawnSeq()
	{
		Follow = true;

		AudioManager.PlayEvent("del_ring_spawn", transform.position);

		// Fades _Alpha back to 1 over 0.1 s, undoing the fade to 0 left by an earlier trigger.
		RingMaterial.DOFloat(1f, "_Alpha", 0.1f);

		transform.localPosition = startLocalPos;

		// Starts at 1% scale and pops up to full size over 0.3 s with an OutBack overshoot.
		transform.localScale = Vector3.one * 0.01f;

		ParticleManager.PlayEffect("ShinyBurstRing", transform.position, transform.rotation);
		ParticleManager.PlayEffect("BurstRays", transform.position, transform.rotation);
		
		yield return transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack).WaitForCompletion();

		// The ring can't be triggered while it is still growing.
		SelfCollider.enabled = true;
	}

	IEnumerator DoTriggerAnim()
	{
		SelfCollider.enabled = false;

		Follow = false;

		AudioManager.PlayEvent("bear_del_pass_ring", transform.position);

		ParticleManager.PlayEffect("ShinyBurstRing", transform.position, transform.rotation);
		ParticleManager.PlayEffect("BurstRays", transform.position, transform.rotation);

		RingMaterial.DOFloat(0f, "_Alpha", 0.25f);

		// Grows to 1.5x over 0.25 s while the alpha fade above runs alongside.
		yield return transform.DOScale(1.5f, 0.25f).SetEase(Ease.OutCubic).WaitForCompletion();

		Follow = true;

		// Deactivating ends this coroutine. The next PlaySpawnAnim, after the zone reactivates the
		// ring, resets its scale and position.
		gameObject.SetActive(false);
	}
}
