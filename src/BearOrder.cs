/*
 * A bear waiting for a ride. On enable it freezes physics, hides its order bubble, keeps turning
 * the bubble toward the main camera and hails by animation. StartOrderRequest stores the pickup
 * and dropoff zones and starts a stay-upright loop and a repeating hail effect that pops the
 * bubble in. CreatePassenger then replaces the bear with a BearPassenger prefab at the same pose,
 * hands it the zones and destroys this object.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BearOrder : Bear
{
    public PrefabNames pfbPassenger;
    public DropoffZone Pickup;
    public DropoffZone Dropoff;
    public Transform tfmOrderBubble;
    private Vector3 orderBubbleScale;

    private float LastHail = 0f;

    protected override void OnEnable()
    {
        base.OnEnable();

        TypedObjectTracking<BearOrder>.OnEnable(this);

        // Remembers the bubble's authored scale for DoHailEffect to grow back to; with bubbles
        // disabled the target is zero, so the bubble stays hidden.
        orderBubbleScale = tfmOrderBubble.localScale;

        if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.DisableBearOrderBubbles)
        {
            orderBubbleScale = Vector3.zero;
        }

        tfmOrderBubble.transform.localScale = Vector3.zero;

        // Started by name so that CreatePassenger can stop it by the same name.
        StartCoroutine("DoOrderFollowCamera");

        // A kinematic body keeps physics from moving the bear while it waits.
        body.isKinematic = true;

        StopThink();

        Animator ator = GetComponentInChildren<Animator>();
        if (ator != null)
        {
            ator.SetTrigger("HailTaxi");
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        TypedObjectTracking<BearOrder>.OnDisable(this);
    }

    protected virtual void OnDestroy()
    {

    }

    private void Update()
    {
        if (animator == null)
        {
            return;
        }

        GameSettings settings = SingletonMonoBehaviourOnDemand<GameSettings>.Instance;

        // With HailOnThrust, a hair-trigger press on any tracked controller makes the bear hail
        // that frame; otherwise it hails every 5 s, the first time once Time.time passes 5.
        if (settings.HailOnThrust)
        {
            List<PlayerControllerInput> pcis = TypedObjectTracking<PlayerControllerInput>.Instances;
            foreach (PlayerControllerInput pci in pcis)
            {
                if (pci == null)
                {
                    continue;
                }

                if (pci.DeviceGetHairTriggerDown())
                {
                    animator.SetTrigger("HailTaxi");
                }
            }
        }
        else
        {
            if (Time.time > LastHail + 5f)
            {
                LastHail = Time.time;
                animator.SetTrigger("HailTaxi");
            }
        }

    }

    private IEnumerator DoOrderFollowCamera()
    {
        Camera cam = Player.Instance.mainCamera;
        Transform tfm = cam.transform;

        while (true)
        {
            Vector3 lookTarget = tfm.position;
            lookTarget.y = tfmOrderBubble.position.y;
            tfmOrderBubble.transform.LookAt(lookTarget);
            yield return null;
        }
    }

    private IEnumerator DoHailEffect()
    {
        // Grows the bubble to the remembered scale over 0.3 s before the hail loop begins.
        yield return tfmOrderBubble.transform.DOScale(orderBubbleScale, 0.3f).SetEase(Ease.OutBack).WaitForCompletion();

        yield return new WaitForSeconds(0.5f);

        Transform tfmBear = transform.Find("Bear");

        while (true)
        {
            AudioManager.PlayEvent("bear_pass_hail_taxi", transform.position);

            float punchTime = 0.9f;
            tfmOrderBubble.transform.DOPunchScale(Vector3.up * 0.1f, punchTime, 10, 1f);
            tfmOrderBubble.transform.DOPunchPosition(Vector3.up * 0.4f, punchTime, 10, 1f);

            if (tfmBear != null)
            {
                // Jumps in place, one hop 1.5 units high, over 0.36 s (0.9 × 0.4).
                tfmBear.transform.DOJump(tfmBear.position, 1.5f, 1, punchTime * 0.4f);
            }

            // The loop runs until the object is destroyed and repeats every 2.5 to 6 s.
            yield return new WaitForSeconds(Random.Range(2.5f, 6f));
        }
    }

    public virtual void StartOrderRequest(DropoffZone pickupZone, DropoffZone dropoffZone)
    {
        this.Pickup = pickupZone;
        this.Dropoff = dropoffZone;
        StopThink();
        thinkFunc = DoStayUpright();
        StartCoroutine(thinkFunc);
        StartCoroutine(DoHailEffect());
    }

    public virtual BearPassenger CreatePassenger()
    {
        StopCoroutine("DoOrderFollowCamera");
        StopThink();
        tfmOrderBubble.transform.DOScale(Vector3.zero, 0.5f);
        // The passenger takes this bear's position and rotation and receives the stored zones
        // before this object is destroyed.
        GameObject go = PrefabManager.Instantiate(pfbPassenger);
        go.transform.position = transform.position;
        go.transform.rotation = transform.rotation;
        BearPassenger bp = go.GetComponent<BearPassenger>();
        bp.StartMission(Pickup, Dropoff);

        // Destroy is deferred to the end of the frame, so bp is still returned normally.
        Destroy(this.gameObject);

        return bp;
    }

    private IEnumerator DoStayUpright()
    {
        while (true)
        {
            // Re-runs DoUpright half a second after each run finishes.
            yield return DoUpright();

            yield return new WaitForSeconds(0.5f);
        }
    }
}
