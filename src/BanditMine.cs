/*
 * A mine that spawns with its unarmed effects running and later arms, warns and explodes. It is
 * removed by a timed fade, a solid collision, a detonation, or any game state change. Detonating
 * switches particle emission from the unarmed set to the armed set, pulses the mesh and its
 * emission, then explodes. The explosion scans a sphere for landers and other mines, hurts flying
 * landers and starts detonation in the other mines, so explosions chain. OnEnable registers the
 * mine with the object tracker and the state-change event, and OnDisable undoes both.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Rewired.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

[SelectionBase]
public class BanditMine : MonoBehaviour
{
    private Rigidbody body;
    /// <summary>
    /// Set on the first qualifying contact, so a second contact before Destroy takes effect returns
    /// early.
    /// </summary>
    private bool hitObject = false;
    /// <summary>
    /// Guards Explode so the sphere scan and damage run at most once, even when a collision and a
    /// detonation coroutine both reach it.
    /// </summary>
    private bool exploded = false;
    /// <summary>
    /// Once set, a later non-instant trigger returns early instead of restarting the warning
    /// countdown; an instant trigger still goes through.
    /// </summary>
    private bool detonating = false;

    public GameObject mineLeft;
    public GameObject mineRight;

    private Animator animator;
    /// <summary>
    /// Two particle systems per array; in BulletHell both arrays hold two nulls, which is why every
    /// loop over them skips null entries.
    /// </summary>
    ParticleSystem[] effectsNonArmedPfx;
    ParticleSystem[] effectsArmedPfx;

    /// <summary>
    /// Only the Lander layer, used by OnCollisionEnter; Explode builds its own mask that also
    /// includes Projectile.
    /// </summary>
    private LayerMask mask;
    private AutoMoverRotateZ[] AutoMovementRotators;

    public void OnEnable()
    {
        body = GetComponent<Rigidbody>();
        animator = GetComponentInChildren<Animator>();
        mask = LayerMask.GetMask("Lander");

        NotificationManager.Instance.Notify(transform, NotificationType.Danger, includeChildren: false, includeChildrenCustomMesh: true);
        TypedObjectTracking<BanditMine>.OnEnable(this);
        EventManager.Instance.EventGameStateChanged += OnGameStateChanged;

        // The Z rotators stay off until SetArmed or TriggerDetonation turns them on.
        AutoMovementRotators = this.GetComponentsInChildren<AutoMoverRotateZ>();
        foreach (var rotator in AutoMovementRotators) rotator.enabled = false;

        if (AnalyticsManager.CurrentSession != null)
        {
            AnalyticsManager.CurrentSession.TotalMinesSpawned++;
        }

        if (GameStateManager.Instance.gameState != GameState.BulletHell)
        {
            effectsNonArmedPfx = new ParticleSystem[] {
                ParticleManager.PlayEffectAttachTransform("Mine_NonArmedRings", transform),
                ParticleManager.PlayEffectAttachTransform("Mine_NonArmedGlow", transform)
            };
            effectsArmedPfx = new ParticleSystem[] {
                ParticleManager.PlayEffectAttachTransform("Mine_ArmedRings", transform),
                ParticleManager.PlayEffectAttachTransform("Mine_ArmedGlow", transform),
            };
        }
        else
        {
            // Null slots keep the arrays non-null, so the emission loops run without effects.
            effectsNonArmedPfx = new ParticleSystem[2];
            effectsArmedPfx = new ParticleSystem[2];
        }

        // The armed effects start playing but emit nothing until TriggerDetonation enables their
        // emission.
        foreach (ParticleSystem sys in effectsArmedPfx)
        {
            if (sys == null) continue;
            var emission = sys.emission;
            emission.enabled = false;
        }
    }

    /// <summary>
    /// Runs on every transition while subscribed; it plays the explosion but does no area damage
    /// because Explode is not called.
    /// </summary>
    private void OnGameStateChanged(GameState oldState, GameState newState)
    {
        PlayExplosionEffect();
        GameObject.Destroy(gameObject);
    }

    public void OnDisable()
    {
        TypedObjectTracking<BanditMine>.OnDisable(this);
        EventManager.Instance.EventGameStateChanged -= OnGameStateChanged;
    }

    /// <summary>
    /// Doubles both the Y spin speed and its lerp speed, so a speed of 90 becomes 180. It then
    /// starts the lifetime countdown and enables the Z rotators.
    /// </summary>
    public void SetArmed()
    {
        var rotYComponent = GetComponent<AutoMoverRotateY>();
        rotYComponent.RotationSpeed *= 2;
        rotYComponent.LerpSpeed *= 2;

        StartCoroutine(DoSelfDestruct());

        foreach (var rotator in AutoMovementRotators) rotator.enabled = true;
    }

    public void TriggerDetonation(bool instant = false)
    {
        if (detonating && !instant) return;
        detonating = true;
        foreach (var rotator in AutoMovementRotators) rotator.enabled = true;
        foreach (ParticleSystem sys in effectsNonArmedPfx)
        {
            if (sys == null) continue;
            var emission = sys.emission;
            emission.enabled = false;
        }
        foreach (ParticleSystem sys in effectsArmedPfx)
        {
            if (sys == null) continue;
            var emission = sys.emission;
            emission.enabled = true;
        }

        // Completing running transform tweens, such as the dropper's scale-in, stops them from
        // fighting the punch over scale.
        transform.DOComplete();
        transform.DOPunchScale(Vector3.up * 0.5f, 0.25f, 10, 1.0f);

        // Stops DoSelfDestruct, so the lifetime fade cannot destroy the mine during the countdown;
        // it also stops an earlier countdown when an instant trigger overrides it.
        StopAllCoroutines();
        StartCoroutine(DoTriggerDetonation(instant));
    }

    private IEnumerator DoTriggerDetonation(bool instant = false)
    {
        if (AnalyticsManager.CurrentSession != null)
        {
            AnalyticsManager.CurrentSession.TriggeredMine++;
        }

        if (!instant)
        {
            AudioManager.PlayEvent("bandit_mines_triggered", transform.position);
            ParticleManager.PlayEffect("SingleRingOut", transform.position);

            // The warning lasts 0.25 s × 5 = 1.25 s normally, or 0.15 s × 3 = 0.45 s in
            // BulletHell.
            float pulsateIntervalTime = 0.25f;
            int pulsateCount = 5;

            if (GameStateManager.Instance.gameState == GameState.BulletHell)
            {
                pulsateIntervalTime = 0.15f;
                pulsateCount = 3;
            }

            if (mineLeft != null)
            {
                // Reading .material gives this renderer its own material instance, so the emission
                // tween changes only this half of the mine.
                var mat = mineLeft.GetComponent<Renderer>().material;
                mat.SetTexture("_EmissionTex", null);
                mat.DOVector(Color.black, "_EmissionColor", pulsateIntervalTime)
                    .SetEase(Ease.InOutExpo).SetLoops(pulsateCount);
            }
            if (mineRight != null)
            {
                var mat = mineRight.GetComponent<Renderer>().material;
                mat.SetTexture("_EmissionTex", null);
                mat.DOVector(Color.black, "_EmissionColor", pulsateIntervalTime)
                    .SetEase(Ease.InOutExpo).SetLoops(pulsateCount);
            }

            // The wait on the punch paces the countdown; the material tweens share its interval
            // and loop count, so they finish together.
            yield return transform.DOPunchScale(Vector3.up * 0.5f, pulsateIntervalTime, 10, 1f).SetLoops(pulsateCount).WaitForCompletion();
        }

        transform.DOScale(transform.localScale * 1.5f, 0.1f);
        PlayExplosionEffect();
        // Explode runs before Destroy, so the scan is centred on this mine and the chained mines
        // are found before it goes.
        Explode();
        Destroy(gameObject);
        yield return null;
    }

    private void Explode()
    {
        if (exploded) return;
        exploded = true;

        var scan = new WorldQuery();
        var mask = LayerMask.GetMask("Lander", "Projectile");

        // The radius is 5 in BulletHell and 5 × 1.2 = 6 in every other state.
        float radius = 5;

        if (GameStateManager.Instance.gameState != GameState.BulletHell)
        {
            radius *= 1.2f;
        }

        scan.ScanSphereByComponent<Lander>(gameObject, radius, mask, QueryTriggerInteraction.Ignore);
        // The merge adds mines to the lander results, so a single loop handles both kinds of
        // target.
        scan.ScanSphereByComponentMerge<BanditMine>(gameObject, radius, mask, QueryTriggerInteraction.Ignore);

        foreach (var target in scan.results)
        {
            Lander lander = target.GetComponent<Lander>();

            if (lander != null)
            {
                AudioManager.PlayEvent("bandit_mines_hit", lander.transform.position);

                // Invincible or non-flying landers still hear the hit sound but take no damage.
                if (!lander.Invincible && lander.landerState == Lander.LanderState.Flying)
                {
                    lander.ForceDropPassenger();
                    lander.TakeDamageShake(0.5f, 0.15f);
                    lander.TryInstantKill();
                    if (lander.controller != null)
                    {
                        lander.controller.DoHapticPulsateShort(0.50f);
                    }

                    if (AnalyticsManager.CurrentSession != null)
                    {
                        AnalyticsManager.CurrentSession.HitByMine++;
                    }
                }
            }

            var otherMine = target.GetComponent<BanditMine>();
            // Each neighbouring mine runs its own warning countdown, which delays every link of
            // the chain; mines already detonating return early.
            if (otherMine != null && otherMine != this)
            {
                otherMine.TriggerDetonation(instant: false);
            }
        }
    }

    private void PlayExplosionEffect()
    {
        AudioManager.PlayEvent("bandit_mines_explode", transform.position);
        ParticleManager.PlayEffect("MineExplode", transform.position);
    }

    /// <summary>
    /// When the configured lifetime ends, colliders are turned off so nothing can set off the
    /// shrinking mine, then it scales to zero over 0.2 s and is destroyed.
    /// </summary>
    public IEnumerator DoSelfDestruct()
    {
        float time = GameSettings.Instance.BanditMineLifetime;
        yield return new WaitForSeconds(time);

        AudioManager.PlayEvent("bandit_mines_disappear", transform.position);
        GameObjectExtension.DisableCollidersInChildren(gameObject);
        transform.DOScale(0.0f, 0.20f).OnComplete(delegate
        {
            Destroy(gameObject);
        });
    }

    public void OnCollisionEnter(Collision collision)
    {
        Collider collider = collision.collider;

        // Trigger colliders are ignored, so only solid contact with an object on a Lander layer
        // makes it explode.
        if (collider.isTrigger) return;
        if (hitObject) return;

        if (!collider.gameObject.IsInLayerMask((int)this.mask)) return;

        hitObject = true;

        // Explode it on contact
        Explode();
        PlayExplosionEffect();
        Destroy(gameObject);
    }

    public void EnableAutoMover()
    {
        // Enables the sine mover and calls its Reset before it next runs.
        AutoMoverSine comp = GetComponent<AutoMoverSine>();
        comp.enabled = true;
        comp.Reset();
    }
}
