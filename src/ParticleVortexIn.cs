/*
 * Every frame, including in the editor, reads the live particles and changes each one's velocity.
 * It adds a strong pull toward this object plus a weaker swirl around its forward axis, then
 * writes the particles back. Both terms grow with the object's world scale.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
[ExecuteInEditMode]
public class ParticleVortexIn : MonoBehaviour
{
    private ParticleSystem System;
    private ParticleSystem.Particle[] Cache;

    // Use this for initialization
    void Start()
    {
        this.System = GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
    void Update()
    {
        // The buffer is resized when maxParticles changes, so GetParticles can return every live
        // particle.
        if (Cache == null || Cache.Length != System.main.maxParticles)
        {
            Cache = new ParticleSystem.Particle[System.main.maxParticles];
        }

        int count = System.GetParticles(Cache);
        float scale = transform.lossyScale.magnitude;

        for (int i = 0; i < count; ++i)
        {
            ParticleSystem.Particle local = Cache[i];

            Vector3 forward = (transform.position - local.position).normalized;
            Vector3 vortex = Vector3.Cross(forward, transform.forward).normalized;
            
            local.velocity += (vortex * 0.5f + forward * 3.0f) * scale;

            Cache[i] = local;
        }

        System.SetParticles(Cache, count);
    }
}
