/*
 * Honey pickup that times out on its own and, when collected, leaves a detached trail behind it.
 * NextPickupPitch is shared with other pickups to raise the collect sound's pitch when pickups
 * come in quick succession. On collection the trail is unparented and moved each frame to follow
 * the pickup, then the collecting volume, before it is destroyed.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class PickupHoney : Pickup
{
    public TrailRenderer HoneyTrail;

    private static float lastPickupTime = 0f;

    private bool CancelDestroy = false;

    /// <summary>
    /// Steps through AudioManager.Pitches for pickups taken less than 2 seconds apart, clamped at
    /// the last entry. Example: after a pause the counter goes to 1 and then resets to 0, giving
    /// Pitches[0]; the next call within 2 seconds gives Pitches[1], and so on.
    /// </summary>
    public static float NextPickupPitch()
    {
        pitchCount++;
        if (Time.time - lastPickupTime > 2f)
        {
            lastPickupPitch = 1f;
            pitchCount = 0;
        }
        lastPickupTime = Time.time;

        float ret = AudioManager.Instance.Pitches[Mathf.Min(AudioManager.Instance.Pitches.Length - 1, pitchCount)];
        return ret;
    }

    private static float lastPickupPitch = 1f;
    private static int pitchCount = 0;

    protected override void OnEnable()
    {
        base.OnEnable();
        TypedObjectTracking<PickupHoney>.OnEnable(this);
        HoneyTrail.enabled = false;
        // Uncollected honey disappears after 10 seconds.
        StartCoroutine(DoAutoDestroy(10f));
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        TypedObjectTracking<PickupHoney>.OnDisable(this);
    }

    /// <summary>
    /// Empty override so the base Pickup.Update does not run for honey.
    /// </summary>
    protected override void Update () { }

    public override void OnCollectStart(PickupCollectionVolume volume)
    {
        base.OnCollectStart(volume);
        HoneyTrail.enabled = true;

        StartCoroutine(DoTrailFollowOrb(volume.gameObject));
        // Timed removal of the trail; the trail is unparented below, so destroying the pickup does
        // not take it along.
        Destroy(HoneyTrail.gameObject, 2f);
    }

    IEnumerator DoTrailFollowOrb(GameObject obj)
    {
        Transform honeyTransform = HoneyTrail.transform;
        HoneyTrail.enabled = true;
        honeyTransform.SetParent(null);

        var gameObjectReference = gameObject;

        // Follows the pickup until it is destroyed; Unity's null check reports a destroyed object
        // as null.
        while (gameObjectReference != null)
        {
            if (honeyTransform == null)
                break;

            honeyTransform.position = transform.position;
            yield return null;
        }

        float until = Time.time + 0.5f;

        while (Time.time < until)
        {
            if (honeyTransform == null)
                break;

            yield return null;

            // Over the final half second the trail length decays toward zero while the trail
            // sticks to the volume.
            HoneyTrail.time = Mathf.Lerp(HoneyTrail.time, 0, Time.deltaTime*5f);
            honeyTransform.position = obj.transform.position;
        }

        Destroy(HoneyTrail.gameObject);
    }

    IEnumerator DoAutoDestroy(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        if (CancelDestroy)
            yield break;

        yield return transform.DOScale(0f, 0.25f).WaitForCompletion();

        Destroy(gameObject);
    }
}
