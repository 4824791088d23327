// Stand-in geometry behind UnityEngine's physics queries: world shapes (sphere, capsule, oriented box) as a core (point, segment, box) plus a radius.
using System;

namespace UnityEngine;

internal struct Shape
{
    public enum Kind { Point, Segment, Box }
    public Kind kind;
    public Vector3 c, a, b, half;
    public Quaternion rot;
    public float r;

    public static Shape Sphere(Vector3 c, float r) => new Shape { kind = Kind.Point, c = c, a = c, b = c, r = r, rot = Quaternion.identity };
    public static Shape Capsule(Vector3 a, Vector3 b, float r) => new Shape { kind = Kind.Segment, c = (a + b) * 0.5f, a = a, b = b, r = r, rot = Quaternion.identity };
    public static Shape Box(Vector3 c, Quaternion rot, Vector3 half) => new Shape { kind = Kind.Box, c = c, rot = rot, half = half };

    public float BoundRadius => kind == Kind.Box ? half.magnitude : (b - a).magnitude * 0.5f + r;

    public Bounds Bounds
    {
        get
        {
            if (kind != Kind.Box) return new Bounds((a + b) * 0.5f, Vector3.Max(a, b) - Vector3.Min(a, b) + Vector3.one * (2f * r));
            Vector3 x = rot * Vector3.right, y = rot * Vector3.up, z = rot * Vector3.forward, e = default;
            for (int i = 0; i < 3; i++) e[i] = Math.Abs(x[i]) * half.x + Math.Abs(y[i]) * half.y + Math.Abs(z[i]) * half.z;
            return new Bounds(c, e * 2f);
        }
    }

    // Closest point of the core (no radius) to p.
    public Vector3 CoreClosest(Vector3 p)
    {
        switch (kind)
        {
            case Kind.Point: return c;
            case Kind.Segment: return OnSegment(a, b, p);
            default:
                var l = Quaternion.Inverse(rot) * (p - c);
                l = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
                return c + rot * l;
        }
    }

