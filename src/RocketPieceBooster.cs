/*
 * Booster rocket part whose female slot is forced to accept only Cargo. Its trail renderer and
 * particles stay off until takeoff.
 */
using UnityEngine;

//-----------------------------------------------------------------------------
//-----------------------------------------------------------------------------
public class RocketPieceBooster : RocketPiece
{
    public TrailRenderer trailRenderer = null;
    public ParticleSystem trailParticles = null;

    private ConnectionSlotFemale slotFemaleHack = null;

    //-----------------------------------------
    public override void OnEnable()
    {
        base.OnEnable();

        trailRenderer.enabled = false;
        // Clears particles already emitted, so a re-enabled booster shows no leftover trail.
        trailParticles.Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);

        slotFemaleHack = GetComponentInChildren<ConnectionSlotFemale>();
    }

    //-----------------------------------------
    public void Update()
    {
        // Reapplied every frame, so an Any or Winch value set by the base connection handlers
        // lasts at most until the next Update.
        slotFemaleHack.slotConnectFilter = ConnectionSlotFemale.SlotConnectFilter.Cargo;
    }

    //-----------------------------------------
    public override void OnTakeOff()
    {
        base.OnTakeOff();

        trailRenderer.enabled = true;
        trailParticles.Play();
    }
}
