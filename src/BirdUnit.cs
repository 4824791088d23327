/*
 * Animates one bird in one of two modes. In cruise mode physics flies it along its horizontal
 * facing; it flaps when it sinks and jumps back to its start after travelling far enough. In
 * landing mode it loops: it appears high up, glides to a perch and hops until the hops run out or
 * a Lander touches it. It may then drop a golden egg, takes off with flaps and shrinks away.
 * Outside callers steer the landing loop only through queued flags, which are read at the end of
 * each cycle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class BirdUnit : MonoBehaviour
{
    protected enum BirdState
    {
        FLYING,
        LANDING,
        LANDED
    }
    /// <summary>
    /// Gates scaring, since OnTriggerEnter reacts only while the bird is LANDED.
    /// </summary>
    protected BirdState state;
    protected Vector3 flightForwardDir = Vector3.forward;
    private int scaredTouchMask;
    private Collider scaredTriggerZone;
    public Rigidbody body;
    public GameObject visual;
    public Animator animator;
    public GameObject PfbGoldenEgg;
    public float birdTravelDistance = 100f;
    public float birdFlySpeed = 450f;
    public float birdRespawnInterval = 4f;
    public bool doLandSeq;
    public bool doDespawnOnScare;
    private bool queueLandingChange;
    private Vector3 queueLandingChangePosition;
    private bool queueDespawn;
    private bool requestCancelIdle;
    /// <summary>
    /// Handle to the idle-hop coroutine. DoLandSeq waits while this is non-null.
    /// </summary>
    private Coroutine threadLandedIdle;
    private float baseScale = 1f;
    /// <summary>
    /// Static, so the golden egg cooldown is shared by every bird.
    /// </summary>
    public static float LastGoldenBirdSpawn;
    public bool DespawnWhenTooFar;
    private void Start()
    {
        // Uses the length of the current scale vector: a scale of (1,1,1) gives about 1.73 before
        // the 0.9–1.1 factor, and the bird is then scaled uniformly to the result.
        baseScale = UnityEngine.Random.Range(0.9f, 1.1f) * transform.localScale.magnitude;
        transform.localScale = Vector3.one * baseScale;
        scaredTouchMask = LayerMask.GetMask("Lander");
        scaredTriggerZone = GetComponent<SphereCollider>();
        scaredTriggerZone.enabled = false;
        if (doLandSeq)
        {
            StartCoroutine(DoLandSeq());
        }
    }
    public virtual void OnEnable()
    {
        TypedObjectTracking<BirdUnit>.OnEnable(this);
    }
    public virtual void OnDisable()
    {
        TypedObjectTracking<BirdUnit>.OnDisable(this);
    }
    #region Birds on Land Sequence
    /// <summary>
    /// Read only at the end of a landing cycle, after the bird has taken off and shrunk.
    /// </summary>
    public void QueueLandingDespawn()
    {
        this.queueDespawn = true;
    }
    public void QueueLandingPositionChange(Vector3 position)
    {
        this.queueLandingChange = true;
        this.queueLandingChangePosition = position;
    }
    #endregion
    #region Birds Flying
    public void PlayFlightCruiseControl()
    {
        state = BirdState.FLYING;
        animator.SetTrigger("TriggerAnimFlap");
        StartCoroutine(DoCruise());
        StartCoroutine(DoCruiseFlap());
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.IsInLayerMask(scaredTouchMask) && state == BirdState.LANDED)
        {
            AudioManager.PlayEvent("amb_birds_wings", transform.position);
            AudioManager.PlayEvent("amb_birds_scared", transform.position);
            // The flee direction points horizontally away from whatever touched the bird, and the
            // takeoff uses it.
            flightForwardDir = (transform.position - other.gameObject.transform.position).FlattenXZ().SafeNormalize();
            // The idle handle is passed here by ref; DoLandSeq resumes once it reads null.
            GameObjectExtension.StopAndNullify(this, ref this.threadLandedIdle);

            if (doDespawnOnScare)
            {
                queueDespawn = true;
            }
        }
    }
    protected IEnumerator DoLandSeq()
    {
        var startPos = body.transform.position;
        while (true)
        {
            state = BirdState.LANDING;

            // Set initial position, rotation, and states
            var dirToCamera = Player.Instance.mainCamera.transform.position - startPos;
            // Points horizontally away from the camera, then turns up to 30 degrees either way.
            // While perched, the bird faces back toward the camera.
            flightForwardDir = -dirToCamera.FlattenXZ().normalized;
            flightForwardDir = Quaternion.Euler(0, UnityEngine.Random.Range(-30f, +30f), 0) * flightForwardDir;
            body.transform.rotation = Quaternion.LookRotation(-flightForwardDir);
            body.isKinematic = true;
            body.transform.localScale = Vector3.zero;
            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));

            // Make the bird appear and set descend trigger
            body.transform.DOScale(baseScale, 0.5f);
            // Starts 50 units out along up plus 0.6 of the flight direction. For a direction of
            // (1,0,0) that is about (25.7, 42.9, 0) from the perch, and the bird then glides
            // straight in.
            body.transform.position = startPos + (Vector3.up + flightForwardDir * 0.6f).normalized * 50f;
            var flyDownTime = UnityEngine.Random.Range(1.5f, 2.5f);
            var animLandingTime = 0.25f;
            // Fires the land animation 0.25 seconds before the move tween arrives.
            DOVirtual.DelayedCall(flyDownTime - animLandingTime, () =>
            {
                animator.SetTrigger("TriggerAnimLand");
            });

            // Land and idle
            yield return body.transform.DOMove(startPos, flyDownTime).WaitForCompletion();
            animator.SetTrigger("TriggerAnimIdle");
            state = BirdState.LANDED;
            scaredTriggerZone.enabled = true;
            threadLandedIdle = StartCoroutine(DoLandedIdleHops());
            while (threadLandedIdle != null)
            {
                yield return null;
            }
            var spawnGolden = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameOptionGoldenBirds &&
                Time.time > LastGoldenBirdSpawn + SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GoldenBirdCooldown;
            var goldenEggExists = TypedObjectTracking<GoldenBird>.Instances.Count > 0;
            // An egg is spawned only when golden birds are enabled, the shared cooldown has
            // passed, no GoldenBird is tracked and the state is Game.
            if (spawnGolden && !goldenEggExists && SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.Game && SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard)
            {
                LastGoldenBirdSpawn = Time.time;
                var goldenEgg = Instantiate(this.PfbGoldenEgg, this.transform.position + Vector3.up * 0.1f, Quaternion.identity);
            }

            // Start fly sequence
            body.transform.rotation = Quaternion.LookRotation(flightForwardDir);
            animator.SetTrigger("TriggerAnimTakeOff");
            yield return new WaitForSeconds(0.15f);
            state = BirdState.FLYING;
            scaredTriggerZone.enabled = false;
            body.isKinematic = false;

            // Initial flaps + little forward
            for (int i = 0; i < 8; i++)
            {
                var flapUpForce = UnityEngine.Random.Range(3, 5f);
                if (i == 0)
                {
                    // The first of the eight flaps is 40% stronger.
                    flapUpForce *= 1.4f;
                }
                var flapUpTime = 0.35f;
                yield return StartCoroutine(DoSingleFlap(Vector3.up + flightForwardDir * 0.3f, flapUpForce, flapUpTime));
                yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 0.1f));
            }

            // Shrinking to zero hides the bird before it is moved or destroyed. The next cycle
            // also starts from zero scale.
            yield return body.transform.DOScale(0f, 0.3f).WaitForCompletion();
            body.isKinematic = false;
            if (this.queueLandingChange)
            {
                // A queued perch change takes effect on the next cycle's descent.
                startPos = this.queueLandingChangePosition;
                this.queueLandingChange = false;
            }
            if (this.queueDespawn)
            {
                // Destroy takes effect at the end of the frame, and the break keeps the loop from
                // starting again.
                Destroy(this.gameObject);
                break;
            }
            yield return new WaitForSeconds(1f);
        }
    }
    private IEnumerator DoLandedIdleHops()
    {
        var landPos = body.transform.position;
        // Integer Range gives 10 to 29 hops, each after a wait of 0.5–6 seconds.
        var numTurns = UnityEngine.Random.Range(10, 30);
        for (int i = 0; i < numTurns; i++)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 6f));
            var jumpRadius = UnityEngine.Random.Range(0f, 0.5f);
            var jumpDirection = VectorExtension.UnitCircleXZ(UnityEngine.Random.Range(0f, 360f));
            // Each hop lands within 0.5 of the original perch point, not of the previous hop, so
            // the bird never drifts away.
            var jumpLandPos = landPos + jumpDirection * jumpRadius;
            var jumpTime = UnityEngine.Random.Range(0.2f, 0.3f);
            // This turn is not awaited, so it plays during the jump and finishes at half the jump
            // time.
            body.transform.DORotate(Quaternion.LookRotation(jumpDirection).eulerAngles, jumpTime * 0.5f, RotateMode.FastBeyond360).WaitForCompletion();
            yield return body.transform.DOJump(jumpLandPos, 0.4f, 1, jumpTime).WaitForCompletion();
        }
        // Clearing the handle here is how idling that ends on its own releases DoLandSeq.
        threadLandedIdle = null;
    }
    private IEnumerator DoSingleFlap(Vector3 forceDir, float flapUpScale, float flapUpTime)
    {
        // Scales the requested strength by 0.012 for each physics step.
        var flapUpForce = flapUpScale * 0.012f;
        animator.SetTrigger("TriggerAnimFlap");
        var timeThreshold = Time.time + flapUpTime;
        var waitCoroutine = new WaitForFixedUpdate();
        while (Time.time < timeThreshold)
        {
            // Progress runs from 0 to 1 across flapUpTime and is passed to MathExtension.Impulse,
            // whose result scales each step's push.
            var t = (1f - (timeThreshold - Time.time) / flapUpTime);
            var pulse = MathExtension.Impulse(10f, t);
            body.AddForce(forceDir * flapUpForce * pulse, ForceMode.Impulse);
            yield return waitCoroutine;
        }
    }
    protected IEnumerator DoCruise()
    {
        var upLiftForce = 580f;
        flightForwardDir = transform.forward.FlattenXZ().normalized;
        var upDir = Vector3.up;
        body.mass *= UnityEngine.Random.Range(0.9f, 1.1f);
        var startPos = transform.position;
        body.velocity = Vector3.zero;
        // Zeroes the velocity, then launches at birdFlySpeed forward plus a random 0–580 upward
        // velocity.
        body.AddForce(flightForwardDir * birdFlySpeed + upDir * upLiftForce * UnityEngine.Random.Range(0f, 1f), ForceMode.VelocityChange);
        PlayFadeInEffect();
        // A random start staggers the steering torque across birds. After that it is applied every
        // 9 frames, because the counter is reset to 8 and tested before each decrement.
        var torqueDelayCounter = UnityEngine.Random.Range(0, 10);
        while (true)
        {
            flightForwardDir = transform.forward.FlattenXZ().normalized;
            body.AddForce(flightForwardDir * birdFlySpeed * Time.deltaTime, ForceMode.Force);
            body.AddForce(upDir * upLiftForce * Time.deltaTime, ForceMode.Force);
            if (torqueDelayCounter-- <= 0)
            {
                var torque = MathExtension.CalcTorqueTorwards(body.transform, body, Quaternion.LookRotation(flightForwardDir));
                body.AddTorque(torque);
                torqueDelayCounter = 8;
            }

            var disp = startPos - transform.position;
            var dist = disp.sqrMagnitude;
            // Compares squared lengths, so a travel distance of 100 trips once past 10000.
            if (dist > birdTravelDistance * birdTravelDistance)
            {
                PlayFadeOutffect();
                yield return new WaitForSeconds(birdRespawnInterval);
                if (this.DespawnWhenTooFar)
                {
                    yield return new WaitForSeconds(2f);
                    Destroy(this.gameObject);
                }

                // Jumps back to the launch point, clears velocities and relaunches, so a cruising
                // bird loops the same path.
                transform.position = startPos;
                body.velocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
                PlayFadeInEffect();
                body.AddForce(flightForwardDir * birdFlySpeed + upDir * upLiftForce * Time.deltaTime * UnityEngine.Random.Range(0f, 1f), ForceMode.VelocityChange);
            }
            yield return null;
        }
    }
    private void PlayFadeInEffect()
    {
        // DOKill(true) completes any running tween first, so the new scale starts from a settled
        // state.
        visual.transform.DOKill(true);
        visual.transform.localScale = Vector3.zero;
        visual.transform.DOScale(baseScale, 0.3f);
    }
    private void PlayFadeOutffect()
    {
        visual.transform.DOKill(true);
        visual.transform.DOScale(0f, 0.3f);
    }
    protected IEnumerator DoCruiseFlap()
    {
        var startPos = transform.position;
        // Each bird sinks its own 0 to 1 units below its start height before flapping. Range(2, 4)
        // gives 2 or 3 flaps.
        var dropDistThresholdY = UnityEngine.Random.Range(0f, 1f);
        while (true)
        {
            if (transform.position.y < startPos.y - dropDistThresholdY)
            {
                var numFlaps = UnityEngine.Random.Range(2, 4);
                {
                    for (int i = 0; i < numFlaps; i++)
                    {
                        var flapUpForce = 1f;
                        var flapUpTime = 0.35f;
                        yield return StartCoroutine(DoSingleFlap(Vector3.up, flapUpForce, flapUpTime));
                        yield return new WaitForSeconds(0.05f);
                    }
                }
            }
            yield return null;
        }
    }
    public void StageFinishFlyAway()
    {
        // Ends perching now and flags the bird for destruction when its takeoff cycle finishes.
        // Only DoLandSeq reads that flag.
        GameObjectExtension.StopAndNullify(this, ref this.threadLandedIdle);
        this.queueDespawn = true;
    }
    #endregion
}
