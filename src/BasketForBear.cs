/*
 * Each physics step pulls rigidbodies on ItemMask within 20 units toward the basket, if they carry
 * a BearBabyPickup with its parachute open and the parent BearPassengerBasket hasn't already
 * collected them. Any ItemMask object entering the trigger is passed to OnItemCaught.
 */
using UnityEngine;




public class BasketForBear : MonoBehaviour
{
	public LayerMask ItemMask;
	
	private BearPassengerBasket ParentPassenger;

	private Collider[] Nearby = new Collider[256];

	private void OnEnable()
	{
		ParentPassenger = GetComponentInParent<BearPassengerBasket>();
	}
	
	private void FixedUpdate()
	{
		// Up to 256 colliders fit in the reused buffer; hits beyond that are dropped.
		int nearbyCount = Physics.OverlapSphereNonAlloc(transform.position, 20.0f, Nearby, ItemMask);
		for(int i = 0; i < nearbyCount; ++i)
		{
			Collider col = Nearby[i];
			Rigidbody body = col.GetComponent<Rigidbody>();
			if (body == null)
			{
				continue;
			}
			
			BearBabyPickup rocket = col.GetComponent<BearBabyPickup>();
			if (rocket == null || !rocket.ParachuteOpen)
			{
				continue;
			}

			bool alreadyCollected = false;
			// Only the first AlreadyCollectedIndex entries of the parent's list are checked, a
			// linear scan per item.
			for (int j = 0; j < ParentPassenger.AlreadyCollectedIndex; j++) 
			{
				if(col.gameObject == ParentPassenger.AlreadyCollected[j])
				{
					alreadyCollected = true;
					break;
				}
			}
			if (alreadyCollected)
			{
				continue;
			}

			Vector3 dir = (this.transform.position - body.position).normalized;
			// The pull is a constant 250 units per second squared toward the basket at any
			// distance within range, and Acceleration mode ignores the body's mass.
			Vector3 force = dir * 250.0f;
			
			body.AddForce(force, ForceMode.Acceleration);
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!other.gameObject.IsInLayerMask(ItemMask))
		{
			return;
		}
		
		ParentPassenger.OnItemCaught(other.gameObject);
	}
}
