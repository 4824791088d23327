/*
 * Every frame, including in the editor, adds a pull toward this object's position and a swirl
 * around its forward axis to each live particle's velocity. It then writes the particles back.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
[ExecuteInEditMode]
public class ParticlesVortex : MonoBehaviour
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
        if (Cache == null || Cache.Length != System.main.maxParticles)
        {
            Cache = new ParticleSystem.Particle[System.main.maxParticles];
        }

        int count = System.GetParticles(Cache);

        for (int i = 0; i < count; ++i)
        {
            ParticleSystem.Particle local = Cache[i];

            Vector3 forward = (transform.position - local.position).normalized;
            Vector3 vortex = Vector3.Cross(forward, transform.forward).normalized;
            // Unlike ParticleVortexIn, the pull here has a fixed length of 1 and the swirl 0.5,
            // with no scale factor.
            local.velocity += (vortex*0.5f + forward);

            Cache[i] = local;
        }

        System.SetParticles(Cache, count);
    }
}
