/*
 * Keeps the walkable flag of a GridManager's grid nodes in step with physics: a cell is walkable
 * when no non-trigger collider on the WorldSolid or WorldKill layers overlaps it. After enabling,
 * it waits for the grid, optionally scans every cell once, then re-tests checksPerFrame randomly
 * chosen cells each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Solvanix.Util.Extension;

public class GridCollisionScanner : MonoBehaviour
{
	public bool scanAllOnStart = true;
	[Range(0, 128)]
	public int checksPerFrame = 16;

	public void OnEnable()
	{
		StartCoroutine(DoGridCollisionScanning());
	}

	public void ScanAll()
    {
		int mask = LayerMask.GetMask(new string[] { "WorldSolid", "WorldKill" });

		GridManager gridManager = GetComponent<GridManager>();
		Grid grid = gridManager.grid;
		if (grid == null)
			return;

		for (int z = 0; z < grid.dimZ; z++) {
			for (int y = 0; y < grid.dimY; y++) {
				for (int x = 0; x < grid.dimZ; x++) {
					
					Vector3 pos = gridManager.GridToWorldCentered(x, y, z);
					// Box queries take half extents, so half the cell size gives a box exactly one
					// cell wide, e.g. cellSize 2 yields a 2×2×2 box.
					Vector3 size = Vector3.one * gridManager.cellSize * 0.5f;

					bool anyCollision = Physics.CheckBox (
						pos,
						size,
						Quaternion.identity,
						mask,
						QueryTriggerInteraction.Ignore);

					Grid.Node node = grid.nodes[x, y, z];
					node.walkable = !anyCollision;
				}
			}
		}
	}

	IEnumerator DoGridCollisionScanning()
	{
		int mask = LayerMask.GetMask(new string[] { "WorldSolid", "WorldKill" });

        GridManager gridManager = GetComponent<GridManager>();
        while (gridManager.grid == null)
        {
                yield return null;
        }

        Grid grid = gridManager.grid;

        if (scanAllOnStart)
        {
			ScanAll();
        }

		// Only whether the count is above zero matters, so a small buffer is enough; eight or more
		// overlaps still count as a hit.
		Collider[] results = new Collider[8];
		while (true) {
			
			// Re-read each frame so that a replaced grid is picked up.
			grid = gridManager.grid;

			for (int i = 0; i < checksPerFrame; ++i) {
				// Integer Random.Range excludes its maximum, giving indices from 0 to cellCount -
				// 1.
				int x = UnityEngine.Random.Range(0, gridManager.cellCount);
				int y = UnityEngine.Random.Range(0, gridManager.cellCount);
				int z = UnityEngine.Random.Range(0, gridManager.cellCount);

				Vector3 pos = gridManager.GridToWorldCentered(x, y, z);
				Vector3 size = Vector3.one * gridManager.cellSize * 0.5f;
				int collisions = Physics.OverlapBoxNonAlloc(
					pos,
					size,
					results,
					Quaternion.identity,
					mask,
					QueryTriggerInteraction.Ignore);

				bool anyCollision = collisions > 0;
				Grid.Node node = grid.nodes[x, y, z];
				node.walkable = !anyCollision;
			}

			yield return null;
		}
	}
}
