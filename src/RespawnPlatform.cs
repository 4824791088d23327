/*
 * Keeps a respawn platform in place until the player's lander enters TakeOff. It then raises the
 * takeoff event, turns off its collider and sinks 2 units while fading its beam and hologram over
 * 0.25 seconds. Finally it destroys itself.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

//-----------------------------------------------------------------------------
//-----------------------------------------------------------------------------
public class RespawnPlatform : MonoBehaviour
{
    public Renderer HologramRenderer = null;
    public Renderer BeamRenderer = null;

    private Lander PlayerLander = null;
    private Collider ColliderSelf = null;

    private void Start()
    {
        StartCoroutine(DoWaitForTakeoff());
        ColliderSelf = GetComponentInChildren<Collider>();

        // Takes the first tracked Lander as the player; at least one must be tracked by the time
        // Start runs.
        PlayerLander = TypedObjectTracking<Lander>.Instances[0];
    }

    private IEnumerator DoWaitForTakeoff()
    {
        // StartCoroutine runs up to the first yield at once, so this one-frame wait lets Start
        // finish setting ColliderSelf and PlayerLander before they are read.
        yield return null;

        while (PlayerLander.landerState != Lander.LanderState.TakeOff)
        {
            yield return null;
        }

        // Raised only when something has subscribed.
        if(SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderTakeOffRespawnPlatform != null)
        {
            SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderTakeOffRespawnPlatform.Invoke(PlayerLander);
        }

        ColliderSelf.enabled = false;

        float fadeOutTime = 0.25f;

        yield return new WaitForSeconds(0.2f);

        transform.DOMove(transform.position + (Vector3.down * 2f), fadeOutTime);

        // Renderer.material gives this renderer its own material instance, so the fade does not
        // touch other objects sharing the asset.
        var beamMat = BeamRenderer.material;
        beamMat.DOColor(Color.clear, "_ColorBot", fadeOutTime);

        var hologramMat = HologramRenderer.material;
        // Only the hologram tween is awaited; all three tweens share fadeOutTime, so they finish
        // together.
        yield return hologramMat.DOFloat(0f, "_Progress", fadeOutTime).WaitForCompletion();

        Destroy(gameObject, 0.01f);
    }
}
