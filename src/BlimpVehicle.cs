/*
 * A civilian vehicle that also registers itself in BlimpVehicle tracking while enabled and removes
 * itself when disabled.
 */
using UnityEngine;

[SelectionBase]
public class BlimpVehicle : CivilianVehicle
{
    public override void OnEnable()
    {
        base.OnEnable();
        TypedObjectTracking<BlimpVehicle>.OnEnable(this);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        TypedObjectTracking<BlimpVehicle>.OnDisable(this);
    }
}
