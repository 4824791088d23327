/*
 * A civilian vehicle that patrols between two offsets from its start position. When its spotlight
 * cone reports a target, it stops patrolling, turns the spotlight onto the target and fires a
 * homing missile about once a second. OnFoundTarget and OnLostTarget each stop both stored
 * coroutines before starting the other, so patrol and watch don't overlap. Subclasses replace the
 * patrol movement by overriding HandlePatrol.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
public class SearchlightCar : CivilianVehicle
{
    public GameObject PfbMissile;
    public float Speed;
    /// <summary>
    /// Offsets from StartPosition, not world points.
    /// </summary>
    public Vector3 PatrolPointA, PatrolPointB;
    private Coroutine PatrolRoutine;
    private Coroutine WatchRoutine;
    private Vector3 StartPosition;
    private Quaternion SpotlightStartRotation;
    public Transform Spotlight;

    void Start()
    {
        SpotlightStartRotation = Spotlight.rotation;
        StartPosition = transform.position;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        TypedObjectTracking<SearchlightCar>.OnEnable(this);
        PatrolRoutine = StartCoroutine(HandlePatrol());
    }
    public override void OnDisable()
    {
        base.OnDisable();
        TypedObjectTracking<SearchlightCar>.OnDisable(this);
    }

    protected virtual IEnumerator HandlePatrol()
    {
        // OnEnable runs before Start on first activation, so this wait lets Start store
        // SpotlightStartRotation and StartPosition before they are used.
        yield return null;
        yield return Spotlight.DORotateQuaternion(SpotlightStartRotation, 1f).WaitForCompletion();
        while (true)
        {
            yield return null;
            yield return new WaitForSeconds(1f);
            // Each leg takes 1/Speed seconds whatever its length; Speed 2 gives half a second per
            // leg, with a one-second pause before each.
            yield return transform.DOMove(StartPosition + PatrolPointA, 1f / Speed).SetEase(Ease.Linear).WaitForCompletion();
            yield return new WaitForSeconds(1f);
            yield return transform.DOMove(StartPosition + PatrolPointB, 1f / Speed).SetEase(Ease.Linear).WaitForCompletion();
        }
    }

    /// <summary>
    /// A new sighting restarts the watch routine, which also resets its shot timer.
    /// </summary>
    public void OnFoundTarget(Transform target)
    {
        if (PatrolRoutine != null)
        {
            StopCoroutine(PatrolRoutine);
        }
        if (WatchRoutine != null)
        {
            StopCoroutine(WatchRoutine);
        }
        WatchRoutine = StartCoroutine(HandleWatchTarget(target));
    }
    public void OnLostTarget(Transform target)
    {
        if (PatrolRoutine != null)
        {
            StopCoroutine(PatrolRoutine);
        }
        if (WatchRoutine != null)
        {
            StopCoroutine(WatchRoutine);
        }
        PatrolRoutine = StartCoroutine(HandlePatrol());
    }
    /// <summary>
    /// The shot timer starts on entry, so the first missile fires about one second after the target
    /// is found. Each missile spawns one unit from the car along the spotlight-to-target direction.
    /// </summary>
    private IEnumerator HandleWatchTarget(Transform target)
    {
        float lastShot = Time.time;
        float timeBetweenShots = 1;
        while (true)
        {
            yield return null;
            Vector3 dirToTarget = (target.position - Spotlight.position).normalized;
            Quaternion lookAtTarget = Quaternion.LookRotation(dirToTarget, Vector3.up);
            // Slerp with factor dt·10 moves roughly a sixth of the remaining angle per frame at 60
            // fps.
            Quaternion lerpTo = Quaternion.Slerp(Spotlight.rotation, lookAtTarget, Time.deltaTime * 10f);
            Spotlight.rotation = lerpTo;

            if (Time.time > lastShot + timeBetweenShots)
            {
                lastShot = Time.time;
                GameObject missileObj = Instantiate(PfbMissile, this.transform.position + dirToTarget, lookAtTarget);
                BanditMissile missile = missileObj.GetComponent<BanditMissile>();
                missile.ChaseTarget(target.gameObject);
            }
        }
    }
}
