/*
 * A homing missile that steers toward a target and explodes after 4.5 s or on impact, damaging
 * crates or landers it hits. ChaseTarget starts the steering loop and the timeout together.
 * Steering and thrust stop when the target is gone or DeflectedAway is set. On impact, crates are
 * checked first and bypass the trigger and hitObject checks; any other solid first contact hurts a
 * lander if one owns the collider. The missile explodes when a play state ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening.Plugins;
using UnityEngine;
using static UnityEngine.ParticleSystem;

[SelectionBase]
public class BanditMissile : MonoBehaviour
{
    /// <summary>
    /// Runtime-only fields that are not saved with the prefab; setting DeflectedAway ends the
    /// homing loop on its next frame.
    /// </summary>
    [NonSerialized]
    public BanditMissileLauncher parentLauncher;
    [NonSerialized]
    public bool DeflectedAway;

    private Rigidbody body;
    private bool hitObject = false;
    private AudioSource audioSrcFly;
    public LayerMask CrateMask;

    public void OnEnable()
    {
        body = GetComponent<Rigidbody>();

        // The fly sound is attached only when none exists, so a second OnEnable does not start
        // another one.
        if (this.audioSrcFly == null)
        {
            audioSrcFly = AudioManager.PlayEventAttachTransform(
                    "missile_fly", transform);
        }

        NotificationManager.Instance.Notify(transform, NotificationType.Danger, includeChildren: false, includeChildrenCustomMesh: true);
        TypedObjectTracking<BanditMissile>.OnEnable(this);
        EventManager.Instance.EventGameStateChanged += OnGameStateChanged;

        if (AnalyticsManager.CurrentSession != null)
        {
            AnalyticsManager.CurrentSession.TotalMissilesSpawned++;
        }
    }

    private void OnGameStateChanged(GameState oldState, GameState newState)
    {
        // Only leaving Game, BulletHell or GameHard removes the missile; other transitions leave
        // it in place.
        if (oldState == GameState.Game || 
            oldState == GameState.BulletHell ||
            oldState == GameState.GameHard)
        {
            PlayExplosionEffect();
            GameObject.Destroy(gameObject);
        }
    }

    public void OnDisable()
    {
        TypedObjectTracking<BanditMissile>.OnDisable(this);
        EventManager.Instance.EventGameStateChanged -= OnGameStateChanged;
    }

    public void ChaseTarget(GameObject target)
    {
        StartCoroutine(DoChaseTarget(target));
        StartCoroutine(DoSelfDestruct());
    }

    public IEnumerator DoChaseTarget(GameObject target)
    {
        // The heading is the steering state and starts at the launch direction, along which an
        // initial boost of 500 is applied.
        Vector3 heading = transform.forward;
        body.AddForce(heading * 500, ForceMode.Acceleration);
    
        float thrustForce = 4000;
        float turnForce = 5.0f;

        //overcharge/greatmissile thrust and turnForce
        thrustForce += SingletonMonoBehaviourOnDemand<TroubleManager>.Instance.TroubleLevel * 10f;
        // At a trouble level of 100, thrust becomes 4000 + 1000 = 5000 and the turn rate becomes 5
        // + 2.5 = 7.5.
        turnForce += SingletonMonoBehaviourOnDemand<TroubleManager>.Instance.TroubleLevel * 0.025f;

        while (true)
        {
            if (target == null || DeflectedAway) break;

            Vector3 ofs = target.transform.position - transform.position;

            float dot = Vector3.Dot(heading, body.transform.forward);
            float dot2 = Vector3.Dot(heading, ofs.SafeNormalize());
            // Thrust scales with how far the body faces the launch-direction heading; facing away
            // gives no thrust.
            float velFactor = Mathf.Clamp01(dot);
            float rotFactor = 1.0f - Mathf.Clamp01(dot2) + 0.25f;
            rotFactor = 0.25f;

            // The heading turns toward the target by at most turnForce × 0.25 radians per second,
            // so 1.25 rad/s at the base turn rate.
            heading = Vector3.RotateTowards(heading, ofs, turnForce * rotFactor * Time.deltaTime, 0.0f);

            body.MoveRotation(Quaternion.LookRotation(heading));

            // Rotate velocity to align to heading from our old velocity.
            body.velocity = Vector3.RotateTowards(body.velocity, heading * 

                body.velocity.SafeMagnitude(), 0.5f, 0.0f);

            body.AddForce(body.transform.forward * thrustForce * Time.deltaTime * velFactor, ForceMode.Acceleration);

            if (this.audioSrcFly != null)
            {
                float velo = body.velocity.magnitude;
                // Pitch rises from 0.8 at speed 10 to 1.5 at speed 40, easing smoothly in between.
                this.audioSrcFly.pitch = Mathf.Lerp(0.8f, 1.5f, 
                    MathExtension.SmoothStep(10, 40, velo)); 
            }

            yield return null;
        }
    }

    public void PlayExplosionEffect()
    {
        AudioManager.PlayEvent("missile_impact", transform.position);
        ParticleManager.PlayEffect("MissileExplode", transform.position);
    }

    public IEnumerator DoSelfDestruct()
    {
        yield return new WaitForSeconds(4.5f);
        PlayExplosionEffect();
        GameObject.Destroy(gameObject);
    }

    /// <summary>
    /// Returns true only when crate breaking is on, the collider is on a crate layer and it carries
    /// a DestructableCrate. Damage is applied once per tracked BearPassengerWrecking; with none
    /// tracked, the crate takes no damage but the hit still counts.
    /// </summary>
    private bool TryCrateDamage(Collider collider)
    {
        GameSettings gs = SingletonMonoBehaviourOnDemand<GameSettings>.Instance;
        if (!gs.GameOptionMissilesBreakCrates)
        {
            return false;
        }

        var obj = collider.gameObject;
        if (!obj.IsInLayerMask(this.CrateMask)) 
        {
            return false;
        }

        DestructableCrate crate = obj.GetComponent<DestructableCrate>();
        if (crate == null)
        {
            return false;
        }

        foreach (BearPassengerWrecking behwr in TypedObjectTracking<BearPassengerWrecking>.Instances)
        {
            bool contained = behwr.SpawnedCrates.Contains(crate.gameObject);

            bool dead = crate.Damage(1.0f);
            // Only a crate that dies and was spawned by this tracker is removed from its list and
            // scores a point.
            if (dead && contained)
            {
                behwr.SpawnedCrates.Remove(obj);

                PickupUI ui = FindObjectOfType<PickupUI>();
                ui.AddPoint();
            }
        }

        if (AnalyticsManager.CurrentSession != null)
        {
            AnalyticsManager.CurrentSession.MissileHitCrate++;
        }

        return true;
    }

    public void OnCollisionEnter(Collision collision)
    {
        // Support hitting Crates.
        bool hitCrate = TryCrateDamage(collision.collider);

        // Support hitting lander pad landing.
        if (!hitCrate)
        {
            // Non-crate contacts must be solid and the first one; crate hits skip both checks.
            if (collision.collider.isTrigger) return;
            if (hitObject) return;

            hitObject = true;

            // Searching parents lets a hit on any child collider of the lander count.
            Lander lander = collision.collider.GetComponentInParent<Lander>();
            if (lander != null)
            {
                if (AnalyticsManager.CurrentSession != null)
                {
                    AnalyticsManager.CurrentSession.HitByMissile++;
                }

                AudioManager.PlayEvent("passenger_hit_platform", lander.transform.position);
                // Like a mine hit, this spares invincible or non-flying landers, but the shake
                // here is stronger and has no second value.
                if (!lander.Invincible && lander.landerState == Lander.LanderState.Flying)
                {
                    lander.ForceDropPassenger();
                    lander.TakeDamageShake(1.0f, 0.0f);
                    lander.TryInstantKill();
                }
            }
        }

        // Every crate hit, and every other contact that passes the checks, ends the missile.
        PlayExplosionEffect();
        Destroy(gameObject);
    }
}
