/*
 * A proximity fuse for a mine. Each frame until it fires, it looks for lander colliders within 5
 * units and then starts the parent mine's non-instant detonation once.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

[SelectionBase]
public class BanditMineTrigger : MonoBehaviour
{
    private bool triggered;
    private LayerMask landerMask;

    /// <summary>
    /// A fixed buffer avoids allocating each frame; only whether the count is above zero matters,
    /// so finding more than 16 hits changes nothing.
    /// </summary>
    private Collider[] ColliderCache = new Collider[16];

    private void Start()
    {
        this.landerMask = LayerMask.GetMask("Lander");
    }

    private void Update()
    {
        if (triggered) return;

        // Collide counts lander trigger colliders as well as solid ones.
        var count = Physics.OverlapSphereNonAlloc(
            transform.position,
            radius: 5.0f,
            results: ColliderCache,
            layerMask: this.landerMask,
            QueryTriggerInteraction.Collide);

        if (count > 0)
        {
            triggered = true;
            var mine = GetComponentInParent<BanditMine>();
            mine.TriggerDetonation();
        }
    }
}
