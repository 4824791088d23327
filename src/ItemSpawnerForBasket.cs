/*
 * A CivilianVehicle subclass that loops without end. It flies to a point 40 to 50 units above the
 * dropoff zone farthest from it, up to 5 units to the side. It then waits, drops two items thrown
 * upward with random spin, and waits again. Crash is overridden with an empty body.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ItemSpawnerForBasket : CivilianVehicle
{
	public GameObject PfbItem;

	public override void OnEnable()
	{
		base.OnEnable();
		StartCoroutine(HandleSpawnItems());
	}

	public override void Crash()
	{

	}

	private IEnumerator HandleSpawnItems()
	{

		while (true)
		{
			yield return null;

			DropoffZone dropoffNode = TypedObjectTracking<DropoffZone>.FindFarthest(transform.position);

			// With no dropoff zone it retries on the next frame.
			if (dropoffNode == null) continue;

			Vector3 targetPos = dropoffNode.transform.position + (Random.onUnitSphere.FlattenXZ().normalized * Random.Range(0f, 5f)) + (Vector3.up* Random.Range(40f, 50f));

			yield return StartCoroutine(DoFlyTo(targetPos, 45f, 1f, 60f));

			yield return new WaitForSeconds(2.0f);

			for (int i = 0; i < 2; i++)
			{
				// Items come out half a second apart after the two-second pause.
				yield return new WaitForSeconds(0.5f);

				GameObject item = Instantiate(PfbItem, transform.position, transform.rotation);
				Rigidbody itemBody = item.GetComponent<Rigidbody>();
				itemBody.AddForce(Vector3.up * 35f, ForceMode.Impulse);
				itemBody.AddTorque(Random.onUnitSphere * 10f, ForceMode.Impulse);
				itemBody.rotation = Quaternion.LookRotation(Random.onUnitSphere, Vector3.up);
				// Each item is destroyed after 60 s.
				Destroy(item, 60f);
			}

			yield return new WaitForSeconds(2.0f);
		}
	}
}
