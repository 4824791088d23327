/*
 * Catches collectible pickups along this object's path each frame and flies them into the player's
 * lander. Update sweeps a sphere from the previous position to the current one. It asks the
 * optional onFilter delegate about each uncollected Pickup and hands the accepted ones to Collect.
 * Collect marks the pickup collected and starts DoCollect on the pickup itself, which animates it
 * by its collectionAnim, plays burst effects at the first tracked Lander and then reports through
 * onCollected and Pickup.OnCollectEnd. Pickups can also call Collect directly to pull in objects
 * they spawn.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;

[SelectionBase]
public class PickupCollectionVolume : MonoBehaviour
{
    public delegate void CollectDelegate(PickupCollectionVolume volume, Pickup pickup);
    public delegate void FilterDelegate(PickupCollectionVolume volume, Pickup pickup, out bool result);
    
    /// <summary>
    /// Fixed buffer reused by SphereCastNonAlloc; hits beyond 64 in one frame are dropped.
    /// </summary>
    private RaycastHit[] Hits = new RaycastHit[64];
    private LayerMask Mask;
    /// <summary>
    /// Start point of the next sweep; it is updated every frame so each cast covers only the
    /// movement since the previous frame.
    /// </summary>
    private Vector3 LastPosition;

    /// <summary>
    /// Invoked at the end of DoCollect, right before the pickup's OnCollectEnd; both run only when
    /// a handler is attached and the lander still exists.
    /// </summary>
    public CollectDelegate onCollected;

    /// <summary>
    /// Optional veto: a handler sets its out parameter to false to keep a pickup from being
    /// collected this frame; the pickup is asked about again on later sweeps that hit it.
    /// </summary>
    public FilterDelegate onFilter;

    private void Start()
    {
        Mask = LayerMask.GetMask("Collectible");
        LastPosition = transform.position;
    }

    void Update()
    {
        // Sweeping along the movement, rather than testing overlap at the current position,
        // catches pickups the volume passed through between frames. The radius is 7 units and
        // trigger colliders are ignored.
        Vector3 delta = transform.position - LastPosition;
        int count = Physics.SphereCastNonAlloc(LastPosition, 7f, delta.normalized, Hits, delta.magnitude, Mask,
            QueryTriggerInteraction.Ignore);
        LastPosition = transform.position;

        for (int i = 0; i < count; ++i)
        {
            // Get components
            RaycastHit hit = Hits[i];
            Collider collider = hit.collider;
            GameObject gameObject = collider.gameObject;
            // A hit without a Pickup component, or one already collected or flagged dontPickup, is
            // skipped; the collected flag set in Collect stops a pickup from being collected twice
            // while it is still in later sweeps.
            Pickup pickup = gameObject.GetComponent<Pickup>();
            // If Pickup component is missing, something's wrong or we're not supposed to get it.
            if (pickup == null || pickup.collected || pickup.dontPickup)
                continue;

            // Call filter event if we have one. Filter can disallow pickup by setting this to false
            bool isAllowed = true;
            if (onFilter != null)
                onFilter(this, pickup, out isAllowed);
            if (isAllowed == false)
                continue;

            Collect(pickup);
        }
    }

    // This game object's CollectionVolume hit the Pickup object
    public void Collect(Pickup pickup)
    {
        // Set before anything else so the next Update sweep skips this pickup while its flight is
        // still running.
        pickup.collected = true;
        pickup.OnCollectStart(this);
        // The coroutine is hosted by the pickup rather than by this volume, so its lifetime
        // follows the pickup.
        pickup.StartCoroutine(DoCollect(pickup));
    }

    protected IEnumerator DoCollect(Pickup pickup, bool direct = true)
    {
        // An object can be destroyed while pickup is in progress
        if (pickup == null)
        {
            Debug.LogError("Pickup not found on start of DoCollect()");
            yield break;
        }

        // Unparented so that moving the body in world space is not affected by a parent's motion.
        pickup.transform.SetParent(null);

        Rigidbody body = pickup.GetComponent<Rigidbody>();
        // Pickups fly toward the first tracked Lander, not toward this volume's own position.
        var ourTransform = TypedObjectTracking<Lander>.Instances[0].transform;
        Vector3 posStart = pickup.transform.position;

        // Instant skips straight to the effects and callbacks.
        if (pickup.collectionAnim == Pickup.CollectionAnim.Instant)
        {
        }
        else if (pickup.collectionAnim == Pickup.CollectionAnim.Direct)
        {
            // Direct: a straight line over 0.15 seconds, retargeted each frame to the lander's
            // current position. At 60 fps t steps by about 0.11 per frame, so the flight takes
            // roughly nine frames.
            float timeMax = 0.15f;
            float time = 0f;
            while (time < timeMax)
            {
                if (!body || !ourTransform)
                    break;

                var t = time / timeMax;
                body.position = Vector3.Lerp(posStart, ourTransform.position, t);

                time += Time.deltaTime;
                yield return null;
            }
        }
        else if (pickup.collectionAnim == Pickup.CollectionAnim.Hermite)
        {
            // A random start tangent of length 30–50 makes each pickup curve off in its own
            // direction before homing in; the end tangent points from the lander back toward the
            // start position.
            Vector3 tanStart = Random.onUnitSphere * Random.Range(30f, 50f);
            Vector3 tanEnd = (posStart - ourTransform.position);

            float timeMax = Random.Range(0.4f, 0.9f);
            float time = 0f;
            while (time < timeMax)
            {
                if (!body || !ourTransform)
                    break;
                if (pickup == null)
                    yield break;

                var t = time / timeMax;
                Vector3 posEnd = ourTransform.position;
                // The offset is measured before the move; rotation is skipped when the body was
                // within 0.1 units of the lander (squared 0.01), so LookRotation is not given a
                // near-zero vector.
                Vector3 posOfs = posEnd - body.position;

                body.position = MathExtension.Hermite(posStart, posEnd, tanStart, tanEnd, t);
                if (posOfs.sqrMagnitude > 0.01f)
                    body.rotation = Quaternion.LookRotation(posEnd - body.position);

                time += Time.deltaTime;
                yield return null;
            }
        }

        if (pickup == null)
        {
            Debug.LogError("Pickup not found after pickup curve");
            yield break;
        }

        // If the lander is gone, no effects or callbacks run and the pickup is destroyed instead.
        if (ourTransform != null)
        {
            // Honey orb pickups, matched by object name, get the coin burst; everything else gets
            // the shiny burst plus a ring attached to the lander.
            if (pickup.gameObject.name.Contains("PfbPickupHoneyOrb"))
            {
                ParticleManager.PlayEffect("ShinyBurstCoins", ourTransform.position);
            }
            else
            {
                ParticleManager.PlayEffect("ShinyBurst", ourTransform.position);
                ParticleManager.PlayEffectAttachTransform("SingleRingOut", ourTransform);
            }

            if (onCollected != null)
            {
                onCollected(this, pickup);
                pickup.OnCollectEnd(this);
            }
        }
        // If the pickup object hasn't been destroyed already
        else if (pickup != null)
        {
            Destroy(pickup.gameObject);
        }
    }
}
