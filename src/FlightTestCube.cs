/*
 * A CivilianVehicle subclass that, every 0.1 s, picks a random tracked Bear and flies a grid path
 * to a point 10 units from it in a random direction. DoFlyToPathDebug asks the GridManager
 * singleton for a path and logs how many frames the query took. It then flies through the
 * waypoints one DoFlyTo leg at a time. Meanwhile DoDrawPath redraws the path and its grid cells
 * every frame until the flight ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SelectionBase]
public class FlightTestCube : CivilianVehicle
{
	FlightAvoidance avoidance;

	public override void OnEnable()
	{
		base.OnEnable();
		avoidance = GetComponentInChildren<FlightAvoidance>();

		StartCoroutine(DoAI());
	}

	private IEnumerator DoAI()
	{

		while (true)
		{
			yield return new WaitForSeconds(0.1f);
			List<Bear> listTargets = TypedObjectTracking<Bear>.Instances;

			// With no Bears it polls again after the next 0.1 s wait, instead of indexing an empty
			// list.
			if (listTargets.Count <= 0) continue;

			Bear target = listTargets[Random.Range(0, listTargets.Count)];

			// The nested yield finishes the whole flight before the next target is picked.
			yield return DoFlyToPathDebug(target.gameObject, Random.onUnitSphere * 10f, true, 5f, 5f, 30f);
		}


	}


	protected IEnumerator DoFlyToPathDebug(GameObject target, Vector3 offset, bool dynamic, float speed, float distance, float timeLimit)
	{
		// IsBusy is set before the null check so the vehicle is marked busy for the whole flight;
		// it is cleared on the null-target exit, and each DoFlyTo leg clears it as it ends.
		IsBusy = true;

		if (target == null)
		{
			IsBusy = false;

			yield break;
		}

		Vector3 src = transform.position;
		Vector3 dst = target.transform.position + offset;

		GridManager gridManager = SingletonMonoBehaviourOnDemand<GridManager>.Instance;
		if (gridManager != null)
		{
			Vector3 ofs = dst - src;
			float len = ofs.SafeMagnitude();
			Vector3 dir = ofs.SafeNormalize();

			// The destination is pulled back toward the source by distance plus 0.7 of a cell. For
			// example, distance 5 and cellSize 2 stop 6.4 units short of the target point.
			float buffer = distance + (gridManager.cellSize*0.7f);

			dst += dir * buffer * -1f;

			List<Vector3> results = new List<Vector3>();

			int frameStart = Time.frameCount;
			IEnumerator pathing = gridManager.DoQueryPath(results, src, dst);
			// The frame counts taken around this yield show how many frames the path query spread
			// over.
			yield return gridManager.DoQueryPath(results, src, dst);
			int frameEnd = Time.frameCount;

			Debug.LogFormat("complete: {0} frames, path length: {1}", frameEnd - frameStart, results.Count);

			IEnumerator debugDraw = DoDrawPath(results);
			StartCoroutine(debugDraw);

			foreach (Vector3 pos in results)
			{
				// Each waypoint counts as reached within half a cell.
				yield return DoFlyTo(pos, speed, gridManager.cellSize * 0.5f, 30f);
			}

			// The draw coroutine loops forever, so it has to be stopped here.
			StopCoroutine(debugDraw);
		}
	}

	private IEnumerator DoDrawPath(List<Vector3> positions)
	{
		while (true)
		{
			if (positions.Count <= 0) yield break;

			Vector3 cursor = positions[0];

			for (int i = 1; i < positions.Count; i++)
			{
				Vector3 next = positions[i];
				Debug.DrawLine(cursor, next, i % 2 == 0 ? Color.white : Color.black);
				cursor = next;
			}


			GridManager gridManager = SingletonMonoBehaviourOnDemand<GridManager>.Instance;
			Vector3 last = Vector3.zero;

			for (int i = 0; i < positions.Count; i++)
			{
				// Colour runs from black at the first node toward white. For example, 4 nodes give
				// blend factors 0, 0.25, 0.5 and 0.75.
				float percent = (float)i / (float)positions.Count;
				Color col = Color.Lerp(Color.black, Color.white, percent);
				Vector3 pos = positions[i];

				Grid.Coord gridCoord = gridManager.WorldToGrid(positions[i]);
				Vector3 gridWorld = gridManager.GridToWorldCentered(gridCoord);
				Vector3 gridSize = Vector3.one * gridManager.cellSize * 0.75f;

				DebugDrawExtension.DrawCubeCentered(gridWorld, gridSize, col);

				// Vector3.zero stands for no previous cell, so a cell centred exactly at the
				// origin is not linked to the cell before it.
				if (last != Vector3.zero) Debug.DrawLine(gridWorld, last, col);

				last = gridWorld;
			}

			yield return null;
		}
	}
}
