// Stand-in for UnityEngine.Physics: plain queries (ray, sphere cast, overlaps) over the live colliders, body integration each fixed step, and trigger/collision messages from overlaps.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

public struct RaycastHit
{
    internal Collider col;
    public Vector3 point, normal;
    public float distance;
    public Vector2 textureCoord;

    public Collider collider => col;
    public Rigidbody rigidbody => col != null ? col.attachedRigidbody : null;
    public Transform transform { get { var rb = rigidbody; return rb != null ? rb.transform : col != null ? col.transform : null; } }
}

public struct ContactPoint
{
    public Vector3 point { get; internal set; }
    public Vector3 normal { get; internal set; }
    public Collider thisCollider { get; internal set; }
    public Collider otherCollider { get; internal set; }
    public float separation { get; internal set; }
}

public class Collision
{
    public Collider collider { get; internal set; }
    public Rigidbody rigidbody { get; internal set; }
    public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    public Vector3 relativeVelocity { get; internal set; }
    public GameObject gameObject => rigidbody != null ? rigidbody.gameObject : collider != null ? collider.gameObject : null;
    public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;
}

public static class Physics
{
    public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = -5, AllLayers = -1;

    public static Vector3 gravity { get; set; }
    public static bool queriesHitTriggers { get; set; }
    public static float sleepThreshold { get; set; }
    public static int defaultSolverIterations { get; set; }
    public static int defaultSolverVelocityIterations { get; set; }
    public static bool autoSyncTransforms { get; set; }

    sealed class Pair { public Collider a, b; }
    static readonly List<Collider> colliders = new List<Collider>();
    static readonly List<Rigidbody> bodies = new List<Rigidbody>();
    static readonly HashSet<long> ignoredPairs = new HashSet<long>();
    static readonly int[] layerIgnore = new int[32];
    static Dictionary<long, Pair> triggers = new Dictionary<long, Pair>(), touches = new Dictionary<long, Pair>();

    static Physics()
    {
        Defaults();
        EngineHost.PhysicsStep += Step;
        EngineHost.Resetting += () =>
        {
            colliders.Clear(); bodies.Clear(); ignoredPairs.Clear(); triggers.Clear(); touches.Clear();
            Array.Clear(layerIgnore, 0, 32);
            Defaults();
        };
    }

    static void Defaults()
    {
        gravity = new Vector3(0f, -9.81f, 0f);
        queriesHitTriggers = true;
        sleepThreshold = 0.005f;
        defaultSolverIterations = 6;
        defaultSolverVelocityIterations = 1;
        autoSyncTransforms = true;
    }

    internal static void Register(Collider c) => colliders.Add(c);
    internal static void Register(Rigidbody b) => bodies.Add(b);
    internal static IEnumerable<Collider> CollidersOf(Rigidbody rb) => Live().Where(c => c.attachedRigidbody == rb);

    static Collider[] Live()
    {
        colliders.RemoveAll(c => c.destroyed);
        return colliders.Where(c => c.IsLive).ToArray();
    }

    static long Key(Collider a, Collider b)
    {
        int x = a.GetInstanceID(), y = b.GetInstanceID();
        return x < y ? (long)x << 32 | (uint)y : (long)y << 32 | (uint)x;
    }

    public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
    {
        if (collider1 == null || collider2 == null) return;
        if (ignore) ignoredPairs.Add(Key(collider1, collider2)); else ignoredPairs.Remove(Key(collider1, collider2));
    }
    public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => ignoredPairs.Contains(Key(collider1, collider2));

    public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
    {
        if (ignore) { layerIgnore[layer1] |= 1 << layer2; layerIgnore[layer2] |= 1 << layer1; }
        else { layerIgnore[layer1] &= ~(1 << layer2); layerIgnore[layer2] &= ~(1 << layer1); }
    }
    public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (layerIgnore[layer1] & (1 << layer2)) != 0;

