/*
 * Turns a bear passenger into a painting task. After pickup it waits briefly, then spawns a canvas
 * above each DropoffZone that TypedObjectTracking FindClosest returns for the passenger's position
 * with a count of 3. The guide arrow points at the nearest canvas whose WrittenTo is still false.
 * Once no canvas is left unwritten, it marks the passenger ready for dropoff. A successful or
 * failed dropoff destroys the canvases and empties the list, so the lookups then find nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class BearPassengerArtist : BearPassenger
{
	public Texture2D StampTexture;
	public GameObject PfbCanvas;
	List<ArtistCanvas> SpawnedCanvases = new List<ArtistCanvas>();

	public override void OnLanderPickup(Lander lander)
	{
		base.OnLanderPickup(lander);
		StartCoroutine(DoSpawnCanvases());
	}

	/// <summary>
	/// Scans SpawnedCanvases linearly and returns null when the list is empty or every canvas is
	/// written. A written canvas never updates nearestDistance, so a closer written canvas can't
	/// hide a farther unwritten one.
	/// </summary>
	public ArtistCanvas NearestUnwritten(Vector3 point)
	{
		ArtistCanvas nearest = null;
		float nearestDistance = float.MaxValue;
		foreach (var ac in SpawnedCanvases)
		{
			float dist = Vector3.Distance(point, ac.transform.position);
			if (dist < nearestDistance && !ac.WrittenTo)
			{
				nearestDistance = dist;
				nearest = ac;
			}
		}
		return nearest;
	}

	/// <summary>
	/// Returns false with tfm cleared before spawning, after every canvas is written, and after
	/// despawn.
	/// </summary>
	public override bool FindNearestArrowGoal(Vector3 from, ref Transform tfm)
	{
		var nearestWrite = NearestUnwritten(from);
		if (nearestWrite != null)
		{
			tfm = nearestWrite.transform;
			return true;
		}

		tfm = null;
		return false;
	}

	public override void OnLanderDropoff(DropoffZone zone)
	{
		base.OnLanderDropoff(zone);
		DespawnCanvases();
	}

	protected override void OnLanderDropoffFail()
	{
		base.OnLanderDropoffFail();
		DespawnCanvases();
	}

	void DespawnCanvases()
	{
		foreach (var sp in SpawnedCanvases)
		{
			// Skips entries Unity already reports as destroyed.
			if (sp == null) { continue; }
			Destroy(sp.gameObject, 0.01f);
		}

		SpawnedCanvases.Clear();
	}

	/// <summary>
	/// True while any canvas is unwritten; an empty list gives false.
	/// </summary>
	bool AwaitingWrite()
	{
		foreach (var ac in SpawnedCanvases)
		{
			if (!ac.WrittenTo)
			{
				return true;
			}
		}

		return false;
	}

	IEnumerator DoSpawnCanvases()
	{
		yield return null;
		yield return new WaitForSeconds(1);
		var randomRings = TypedObjectTracking<DropoffZone>.FindClosest(transform.position, 3);
		var player = Player.Instance.head.transform;
		foreach (var zone in randomRings)
		{
			if (zone == null) { continue; }
			var position = zone.transform.position + Vector3.up * 5;
			var dirToPlayer = (position - player.position).normalized;
			// A Lerp factor of 0.75 blends a quarter of the player-to-canvas direction with three
			// quarters of straight down. The canvas's forward axis therefore points mostly
			// downward, tilted away from the player's head.
			var dirAlmostDown = Vector3.Lerp(dirToPlayer, Vector3.down, 0.75f).normalized;
			var rotation = Quaternion.LookRotation(dirAlmostDown, Vector3.up);
			var obj = Instantiate(PfbCanvas, position, rotation);
			obj.transform.localScale = Vector3.one * 10;
			var ac = obj.GetComponent<ArtistCanvas>();
			SpawnedCanvases.Add(ac);
		}

		// The arrow is kept so it can be destroyed once every canvas is written.
		var canvasArrow = NotificationManager.Instance.Notify(transform, NotificationType.Destination, true, true, false, true);
		StartCoroutine(DoUpdateGoalArrow(canvasArrow));
		yield return null;
		// Polls once per frame. If no zones were found, the list is empty, the loop exits at once,
		// and the passenger is readied after the one-second wait.
		while (AwaitingWrite())
		{
			yield return null;
		}

		yield return new WaitForSeconds(1);
		if (canvasArrow != null)
		{
			Destroy(canvasArrow.gameObject);
		}

		ConfigureReadyForDropoff();
	}
}
