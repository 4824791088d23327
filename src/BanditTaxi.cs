/*
 * Runs a taxi loop. Every second it picks a random tracked Bear and flies to 1.5 units above it.
 * It then freezes the bear (kinematic, colliders off) and carries it with DoCarryBear to a random
 * BearSpawn. There it releases the bear, rises to 5 units above the spawn and rests 5 s before the
 * next pick. If no Bears exist it keeps polling, and if the chosen bear is destroyed during the
 * approach it picks again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;




[SelectionBase]
public class BanditTaxi : CivilianVehicle 
{
	public override void OnEnable()
	{
		base.OnEnable();
		
		TypedObjectTracking<BanditTaxi>.OnEnable(this);
		
		StartCoroutine(DoAI());
	}
	
	public override void OnDisable()
	{
		base.OnDisable();
		
		TypedObjectTracking<BanditTaxi>.OnDisable(this);
	}

	IEnumerator DoAI()
	{
		while(true)
		{
			yield return new WaitForSeconds(1.0f);
			
			List<Bear> instances = TypedObjectTracking<Bear>.Instances;
			if (instances.Count <= 0)
			{
				// Retry later.
				continue;
			}

			Bear bear = instances[UnityEngine.Random.Range(0, instances.Count)];
			yield return DoFlyTo(bear.gameObject, Vector3.up * 1.5f, true, 5.0f, 5.0f, 30.0f, 20.0f);
			if (!bear)
			{
				continue;
			}
			
			// Snap to a better position.
			bear.transform.DOMove(this.transform.position, 0.2f);
			// The bear is made kinematic with its colliders off so physics and contacts can't
			// fight the carry while it is held.
			bear.GetComponent<Rigidbody>().isKinematic = true;
			foreach(Collider bearCollider in bear.GetComponentsInChildren<Collider>())
			{
				bearCollider.enabled = false;
			}
			
			// The spawns are looked up on every trip, and at least one BearSpawn must be in the
			// scene.
			BearSpawn[] spawns = GameObject.FindObjectsOfType<BearSpawn>();
			BearSpawn spawn = spawns[UnityEngine.Random.Range(0, spawns.Length)];

			// Take a Bear Home.
			IEnumerator carry = DoCarryBear(bear);
			// The carry coroutine is kept in a variable so this exact instance can be stopped when
			// the taxi reaches the spawn.
			StartCoroutine(carry);
			yield return DoFlyTo(spawn.gameObject, Vector3.up * 0.5f, false, 5.0f, 5.0f, 30.0f, 20.0f);
			StopCoroutine(carry);
			
			// Go away.
			if (bear)
			{
				bear.GetComponent<Rigidbody>().isKinematic = false;
				foreach(Collider bearCollider in bear.GetComponentsInChildren<Collider>())
				{
					bearCollider.enabled = true;
				}
			}
			
			yield return new WaitForSeconds(1.0f);
			yield return DoFlyTo(spawn.gameObject, Vector3.up * 5.0f, false, 5.0f, 5.0f, 30.0f, 20.0f);

			yield return new WaitForSeconds(5.0f);
		}
	}
	
	IEnumerator DoCarryBear(Bear bear)
	{
		Rigidbody body = bear.GetComponent<Rigidbody>();
		
		while(true)
		{
			if (!bear)
			{
				break;
			}
			
			// Closes 20% of the remaining gap to a point 0.5 units below the taxi each frame, e.g.
			// a 2-unit gap becomes 1.6 units on the next frame.
			body.position = Vector3.Lerp(body.position, this.transform.position + Vector3.up * -0.5f, 0.2f);
			yield return null;
		}
	}
}
