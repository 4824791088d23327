/*
 * Golden bear fragment that expires on its own. When collected, it either feeds the first tracked
 * golden bear or starts a coin frenzy directly. On enable it registers with TypedObjectTracking,
 * which the bear uses to clear leftover fragments, and it starts a timer that shrinks and destroys
 * it after GameSettings.GoldenBearFragmentLifetime.
 */
using System;
using System.Collections;
using UnityEngine;
using DG.Tweening;

public class PickupGoldenBearFragment : Pickup
{
    public TrailRenderer HoneyTrail;

    protected override void OnEnable()
    {
        base.OnEnable();
        TypedObjectTracking<PickupGoldenBearFragment>.OnEnable(this);
        HoneyTrail.enabled = false;

        StartCoroutine(DoDestruct());
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        TypedObjectTracking<PickupGoldenBearFragment>.OnDisable(this);
    }

    IEnumerator DoDestruct()
    {
        yield return new WaitForSeconds(SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GoldenBearFragmentLifetime);
        // The collider is turned off before the shrink so a fragment on its way out cannot be
        // collected.
        selfCollider.enabled = false;
        yield return transform.DOScale(Vector3.zero, 0.4f).SetEase(Ease.InElastic).WaitForCompletion();
        Destroy(gameObject);
    }

    public override void OnCollectEnd(PickupCollectionVolume volume)
    {
        if (AnalyticsManager.CurrentSession != null)
            AnalyticsManager.CurrentSession.FragmentsCollected++;

        // With the immediate-start option a single fragment starts the frenzy, at the first bear's
        // position if one exists and otherwise at the fragment's own position.
        if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameOptionGoldenBearsImmediateStart)
        {
            Vector3 posFrenzy = transform.position;
            var bears = TypedObjectTracking<PickupGoldenBear>.Instances;
            if (bears.Count > 0)
                posFrenzy = bears[0].transform.position;

            SingletonMonoBehaviourOnDemand<PickupManager>.Instance.SpawnCoinFrenzy(posFrenzy);
            Destroy(gameObject);
            return;
        }

        var instances = TypedObjectTracking<PickupGoldenBear>.Instances;
        // With no bear to feed, the fragment is simply destroyed.
        if (instances.Count <= 0)
        {
            Destroy(gameObject);
            return;
        }

        var bear = instances[0];
        bear.AddFragment();

        Destroy(gameObject);
    }
}