    // ---- the fixed step ----
    static void Step(float dt)
    {
        bodies.RemoveAll(b => b.destroyed);
        foreach (var b in bodies.ToArray())
            if (!b.destroyed && b.gameObject.activeInHierarchy) b.Integrate(dt);
        UpdateContacts();
    }

    struct Entry { public Collider c; public Shape s; public Bounds b; public Rigidbody rb; }

    static void UpdateContacts()
    {
        var live = Live().Select(c => { var s = c.WorldShape; return new Entry { c = c, s = s, b = s.Bounds, rb = c.attachedRigidbody }; })
            .OrderBy(e => e.b.min.x).ToArray();
        var nowTriggers = new Dictionary<long, Pair>();
        var nowTouches = new Dictionary<long, Pair>();
        for (int i = 0; i < live.Length; i++)
        {
            var A = live[i];
            for (int j = i + 1; j < live.Length && live[j].b.min.x <= A.b.max.x; j++)
            {
                var B = live[j];
                if (A.rb == null && B.rb == null) continue;
                if (A.rb != null && ReferenceEquals(A.rb, B.rb)) continue;
                bool trigger = A.c.isTrigger || B.c.isTrigger;
                if (!trigger && (A.rb == null || A.rb.isKinematic) && (B.rb == null || B.rb.isKinematic)) continue;
                if (GetIgnoreLayerCollision(A.c.gameObject.layer, B.c.gameObject.layer)) continue;
                long key = Key(A.c, B.c);
                if (ignoredPairs.Contains(key) || !A.b.Intersects(B.b) || !Shape.Overlap(A.s, B.s)) continue;
                (trigger ? nowTriggers : nowTouches)[key] = new Pair { a = A.c, b = B.c };
            }
        }
        var oldTriggers = triggers; var oldTouches = touches;
        triggers = nowTriggers; touches = nowTouches;

        foreach (var kv in nowTriggers)
        {
            string msg = oldTriggers.ContainsKey(kv.Key) ? "OnTriggerStay" : "OnTriggerEnter";
            Send(kv.Value.a, msg, kv.Value.b);
            Send(kv.Value.b, msg, kv.Value.a);
        }
        foreach (var kv in nowTouches)
        {
            string msg = oldTouches.ContainsKey(kv.Key) ? "OnCollisionStay" : "OnCollisionEnter";
            Send(kv.Value.a, msg, MakeCollision(kv.Value.a, kv.Value.b, true));
            Send(kv.Value.b, msg, MakeCollision(kv.Value.b, kv.Value.a, true));
        }
        // Unity sends no OnTriggerExit when a side is destroyed or disabled; OnCollisionExit goes to the side still there.
        foreach (var kv in oldTriggers)
            if (!nowTriggers.ContainsKey(kv.Key) && kv.Value.a.IsLive && kv.Value.b.IsLive)
            {
                Send(kv.Value.a, "OnTriggerExit", kv.Value.b);
                Send(kv.Value.b, "OnTriggerExit", kv.Value.a);
            }
        foreach (var kv in oldTouches)
            if (!nowTouches.ContainsKey(kv.Key))
            {
                Send(kv.Value.a, "OnCollisionExit", MakeCollision(kv.Value.a, kv.Value.b, false));
                Send(kv.Value.b, "OnCollisionExit", MakeCollision(kv.Value.b, kv.Value.a, false));
            }
    }

    static void Send(Collider self, string message, object arg)
    {
        if (self.destroyed || self.owner == null || !self.owner.activeInHierarchy) return;
        var go = self.gameObject;
        EngineHost.Dispatch(go, message, arg);
        var rb = self.attachedRigidbody;
        if (rb != null && rb.gameObject != go && rb.gameObject.activeInHierarchy) EngineHost.Dispatch(rb.gameObject, message, arg);
    }

