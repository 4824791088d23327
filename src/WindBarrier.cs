/*
 * Pushes a Lander out along this object's up axis when it enters the trigger, except in
 * BulletHell. A barrier flagged titleRespawnBarrier respawns the lander instead while in Title.
 * Leaving the trigger stops the wind particles at once and, half a second later, every coroutine
 * on this component. The particles field is shared, so a new push stops the previous effect first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class WindBarrier : MonoBehaviour
{
    public bool titleRespawnBarrier = false;

    ParticleSystem particles = null;

    public void OnTriggerEnter(Collider collider)
    {
        if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.BulletHell)
            return;

        int PlayerMask = LayerMask.GetMask("Lander");
        if (!collider.gameObject.IsInLayerMask(PlayerMask))
            return;


        Lander lander = collider.gameObject.GetComponent<Lander>();
        if (lander == null)
            return;

        if (titleRespawnBarrier && SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState  == GameState.Title)
        {
            lander.Respawn();
            return;
        }

        if (lander.controller != null)
            lander.controller.DoHapticPulsateLong(0.5f);

        lander.PlayEffectTwirlFlare();

        Rigidbody body = lander.GetComponent<Rigidbody>();
        if (body == null)
            return;

        StartCoroutine(DoEject(body));
    }

    public void OnTriggerExit(Collider collider)
    {
        if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.BulletHell)
            return;

        if (!collider.gameObject.IsInLayerMask(LayerMask.GetMask("Lander")))
            return;

        StartCoroutine(DoDelayedCancel());
    }

    void KillWindParticles()
    {
        if (particles != null) {
            var particlesEmission = particles.emission;
            particlesEmission.enabled = false;
            particles.Stop();
        }
        particles = null;
    }

    public IEnumerator DoDelayedCancel()
    {
        KillWindParticles();

        yield return new WaitForSeconds(0.5f);
        // Stops every coroutine on this component, including a running DoEject and this one.
        StopAllCoroutines();
    }

    public IEnumerator DoEject(Rigidbody body)
    {
        KillWindParticles();

        particles = ParticleManager.PlayEffect("WindBarrier", body.transform.position, Quaternion.LookRotation(transform.right));
        if (particles != null)
        {   
            particles.Emit(8);
            var particlesEmission = particles.emission;
            particlesEmission.enabled = true;
        }

        AudioManager.PlayEvent("wind_gust", body.transform.position);

        // Force starts at 2300 and grows by 25000 per second, so it is about 27300 after 1 s and
        // 52300 after 2 s. Each frame it is scaled by deltaTime and applied as acceleration for up
        // to 10 s, while speed is capped at 25.
        float timer = 10f;
        float force = 2300f;
        float gain = 25000f;
        while (timer > 0f)
        {
            timer -= Time.deltaTime;
            body.AddForce(transform.up * force * Time.deltaTime, ForceMode.Acceleration);
            force += gain * Time.deltaTime;

            // keep things sane!
            if (body.velocity.SafeMagnitude() > 25f)
                body.velocity = body.velocity.SafeNormalize() * 25f;

            yield return null;
        }


        KillWindParticles();
    }
}
