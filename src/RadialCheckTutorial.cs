/*
 * Drives a ring-shaped progress indicator. SetProgress writes a fill value into the ring
 * material's "_Filled" property. SetEmpty resets that value to 0 with a small punch animation.
 * SetComplete fills it to 1 with a larger punch, a sound, particle bursts and effects on the first
 * tracked Lander.
 */
using UnityEngine;
using DG.Tweening;
public class RadialCheckTutorial : MonoBehaviour
{
    [System.NonSerialized]
    public bool isFinished;
    public Renderer RendererRing;
    public Renderer RendererRingOuter;
    public SpriteRenderer StarbearSpriteWink;
    public SpriteRenderer StarbearSpriteThumbsUp;
    public ParticleSystem Pfx;
    public Transform VisualNode;
    public void SetProgress(float x)
    {
        // Renderer.material gives this renderer its own material instance, so fill changes do not
        // reach other rings that share the asset.
        var mat = RendererRing.material;
        mat.SetFloat("_Filled",x);
    }

    public void SetEmpty()
    {
        var mat = RendererRing.material;
        mat.SetFloat("_Filled",0f);
        // DOComplete(true) jumps any running tween on the transform to its end first, so rapid
        // repeated calls start each punch from the rest pose instead of stacking offsets.
        RendererRingOuter.transform.DOComplete(true);
        RendererRingOuter.transform.DOPunchScale(Vector3.one*0.1f,0.1f,10,1f);
        transform.DOComplete(true);
        transform.DOPunchPosition(transform.up*-0.5f,0.1f,10,1f);
    }

    public void SetComplete()
    {
        var mat = RendererRing.material;
        mat.SetFloat("_Filled",1f);
        RendererRingOuter.transform.DOComplete(true);
        RendererRingOuter.transform.DOPunchScale(Vector3.one*0.3f,0.2f,10,1f);
        transform.DOComplete(true);
        transform.DOPunchPosition(transform.up*-1.5f,0.3f,10,1f);
        AudioManager.PlayEvent("play_ring_complete",transform.position);
        ParticleManager.PlayEffect("ShinyBurstLarge",transform.position);
        ParticleManager.PlayEffect("RadialCheckComplete",transform.position);
        // Uses the first tracked Lander, so at least one Lander must be enabled and tracked when
        // the ring completes, or the index lookup throws.
        var lander = TypedObjectTracking<Lander>.Instances[0];
        lander.PlayEffectPingAntenna();
        lander.PlayEffectRingOutFacingCamera();
        lander.PlayEffectBodyFlash(1f);

    }


    
}
