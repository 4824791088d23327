using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Grid
{
    /// <summary>
    /// A plain value used for lookups; it does no bounds checking of its own.
    /// </summary>
    public struct Coord
    {
        public int x, y, z;

        public Coord(int _x, int _y, int _z)
        {
            x = _x;
            y = _y;
            z = _z;
        }
    }


    public class Node
    {
        // 3D integer position
        public int x, y, z;

        // Initially false - only walkable nodes are traversed by the algorithm
        public bool walkable;

        public Node(int _x, int _y, int _z)
        {
            x = _x;
            y = _y;
            z = _z;
            walkable = false;
        }
    }

    /// <summary>
    /// Runs the same query 16 times in a row. Each run resets the query first, so timings are
    /// independent.
    /// </summary>
    public class Benchmark
    {
        public static float Run(Grid grid, Query query)
        {
            // Setup benchmark
            var iterations = 16;
            var sw = Time.realtimeSinceStartup;

            // Run
            for (int i = 0; i < iterations; i++)
            {
                grid.QueryPath(query);
            }

            // End benchmark & calculate results
            var esw = Time.realtimeSinceStartup;
            // realtimeSinceStartup is in seconds; multiplying by 1000 reports milliseconds.
            var diff = (esw - sw) * 1000.0f;
            Debug.LogFormat("GridBenchmark: {0} runs in {1}ms (mean: {2})", iterations, diff, diff / iterations);

            return diff;
        }
    }

    public class Query
    {
        // HOW TO USE?
        // Modify start node and end node that you want to traverse
        // call Grid.Benchmark.Run() to print average query performance
        public Node srcNode;
        public Node dstNode;
        public bool runningCoroutine;
        public bool allowUnwalkableTarget;
        public int openSetLimit;
        public int closedSetLimit;

        public List<Node> results;
        public List<Node> closedSet;
        public List<Node> openSet;
        public Dictionary<Node, bool> closedSetContains;
        public Dictionary<Node, bool> openSetContains;
        public List<Node> neighbours;
        public Dictionary<Node, float> gScore;
        public Dictionary<Node, float> fScore;
        public Dictionary<Node, Node> cameFrom;

        // Allocate all memory beforehand
        public Query(Node src, Node dst, bool _allowUnwalkableTarget = false, int _openSetLimit = -1, int _closedSetLimit = -1)
        {
            srcNode = src;
            dstNode = dst;
            runningCoroutine = false;
            allowUnwalkableTarget = _allowUnwalkableTarget;
            openSetLimit = _openSetLimit;
            closedSetLimit = _closedSetLimit;

            results = new List<Node>(128);
            closedSet = new List<Node>(256);
            openSet = new List<Node>(256);
            openSetContains = new Dictionary<Node, bool>(256);
            closedSetContains = new Dictionary<Node, bool>(256);
            neighbours = new List<Node>(32);
            gScore = new Dictionary<Node, float>(256);
            fScore = new Dictionary<Node, float>(256);
            cameFrom = new Dictionary<Node, Node>(256);
        }

        /// <summary>
        /// Clears all working state but keeps srcNode and dstNode, so one Query object can be rerun
        /// against the same endpoints.
        /// </summary>
        public void Reset(bool _allowUnwalkableTarget = false, int _openSetLimit = -1, int _closedSetLimit = -1)
        {
            results.Clear();
            runningCoroutine = false;
            allowUnwalkableTarget = _allowUnwalkableTarget;
            openSetLimit = _openSetLimit;
            closedSetLimit = _closedSetLimit;

            closedSet.Clear();
            openSet.Clear();
            closedSetContains.Clear();
            openSetContains.Clear();
            neighbours.Clear();
            gScore.Clear();
            fScore.Clear();
            cameFrom.Clear();
        }
    }

    public int dimX, dimY, dimZ;
    public Node[,,] nodes;
    public int nodesCount = 0;

    public Grid()
    {

    }

    public void Init(int x, int y, int z)
    {
        dimX = x; dimY = y; dimZ = z;
        nodes = new Node[x, y, z];
        for (var tz = 0; tz < z; tz++)
        {
            for (var ty = 0; ty < y; ty++)
            {
                for (var tx = 0; tx < x; tx++)
                {
                    nodes[tx, ty, tz] = new Node(tx, ty, tz);
                }
            }
        }
        // Count of all cells; 16 per axis gives 4096 nodes.
        nodesCount = (int)(x * y * z);
    }

    public Node GetNode(Coord coord)
    {
        // No bounds check is made here; callers must pass a valid coordinate, such as one from
        // WorldToGrid, which clamps.
        return nodes[coord.x, coord.y, coord.z];
    }

    public int GetNodeCount()
    {
        return nodesCount;
    }

    public bool IsValidCoord(Coord coord)
    {
        return IsValidCoord(coord.x, coord.y, coord.z);
    }

    public bool IsValidCoord(int x, int y, int z)
    {
        if (x < 0) return false;
        if (y < 0) return false;
        if (z < 0) return false;
        if (x >= dimX) return false;
        if (y >= dimY) return false;
        if (z >= dimZ) return false;
        return true;
    }

    /// <summary>
    /// Collects up to 26 neighbours, including diagonals. The centre cell is also visited, but it
    /// is already closed when the search calls this, so it is skipped.
    /// </summary>
    public void GetNeighbours(Node node, List<Node> results, Node ignorableTargetNode)
    {
        // Clear previous data
        results.Clear();

        // Gather all valid coordinates as results
        // - We gather a (-1, 0, 1) range in all directions and add up
        for (var z = -1; z < 2; z++)
        {
            for (var y = -1; y < 2; y++)
            {
                for (var x = -1; x < 2; x++)
                {
                    var nx = node.x + x;
                    var ny = node.y + y;
                    var nz = node.z + z;

                    if (!IsValidCoord(nx, ny, nz)) continue;
                    var n = nodes[nx, ny, nz];
                    // Unwalkable cells are skipped, except the allowed target, so a search can end
                    // on a blocked destination.
                    if (!n.walkable && n != ignorableTargetNode) continue;
                    results.Add(n);
                }
            }
        }
    }

    public float Cost(Node node, Node target)
    {
        var nodep = new Vector3(node.x, node.y, node.z);
        var tgtp = new Vector3(target.x, target.y, target.z);

        var diff = tgtp - nodep;
        // Nearly equal positions cost exactly zero, which avoids tiny float error in the
        // heuristic.
        if (diff.sqrMagnitude < 0.0001f) return 0;

        // Pythagoras distance cost
        return diff.magnitude;
    }

    // Immediate one shot query
    public bool QueryPath(Query query)
    {
        query.Reset(query.allowUnwalkableTarget, query.openSetLimit, query.closedSetLimit);

        // Add start condition
        query.openSet.Add(query.srcNode);
        query.gScore.Add(query.srcNode, 0.0f);
        query.fScore.Add(query.srcNode, Cost(query.srcNode, query.dstNode));

        Node final = null;

        // Iteratively query
        while (!QueryPathStep(query, out final))
        {
            continue;
        }

        // A null result means the open set ran out or a limit was hit; in that case results stays
        // empty.
        if (final == null)
        {
            // Failure - we could not reach destination
            return false;
        }

        // Reconstruct path
        while (final != null)
        {
            query.results.Add(final);
            if (!query.cameFrom.ContainsKey(final))
            {
                break;
            }
            final = query.cameFrom[final];
        }
        return true;
    }

    // Gradually progress query - sometimes required when we have larger grid and more complex graphs requiring
    // much calculations - we can then divide this work across multiple frames
    public IEnumerator DoQueryPath(Query query, int rate=1) {
        query.Reset(query.allowUnwalkableTarget, query.openSetLimit, query.closedSetLimit);
        query.runningCoroutine = true;
        

        // Add start condition
        query.openSet.Add(query.srcNode);
        query.gScore.Add(query.srcNode, 0.0f);
        query.fScore.Add(query.srcNode, Cost(query.srcNode, query.dstNode));

        // Yield a single frame before starting the algorithm computation
        yield return null;

        // Algorithm data
        Node final = null;
        var done = false;
        
        // Start iterative progress
        while(!done) {
            // At most rate expansion steps run per frame, which bounds the cost of a single frame.
            for(int i = 0; i < rate; i++) {
                done = QueryPathStep(query, out final);
                if (done) break;
            }
            yield return null;
        }

        // Collect path back
        if (final != null)
        {
            while (final != null)
            {
                query.results.Add(final);
                if (!query.cameFrom.ContainsKey(final))
                {
                    break;
                }
                final = query.cameFrom[final];
            }
        }

        query.runningCoroutine = false;
        yield break;
    }

    public bool QueryPathStep(Query query, out Node final)
    {
        final = null;

        // Check early end conditions
        if (query.openSet.Count <= 0) return true;
        // Exceeding either limit ends the search as a failure, with no partial path returned.
        if (query.openSetLimit > 0 && query.openSet.Count > query.openSetLimit) return true;
        if (query.closedSetLimit > 0 && query.closedSet.Count > query.closedSetLimit) return true;

        // Find lowest cost fScore node in openSet
        Node current = null; 
        var lowestFScore = float.MaxValue;
        // A linear scan of the open set makes each step O(open set size), which is one reason the
        // limits exist.
        foreach (var n in query.openSet)
        {
            var f = query.fScore[n];
            if (f < lowestFScore)
            {
                current = n;
                lowestFScore = f;
            }
        }

        // If current is destination - return path
        var c = current;
        // The destination counts as reached when it is chosen for expansion, not when it is first
        // discovered; this is what keeps A* optimal.
        if (c == query.dstNode)
        {
            final = c;
            return true;
        }

        // No result - no node could be selected
        if (current == null)
        {
            return true;
        }

        // Move current into closedSet
        query.openSet.Remove(c);
        query.openSetContains.Remove(c);
        if (!query.closedSetContains.ContainsKey(c))
        {
            query.closedSetContains.Add(c, true);
            query.closedSet.Add(c);
        }

        // Conditionalize target node walking - optionally allow the target node
        // to be reached even if it is not walkable
        Node ignoreTargetNode = null;
        if (query.allowUnwalkableTarget) ignoreTargetNode = query.dstNode;

        // Find all neighbours of lowest cost node
        GetNeighbours(c, query.neighbours, ignoreTargetNode);

        // Evaluate all neighbours
        foreach (var n in query.neighbours)
        {
            // if neighbour is in closedSet - ignore
            if (query.closedSetContains.ContainsKey(n)) continue;

            // If neighbour in not openSet - explore it
            if (!query.openSetContains.ContainsKey(n))
            {
                query.openSetContains.Add(n, true);
                query.openSet.Add(n);
            }

            // Cost from start along best path - gScore of current node
            var gCost = query.gScore[c];

            // Try to get previous best gScore of neighbour
            // If couldn't retrieve - set to max float value
            float nGCost;
            if (!query.gScore.TryGetValue(n, out nGCost))
            {
                // Seeding an unseen neighbour at MaxValue makes any real path cost compare as an
                // improvement.
                query.gScore.Add(n, float.MaxValue);
                nGCost = float.MaxValue;
            }

            // Calculate current cost between current node to neighbour cost
            float dragCost = gCost + Cost(c, n);

            // Check if gScost is better than previous of neighbour
            // If current gScost of computed neighbour is higher - skip adding it to path
            if (dragCost >= nGCost) continue;

            // Better path - record it
            if (query.cameFrom.ContainsKey(n)) query.cameFrom.Remove(n);
            query.cameFrom.Add(n, c);
            query.gScore[n] = dragCost;
            // fScore is replaced, not kept as the minimum, because gScore just improved, so the
            // new value is always lower.
            if (query.fScore.ContainsKey(n)) query.fScore.Remove(n);
            query.fScore.Add(n, dragCost + Cost(n, query.dstNode));
        }

        // No found solution yet
        return false;
    }
}
