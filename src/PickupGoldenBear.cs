/*
 * Assembles a golden bear from collected fragments and turns it into a collectible that triggers a
 * coin frenzy. AddFragment counts fragments toward GameSettings.GoldenBearFragments. Each partial
 * count briefly shows the bear at a proportional scale, and the final fragment enables its
 * collider and removes all remaining tracked fragments. The bear registers with
 * TypedObjectTracking so that fragments can find it, and it starts hidden and uncollectable on
 * enable.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class PickupGoldenBear : Pickup
{
    public TrailRenderer HoneyTrail;

    /// <summary>
    /// Fragments added so far; nothing shown lowers it, Reset included.
    /// </summary>
    private int count = 0;

    protected override void OnEnable()
    {
        base.OnEnable();
        TypedObjectTracking<PickupGoldenBear>.OnEnable(this);
        HoneyTrail.enabled = false;
        selfCollider.enabled = false;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        TypedObjectTracking<PickupGoldenBear>.OnDisable(this);
    }

    /// <summary>
    /// True only at exactly the configured count; further fragments push the count past it and make
    /// this false.
    /// </summary>
    public bool IsFull()
    {
        return this.count == SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GoldenBearFragments;
    }

    public void Reset()
    {
        selfCollider.enabled = false;
        // Zero scale hides the bear until the next fragment rescales it.
        transform.localScale = Vector3.zero;
    }

    public void AddFragment()
    {
        this.count++;
        // Past the target, extra fragments are still counted but change nothing else.
        if (this.count > SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GoldenBearFragments)
            return;

        GamePopupMessage.Popup(transform.position + Vector3.up * 0.5f, string.Format("FRAGMENT {0}/{1}", count, SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GoldenBearFragments), Color.white, 1f)
            .Lift(2.5f, 1.35f)
            .Timer(1.5f);

        if (this.count == SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GoldenBearFragments)
        {
            // Only from this point can a collection volume hit the bear.
            this.selfCollider.enabled = true;

            // Kills the shrink tween left by earlier partial fragments so it cannot pull the bear
            // back to zero.
            transform.DOKill();
            transform.localScale = Vector3.one;
            transform.DOPunchScale(Vector3.one * 2f, 0.5f, 4, 0.5f);

            List<PickupGoldenBearFragment> fragments = TypedObjectTracking<PickupGoldenBearFragment>.Instances;
            // The destroy loop runs over a copy, so the tracked list can change as fragments are
            // disabled without breaking the enumeration.
            List<PickupGoldenBearFragment> fragmentsCopy = new List<PickupGoldenBearFragment>(fragments);

            foreach (PickupGoldenBearFragment frag in fragments)
            {
                ParticleManager.PlayEffect("ShinyBurst", frag.transform.position);
                ParticleManager.PlayEffectAttachTransform("SingleRingOut", frag.transform);
            }

            foreach (PickupGoldenBearFragment frag in fragmentsCopy)
            {
                Destroy(frag.gameObject);
            }
        }
        else
        {
            // Example: with 4 fragments required and 1 collected, the bear appears at scale 0.25,
            // then shrinks to zero over 0.5 seconds after a 2.5 second delay.
            float ratio = (float)count / (float)SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GoldenBearFragments;
            transform.DOKill();
            transform.localScale = Vector3.one * ratio;
            transform.DOScale(Vector3.zero, 0.5f).SetDelay(2.5f);
        }
    }

    public override void OnCollectEnd(PickupCollectionVolume volume)
    {
        ParticleSystem effect1 = ParticleManager.PlayEffect("ShinyBurst", transform.position);
        ParticleSystem effect2 = ParticleManager.PlayEffect("SingleRingOut", transform.position);
        if (effect1 != null)
            effect1.transform.localScale = Vector3.one * 3f;
        if (effect2 != null)
            effect2.transform.localScale = Vector3.one * 3f;
        
        SingletonMonoBehaviourOnDemand<PickupManager>.Instance.SpawnCoinFrenzy(transform.position);
        Destroy(gameObject);
    }
}
