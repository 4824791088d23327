/*
 * Attaches the "Music" particle effect to this object on start, placing it at a fixed local
 * offset, rotation and unit scale when the manager returns an effect.
 */
using UnityEngine;

public class StructureSpawnBarParticles : MonoBehaviour
{
    void Start()
    {
        var pfx = ParticleManager.PlayEffectAttachTransform("Music", transform);
        if (pfx != null)
        {
            pfx.transform.localPosition = new Vector3(2.01f, 3.46f, -2.26f);
            pfx.transform.localRotation = Quaternion.Euler(270, 0, 0);
            pfx.transform.localScale = Vector3.one;
        }
    }
}
