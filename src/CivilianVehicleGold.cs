/*
 * Runs the golden car's life: on enable it plays a nearby sound and starts a coroutine that
 * launches the car upward, spins it for a while, pulses its scale and then removes it. Touching a
 * lander or bear passenger, or the companion trigger calling OnCollect, ends it early with
 * rewards. The collected flag makes collection happen at most once, and CancelDeath, set from
 * outside, blocks both the timed removal and collision collection.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[SelectionBase]
public class CivilianVehicleGold : CivilianVehicle
{
    //============================================================================
    // POSTFIELDS
    //============================================================================

    private bool collected;
    /// <summary>
    /// When set, the car skips its timed removal and ignores collisions; it is checked after the
    /// spin phase and again after the scale pulse.
    /// </summary>
    public bool CancelDeath;
    //============================================================================
    // METHODS (IEnumerators)
    //============================================================================

    private IEnumerator DoGoldenSequence()
    {
        // The session can be absent, so spawn counting is skipped rather than dereferencing null.
        if (AnalyticsManager.CurrentSession != null)
        {
            AnalyticsManager.CurrentSession.GoldenCarsSpawned += 1;
        }
       
        
        // Acceleration mode ignores mass, so the upward kick is the same for every golden car
        // prefab.
        body.AddForce(Vector3.up * 1200.0f, ForceMode.Acceleration);

        yield return new WaitForSeconds(0.25f);

        // Heavy linear drag quickly slows the upward motion once it starts, while the low angular
        // drag leaves the spin below almost undamped.
        body.drag = 10.0f;
        body.angularDrag = 0.1f;
        // Torque is scaled by frame time, so the car spins for about 6.5 seconds whatever the
        // frame rate.
        var time = 6.5f;
        while (time > 0.0f)
        {
            body.AddTorque(0.0f, 2500.0f*Time.deltaTime, 0.0f, ForceMode.Acceleration);
            time -= Time.deltaTime;
            yield return null;
        }
        // Leaving here keeps the car alive with no further sequence steps.
        if (CancelDeath)
            yield break;

        ///
        /// Tween scale temporary bounce
        /// 

        var scaleA = transform.DOScale(1.1f, 1.0f);
        // Three loops of a one second tween give roughly three seconds of pulsing before the
        // removal check.
        scaleA.SetLoops(3);

        yield return scaleA.WaitForCompletion();

        if (CancelDeath)
            yield break;

        // Destroy takes effect at the end of the frame, so transform.position is still readable
        // for the effect on the next line.
        Destroy(gameObject);

        ParticleManager.PlayEffect("BlipEnemy", transform.position);
    }


    
    //============================================================================
    // METHODS
    //============================================================================

    public override void Crash()
    {
    }

    /// <summary>
    /// The base setup runs first, then the attached sound and the sequence start; each enable
    /// begins a fresh sequence.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        
        AudioManager.PlayEventAttachTransform("gold_nearby", transform);
        StartCoroutine(DoGoldenSequence());
    }

    /// <summary>
    /// A hit from a Lander or Friendly layer collider whose parents hold a Lander or BearPassenger
    /// collects the car and skips the base collision handling; any other contact falls through to
    /// the base class.
    /// </summary>
    public override void OnCollisionEnter(Collision collision)
    {
        if (collected || CancelDeath)
            return;

        var mask = LayerMask.GetMask("Lander", "Friendly");
        if (collision.collider.gameObject.IsInLayerMask(mask))
        {
            var lander = collision.collider.GetComponentInParent<Lander>();
            var bear = collision.collider.GetComponentInParent<BearPassenger>();
            if (lander != null || bear != null)
            {
                OnCollect();
                return;
            }
        }

        base.OnCollisionEnter(collision);
    }

    /// <summary>
    /// Repeat calls from the collision and the trigger in the same frame do nothing after the
    /// first, because the flag is set before any reward is given.
    /// </summary>
    public void OnCollect()
    {
        if (collected)
            return;
        collected = true;

        if (AnalyticsManager.CurrentSession != null)
        {
            AnalyticsManager.CurrentSession.FragmentsCollected += 1;
            AnalyticsManager.CurrentSession.GoldCarsCollected += 1;
        }

        AudioManager.PlayEvent("final_gold_collected", transform.position);

        

        // Coins are spawned from a point 15 units above the world origin, not at the car.
        SingletonMonoBehaviourOnDemand<PickupManager>.Instance.SpawnCoinFrenzy(Vector3.up * 15.0f);
        // Each collection raises the trouble chance by the amount set in GameSettings.
        SingletonMonoBehaviourOnDemand<TroubleManager>.Instance.AddTroubleChance(SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TroubleChanceAddOnGoldCar);

        Destroy(gameObject);
    }
}
