/*
 * Gathers GameObjects from physics queries into one results list that the instance methods refine
 * in place. A scan fills the list from an overlap sphere, keeping objects that carry a given
 * component. The Filter methods then remove, sort, shuffle or trim it, and callers read results
 * afterwards. The distance helpers subtract EstimateRadius values from gaps between EstimateCenter
 * points, so objects count by their extent. The static Quick methods cast single rays or run a
 * scan on a throwaway instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// QueryQuailityOfLife: more complex searching capabilities that seem simple on the surface but require a lot of joints to use OOTB Scan
public class WorldQuery
{
    /// <summary>
    /// Scan methods return this same list, so a reference a caller keeps changes with every later
    /// scan or filter.
    /// </summary>
    public List<GameObject> results = new List<GameObject>();

    /// <summary>
    /// Clears first, whereas the Merge variants append to what is already there. Each overlapping
    /// collider adds its own GameObject, so an object with two colliders inside the sphere appears
    /// twice.
    /// </summary>
    public List<GameObject> ScanSphereByComponent<T>( GameObject src, float radius, LayerMask mask, QueryTriggerInteraction trigger = QueryTriggerInteraction.Ignore ) where T : Component
    {
        results.Clear();
        ScanSphereByComponentMerge<T>(src, radius, mask, trigger);
        return results;
    }

    public List<GameObject> ScanSphereByComponent<T>( Vector3 pos, float radius, LayerMask mask, QueryTriggerInteraction trigger = QueryTriggerInteraction.Ignore ) where T : Component
    {
        results.Clear();
        ScanSphereByComponentMerge<T>(pos, radius, mask, trigger);
        return results;
    }

    public List<GameObject> ScanSphereByComponentMerge<T>(GameObject src, float radius, LayerMask mask, QueryTriggerInteraction trigger = QueryTriggerInteraction.Ignore) where T : Component
    {
        var pos = src.EstimateCenter();
        return ScanSphereByComponentMerge<T>(pos, radius, mask, trigger);
    }

    public List<GameObject> ScanSphereByComponentMerge<T>(Vector3 pos, float radius, LayerMask mask, QueryTriggerInteraction trigger = QueryTriggerInteraction.Ignore) where T : Component
    {
        // Hits go into the static buffer shared by every instance; count is how many were written,
        // at most 1024, so any further colliders in the sphere are not seen.
        int count = Physics.OverlapSphereNonAlloc(pos, radius, cache, mask, trigger);

        for (int i = 0; i < count; i++)
        {
            var go = cache[i].gameObject;

            if (go == null)
                continue;
            if (go.HasComponent<T>() == false)
                continue;

            results.Add(go);
        }

        return results;
    }
    static private Collider[] cache = new Collider[1024];

    public void FilterByComponent<T>()
    {
        results.RemoveAll(x => (x.GetComponent<T>() == null));
    }

    /// <summary>
    /// Objects with T compare greater, so they end up after those without it; List.Sort is not
    /// stable, so the order within each group is not kept.
    /// </summary>
    public void FilterSortByComponent<T>()
    {
        results.Sort( delegate(GameObject a, GameObject b) 
        {
            bool ahas = a.GetComponent<T>() != null;
            bool bhas = b.GetComponent<T>() != null;

            if(ahas == true && bhas == false )
            {
                return 1;
            }
            else if (ahas == false && bhas == true)
            {
                return -1;
            }

            return 0; 
        } );
    }

    public void FilterNearest(GameObject src)
    {
        FilterNearest(src.transform.position);
    }

    public void FilterNearest(Vector3 pos)
    {
        results.Sort(delegate (GameObject a, GameObject b) 
        {
            var distancea = (pos - a.transform.position).sqrMagnitude;
            var distanceb = (pos - b.transform.position).sqrMagnitude;

            return distancea < distanceb ? -1 : 1;
        });
    }

    /// <summary>
    /// Sorts by the gap between surfaces from CalcDistanceBetween, so a large object whose edge is
    /// close comes before a small one whose centre is slightly nearer.
    /// </summary>
    public void FilterNearestBetween(GameObject src)
    {
        results.Sort(delegate (GameObject a, GameObject b)
        {
            var distancea = CalcDistanceBetween(src, a);
            var distanceb = CalcDistanceBetween(src, b);

            return distancea < distanceb ? -1 : 1;
        });
    }

    public void FilterShuffle(GameObject src)
    {
        for(int i = 0; i < results.Count; i++)
        {
            var i2 = UnityEngine.Random.Range(0, results.Count);
            var val = results[i2];
            var val1 = results[i];

            results[i] = val;
            results[i2] = val1;
        }
    }

    /// <summary>
    /// The removal runs only if at least one object would be left: with three results all matching
    /// nothing changes, and with two of three matching those two go.
    /// </summary>
    public void FilterRemoveIfUnlessRemovesAll( Predicate<GameObject> predicate)
    {
        if (results.FindAll(predicate).Count != results.Count)
            results.RemoveAll(predicate);
    }

    public void FilterRemoveIf( Predicate<GameObject> predicate)
    {
        results.RemoveAll(predicate);
    }

    /// <summary>
    /// Keeps the first n entries: 5 results and an n of 3 call RemoveRange(3, 2), leaving three;
    /// with n at or above Count the list is untouched.
    /// </summary>
    public void FilterN( int n )
    {
        if (results.Count < n)
            return;

        int a = n;
        int b = results.Count - n;

        if (b <= 0)
            return;

        results.RemoveRange(a,b);
    }

    /// <summary>
    /// Take range 2, source radius 1 and a target 2.5 from the centre: 6.25 fails against 4 but
    /// passes against (2 + 1)² = 9. The target is a point, so its radius is 0.
    /// </summary>
    public bool CalcDistanceCheckWithin( GameObject src, Vector3 target, float range)
    {
        var pos0 = src.EstimateCenter();
        var pos1 = target;

        var v = pos1 - pos0;
        var distance = v.sqrMagnitude;
        var realdist = range * range;

        // Centre-to-point within range passes at once. The fallback adds the radius to range,
        // so an object whose surface is within range also passes.
        if (distance < realdist)
        {
            return true;
        }
        else
        {
            var rad0 = src.EstimateRadius();

            var rad1 = 0.0f;
            var uppermostrange = range + (rad0 + rad1);

            var uppermost = uppermostrange * uppermostrange;
            if (distance < uppermost)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Same test with both radii added: centres 4 apart, range 1 and radii of 1.5 each give 16
    /// against (1 + 3)² = 16, which fails because the comparison is strict.
    /// </summary>
    public bool CalcDistanceCheckWithin( GameObject src, GameObject dst, float range )
    {
        var pos0 = src.EstimateCenter();
        var pos1 = dst.EstimateCenter();

        var v = pos1 - pos0;
        var distance = v.sqrMagnitude;
        var realdist = range * range;

        if (distance < realdist)
        {
            return true;
        }
        else
        {
            var rad0 = src.EstimateRadius();
            var rad1 = dst.EstimateRadius();

            var uppermostrange = range + (rad0 + rad1);

            var uppermost = uppermostrange * uppermostrange;
            if (distance < uppermost)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Surface gap: centres 5 apart with radii 1 and 1.5 give 2.5, and overlapping estimates give a
    /// negative value.
    /// </summary>
    public float CalcDistanceBetween(GameObject src, GameObject dst)
    {
        var rad0 = src.EstimateRadius();
        var rad1 = dst.EstimateRadius();

        var pos0 = src.EstimateCenter();
        var pos1 = dst.EstimateCenter();

        var v = pos1 - pos0;
        var distance = v.magnitude;

        return distance - (rad0 + rad1);
    }

    /// <summary>
    /// Only the source radius is taken off, since the target is a point.
    /// </summary>
    public float CalcDistanceBetween( GameObject src, Vector3 target)
    {
        var rad0 = src.EstimateRadius();

        var pos0 = src.EstimateCenter();
        var pos1 = target;

        var v = pos1 - pos0;
        var distance = v.magnitude;

        return distance - rad0;
    }

    public Vector3 CalcAverageCenter()
    {
        // An empty list returns the zero vector instead of dividing by zero.
        if (results.Count <= 0)
            return Vector3.zero;

        Vector3 center = Vector3.zero;

        for(int i = 0; i < results.Count; i++)
        {
            center += results[i].gameObject.EstimateCenter();
        }

        return center / results.Count;
    }

    /// <summary>
    /// Sweeps a sphere of the source's estimated radius from its centre toward dst, dropping hits
    /// on src or its children. On a hit the result sits radius plus 0.05 back from the hit point,
    /// so with radius 0.5 it lies 0.55 short of it along the travel direction.
    /// </summary>
    static public Vector3 QuickRay( GameObject src, Vector3 dst, LayerMask mask )
    {
        var pos0 = src.EstimateCenter();
        var rad0 = src.EstimateRadius();

        var v = dst - pos0;
        var distance = v.magnitude;
        var normal = v.normalized;
        var bump = 0.05f;

        bool hit = Physics.SphereCast(pos0, rad0, normal, out RaycastHit raycastHit, distance, (int)mask);

        if (hit && raycastHit.collider.gameObject == src)
            hit = false;

        if (hit && raycastHit.collider.transform.IsChildOf(src.transform))
            hit = false;

        if (hit)
        {
            return raycastHit.point + normal * (rad0 + bump) * -1.0f;
        }

        return dst;
    }

    /// <summary>
    /// Plain ray: returns the first hit point on the mask within the distance to dst, or dst when
    /// nothing is hit.
    /// </summary>
    static public Vector3 QuickRay( Vector3 src, Vector3 dst, LayerMask mask )
    {
        var v = dst - src;
        var distance = v.magnitude;
        var normal = v.normalized;

        if (Physics.Raycast( src,  normal,  out RaycastHit raycastHit, distance, (int)mask))
        {
            return raycastHit.point;
        }

        return dst;
    }

    const string LayerTerrain = "Terrain";

    /// <summary>
    /// Looks only downward from pos, so terrain above pos is not found; a hit returns the ground
    /// point raised by height, and a miss within range returns pos itself.
    /// </summary>
    static public Vector3 QuickRayTerrainHeight( Vector3 pos, float height, float range = 100.0f )
    {
        LayerMask mask = LayerMask.GetMask(LayerTerrain);

        if (Physics.Raycast(pos, Vector3.down, out RaycastHit raycastHit, range, (int)mask))
        {
            return raycastHit.point + Vector3.up * height;
        }

        return pos;
    }

    /// <summary>
    /// Measures from transform.position, unlike the GameObject scans, which start at
    /// EstimateCenter.
    /// </summary>
    static public T QuickFindNearestComponent<T>( GameObject src, float range, LayerMask mask ) where T : Component
    {
        return QuickFindNearestComponent<T>( src.transform.position,  range,  mask );
    }

    static public T QuickFindNearestComponent<T>( Vector3 pos, float range, LayerMask mask ) where T : Component
    {
        // A fresh instance leaves the caller's own results untouched, and null comes back when
        // nothing with T is within range.
        var WQ = new WorldQuery();
        WQ.ScanSphereByComponent<T>(pos, range, mask);

        if (WQ.results.Count <= 0)
            return null;

        // Sorted by distance from pos, so this is the nearest hit.
        WQ.FilterNearest(pos);
        return WQ.results[0].GetComponent<T>();
    }

    static public int QuickCount<T>(Vector3 pos, float range, LayerMask mask ) where T : Component
    {
        var WQ = new WorldQuery();
        WQ.ScanSphereByComponent<T>(pos, range, mask);

        return WQ.results.Count;
    }
}
