/*
 * Turns off the particle system's own emission and spawns particles one at a time from a
 * coroutine, each at a randomly picked Transform from Nodes. The wait between spawns is the
 * reciprocal of the emission module's rate-over-time curve, sampled at a random point, so the
 * inspector rate still sets the frequency. EmitIgnoreShape sets position and velocity directly
 * through EmitParams. Emit instead lets the shape module create the particle, reads the particle
 * buffer back, moves its last particle onto the node and writes the buffer back. Start caches the
 * ParticleSystem and sizes the buffer before the coroutine runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleSystemNodeEmitter : MonoBehaviour
{

    public List<Transform> Nodes = new List<Transform>();
    [Tooltip("Saves performance")]
    public bool IgnoreShape;

    ParticleSystem System;
    ParticleSystem.Particle[] Cache = new ParticleSystem.Particle[0];

    void Start()
    {
        System = GetComponent<ParticleSystem>();
        ParticleSystem.EmissionModule em = System.emission;
        em.enabled = false;
        // Sized to maxParticles so GetParticles can return every live particle in one call.
        Cache = new ParticleSystem.Particle[System.main.maxParticles];

        StartCoroutine(HandleEmission());
    }

    IEnumerator HandleEmission()
    {
        while (true)
        {
            ParticleSystem.EmissionModule emission = System.emission;
            ParticleSystem.MinMaxCurve rate = emission.rateOverTime;

            // A constant rate gives the same value every time; a curve or two-constant rate gives
            // a different interval on each spawn.
            float thisRate = rate.Evaluate(Random.Range(0f, 1f));
            // With a zero rate nothing is emitted, and the rate is checked again next frame.
            if (thisRate == 0)
            {
                yield return null;
                continue;
            }

            // For example, a rate of 20 waits 0.05 s. Rates below 0.01, including negative ones,
            // become 0.01, which is a 100 s wait.
            thisRate = Mathf.Max(0.01f, thisRate);
            float waitFor = 1f / thisRate;
            yield return new WaitForSeconds(waitFor);

            // Resized when maxParticles changes at runtime, so Emit's GetParticles call still fits
            // every particle.
            if (Cache == null || Cache.Length != System.main.maxParticles)
            {
                Cache = new ParticleSystem.Particle[System.main.maxParticles];
            }

            if (IgnoreShape)
            {
                EmitIgnoreShape();
            }
            else
            {
                Emit();
            }
        }
    }

    public Transform RandomNode()
    {
        // Random.Range with int arguments excludes the upper bound, so every entry is equally
        // likely. An entry may be null, and both emit paths check for that.
        Transform node = Nodes[Random.Range(0, Nodes.Count)];
        return node;
    }

    public void EmitIgnoreShape()
    {
        ParticleSystem.MainModule main = System.main;
        ParticleSystem.MinMaxCurve startSpeed = main.startSpeed;
        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();

        Transform randomNode = RandomNode();

        if (randomNode != null)
        {
            // In local simulation space the node's localPosition is used as is, so it only lines
            // up when the node's parent shares this system's space.
            emitParams.position = System.main.simulationSpace == ParticleSystemSimulationSpace.Local ? randomNode.localPosition : randomNode.position;
            // The direction is the node's forward rotated by this object's rotation. The speed is
            // sampled from the startSpeed curve.
            emitParams.velocity = (transform.rotation * randomNode.forward).normalized * startSpeed.Evaluate(Random.Range(0f, 1f));
        }

        // With a null node, EmitParams carries no overrides and the particle uses the system's own
        // settings.
        System.Emit(emitParams, 1);
    }

    public void Emit()
    {
        // The shape module places this particle first, and the code below moves it onto the node.
        System.Emit(1);

        Transform randomNode = RandomNode();
        if (randomNode == null)
        {
            return;
        }

        int count = System.GetParticles(Cache);
        // The loop body runs only for index count - 1, the last particle in the buffer.
        for (int i = count - 1; i < count; i++)
        {
            ParticleSystem.Particle particle = Cache[i];
            // Rotates the shape-generated velocity by the node's local rotation.
            particle.velocity = randomNode.localRotation * particle.velocity;
            if (System.main.simulationSpace == ParticleSystemSimulationSpace.Local)
            {
                // In local space the shape offset is kept and shifted by the node. In world space
                // it is replaced outright by the node's position.
                particle.position += randomNode.localPosition;
            }
            else
            {
                particle.position = randomNode.position;
            }

            Cache[i] = particle;
        }

        // Send back to component.
        System.SetParticles(Cache, count);
    }
}
