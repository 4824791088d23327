// Stand-in for UnityEngine.Rigidbody: velocity, gravity, forces, torques and drag integrated each fixed step onto the Transform; no collision response.
using System;

namespace UnityEngine;

public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

public class Rigidbody : Component
{
    Vector3 linAccel, linDelta, angAccel, angDelta;
    bool hasMovePosition, hasMoveRotation;
    Vector3 movePosition;
    Quaternion moveRotation;
    Vector3? inertiaOverride;

    public Rigidbody() => Physics.Register(this);

    public Vector3 velocity { get; set; }
    public Vector3 angularVelocity { get; set; }
    public float mass { get; set; } = 1f;
    public float drag { get; set; }
    public float angularDrag { get; set; } = 0.05f;
    public float maxAngularVelocity { get; set; } = 7f;
    public bool useGravity { get; set; } = true;
    public bool isKinematic { get; set; }
    public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;

    public Vector3 position { get => transform.position; set => transform.position = value; }
    public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    /// <summary>
    /// The centre of mass is taken to be the transform position here, whereas Unity derives it from
    /// the attached colliders unless centerOfMass is set. AddForceAtPosition torque and
    /// GetPointVelocity both use this point.
    /// </summary>
    internal Vector3 worldCenterOfMass => transform.position;

    // Box inertia of the attached colliders' extent in body space; (1,1,1) * mass without colliders.
    public Vector3 inertiaTensor
    {
        get
        {
            if (inertiaOverride.HasValue) return inertiaOverride.Value;
            Bounds? local = null;
            var inv = Quaternion.Inverse(rotation);
            foreach (var c in Physics.CollidersOf(this))
            {
                var s = c.WorldShape;
                var wb = s.kind == Shape.Kind.Box ? Shape.Box(inv * (s.c - position), inv * s.rot, s.half).Bounds
                    : Shape.Capsule(inv * (s.a - position), inv * (s.b - position), s.r).Bounds;
                if (local.HasValue) { var b = local.Value; b.Encapsulate(wb); local = b; } else local = wb;
            }
            if (!local.HasValue) return Vector3.one * mass;
            var z = local.Value.size;
            float k = mass / 12f;
            return new Vector3(k * (z.y * z.y + z.z * z.z), k * (z.x * z.x + z.z * z.z), k * (z.x * z.x + z.y * z.y));
        }
        set => inertiaOverride = value;
    }

    public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
    {
        if (isKinematic) return;
        switch (mode)
        {
            case ForceMode.Force: linAccel += force / mass; break;
            case ForceMode.Acceleration: linAccel += force; break;
            case ForceMode.Impulse: linDelta += force / mass; break;
            default: linDelta += force; break;
        }
    }
    public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);

    public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
    {
        if (isKinematic) return;
        switch (mode)
        {
            case ForceMode.Force: angAccel += ApplyInverseInertia(torque); break;
            case ForceMode.Acceleration: angAccel += torque; break;
            case ForceMode.Impulse: angDelta += ApplyInverseInertia(torque); break;
            default: angDelta += torque; break;
        }
    }
    public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddTorque(new Vector3(x, y, z), mode);
    public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(rotation * torque, mode);
    public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeTorque(new Vector3(x, y, z), mode);

    public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
    {
        AddForce(force, mode);
        AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
    }

    Vector3 ApplyInverseInertia(Vector3 torque)
    {
        var frame = rotation * inertiaTensorRotation;
        var l = Quaternion.Inverse(frame) * torque;
        var i = inertiaTensor;
        return frame * new Vector3(i.x > 0f ? l.x / i.x : 0f, i.y > 0f ? l.y / i.y : 0f, i.z > 0f ? l.z / i.z : 0f);
    }

    public void MovePosition(Vector3 position) { movePosition = position; hasMovePosition = true; }
    public void MoveRotation(Quaternion rot) { moveRotation = rot; hasMoveRotation = true; }

    public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);

    internal void Integrate(float dt)
    {
        if (hasMovePosition) { transform.position = movePosition; hasMovePosition = false; }
        if (hasMoveRotation) { transform.rotation = moveRotation; hasMoveRotation = false; }
        Vector3 la = linAccel, ld = linDelta, aa = angAccel, ad = angDelta;
        linAccel = linDelta = angAccel = angDelta = Vector3.zero;
        if (isKinematic) return;
        if (useGravity) la += Physics.gravity;
        var v = (velocity + la * dt + ld) * Math.Max(0f, 1f - drag * dt);
        var w = (angularVelocity + aa * dt + ad) * Math.Max(0f, 1f - angularDrag * dt);
        if (w.sqrMagnitude > maxAngularVelocity * maxAngularVelocity) w = w.normalized * maxAngularVelocity;
        velocity = v;
        angularVelocity = w;
        if (v.sqrMagnitude > 0f) transform.position += v * dt;
        float angle = w.magnitude * dt * Mathf.Rad2Deg;
        if (angle > 0f) transform.rotation = (Quaternion.AngleAxis(angle, w) * transform.rotation).normalized;
    }
}
