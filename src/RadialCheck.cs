/*
 * Runs a hold-to-confirm ring that fills while the lander's controller trigger is held. StartSeq
 * launches DoRadialSeq, which adds frame time to a timer while the trigger is down and drains it
 * at the same rate when released. The timer drives the ring material's _Filled value. When the
 * timer reaches one second, it plays completion effects, sets isFinished, shrinks the object and
 * destroys it. LateUpdate keeps the object turned toward the player's head, and entering any play
 * state destroys it. OnDestroy stops the charge-loop sound.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RadialCheck : MonoBehaviour
{
    /// <summary>
    /// Becomes true only after a completed fill; pollers can watch it during the final 0.25 s
    /// shrink.
    /// </summary>
    [System.NonSerialized]
    public bool isFinished;
    
    public Renderer RendererRing;
    public Renderer RendererRingOuter;
    public SpriteRenderer StarbearSpriteWink;
    public SpriteRenderer StarbearSpriteThumbsUp;
    public ParticleSystem Pfx;

    public Transform VisualNode;

    private Transform cam;

    /// <summary>
    /// Looping charge sound; it is stopped on release, on completion or on destroy so it never
    /// outlives a hold.
    /// </summary>
    private AudioSource sfxChargeLoop;

    void OnEnable()
    {
        isFinished = false;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChange;
    }

    void OnDisable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChange;
    }

    /// <summary>
    /// Covers destruction mid-hold, for example from a game state change, while the loop is still
    /// playing.
    /// </summary>
    void OnDestroy()
    {
        if (sfxChargeLoop != null)
        {
            sfxChargeLoop.Stop();
            sfxChargeLoop = null;
        }
    }

    void OnGameStateChange(GameState oldState, GameState newState)
    {
        // Entering any of the play states below removes the ring; other states leave it alone.
        switch (newState)
        {
            case GameState.Game:
            case GameState.PerformanceTest:
            case GameState.GameHard:
            case GameState.BulletHell:
            case GameState.Tutorial:
                {
                    Destroy(gameObject);
                }
                break;
            default:
                {
                }
                break;
        }
    }

    public void StartSeq(Lander lander)
    {
        isFinished = false;
        StartCoroutine(DoRadialSeq(lander));
    }
    
    /// <summary>
    /// The head transform is fetched on the first LateUpdate and cached; the object's forward then
    /// points at it.
    /// </summary>
    void LateUpdate()
    {
        if (cam == null)
        {
            cam = Player.Instance.head;
        }
        
        Vector3 dir = (cam.position - transform.position).normalized;
        Quaternion rot = Quaternion.LookRotation(dir, Vector3.up);
        transform.rotation = rot;
    }

    IEnumerator DoRadialSeq(Lander lander)
    {
        VisualNode.gameObject.SetActive(true);

        isFinished = false;
        // Renderer.material gives this renderer its own material instance, so setting _Filled does
        // not change other renderers.
        Material radialMaterial = RendererRing.material;
        radialMaterial.SetFloat("_Filled", 0);

        float timerThreshold = 1;
        float timer = 0;

        Vector3 startScale = Vector3.one * 0.35f;
        Tweener scaleTween = null;

        sfxChargeLoop = null;

        // Waits until the lander has a controller with input before reading the trigger.
        while (lander.controller == null || lander.controller.input == null)
        {
            yield return null;
        }

        // Records whether the trigger is already down when the sequence starts; a hold that began
        // earlier then still gets the start effects on its first counted frame.
        bool initialTrigger = lander.controller.input.DeviceGetHairTrigger();

        while (timer < timerThreshold)
        {
            bool trigger = false;
            // If the controller disappears, trigger stays false and the timer drains.
            if (lander.controller != null)
            {
                trigger = lander.controller.input.DeviceGetHairTrigger();
            }
            
            if (trigger)
            {
                // The timer is exactly 0 only on the first held frame after the ring is fully
                // empty, including after a drain clamped to 0.
                if (timer == 0)
                {
                    ParticleManager.PlayEffect("ShinyBurstLarge", transform.position);
                }
                
                bool justTriggered = false;
                if (lander.controller != null && lander.controller.input.DeviceGetHairTriggerDown())
                {
                    justTriggered = true;
                }
                    
                // Initial value should not count as just triggered, because it could have started in the trigger being held state
                if (justTriggered || initialTrigger)
                {
                    initialTrigger = false;
                    AudioManager.PlayEvent("play_ring_start", transform.position);
                    sfxChargeLoop = AudioManager.PlayEvent("play_ring_charge_loop", transform.position);

                    RendererRingOuter.transform.DOKill(true);
                    RendererRingOuter.transform.DOPunchScale(Vector3.one * 0.5f, 0.2f, 10, 1);
                    transform.DOKill(true);
                    transform.DOPunchPosition(transform.up * -2.5f, 0.3f, 10);
                    lander.PlayEffectPingAntenna();
                    lander.PlayEffectRingOutFacingCamera();
                    lander.PlayEffectBodyFlash();
                    
                    // Only one scale tween is kept; killing the old one stops a pending release
                    // shrink from running after a new press.
                    if (scaleTween != null)
                    {
                        scaleTween.Kill();
                    }
                    scaleTween = transform.DOScale(Vector3.one * 0.35f, 0.1f);
                }

                timer += Time.deltaTime;
                if (lander.controller != null)
                {
                    lander.controller.input.DoHapticPulsateShort();
                }
            }
            else
            {
                if (lander.controller != null && lander.controller.input.DeviceGetHairTriggerUp())
                {
                    if (scaleTween != null)
                    {
                        scaleTween.Kill();
                    }
                    // The shrink is delayed by the current timer: after a release at 0.6, it
                    // starts after 0.6 s, which is when a 1-per-second drain reaches zero. A new
                    // press kills it first.
                    scaleTween = transform.DOScale(0, 0.1f).SetEase(Ease.InBack).SetDelay(timer);
                }

                // Drains at the same rate as it fills and never goes below zero.
                timer = Mathf.Max(timer - Time.deltaTime, 0);

                if (sfxChargeLoop != null)
                {
                    sfxChargeLoop.Stop();
                    sfxChargeLoop = null;
                }
            }

            // With a threshold of 1 the fill equals the timer, so half a second of net holding
            // shows 0.5.
            float percentComplete = timer / timerThreshold;
            radialMaterial.SetFloat("_Filled", percentComplete);
            yield return null;
        }

        if (sfxChargeLoop != null)
        {
            sfxChargeLoop.Stop();
            sfxChargeLoop = null;
        }

        // Pinned to exactly 1 because the last frame's deltaTime can push the timer past the
        // threshold.
        radialMaterial.SetFloat("_Filled", 1);

        RendererRingOuter.transform.DOKill(true);
        RendererRingOuter.transform.DOPunchScale(Vector3.one * 0.4f, 0.3f, 10, 1);

        AudioManager.PlayEvent("play_ring_complete", transform.position);
        ParticleManager.PlayEffect("ShinyBurstLarge", transform.position);

        StarbearSpriteWink.gameObject.SetActive(false);
        StarbearSpriteThumbsUp.gameObject.SetActive(true);

        ParticleManager.PlayEffect("RadialCheckComplete", transform.position);
        Pfx.Play();
        lander.PlayEffectBodyFlash();
        lander.PlayEffectRingOutFacingCamera();
        Pfx.Stop();

        // Set before the final shrink, so the object still exists for 0.25 s after isFinished
        // turns true.
        isFinished = true;

        transform.DOScale(0, 0.25f).SetEase(Ease.InBack).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}