    static Collision MakeCollision(Collider self, Collider other, bool withContact)
    {
        bool otherGone = other.destroyed || other.owner == null;
        var selfRb = self.attachedRigidbody;
        var otherRb = otherGone ? null : other.attachedRigidbody;
        var col = new Collision
        {
            collider = other, rigidbody = otherRb,
            relativeVelocity = (otherRb != null ? otherRb.velocity : Vector3.zero) - (selfRb != null ? selfRb.velocity : Vector3.zero)
        };
        // Each Collision here carries at most one contact, taken from the other shape's
        // SurfacePoint, while Unity reports the contact points its solver found.
        if (withContact && !otherGone)
        {
            var os = other.WorldShape;
            var sc = self.WorldShape.c;
            os.SurfacePoint(sc, out var p, out var n);
            col.contacts = new[] { new ContactPoint { point = p, normal = n, thisCollider = self, otherCollider = other, separation = -Math.Max(0f, -os.Distance(sc)) } };
        }
        return col;
    }

    // ---- queries ----
    static bool Accept(Collider c, int mask, QueryTriggerInteraction q) =>
        ((1 << c.gameObject.layer) & mask) != 0 && (!c.isTrigger || q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers));

    internal static RaycastHit MakeHit(Collider c, float t, Vector3 p, Vector3 n) =>
        new RaycastHit { col = c, distance = t, point = p, normal = n, textureCoord = c is MeshCollider m ? m.TextureCoord(p) : Vector2.zero };

    static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int mask, QueryTriggerInteraction q, bool withStartOverlaps)
    {
        var hits = new List<RaycastHit>();
        var d = direction.normalized;
        if (d.sqrMagnitude == 0f || maxDistance < 0f) return hits;
        foreach (var c in Live())
        {
            if (!Accept(c, mask, q) || !c.WorldShape.Cast(origin, d, maxDistance, radius, out var t, out var p, out var n, out var inside)) continue;
            if (inside) { if (withStartOverlaps) hits.Add(MakeHit(c, 0f, Vector3.zero, -d)); }
            else hits.Add(MakeHit(c, t, p, n));
        }
        hits.Sort((x, y) => x.distance.CompareTo(y.distance));
        return hits;
    }

    static int Fill<T>(List<T> found, T[] results)
    {
        int n = Math.Min(found.Count, results.Length);
        for (int i = 0; i < n; i++) results[i] = found[i];
        return n;
    }

    public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false).Count > 0;
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        var hits = Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false);
        hitInfo = hits.Count > 0 ? hits[0] : default;
        return hits.Count > 0;
    }
    /// <summary>
    /// Results come sorted nearest first here because Cast sorts them, and the same holds for
    /// SphereCastNonAlloc; Unity makes no promise about the order of NonAlloc cast results.
    /// </summary>
    public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Fill(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, false), results);

    public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
    {
        var hits = Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, false);
        hitInfo = hits.Count > 0 ? hits[0] : default;
        return hits.Count > 0;
    }
    public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Fill(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, true), results);

    static List<Collider> Overlap(Shape s, int mask, QueryTriggerInteraction q)
    {
        var b = s.Bounds;
        return Live().Where(c => Accept(c, mask, q)).Where(c => { var cs = c.WorldShape; return cs.Bounds.Intersects(b) && Shape.Overlap(cs, s); }).ToList();
    }

    public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Overlap(Shape.Sphere(position, radius), layerMask, queryTriggerInteraction).ToArray();
    public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Fill(Overlap(Shape.Sphere(position, radius), layerMask, queryTriggerInteraction), results);
    public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation = default, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Fill(Overlap(BoxShape(center, halfExtents, orientation), mask, queryTriggerInteraction), results);
    public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layermask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
        Overlap(BoxShape(center, halfExtents, orientation), layermask, queryTriggerInteraction).Count > 0;

    // A default (all-zero) orientation stands for identity, as Unity's optional parameter does.
    static Shape BoxShape(Vector3 c, Vector3 half, Quaternion q) =>
        Shape.Box(c, q.x == 0f && q.y == 0f && q.z == 0f && q.w == 0f ? Quaternion.identity : q.normalized, Collider.Abs(half));
}
