/*
 * Keeps a world-space arrow pointing from a parent position toward a tracked transform. Each
 * frame, Update reads the positions of Face, Parent and Tracking. It places Arrow three units out
 * from Parent, or, when bouncing is enabled and the target is near, bobs it just short of the
 * target. A one-second hold on LastChangeAt stops it flickering between the two modes. Kill
 * shrinks the object and then destroys it, and MarkDestroyAfterMission ties Kill to the abort and
 * dropoff events.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Object = System.Object;

public class NotificationArrow : MonoBehaviour
{
    [ReadOnly]
    public Transform Face;
    [ReadOnly]
    public Transform Parent;
    [ReadOnly]
    public Transform Tracking;

    public bool DestroyIfTransformDestroyed;
    public bool RangeLimited;
    public AnimationCurve DestinationArrowBounce;
    public Transform Arrow;
    public bool EnableBounce;
    public float LastChangeAt;

    bool killed;
    bool bouncing;
    
    void OnEnable()
    {
        TypedObjectTracking<NotificationArrow>.OnEnable(this);
        // Cleared on each enable so that a pooled or re-enabled arrow can run its
        // shrink-and-destroy again.
        killed = false;
    }

    void OnDisable()
    {
        TypedObjectTracking<NotificationArrow>.OnDisable(this);
        
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnAbort -= OnAbortOrDropoff;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff -= OnAbortOrDropoff;
    }

    public void MarkDestroyAfterMission()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnAbort += OnAbortOrDropoff;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff += OnAbortOrDropoff;
    }

    void OnAbortOrDropoff(Lander lander, DropoffZone from, DropoffZone to)
    {
        Kill();
    }
        
    void Update()
    {
        // Runs before the null guard so an arrow whose target is gone still starts shrinking; Kill
        // ignores repeat calls, so calling it every frame is harmless.
        if (DestroyIfTransformDestroyed && Tracking == null)
        {
            Kill();
        }

        if (Face == null || Parent == null || Tracking == null || Arrow == null)
        {
            return;
        }

        var facePos = Face.position;
        var parentPos = Parent.position;
        var trackingPos = Tracking.position;

        Vector3 toTracking = trackingPos - parentPos;
        float distanceToTracking = toTracking.SafeMagnitude();

        Vector3 dirToTracking = toTracking.SafeNormalizeOr(Vector3.forward);

        Vector3 triggerOrigin = parentPos + dirToTracking * 3.0f;

        Vector3 pos = triggerOrigin;
        float oscillate = Mathf.Abs(Mathf.Sin(Time.time * 7.0f));
        // oscillate runs from 0 to 1 and repeats every π/7 ≈ 0.45 s, so this point sits between
        // 2.25 and 3.55 units short of the target along the same line.
        Vector3 posAlt = trackingPos - dirToTracking * 2.25f - dirToTracking * oscillate * 1.3f;

        bool desiredBouncing = EnableBounce && distanceToTracking < 10.0f;
        // A mode switch is allowed only once a full second has passed since the last one: with
        // LastChangeAt = 5, a change wanted at 5.5 waits until time passes 6.
        if (desiredBouncing != bouncing && Time.time > LastChangeAt + 1.0f)
        {
            bouncing = desiredBouncing;
            LastChangeAt = Time.time;
        }
        Arrow.position = bouncing ? posAlt : pos;
        Arrow.rotation = Quaternion.LookRotation(dirToTracking, Vector3.up);
        // Adds a 90° roll about the arrow's own forward axis after aiming it.
        Arrow.localRotation *= Quaternion.Euler(0, 0, 90);

        Vector3 toFace = (facePos - triggerOrigin).SafeNormalizeOr(Vector3.forward);
        Quaternion faceRot = Quaternion.LookRotation(toFace, Vector3.up);

        if (RangeLimited)
        {
            float distVis = 1.0f;
            if (distanceToTracking > 15.0f)
            {
                distVis = 0.0f;
            }
            // The blend factor 20·deltaTime is about 0.33 per frame at 60 fps, so past 15 units
            // the arrow eases toward zero scale, and inside that range it grows back to one.
            Arrow.localScale = Vector3.Lerp(Arrow.localScale, Vector3.one * distVis, 20.0f * Time.deltaTime);
        }
    }

    public void Kill()
    {
        if (killed)
        {
            return;
        }

        killed = true;
        // The killed flag set just above keeps a second call from starting another tween; the
        // object is destroyed only when this 0.1 s shrink completes.
        transform.DOScale(Vector3.zero, 0.1f).OnComplete(() =>
            {
                Destroy(gameObject);
            });
    }
}
