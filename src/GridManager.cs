/*
 * Maps world positions onto a cubic Grid of cellCount cells per side, centred on this object when
 * useWorldPosition is set, and runs A* path queries on it, either in one call or spread over
 * frames. Each query converts src and dst to their containing cells, searches between those nodes
 * with the configured set limits, and turns the node chain back into cell centres. The exact src
 * and dst are placed at the ends of the list. Init must run before any query, since it creates the
 * grid that every other method reads.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// Grid-based pathfinding manager
public class GridManager : SingletonMonoBehaviourOnDemand<GridManager>
{
    public Grid grid;
    // Debug
    public bool debugDrawAlways;
    public bool debugDrawQueries;
    public int debugQueryFrameDelay;
    public bool useWorldPosition = true;
    public bool debugDrawSelected = true;
    public float debugDrawAlphaGrid = 0.25f;
    public float debugDrawAlphaQuery = 1f;
    public int cellCount = 16;
    public float cellSize = 8f;
    public float gridSize = 128f;
    public int queryRateDefault = 8;
    public int queryOpenSetLimit = 256;
    public int queryClosedSetLimit = 256;
    public void OnEnable()
    {
       // Rebuilds the grid on every enable, so walkable flags set on an earlier grid are lost.
       Init(cellCount,gridSize);
    }
    public void Init(int _cellCount, float _gridSize)
    {
        grid = new Grid();
        grid.Init(_cellCount, _cellCount, _cellCount);
        cellCount = _cellCount;
        // Keeps cellSize in step with the span, for example 128 over 16 cells gives 8. The debug
        // cube sizes read this field.
        cellSize =  _gridSize / _cellCount;
        gridSize = _gridSize;
    }
    public void Update()
    {
        // Debug drawing
        if (debugDrawAlways) DebugDrawGrid();
    }
    public void OnDrawGizmos()
    {
    }

    // Query entry point - adding to a list
    public void QueryPath(List<Vector3> results, Vector3 src, Vector3 dst) {
        var srcCoord = WorldToGrid(src);
        var dstCoord = WorldToGrid(dst);
        var srcNode = grid.GetNode(srcCoord);
        var dstNode = grid.GetNode(dstCoord);

        // The true argument lets the search end on the destination cell even when that cell is not
        // walkable. A positive limit stops the search once the open or closed set grows past it.
        var query = new Grid.Query(srcNode, dstNode, true, queryOpenSetLimit, queryClosedSetLimit);
        var result = grid.QueryPath(query);

        // Clear old path
        results.Clear();
        // If the search fails, query.results is empty and the list holds only src and dst.
        results.Add(src);

        // Write new path
        for (int i = query.results.Count - 1; i >= 0; i--) {
            var n = query.results[i];
            var c = new Grid.Coord(n.x, n.y, n.z);

            var p = GridToWorldCentered(c);
            
            results.Add(p);
        }
        results.Add(dst);

        // Debug draw query
        if (debugDrawQueries) DebugDrawQuery(query);
    }

    // Query entry point - coroutine
    public IEnumerator DoQueryPath(List<Vector3> results, Vector3 src, Vector3 dst, int rate = -1) {
        if (rate <= 0) rate = queryRateDefault;

        var srcCoord = WorldToGrid(src);
        var dstCoord = WorldToGrid(dst);
        var srcNode = grid.GetNode(srcCoord);
        var dstNode = grid.GetNode(dstCoord);

        var query = new Grid.Query(srcNode, dstNode, true, queryOpenSetLimit, queryClosedSetLimit);
        var queryF = grid.DoQueryPath(query, rate);
        // Steps the grid coroutine by hand and passes on its yields, so this coroutine alone
        // carries the whole search. The loop ends when that enumerator finishes or
        // runningCoroutine is cleared.
        while(queryF.MoveNext()) {
            if (!query.runningCoroutine) break;
            if (debugDrawQueries) {
                DebugDrawQuery(query);
                // Each extra iteration repeats the inner yield and redraws, so one batch of steps
                // takes debugQueryFrameDelay + 1 frames.
                if (debugQueryFrameDelay > 0) {
                    for (int i = 0; i < debugQueryFrameDelay; i++) {
                        yield return queryF.Current;
                        DebugDrawQuery(query);
                    }
                }
            }
            yield return queryF.Current;
        }
        StopCoroutine(queryF);

        // Clear old path
        results.Clear();
        results.Add(src);

        // Write new path
        for (int i = 0; i < query.results.Count; i++) {
            var n = query.results[query.results.Count - i - 1];
            var c = new Grid.Coord(n.x, n.y, n.z);

            var p = GridToWorldCentered(c);
            
            results.Add(p);
        }
        results.Add(dst);
    }

    public Grid.Coord WorldToGrid(Vector3 pos) {
        if (useWorldPosition) pos = pos - transform.position;
        // Shifts by half the span so the grid's corner becomes zero. With span 128 and 16 cells, a
        // position at the centre becomes 64, and 64 / 8 gives cell 8.
        pos = pos + (Vector3.one * gridSize * 0.5f);

        var _cellSize = gridSize / cellCount;
        // Clamping sends positions outside the grid to the nearest edge cell, so GetNode is never
        // given an out-of-range index. A value of -70 becomes -6, truncates to 0 and stays at cell
        // 0.
        return new Grid.Coord(
            Mathf.Clamp((int)(pos.x / _cellSize), 0, cellCount - 1),
            Mathf.Clamp((int)(pos.y / _cellSize), 0, cellCount - 1),
            Mathf.Clamp((int)(pos.z / _cellSize), 0, cellCount - 1)
        );
    }

    public Vector3 GridToWorldCentered(Grid.Coord coord) {
        return GridToWorldCentered(coord.x, coord.y, coord.z);
    }

    public Vector3 GridToWorldCentered(int x, int y, int z) {
        var _cellSize = gridSize / cellCount;
        var v = new Vector3(x, y, z);
        v = (v + Vector3.one * 0.5f) * _cellSize;
        // This gives the cell's centre. Cell (0,0,0) with span 128 and 16 cells maps to
        // (-60,-60,-60).
        v = v - (Vector3.one * gridSize * 0.5f);
        if (useWorldPosition) v = v + transform.position;
        return v;
    }

    void DebugDrawGrid() {
        if (grid == null) return;

        var _cellSize = gridSize / cellCount;

        Color b = Color.blue;
        // Blue marks cells that are not walkable, and green marks walkable cells at half the
        // alpha.
        b.a = debugDrawAlphaGrid * 1.0f;

        Color g = Color.green;
        g.a = debugDrawAlphaGrid * 0.5f;

        for (var z = 0; z < grid.dimZ; z++) {
            for (var y = 0; y < grid.dimY; y++) {
                for (var x = 0; x < grid.dimX; x++) {
                    var n = grid.nodes[x, y, z];
                    var w = n.walkable;
                    Vector3 p = GridToWorldCentered(x, y, z);
                    DebugDrawExtension.DrawCubeCentered(p, Vector3.one * _cellSize, w ? g : b, 0);
                }
            }
        }
    }

    void DebugDrawQuery(Grid.Query query) {
        // Debug draw the source and destination query nodes
        Vector3 src = GridToWorldCentered(query.srcNode.x, query.srcNode.y, query.srcNode.z);
        Vector3 dst = GridToWorldCentered(query.dstNode.x, query.dstNode.y, query.dstNode.z);
        Debug.DrawLine(src, dst, Color.blue, 0);
        DebugDrawExtension.DrawCubeCentered(src, Vector3.one * cellSize, Color.blue, 0.0f);
        DebugDrawExtension.DrawCubeCentered(dst, Vector3.one * cellSize, Color.blue, 0.0f);

        // If currently running coroutine - debug draw internal algorithm steps
        if (query.runningCoroutine) {
            Vector3 ss = Vector3.one * cellSize * 1.0f;
            Vector3 sg = Vector3.one * cellSize * 1.0f;

            // Draw openset nodes
            Color cso = Color.Lerp(Color.black, Color.white, 0.3f);
            cso.a = debugDrawAlphaQuery;
            foreach(var n in query.openSet) {
                // Adding half a cell and, since ss is one cell, subtracting half of it cancel out,
                // leaving the cell centre.
                Vector3 p = GridToWorldCentered(n.x, n.y, n.z) + Vector3.one * cellSize * 0.5f - ss * 0.5f;
                DebugDrawExtension.DrawCubeCentered(p, ss, cso, 0);
            }
            // Draw closedset nodes
            Color csg = Color.white;
            csg.a = debugDrawAlphaQuery;
            foreach(var n in query.closedSet) {
                Vector3 p = GridToWorldCentered(n.x, n.y, n.z) + Vector3.one * cellSize * 0.5f - sg * 0.5f;
                DebugDrawExtension.DrawCubeCentered(p, sg, csg, 0);
            }
        }

        // If results no available - exit
        if (query.results.Count <= 0) return;

        // Debug draw computed path
        var prev = query.results[0];
        Color c = Color.blue;
        c.a = debugDrawAlphaQuery;
        // Draws a line between each pair of consecutive path nodes for one second. The first pass
        // draws from results[0] to itself.
        for (var z = 0; z < query.results.Count; z++) {
            var n = query.results[z];
            Vector3 p = GridToWorldCentered(prev.x, prev.y, prev.z);
            Vector3 d = GridToWorldCentered(n.x, n.y, n.z);
            Debug.DrawLine(p, d, c, 1);
            prev = n;
        }
    }
}
