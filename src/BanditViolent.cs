/*
 * Repeatedly chases the first tracked Lander, restarting DoFlyTo one frame after each run ends,
 * with SpeedBoost as its speed argument. A collision with a non-invincible lander forces it to
 * drop its passenger before the base collision handling runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;



[SelectionBase]
public class BanditViolent : CivilianVehicle
{
	public float SpeedBoost = 0.0f;
	
	void Start()
	{
		StartCoroutine(HandleAI());
	}
	
	// Repeatedly chase the lander.
	IEnumerator HandleAI()
	{
		// Needs a Lander to exist at Start and keeps chasing that one object.
		Lander lander = TypedObjectTracking<Lander>.Instances[0];
		Transform landerTransform = lander.transform;

		while(true)
		{
			yield return null;

			yield return StartCoroutine(DoFlyTo(lander.gameObject, Vector3.zero, true, SpeedBoost, 0.0f, 30.0f, 100.0f));
		}
	}

	public override void OnCollisionEnter(Collision collision)
	{
		Lander lander = collision.collider.GetComponentInParent<Lander>();
		if (lander != null && !lander.Invincible)
		{
			lander.ForceDropPassenger();
		}

		base.OnCollisionEnter(collision);
	}
}
