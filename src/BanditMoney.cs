/*
 * Makes a CivilianVehicle bandit that registers itself on enable and starts DoSteal. Every second
 * DoSteal picks a random tracked Lander and approaches it in two fly stages, then waits. It then
 * shows a steal popup, flies off and destroys itself. With no Landers it keeps polling, and if the
 * target disappears during the approach it picks again. DoCarry pulls a rigidbody toward the
 * bandit for as long as it runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;




[SelectionBase]
public class BanditMoney : CivilianVehicle
{
	
	public override void OnEnable()
	{
		base.OnEnable();

		TypedObjectTracking<BanditMoney>.OnEnable(this);
		
		
		StartCoroutine(DoSteal());
	}

	public override void OnDisable()
	{
		base.OnDisable();
		
		TypedObjectTracking<BanditMoney>.OnDisable(this);
	}

	public IEnumerator DoSteal()
	{
		while(true)
		{
			yield return new WaitForSeconds(1.0f);
			
			List<Lander> targets = TypedObjectTracking<Lander>.Instances;
			if (targets.Count <= 0)
			{
				// Retry later.
				continue;
			}
			
			Lander target = targets[UnityEngine.Random.Range(0, targets.Count)];
			
			if (target != null)
			{
				// Approach the lander.
				yield return DoFlyToPath(target.gameObject, Vector3.zero, true, 10.0f, 10.0f, 30.0f);
				yield return DoFlyTo(target.gameObject, Vector3.zero, true, 5.0f, 4.0f, 8.0f, 20.0f);
				
				yield return new WaitForSeconds(1.0f);
				
				// This check runs after both approach flights and the one-second wait, so a target
				// lost at any point in that stretch is caught here.
				if(target == null)
				{
					// Predictability: The target may get destroyed, while approaching or after waiting. Bandit retreats if that happens.
					continue;
				}

				GamePopupMessage.PopupLOC(transform.position + Vector3.up * 0.5f, "TAXI/BANDIT_STEAL_0",
					Color.white, 0.8f).Lift(2.5f, 1.35f).Timer(1.5f);

				// Go away.
				yield return DoFlyTo(this.transform.position + UnityEngine.Random.onUnitSphere * 100.0f, 10.0f, 4.0f, 30.0f);
				
				// Boom! Gone.
				Destroy(gameObject);

				// We're done here, baby.
				break;
			}
		}
	}
	
	
	/// <summary>
	/// Loops forever, so the caller has to stop it. Each frame it damps the body's velocity by 5%
	/// and pulls with a spring force 25 times the offset, e.g. 50 when the body is 2 units away.
	/// </summary>
	public IEnumerator DoCarry(GameObject obj)
	{
		Rigidbody body = obj.GetComponent<Rigidbody>();
		RocketPiece rocket = obj.GetComponent<RocketPiece>();
	
		
		while(true)
		{
			Vector3 ofs = this.transform.position - body.position;
			Vector3 pull = ofs * 25.0f;
			body.velocity *= 0.95f;
			body.AddForce(pull);
			
			yield return null;
		}
	}
}
