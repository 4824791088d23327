/*
 * Runs two looping coroutines once enabled. One drops a water bomb at the spawn point whenever no
 * water bomb already sits there. The other, every quarter second, sends idle firemen home and
 * drops them from the deployed list. GetFireman hands out an idle deployed fireman, or spawns a
 * new one linked back to this station. The list CurrentlyDeployed is the state shared by that
 * lookup and the recall loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class FireStation : MonoBehaviour
{
	public GameObject pfbWaterBomb;
	public GameObject pfbBearFireman;
	public Transform tfmFiremanSpawn;
	public Transform tfmSpawn;

	private List<BearFireman> CurrentlyDeployed;

	public void OnEnable()
	{
		// The list is recreated on each enable, before the coroutines start, so firemen tracked
		// before a disable are no longer in it.
		CurrentlyDeployed = new List<BearFireman>();

		StartCoroutine("DoProduction");
		StartCoroutine("HandleFirebears");
	}

	private BearFireman GetFireman()
	{
		foreach (BearFireman fireman in CurrentlyDeployed)
		{
			if ((fireman != null) && !fireman.IsBusy)
			{
				return fireman;
			}
		}

		GameObject spawn = Instantiate(pfbBearFireman, tfmFiremanSpawn.position, tfmFiremanSpawn.rotation);
		BearFireman spawnFireman = spawn.GetComponent<BearFireman>();
		spawnFireman.Home = this;
		CurrentlyDeployed.Add(spawnFireman);
		return spawnFireman;
	}

	public IEnumerator DoProduction()
	{

		// A random delay of 0 to 1 second offsets the production cycle of stations enabled in the
		// same frame.
		yield return new WaitForSeconds(Random.Range(0.0f, 1.0f));

		while (true)
		{
			// The spawn point counts as occupied if any collider inside a 0.2-unit sphere has a
			// WaterBomb component.
			Collider[] hits = Physics.OverlapSphere(tfmSpawn.transform.position, 0.2f);
			bool occupied = false;

			foreach (Collider hit in hits)
			{
				if (hit.gameObject.GetComponent<WaterBomb>() != null)
				{
					occupied = true;
					break;
				}
			}

			if (!occupied)
			{
				// The occupancy check runs before this 2.5 s wait, so a bomb arriving during the
				// wait does not stop the spawn. A free cycle takes 7.5 s and an occupied one 5 s.
				yield return new WaitForSeconds(2.5f);
				GameObject spawn = Instantiate(pfbWaterBomb);
				spawn.transform.position = tfmSpawn.position;
				spawn.transform.rotation = tfmSpawn.rotation;
			}

			yield return new WaitForSeconds(5.0f);
		}
	}

	public IEnumerator HandleFirebears()
    {
		List<BearFireman> toRemove = new List<BearFireman>();

		while (true)
		{
			yield return new WaitForSeconds(0.25f);
			bool noneBurning = true;

			if (noneBurning)
			{
				toRemove.Clear();
				// Destroyed firemen compare equal to null under Unity's equality, so they are
				// purged before the loop reads IsBusy.
				CurrentlyDeployed.RemoveAll(fireman => fireman == null);

				foreach (BearFireman fireman in CurrentlyDeployed)
				{
					if ((fireman != null) && !fireman.IsBusy)
					{
						fireman.Target = null;
						fireman.GoHome();
						toRemove.Add(fireman);
					}
				}

				// Removal happens in a second pass because removing from CurrentlyDeployed inside
				// its own foreach would throw.
				foreach (BearFireman fireman in toRemove)
				{
					CurrentlyDeployed.Remove(fireman);
				}
			}
		}
	}
}
