/*
 * On any trigger contact it destroys a Goop-layer object it touches; on a non-trigger contact it
 * plays hit effects, hides and freezes itself, and destroys itself after the effect's longest
 * start lifetime.
 */
using UnityEngine;

public class LanderCannonShot : MonoBehaviour
{
    public ParticleSystem hitEffects;

    public void OnTriggerEnter(Collider collider)
    {
        int mask = LayerMask.GetMask("Goop");
        if (collider.gameObject.IsInLayerMask(mask))
        {
            GameObject.Destroy(collider.gameObject);
        }

        if (collider.isTrigger) {
            return;
        }

        hitEffects.Play();
        GetComponent<Collider>().enabled = false;
        GetComponent<Renderer>().enabled = false;
        GetComponent<Rigidbody>().isKinematic = true;
        float destroyInSeconds = hitEffects.main.startLifetime.constantMax;
        GameObject.Destroy(gameObject, destroyInSeconds);
    }
}
