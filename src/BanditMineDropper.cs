/*
 * An enemy that drops in from above, fires a burst of mines onto a spinning carrier, then stands
 * and laughs until it leaves. OnEnable starts DoAI by name and schedules an exit 25 s later.
 * LandingSequence stops the AI during the fall and restarts it from the fall tween's completion.
 * Each Shoot spawns a mine, tweens it to its target and arms it there, parents it to the carrier
 * and keeps its colliders off for a while. A missile hit stops every coroutine and runs the death
 * sequence; StopCoroutine by name only matches runs started by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[SelectionBase]
public class BanditMineDropper : MonoBehaviour
{
    public GameObject pfbDestroyReward;
    public Transform tfmTurretPivot;
    public Transform tfmLaunchPoint;
    public Transform tfmExclamationPoint;
    public BanditMineRotator rotator;
    public Animator animator;

    /// <summary>
    /// Created on the first landing and reused by later ones.
    /// </summary>
    private WorldQuery bearPushQuery;
    private LayerMask bearPushMask;

    public void OnEnable()
    {
        TypedObjectTracking<BanditMineDropper>.OnEnable(this);

        StartCoroutine("DoAI");

        float TimeSelfDestruct = 25.0f;
        // The callback checks the captured reference against null, because Unity reports a
        // destroyed component as null; a dropper that already died is then left alone.
        var behavior = this;
        DOVirtual.DelayedCall(TimeSelfDestruct, delegate
        {
            if (behavior == null) return;
            behavior.StartCoroutine(behavior.DoSelfDestruct());
        }, ignoreTimeScale: false);

        tfmExclamationPoint.gameObject.SetActive(false);

        if (animator != null) animator.SetTrigger("StandingIdle");
    }

    public void OnDisable()
    {
        // Killing transform tweens stops a pending fall or exit tween from calling back into a
        // disabled object.
        transform.DOKill();
        TypedObjectTracking<BanditMineDropper>.OnDisable(this);
    }

    public void LandingSequence()
    {
        // The current local position is the landing spot; the dropper jumps 200 units up and falls
        // back over 4 s.
        Vector3 dest = transform.localPosition;
        Vector3 source = transform.localPosition + Vector3.up * 200;
        transform.localPosition = source;
        StopCoroutine("DoAI");

        AudioManager.PlayEvent(
            "bandit_mines_spawn", transform.position);

        transform.DOLocalMove(dest, 4.0f, snapping: false)
            .SetEase(Ease.OutCirc).OnComplete(delegate
        {
            StartCoroutine("DoAI");
        });

        if (bearPushQuery == null)
        {
            bearPushQuery = new WorldQuery();
            bearPushMask = LayerMask.GetMask("Friendly");
        }

        // Bears within 2.5 units of the landing spot are pushed when the fall starts, not when it
        // ends.
        float pushRadius = 2.5f;
        Vector3 pos = dest;
        bearPushQuery.ScanSphereByComponent<Bear>(dest, pushRadius, bearPushMask, QueryTriggerInteraction.Ignore);

        foreach (var bearHit in bearPushQuery.results)
        {
            var bear = bearHit.GetComponent<Bear>();
            bear.SoftPushAway(pos, pushRadius);
        }
    }

    public IEnumerator DoSelfDestruct()
    {
        StopCoroutine("DoAI");
        AudioManager.PlayEvent("bandit_mines_despawn", transform.position);
        // Killing tweens stops a landing fall whose completion would restart the AI during the
        // exit.
        transform.DOKill();
        transform.DOMoveY(transform.position.y + 3.0f, 0.30f)
            .SetEase(Ease.InBack).OnComplete(delegate
        {
            Destroy(gameObject);
        });
        // The blip plays 0.1 s into the 0.3 s rise.
        yield return new WaitForSeconds(0.1f);
        ParticleManager.PlayEffect("BlipEnemy", transform.position);
    }

    public IEnumerator DoAI()
    {
        // A random 1 to 2 s delay before the first shot.
        yield return new WaitForSeconds(UnityEngine.Random.Range(1.0f, 2.0f));

        int count = GameSettings.Instance.BanditMineDropperShots;
        float height = GameSettings.Instance.BanditMineHeight;
        float wide = GameSettings.Instance.BanditMineWide;

        if (animator != null) animator.SetTrigger("DroppingMines");

        AudioManager.PlayEvent("bandit_evil_laugh", transform.position);

        rotator.StartRotation();

        float timeTotal = 5.0f;
        // The shots are spread over 5 s. With 4 shots, timeStep is 1.25 s and the last shot fires
        // at 3.75 s, because no wait follows it.
        float timeStep = timeTotal / count;

        for (int i = 0; i < count; i++)
        {
            Vector3 basePoint = transform.position + Vector3.up * height;
            // Every shot aims at the same point, height up and wide along the flattened forward;
            // the carrier's spin then moves the parented mines around.
            Vector3 randomOfs = (transform.forward).FlattenXZ() * wide;
            Vector3 target = basePoint + randomOfs;
            Shoot(target, tfm: rotator.transform);

            if (i < count - 1) yield return new WaitForSeconds(timeStep);
        }

        yield return new WaitForSeconds(0.4f);

        if (animator != null) animator.SetTrigger("StandingIdle");

        yield return new WaitForSeconds(3.0f);

        // Detaching keeps the carrier and its mines in the scene after the dropper leaves; the
        // carrier then removes itself once it holds no mines.
        rotator.transform.SetParent(null);
        rotator.StartListenDeath();

        // Repeats until self-destruct or a missile hit stops the coroutine.
        while (true)
        {
            if (animator != null) animator.SetTrigger("StandingLaugh");
            AudioManager.PlayEvent("bandit_evil_laugh", transform.position);

            yield return new WaitForSeconds(UnityEngine.Random.Range(5.0f, 20.0f));
        }
    }

    public void OnCollisionEnter(Collision collision)
    {
        var missile = collision.collider.GetComponent<BanditMissile>();
        if (missile != null)
        {
            // Also stops a pending exit. Turning the collider off means a second missile cannot
            // start the sequence again.
            StopAllCoroutines();
            GetComponent<Collider>().enabled = false;
            StartCoroutine("DoDeathSequence");
        }
    }

    public IEnumerator DoDeathSequence()
    {
        ParticleManager.PlayEffect("placeholder", transform.position);

        int rewards = UnityEngine.Random.Range(8, 12);
        rewards = 0;

        for (int i = 0; i < rewards; i++)
        {
            var obj = Instantiate(pfbDestroyReward);
            // Each reward appears within 0.5 units of a point 1 unit above the dropper and is
            // flung mostly upward.
            obj.transform.position = transform.position + Vector3.up * 1.0f + UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(0.0f, 0.5f);
            var body = obj.GetComponent<Rigidbody>();
            body.isKinematic = false;
            body.velocity = Vector3.up * UnityEngine.Random.Range(5.0f, 10.0f) + UnityEngine.Random.onUnitSphere * 7.5f;
            yield return null;
        }

        Destroy(gameObject);
    }

    public void DebugDoExit()
    {
        StartCoroutine(DoSelfDestruct());
    }

    public void DebugShoot()
    {
        // Aims at the first tracked lander.
        var lander = TypedObjectTracking<Lander>.Instances[0];
        Shoot(lander.gameObject.transform.position);
    }

    /// <summary>
    /// A null tfm leaves the mine at the scene root.
    /// </summary>
    public void Shoot(Vector3 target, Transform tfm = null)
    {
        GameObject obj = PrefabManager.Instantiate(
                PrefabNames.BanditMine, tfmLaunchPoint.position, tfmLaunchPoint.rotation);

        BanditMine projectile = obj.GetComponent<BanditMine>();

        obj.transform.localScale = Vector3.zero;
        // The mine reaches its target in 0.23 s and is armed there, long before the 0.75 s elastic
        // grow to a random scale of 1 to 1.2 finishes.
        obj.transform.DOScale(UnityEngine.Random.Range(1.0f, 1.2f), 0.75f).SetEase(Ease.OutElastic);
        obj.transform.DOMove(target, 0.23f).SetEase(Ease.OutQuint)
            .OnComplete(delegate
        {
            projectile.SetArmed();
        });

        // Attach to rotating parent transform, so it won't stay up in the air thinking it still has a target.
        obj.transform.SetParent(tfm);

        ParticleManager.PlayEffect(
            "LanderBurstRays", tfmLaunchPoint.transform.position, tfmLaunchPoint.transform.rotation);

        AudioManager.PlayEvent(
            "bandit_mines_appear", this.transform.position);

        tfmTurretPivot.DOPunchRotation(Vector3.right * 35.0f, 0.5f, 10, 1.0f);

        StartCoroutine(DoTemporarilyDisableCollider(obj));
    }

    /// <summary>
    /// For 1.25 s after launch the mine collides with nothing; the null check skips colliders
    /// destroyed in that time.
    /// </summary>
    private IEnumerator DoTemporarilyDisableCollider(GameObject projectile)
    {
        var colliders = projectile.GetComponentsInChildren<Collider>();

        foreach (var collider in colliders)
        {
            collider.enabled = false;
        }

        yield return new WaitForSeconds(1.25f);

        foreach (var collider in colliders)
        {
            if (collider != null)
            {
                collider.enabled = true;
            }
        }
    }
}