    static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
    {
        var ab = b - a;
        float d = ab.sqrMagnitude;
        return d < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / d);
    }

    // Signed-ish distance from p to the surface (<= 0 inside).
    public float Distance(Vector3 p) => (p - CoreClosest(p)).magnitude - r;

    // Closest point on or in the shape: p itself when inside, as Collider.ClosestPoint.
    public Vector3 ClosestPoint(Vector3 p)
    {
        var q = CoreClosest(p);
        var d = p - q;
        float m = d.magnitude;
        return m <= r ? p : q + d / m * r;
    }

    // Surface point nearest to p and the outward normal there (also when p is inside).
    public void SurfacePoint(Vector3 p, out Vector3 point, out Vector3 normal)
    {
        if (kind == Kind.Box)
        {
            var l = Quaternion.Inverse(rot) * (p - c);
            bool inside = Math.Abs(l.x) <= half.x && Math.Abs(l.y) <= half.y && Math.Abs(l.z) <= half.z;
            if (!inside)
            {
                point = CoreClosest(p);
                normal = (p - point).normalized;
                return;
            }
            int axis = 0;
            float best = float.MaxValue;
            for (int i = 0; i < 3; i++) { float pen = half[i] - Math.Abs(l[i]); if (pen < best) { best = pen; axis = i; } }
            var n = Vector3.zero;
            n[axis] = l[axis] < 0f ? -1f : 1f;
            l[axis] = n[axis] * half[axis];
            point = c + rot * l;
            normal = rot * n;
            return;
        }
        var q = CoreClosest(p);
        var d = p - q;
        normal = d.sqrMagnitude > 1e-12f ? d.normalized : Vector3.up;
        point = q + normal * r;
    }

    // Minimum over the segment [p0, p1] of the distance to this shape's core, found by ternary search (the distance to a convex set is convex along a line).
    float MinCoreDistanceAlong(Vector3 p0, Vector3 p1, out float tBest)
    {
        float lo = 0f, hi = 1f;
        for (int i = 0; i < 60; i++)
        {
            float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
            var q1 = Vector3.LerpUnclamped(p0, p1, m1);
            var q2 = Vector3.LerpUnclamped(p0, p1, m2);
            if ((q1 - CoreClosest(q1)).sqrMagnitude <= (q2 - CoreClosest(q2)).sqrMagnitude) hi = m2; else lo = m1;
        }
        tBest = (lo + hi) * 0.5f;
        var q = Vector3.LerpUnclamped(p0, p1, tBest);
        return (q - CoreClosest(q)).magnitude;
    }

    public static bool Overlap(in Shape s1, in Shape s2)
    {
        if (s1.kind == Kind.Box && s2.kind == Kind.Box) return BoxesOverlap(s1, s2);
        Shape p = s1, o = s2;
        if (s2.kind == Kind.Point || (s1.kind == Kind.Box)) { p = s2; o = s1; }
        float reach = p.r + o.r;
        if (p.kind == Kind.Point) return (p.c - o.CoreClosest(p.c)).sqrMagnitude <= reach * reach;
        return o.MinCoreDistanceAlong(p.a, p.b, out _) <= reach;
    }

    static bool BoxesOverlap(Shape A, Shape B)
    {
        Vector3[] ax = { A.rot * Vector3.right, A.rot * Vector3.up, A.rot * Vector3.forward };
        Vector3[] bx = { B.rot * Vector3.right, B.rot * Vector3.up, B.rot * Vector3.forward };
        var t = B.c - A.c;
        bool Separated(Vector3 l)
        {
            if (l.sqrMagnitude < 1e-10f) return false;
            float ra = 0f, rb = 0f;
            for (int i = 0; i < 3; i++) { ra += Math.Abs(Vector3.Dot(l, ax[i])) * A.half[i]; rb += Math.Abs(Vector3.Dot(l, bx[i])) * B.half[i]; }
            return Math.Abs(Vector3.Dot(l, t)) > ra + rb;
        }
        for (int i = 0; i < 3; i++) if (Separated(ax[i]) || Separated(bx[i])) return false;
        for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) if (Separated(Vector3.Cross(ax[i], bx[j]))) return false;
        return true;
    }

    // Sweeps a sphere of radius `inflate` (0 for a ray) from o along unit d up to maxDistance.
    // Returns false on a miss; startsInside is set when the swept sphere already overlaps at o.
    public bool Cast(Vector3 o, Vector3 d, float maxDistance, float inflate, out float t, out Vector3 point, out Vector3 normal, out bool startsInside)
    {
        t = 0f; point = normal = Vector3.zero;
        float reach = r + inflate;
        startsInside = Distance(o) <= inflate;
        if (startsInside) return true;
        // Bounding sphere check, analytic for a sphere core.
        float br = BoundRadius + inflate;
        var m = o - c;
        float bb = Vector3.Dot(m, d), cc = m.sqrMagnitude - br * br;
        if (cc > 0f && bb > 0f) return false;
        float disc = bb * bb - cc;
        if (disc < 0f) return false;
        if (kind == Kind.Point)
        {
            t = -bb - (float)Math.Sqrt(disc);
        }
        else if (kind == Kind.Box && inflate == 0f)
        {
            var lo = Quaternion.Inverse(rot) * m;
            var ld = Quaternion.Inverse(rot) * d;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ld[i]) < 1e-12f) { if (Math.Abs(lo[i]) > half[i]) return false; continue; }
                float t1 = (-half[i] - lo[i]) / ld[i], t2 = (half[i] - lo[i]) / ld[i];
                if (Math.Min(t1, t2) > tmin) { tmin = Math.Min(t1, t2); axis = i; }
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            if (tmin > tmax || tmin < 0f || tmin > maxDistance) return false;
            var n = Vector3.zero;
            n[axis] = ld[axis] > 0f ? -1f : 1f;
            t = tmin; point = o + d * t; normal = rot * n;
            return true;
        }
        else
        {
            float far = Math.Min(maxDistance, -bb + (float)Math.Sqrt(disc));
            if (far <= 0f) return false;
            Vector3 end = o + d * far;
            if (MinCoreDistanceAlong(o, end, out float tm) > reach) return false;
            float lo = 0f, hi = tm * far;
            for (int i = 0; i < 50; i++)
            {
                float mid = (lo + hi) * 0.5f;
                var q = o + d * mid;
                if ((q - CoreClosest(q)).magnitude <= reach) hi = mid; else lo = mid;
            }
            t = hi;
        }
        if (t < 0f || t > maxDistance) return false;
        var centre = o + d * t;
        var core = CoreClosest(centre);
        normal = (centre - core).sqrMagnitude > 1e-12f ? (centre - core).normalized : -d;
        point = core + normal * r;
        return true;
    }
}
