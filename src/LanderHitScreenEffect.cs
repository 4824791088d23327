/*
 * Reacts to a lander hitting an arcade machine. While enabled it loops an ambient sound. A lander
 * collision, at most once per second, sends a short haptic pulse, flashes a static shader value on
 * the sprite and counts the hit in the analytics session.
 */
using DG.Tweening;
using UnityEngine;

public class LanderHitScreenEffect : MonoBehaviour
{
    public LayerMask LanderMask;
    public SpriteRenderer Renderer;

    private float LastHitAt = 0.0f;
    private AudioSource AmbientLoop = null;

    private void OnEnable ()
    {
        if (AmbientLoop == null) {
            AmbientLoop = AudioManager.PlayEventAttachTransform("amb_arcade", transform);
        } else {
            AmbientLoop.Play();
        }
    }

    private void OnDisable ()
    {
        if (AmbientLoop != null) {
            AmbientLoop.Stop();
        }
    }

    private void OnCollisionEnter (Collision collision)
    {
        // One-second cooldown: after a hit at 3.0 s, a hit at 3.4 s is ignored and one at 4.0 s is
        // accepted.
        if ( Time.time < LastHitAt + 1.0f ) {
            return;
        }

        var collider = collision.collider;
        if (!collider.gameObject.IsInLayerMask(LanderMask)) {
            return;
        }

        var lander = collider.GetComponentInParent<Lander>();
        if (lander != null && lander.controller != null) {
            lander.controller.DoHapticPulsateShort(0.25f);
        }

        LastHitAt = Time.time;

        var mat = Renderer.material;
        mat.SetFloat("_StaticIntensity", 1.0f);
        mat.DOFloat(0.15f, "_StaticIntensity", 1.0f);

        if (AnalyticsManager.CurrentSession != null) {
            AnalyticsManager.CurrentSession.TimesHitArcadeMachine++;
        }
    }
}
