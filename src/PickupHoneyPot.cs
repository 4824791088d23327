/*
 * Honey pot pickup that faces the camera and bounces in place until collected, then spills a
 * random number of reward pickups straight into the collecting volume. The bounce coroutine loops
 * for the object's lifetime, with a random 0.2–0.5 second pause between bounces.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class PickupHoneyPot : Pickup
{
    public GameObject honeyPot;
    public GameObject pfbPickupReward;

    private void Start()
    {
        Vector3 lookDir = Player.Instance.mainCamera.transform.position - transform.position;
        // Flattened to the XZ plane so the pot only turns around the vertical axis.
        lookDir = lookDir.FlattenXZ().normalized;
        transform.rotation = Quaternion.LookRotation(lookDir);

        StartCoroutine(DoBounceyAnim());
    }

    public override void OnCollectStart(PickupCollectionVolume volume)
    {
        // Integer Random.Range excludes the upper bound, so this gives 3, 4 or 5 rewards.
        int count = Random.Range(3, 6);
        for (int i = 0; i < count; ++i)
        {
            var go = pfbPickupReward;
            var o = Instantiate(go, transform.position, Quaternion.identity);
            Pickup pickup = o.GetComponent<Pickup>();
            // With a null volume the rewards are spawned but left uncollected.
            if (volume != null)
                volume.Collect(pickup);
        }

        base.OnCollectStart(volume);
    }

    IEnumerator DoBounceyAnim()
    {
        while (true)
        {
            float sleep = Random.Range(0.2f, 0.5f);

            yield return new WaitForSeconds(sleep);

            // Completing leftover tweens first snaps the pot back to its end pose before the next
            // bounce starts.
            honeyPot.transform.DOKill(true);

            float bounceTime = 1f;
            honeyPot.transform.DOPunchRotation(Vector3.one * 5f, bounceTime, 5, 1f);
            honeyPot.transform.DOPunchScale(Vector3.up * 0.2f, bounceTime, 5, 1f);
            // Jumping to its current position makes the pot hop twice and land where it started.
            yield return honeyPot.transform.DOJump(honeyPot.transform.position, 0.5f, 2, bounceTime, false).WaitForCompletion();
        }
    }
}
