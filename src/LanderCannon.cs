/*
 * Fires a shot: spawns the shot prefab at the muzzle transform, pushes it along the muzzle's
 * forward axis, and restarts the muzzle particle effect; DoesRepeat returns true.
 */
using UnityEngine;

public class LanderCannon : LanderWeapon
{
    public GameObject pfbShot;
    public ParticleSystem pfxShot;
    public Transform tfmShot;

    public override void Shoot()
    {
        GameObject instance = GameObject.Instantiate(pfbShot);
        var irb = instance.GetComponent<Rigidbody>();
        var ic = instance.GetComponent<Collider>();        
        var pc = GetComponent<Collider>();
        // Stops the new shot from colliding with this weapon's own collider.
        Physics.IgnoreCollision(ic, pc, true);
        irb.MovePosition(tfmShot.position);
        irb.MoveRotation(tfmShot.rotation);
        irb.AddForce(tfmShot.forward * 3500, ForceMode.Acceleration);
        pfxShot.Stop();
        pfxShot.Play();
    }

    public override bool DoesRepeat()
    {
        return true;
    }
}
