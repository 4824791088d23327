// Stand-in for UnityEngine's Collider components (sphere, box, capsule, mesh as its bounds box): world shapes for the plain physics.
using System;

namespace UnityEngine;

public class Collider : Component
{
    bool enabledValue = true;

    public Collider() => Physics.Register(this);

    public bool enabled { get => enabledValue; set => enabledValue = value; }
    public bool isTrigger { get; set; }

    public Rigidbody attachedRigidbody
    {
        get
        {
            if (destroyed || owner == null) return null;
            for (var t = transform; t != null; t = t.parent)
            {
                var rb = t.gameObject.GetComponent<Rigidbody>();
                if (rb != null) return rb;
            }
            return null;
        }
    }

    internal virtual Shape WorldShape => Shape.Box(transform.position, transform.rotation, Vector3.zero);
    internal bool IsLive => !destroyed && owner != null && enabledValue && owner.activeInHierarchy;

    public Bounds bounds => IsLive ? WorldShape.Bounds : default;
    public Vector3 ClosestPoint(Vector3 position) => WorldShape.ClosestPoint(position);
    public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

    public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
    {
        hitInfo = default;
        if (!IsLive) return false;
        if (!WorldShape.Cast(ray.origin, ray.direction, maxDistance, 0f, out var t, out var p, out var n, out var inside) || inside) return false;
        hitInfo = Physics.MakeHit(this, t, p, n);
        return true;
    }

    internal static float MaxAbs(Vector3 v) => Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
    internal static Vector3 Abs(Vector3 v) => new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
}

public class SphereCollider : Collider
{
    public Vector3 center { get; set; }
    public float radius { get; set; } = 0.5f;

    internal override Shape WorldShape => Shape.Sphere(transform.TransformPoint(center), radius * MaxAbs(transform.lossyScale));
}

public class BoxCollider : Collider
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;

    internal override Shape WorldShape => Shape.Box(transform.TransformPoint(center), transform.rotation, Abs(Vector3.Scale(size, transform.lossyScale)) * 0.5f);
}

public class CapsuleCollider : Collider
{
    public Vector3 center { get; set; }
    public float radius { get; set; } = 0.5f;
    public float height { get; set; } = 2f;
    public int direction { get; set; } = 1;

    internal override Shape WorldShape
    {
        get
        {
            var s = Abs(transform.lossyScale);
            float r = radius * Math.Max(s[(direction + 1) % 3], s[(direction + 2) % 3]);
            float half = Math.Max(0f, height * s[direction] * 0.5f - r);
            var axis = Vector3.zero;
            axis[direction] = 1f;
            var c = transform.TransformPoint(center);
            var d = transform.rotation * axis * half;
            return Shape.Capsule(c - d, c + d, r);
        }
    }
}

public class MeshCollider : Collider
{
    public Mesh sharedMesh { get; set; }

    /// <summary>
    /// With no mesh, a MeshCollider here still acts as a unit box around the object's origin; in
    /// Unity a MeshCollider without a mesh has no shape and nothing hits it.
    /// </summary>
    internal Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
    internal override Shape WorldShape
    {
        get
        {
            var b = LocalBounds;
            return Shape.Box(transform.TransformPoint(b.center), transform.rotation, Abs(Vector3.Scale(b.size, transform.lossyScale)) * 0.5f);
        }
    }

    // Texture coordinate of a hit on the bounds box, read as a quad in the local XY plane (as Unity's Quad mesh).
    internal Vector2 TextureCoord(Vector3 worldPoint)
    {
        var b = LocalBounds;
        var l = transform.InverseTransformPoint(worldPoint) - b.min;
        return new Vector2(b.size.x > 0f ? Mathf.Clamp01(l.x / b.size.x) : 0f, b.size.y > 0f ? Mathf.Clamp01(l.y / b.size.y) : 0f);
    }
}
