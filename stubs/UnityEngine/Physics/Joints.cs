// Stand-in for UnityEngine's joints (Joint, ConfigurableJoint, SoftJointLimit): holders of their settings; no joint solver.
namespace UnityEngine;

public enum ConfigurableJointMotion { Locked = 0, Limited = 1, Free = 2 }

public struct SoftJointLimit
{
    public float limit { get; set; }
}

[RequireComponent(typeof(Rigidbody))]
public class Joint : Component
{
    public Rigidbody connectedBody { get; set; }
    public Vector3 anchor { get; set; }
    public Vector3 connectedAnchor { get; set; }
    public bool autoConfigureConnectedAnchor { get; set; } = true;
    public float breakForce { get; set; } = float.PositiveInfinity;
}

public class ConfigurableJoint : Joint
{
    public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
    public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
    public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
    public SoftJointLimit lowAngularXLimit { get; set; }
    public SoftJointLimit highAngularXLimit { get; set; }
    public SoftJointLimit angularYLimit { get; set; }
}
