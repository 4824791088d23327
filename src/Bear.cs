/*
 * A physics-driven bear character that runs an endless, randomized behaviour loop as a coroutine.
 * On enable it registers with TypedObjectTracking, caches its Animator and Rigidbody, and starts
 * DoThink. Each DoThink cycle waits, settles the body, then chooses one behaviour through a
 * cascade of random rolls: answering a facing request, walking near drop zones or other bears,
 * wandering, following path or action nodes, idle gestures, mumbling, facing the lander or
 * hopping. Movement is done by moving and torquing the Rigidbody every frame. Bears coordinate
 * through RequestFace, which stores a target and a timestamp that the other bear's loop reads on
 * its next cycle.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

/// <summary>
/// Makes the Unity editor select this root object when one of its child meshes is clicked in the
/// Scene view.
/// </summary>
[SelectionBase]
public class Bear : MonoBehaviour
{
    /// <summary>
    /// Found among the children on enable, including inactive ones, and may stay null; the
    /// animation helpers check for that.
    /// </summary>
    protected Animator animator = null;

    /// <summary>
    /// The Rigidbody on this object; every movement and posture coroutine below drives it directly.
    /// </summary>
    protected Rigidbody body = null;

    /// <summary>
    /// Shared by every scan in this class, and each caller reads query.results right after its own
    /// scan, before another scan runs.
    /// </summary>
    protected WorldQuery query = null;

    /// <summary>
    /// Handle of the running DoThink enumerator, so that StopThink can stop exactly that instance;
    /// it is null while the bear is not thinking.
    /// </summary>
    protected IEnumerator thinkFunc = null;

    private static string[] animStringsFall = new string[]{
        "Fall01",
        "Fall02",
        "Fall03",
    };

    /// <summary>
    /// Set by another bear through RequestFace; DoThink answers it only within 5 seconds of
    /// requestFacingTime and within 10 units, then clears it.
    /// </summary>
    private GameObject requestFacing = null;

    private float requestFacingTime = 0f;

    /// <summary>
    /// Looked up once, together with sfxChat; DoChat scales its fade-in target by this event's
    /// Volume.
    /// </summary>
    private AudioEvent sfxChatEvent = null;

    /// <summary>
    /// Chatter source attached to this transform, created lazily in the first DoThink cycle and
    /// kept paused; DoMumble and DoChat unpause it, fade it, then pause it again.
    /// </summary>
    private AudioSource sfxChat = null;

    private bool fellToDeath = false;

    /// <summary>
    /// Fires the trigger and resets playback speed to 1, which undoes any speed that the walk code
    /// set. It does nothing when no Animator was found.
    /// </summary>
    public void TrySetAnimation(string anim)
    {
        if (animator == null)
        {
            return;
        }

        animator.SetTrigger(anim);
        animator.speed = 1f;
    }

    /// <summary>
    /// Changes only the playback rate of the current state, without firing a trigger; walking uses
    /// it to tie the walk cycle to the distance actually moved.
    /// </summary>
    private void TrySetAnimationSpeed(float speed)
    {
        if (animator == null)
        {
            return;
        }

        animator.speed = speed;
    }

    /// <summary>
    /// Runs on every enable, so components are fetched again, a fresh WorldQuery is built, and a
    /// new think loop and fall watcher are started each time.
    /// </summary>
    protected virtual void OnEnable()
    {
        TypedObjectTracking<Bear>.OnEnable(this);
        animator = GetComponentInChildren<Animator>(true);
        body = GetComponent<Rigidbody>();
        query = new WorldQuery();
        StartThink();
        // The integer overload of Random.Range excludes its upper bound, so this returns 0 or 1,
        // an even coin flip.
        if (Random.Range(0, 2) == 0)
        {
            RandomizeOutfit();
        }
        // Polls the height every 10 seconds and destroys the bear once it is below -1000.
        StartCoroutine(DoCheckDeathFall());
    }

    protected virtual void OnDisable()
    {
        // Stops the think loop before unregistering, so the loop ends before the bear is removed
        // from the tracked set.
        StopThink();
        TypedObjectTracking<Bear>.OnDisable(this);
    }

    /// <summary>
    /// A single cached WaitForSeconds is reused on every pass. Because of the 10 second poll, a
    /// bear can sit below -1000 for up to 10 seconds before it is destroyed.
    /// </summary>
    private IEnumerator DoCheckDeathFall()
    {
        WaitForSeconds wait = new WaitForSeconds(10f);
        Transform t = gameObject.transform;
        while(t.position.y > -1000f)
        {
            yield return wait;
        }
        Destroy(gameObject);
    }

    public void StartThink()
    {
        // The handle is overwritten on each call, so only the most recent loop can be stopped
        // through StopThink.
        thinkFunc = DoThink();
        StartCoroutine(thinkFunc);
    }

    public void StopThink()
    {
        // Does nothing when no loop is stored.
        if(thinkFunc != null)
        {
            StopCoroutine(thinkFunc);
            thinkFunc = null;
        }
    }

    private void RandomizeOutfit()
    {
    }

    /// <summary>
    /// The loop never ends on its own. Each cycle waits 0.5–4 s, makes sure the chatter audio
    /// exists, waits another 2.5–5 s, and destroys the bear if it is below -150. It then settles
    /// the body and picks one behaviour. Most branches end with continue; the path and action-node
    /// branches fall through to the later rolls.
    /// </summary>
    public IEnumerator DoThink()
    {
        while(true)
        {
            yield return new WaitForSeconds(Random.Range(0.5f, 4f));
            if (sfxChat == null)
            {
                // Creating the source and pausing it at once means it already exists before
                // DoMumble or DoChat can unpause it later in this loop.
                sfxChat = AudioManager.PlayEventAttachTransform("bear_chatter", transform);
                sfxChatEvent = AudioManager.Instance.TryFindEvent("bear_chatter");
                sfxChat.Pause();
            }

            yield return new WaitForSeconds(Random.Range(2.5f, 5f));
            
            // A per-cycle cull at a much shallower depth than the -1000 watcher in
            // DoCheckDeathFall.
            if(transform.position.y < -150f)
            {
                Destroy(gameObject);
                yield break;
            }

            // setup
            yield return DoWaitStop();
            yield return DoUpright();

            // A request older than 5 seconds is ignored and left in place until the next one
            // overwrites it.
            if (requestFacing != null && (Time.time - requestFacingTime) < 5f)
            {
                float dist = Vector3.Distance(requestFacing.transform.position, transform.position);
                const float range = 10f;
                // A requester more than 10 units away is dropped, and the loop restarts on the
                // next frame instead of turning toward it.
                if(dist > range)
                {
                    requestFacing = null;
                    yield return null;
                    continue;
                }

                yield return DoFace(requestFacing.transform.position);

                yield return new WaitForSeconds(0.25f);

                const int count = 4;
                // Four chat attempts, each taken with a 0.75 roll and followed by a 0.25 s pause.
                for(int i = 0; i < count; ++i)
                {
                    if (RandomExtension.Roll(0.75f))
                    {
                        yield return DoChat();
                        yield return DoWaitStop();
                    }
                    yield return new WaitForSeconds(0.25f);
                } 

                // The request is cleared, so the same request is not answered twice.
                requestFacing = null;
                continue;
            }
            
            // Each else-if rolls on its own. If Roll(p) succeeds with probability p, the branch
            // chances are 25% for drop zone, 18.75% for greeting, about 14.1% for wander and about
            // 10.5% for path. The first three branches end the cycle.
            if (RandomExtension.Roll(0.25f))
            {
                // drop zone attraction
                var dropZone = FindNearbyDropzone();
                if (dropZone != null)
                {
                    Vector3 dropZoneOfs = dropZone.transform.position - transform.position;
                    Vector3 dropZoneDir = dropZoneOfs.SafeNormalize();

                    // The multiplier is negative, so the target lies 1–3 units on the far side
                    // from the drop zone. For example, with the zone at +5 on x, the target x
                    // falls between x-3 and x-1.
                    Vector3 walkTarget = transform.position + dropZoneDir * Random.Range(-3f, -1f); 
                    // A target is kept only if there is ground within 5 units below it, at most 2
                    // units above or below the bear.
                    bool walkValid = IsValidWalkTarget(walkTarget);
                    if (walkValid)
                    {
                        yield return DoWalkToward(walkTarget);
                        yield return DoWaitStop();
                    }
                }
                continue;
            }
            else if (RandomExtension.Roll(0.25f))
            {
                // say hi to other bears?
                var nearBear = FindNearbyBear();
                if (nearBear != null)
                {
                    const float offsetToBear = -0.5f;
                    Vector3 bearOfs = nearBear.transform.position - transform.position;
                    Vector3 bearOfsFlat = bearOfs.FlattenXZ();
                    Vector3 bearDir = bearOfsFlat.SafeNormalize();
                    // With an offset of -0.5 along the flattened direction, the target stops half
                    // a unit short of the other bear on this bear's side. A bear 4 units away on
                    // +x gives a target 3.5 units along x.
                    Vector3 walkTarget = nearBear.transform.position + bearDir * offsetToBear; 
                    bool walkValid = IsValidWalkTarget(walkTarget);
                    if (walkValid)
                    {
                        // look at other bear first
                        nearBear.GetComponent<Bear>().RequestFace(gameObject);
                        yield return DoFace(nearBear.transform.position);

                        // do a fun animation before traveling if we're lucky
                        if (RandomExtension.Roll(0.3f))
                        {
                            TrySetAnimation("WavingFull");
                        }
                        else if (RandomExtension.Roll(0.2f))
                        {
                            TrySetAnimation("PointingFull");
                        }

                        yield return DoWalkToward(walkTarget);

                        const int count = 3;
                        for(int i = 0; i < count; ++i)
                        {
                            if (RandomExtension.Roll(0.75f))
                            {
                                yield return DoChat();
                                yield return DoWaitStop();
                            }
                            yield return new WaitForSeconds(0.25f);
                        }
                    }
                }
                continue;
            }
            else if (RandomExtension.Roll(0.25f))
            {
                // general wander
                Vector3 walkTarget = transform.position + (Random.onUnitSphere * Random.Range(2f, 5f)).FlattenXZ(); 
                bool walkValid = IsValidWalkTarget(walkTarget);

                if (RandomExtension.Roll(0.2f))
                {
                    TrySetAnimation("LookAround");
                }
                else if (RandomExtension.Roll(0.2f))
                {
                    TrySetAnimation("Yawn");
                }

                if (walkValid)
                {
                    yield return DoWalkToward(walkTarget);
                }
                // After a wander there is a 25% extra mumble, whether or not the walk happened.
                if (RandomExtension.Roll(0.25f))
                {
                    yield return DoMumble();
                }
                continue;
            }
            else if (RandomExtension.Roll(0.25f))
            {
                // travel path?
                const float radius = 7.5f;
                const string tagValue = "Trigger";
                int mask = LayerMask.GetMask(new string[] { tagValue });
                query.ScanSphereByComponent<BearTravelPathNode>(gameObject, radius, mask, QueryTriggerInteraction.Collide);
                query.FilterNearest(gameObject);
                if (query.results.Count > 0)
                {
                    var goNearestNode = query.results[0];
                    var nearestNode = goNearestNode.GetComponent<BearTravelPathNode>();
                    yield return DoWalkPath(nearestNode);
                }
            }
            // Rolled independently of the path branch, so a bear can walk a path and then use an
            // action node in the same cycle.
            if (RandomExtension.Roll(0.25f))
            {
                // action node?
                const float radius = 7.5f;
                const string tagValue = "Trigger";
                int mask = LayerMask.GetMask(new string[] { tagValue });
                query.ScanSphereByComponent<BearActionNode>(gameObject, radius, mask, QueryTriggerInteraction.Collide);
                query.FilterNearest(gameObject);
                if (query.results.Count > 0)
                {
                    var goNearestNode = query.results[0];
                    var nearestNode = goNearestNode.GetComponent<BearActionNode>();
                    yield return DoWalkAction(nearestNode);

                    if (RandomExtension.Roll(0.25f))
                    {
                        yield return DoMumble();
                    }
                }
            }
            // From here on come idle gestures. Each plays a trigger, holds for a random time and
            // ends the cycle.
            if (RandomExtension.Roll(0.15f))
            {
                TrySetAnimation("Yawn");

                yield return new WaitForSeconds(Random.Range(1f, 2f));
                continue;
            }

            if (RandomExtension.Roll(0.15f))
            {
                TrySetAnimation("LookAround");

                yield return new WaitForSeconds(Random.Range(1f, 3f));
                continue;
            }

            if (RandomExtension.Roll(0.15f))
            {
                TrySetAnimation("Dance01");

                yield return new WaitForSeconds(Random.Range(2f, 4f));
                continue;
            }

            // sleeping
            if (RandomExtension.Roll(0.1f))
            {
                TrySetAnimation("Sleeping");
                // The sleeping particle effect is spawned one unit above the bear's pivot.
                ParticleManager.PlayEffect("BearSleeping", transform.position + Vector3.up);

                yield return new WaitForSeconds(Random.Range(3f, 7f));
                continue;
            }

            if (RandomExtension.Roll(0.25f))
            {
                yield return DoMumble();
            }

            if (RandomExtension.Roll(0.25f))
            {
                // Picks a point 1–10 units from the main camera and levels it to the bear's
                // height, so the turn stays horizontal.
                Vector3 look = Player.Instance.mainCamera.transform.position + Random.onUnitSphere * Random.Range(1f, 10f);
                look.y = transform.position.y;
                yield return DoFace(look);

                if (RandomExtension.Roll(0.5f))
                {
                    TrySetAnimation("WavingFull");
                }
                else if (RandomExtension.Roll(0.2f))
                {
                    TrySetAnimation("HailTaxi");
                }

                yield return new WaitForSeconds(Random.Range(1f, 3f));
                continue;
            }

            if (RandomExtension.Roll(0.2f))
            {
                TrySetAnimation("LookAround");

                yield return new WaitForSeconds(Random.Range(2f, 4f));
                continue;
            }

            if (RandomExtension.Roll(0.1f))
            {
                TrySetAnimation("Yawn");

                yield return new WaitForSeconds(Random.Range(1f, 3f));
                continue;
            }

            if (RandomExtension.Roll(0.5f))
            {
                // Takes the first tracked Lander and compares squared distances, 20² = 400, which
                // avoids a square root.
                var lander = TypedObjectTracking<Lander>.Instances[0];
                float dist = (lander.transform.position - transform.position).sqrMagnitude;
                const float range = 20f;
                if (dist < range * range)
                {
                    yield return DoFace(lander.transform.position);

                    if (RandomExtension.Roll(0.3f))
                    {
                        TrySetAnimation("PointingFull");
                    }
                    else if (RandomExtension.Roll(0.2f))
                    {
                        TrySetAnimation("WavingFull");
                    }
                    else if (RandomExtension.Roll(0.3f))
                    {
                        TrySetAnimation("LookAround");
                    }
                }

                yield return new WaitForSeconds(Random.Range(1f, 3f));
                continue;
            }

            if (RandomExtension.Roll(0.25f))
            {
                yield return DoMumble();
            }

            // A final 50% hop; if it fails, the cycle ends with no action.
            if (RandomExtension.Roll(0.5f))
            {
                yield return DoHop();
                yield return DoWaitStop();

                continue;
            }
        }
    }

    /// <summary>
    /// Scans the Default layer within 10 units, ignoring triggers. The first result is returned
    /// without nearest filtering, so which zone comes back depends on the scan's order.
    /// </summary>
    public GameObject FindNearbyDropzone()
    {
        const float radius = 10f;
        const string tagValue = "Default";
        int mask = LayerMask.GetMask(new string[] { tagValue });
        query.ScanSphereByComponent<DropoffZone>(gameObject, radius, mask, QueryTriggerInteraction.Ignore);
        if(query.results.Count > 0)
        {
            return query.results[0];
        }
        return null;
    }

    /// <summary>
    /// Scans the "Friendly" layer within 15 units, sorted nearest first. This bear's own GameObject
    /// is skipped because it can appear among the results.
    /// </summary>
    public GameObject FindNearbyBear()
    {
        const float radius = 15f;
        const string tagValue = "Friendly";
        int mask = LayerMask.GetMask(new string[] { tagValue });
        query.ScanSphereByComponent<Bear>(gameObject, radius, mask, QueryTriggerInteraction.Ignore);
        query.FilterNearest(gameObject);
        foreach(var go in query.results)
        {
            if(go == gameObject) continue;
            return go;
        }
        return null;
    }

    /// <summary>
    /// Casts 5 units straight down from the target on the Default and WorldSolid layers. The target
    /// is valid only if ground is hit within 2 units of the bear's current y. For example, with the
    /// bear at y 0, ground at 1.5 passes and ground at 2.5 fails. Ground above the target point is
    /// never found, because the ray starts at the target.
    /// </summary>
    public bool IsValidWalkTarget(Vector3 target)
    {
        var wallRayHit = new RaycastHit();
        int wallRayMask = LayerMask.GetMask("Default", "WorldSolid");
        float groundSrc = transform.position.y;
        bool wallHit = Physics.Raycast(target, Vector3.down, out wallRayHit, 5f, wallRayMask, QueryTriggerInteraction.Ignore);
        float wallDst = wallHit ? wallRayHit.point.y : target.y;

        if(!wallHit) return false;

        float difference = wallDst - groundSrc;
        if (Mathf.Abs(difference) > 2f) return false;

        return true;
    }

    /// <summary>
    /// Returns at once when the up axis is within about 14° of vertical, since cos 14° ≈ 0.97.
    /// Otherwise it applies a corrective torque for 0.5 s.
    /// </summary>
    public IEnumerator DoUprightTorque()
    {
        float upward = Vector3.Dot(Vector3.up, body.transform.up);
        if(upward > 0.97f)
        {
            yield break;
        }

        TrySetAnimation("Idle01");

        float time = 0.5f;
        while(time > 0f)
        {
            Quaternion upright = Quaternion.FromToRotation(body.transform.up, Vector3.up);
            
            // A quaternion's xyz part is the rotation axis times sin(angle/2), so the torque
            // points along the correcting axis and grows with tilt. At 90° of tilt it is 0.707 of
            // full strength.
            Vector3 uprightTorque = new Vector3(upright.x, upright.y, upright.z) * 250f * Time.deltaTime;
            body.AddTorque(uprightTorque);
            
            // Adds an upward acceleration of 2.5 on every frame where vertical speed is below 0.1.
            if (body.velocity.y < 0.1f)
            {
                body.AddForce(Vector3.up * 2.5f, ForceMode.Acceleration);
            }

            time -= Time.deltaTime;
            yield return null;
        }

    }

    /// <summary>
    /// Uses the same 0.97 threshold as DoUprightTorque, but turns the body kinematically through
    /// MoveRotation instead of using torque.
    /// </summary>
    public IEnumerator DoUpright()
    {
        float upward = Vector3.Dot(Vector3.up, body.transform.up);
        if(upward > 0.97f)
        {
            yield break;
        }

        TrySetAnimation("Idle01");

        float time = 0.5f;
        while(time > 0f)
        {
            // The world-space correction is applied on top of body.rotation, and the result is
            // blended at 10 × deltaTime per frame.
            Quaternion target = Quaternion.FromToRotation(body.transform.up, Vector3.up) * body.rotation;
            // At 60 fps, t is about 0.167 per frame, so after the 30 frames of 0.5 s only about
            // 0.4% of the tilt remains.
            Quaternion rot = Quaternion.Lerp(body.rotation, target, 10f * Time.deltaTime);
            body.MoveRotation(rot);

            if (body.velocity.y < 0.1f)
            {
                body.AddForce(Vector3.up * 2.5f, ForceMode.Acceleration);
            }

            time -= Time.deltaTime;
            yield return null;
        }
    }


    /// <summary>
    /// Measures the ground height below the target, then launches along a steep direction. The
    /// force is 1000 plus 750 per unit of height difference, so a ledge 1 unit higher gets 1750.
    /// </summary>
    public IEnumerator DoLedgeJump(Vector3 target)
    {
        var groundRayHit = new RaycastHit();
        int groundRayMask = LayerMask.GetMask("Default", "WorldSolid");
        float groundSrc = transform.position.y;
        bool groundHit = Physics.Raycast(target, Vector3.down, out groundRayHit, 5f, groundRayMask, QueryTriggerInteraction.Ignore);
        float groundDst = groundHit ? groundRayHit.point.y : target.y;
        float groundOffset = groundDst - groundSrc;

        // ledge
        const float wallOffset = 0.5f;
        Vector3 wallSrc = transform.position + Vector3.up * wallOffset;
        Vector3 wallDst = target;
        wallDst.y = target.y;
        Vector3 wallDir = (wallDst - wallSrc).SafeNormalize();
        var wallRayHit = new RaycastHit();
        bool wallHit = Physics.Raycast(wallSrc, wallDir, out wallRayHit, 5f, groundRayMask, QueryTriggerInteraction.Ignore);
        Vector3 walkTarget = target;

        yield return DoUpright();
        yield return new WaitForSeconds(0.1f);

        Vector3 ofs = target - transform.position;
        Vector3 dir = ofs.FlattenXZ().SafeNormalize();
        // The flat direction and up are π/2 apart, so turning by at most 1.25 rad leaves the jump
        // about 72° above horizontal. A magnitude delta of 0 keeps it unit length.
        dir = Vector3.RotateTowards(dir, Vector3.up, 1.25f, 0f);

        float jumpForce = 1000f + groundOffset * 750f;
        body.AddForce(dir * jumpForce, ForceMode.Acceleration);
        // A random spin is added so that each jump tumbles differently.
        body.AddRelativeTorque(Random.onUnitSphere * 150f, ForceMode.Acceleration);

        yield return new WaitForSeconds(0.5f);

        yield return DoWaitStop();
        yield return DoUpright();

        yield return new WaitForSeconds(0.25f);
    }

    /// <summary>
    /// Turns toward the flattened direction of the target for 0.5 s, blending at 10 × deltaTime.
    /// While falling it adds an upward acceleration of 10.
    /// </summary>
    public IEnumerator DoFace(Vector3 target)
    {
        TrySetAnimation("Idle01");

        float time = 0.5f;
        while(time > 0f)
        {
            Vector3 ofs = target - transform.position;
            Vector3 dir = ofs.FlattenXZ().SafeNormalize();
            Quaternion ideal = Quaternion.LookRotation(dir);
            Quaternion rot = Quaternion.Lerp(body.rotation, ideal, 10f * Time.deltaTime);
            body.MoveRotation(rot);

            if (body.velocity.y < 0f)
            {
                body.AddForce(Vector3.up * 10f, ForceMode.Acceleration);
            }

            time -= Time.deltaTime;
            yield return null;
        }
    }
        
    /// <summary>
    /// Walks for at most 5 s at 1.25 m/s using MovePosition, while torque keeps the body upright.
    /// It stops on arrival within range, either in 3D or in the flat plane, or when the floor check
    /// fails. Afterwards it settles, stands up and settles again.
    /// </summary>
    public IEnumerator DoWalkToward(Vector3 target, float range = 0.75f)
    {
        float time = 5f;

        float arrive = range;
        float speed = 1.25f; // m/s

        // ledge
        int wallMask = LayerMask.GetMask("Default", "WorldSolid");
        Vector3 wallSrc = transform.position + Vector3.up * 0.5f;
        Vector3 wallDst = target + Vector3.up * 0.2f;
        // Both ray ends sit at the same height, 0.5 above the bear's feet, so the wall probe is
        // horizontal.
        wallDst.y = wallSrc.y;
        Vector3 wallDir = (wallDst - wallSrc).SafeNormalize();
        var wallRayHit = new RaycastHit();
        bool wallHit = Physics.Raycast(wallSrc, wallDir, out wallRayHit, 5f, wallMask, QueryTriggerInteraction.Ignore);
        Vector3 walkTarget = target;
        if(wallHit)
        {
            // The walk stops 0.75 before the first wall within 5 units. A hit at 3 units gives a
            // target 2.25 along the ray, at probe height.
            walkTarget = wallRayHit.point - wallDir * 0.75f;
        }

        float floorCheckTimer = 0f;
        Vector3 movementLast = transform.position;

        TrySetAnimation("Walk");
        // The walk cycle is frozen until the first frame of measured movement sets a real speed.
        TrySetAnimationSpeed(0f);

        var waitCoroutine = new WaitForEndOfFrame();
        while (time > 0f)
        {
            Vector3 ofs = walkTarget - transform.position;
            float lsq = ofs.sqrMagnitude;
            if (lsq < arrive * arrive)
            {
                // arrived
                break;
            }

            Vector3 ofsFlat = ofs.FlattenXZ();
            // The flat check ends walks whose target sits at a different height, such as the
            // raised probe-height target above.
            if (ofsFlat.sqrMagnitude < arrive * arrive)
            {
                // arrived
                break;
            }

            Vector3 dir = ofsFlat.SafeNormalize();
            Quaternion ideal = Quaternion.LookRotation(dir, Vector3.up);
            Quaternion rot = Quaternion.Lerp(body.rotation, ideal, 5f * Time.deltaTime);
            const float wobbleFreq = 10f;
            float wobble = Mathf.Sin(Time.time * wobbleFreq) * 0f;
            float wobble2 = Mathf.Sin(Time.time * wobbleFreq + Mathf.PI * 0.5f);
            rot = Quaternion.AngleAxis(wobble * 1.5f, transform.forward) * rot;

            Quaternion upright = Quaternion.FromToRotation(body.transform.up, Vector3.up);
            Vector3 uprightTorque = new Vector3(upright.x, upright.y, upright.z) * 250f * Time.deltaTime;
            // The upright torque works alongside the kinematic rotation set just below.
            body.AddTorque(uprightTorque, ForceMode.Acceleration);

            body.MoveRotation(rot);
            body.MovePosition(body.position + dir * speed * Time.deltaTime);

            if (body.velocity.y < 0f)
            {
                // wobble2 is a cosine of the same phase, so while falling the lift swings between
                // 0 and 85, peaking twice in each 0.63 s cycle. This makes the gait bob.
                body.AddForce(Vector3.up * (1f - Mathf.Abs(wobble2)) * 85f, ForceMode.Acceleration);
            }

            Vector3 movementCurr = transform.position;
            Vector3 movementOfs = movementCurr - movementLast;
            float movementDistance = movementOfs.SafeMagnitude();
            // Speed is displacement per frame times 125. At 1.25 m/s and 60 fps, that is about
            // 0.021 m per frame, which gives a speed near 2.6.
            TrySetAnimationSpeed(movementDistance * 125f);
            movementLast = movementCurr;

            time -= Time.deltaTime;
            floorCheckTimer += Time.deltaTime;

            // Every 0.7 s, the walk ends if there is no Default or WorldSolid ground within 0.5
            // below the pivot.
            if (floorCheckTimer > 0.7f)
            {
                Vector3 downDir = Vector3.down;
                bool floorCheck = Physics.Raycast(transform.position, Vector3.down, 0.5f, wallMask);
                if (!floorCheck)
                {
                    break;
                }

                floorCheckTimer = 0f;
            }
            // The one cached WaitForEndOfFrame is reused, giving one step per frame.
            yield return waitCoroutine;
        }

        TrySetAnimation("Idle01");
        yield return DoWaitStop();
        yield return DoUpright();
        yield return DoWaitStop();
    }

    /// <summary>
    /// Like DoWalkToward, but movement and facing use the full 3D offset, so path nodes at other
    /// heights are followed directly. It has no wall probe, no walk animation and no settling at
    /// the end.
    /// </summary>
    public IEnumerator DoWalkPathSegment(Vector3 target)
    {
        float time = 5f;
        const float arrive = 0.5f;
        float speed = 1.25f; // m/s
        float floorCheckTimer = 0f;
        int wallMask = LayerMask.GetMask("Default", "WorldSolid");
        
        var waitCoroutine = new WaitForEndOfFrame();
        while (time > 0f)
        {
            Vector3 ofs = target - transform.position;
            float lsq = ofs.sqrMagnitude;
            if (lsq < arrive * arrive)
            {
                break;
            }

            Vector3 ofsFlat = ofs;
            if (ofsFlat.sqrMagnitude < arrive * arrive)
            {
                break;
            }

            Vector3 dir = ofs.SafeNormalize();
            Vector3 dirFlat = ofsFlat.SafeNormalize();
            Quaternion ideal = Quaternion.LookRotation(dirFlat, Vector3.up);
            Quaternion rot = Quaternion.Lerp(body.rotation, ideal, 5f * Time.deltaTime);
            float wobble = Mathf.Sin(Time.time * 10f);
            float wobble2 = Mathf.Sin(Time.time * 10f + Mathf.PI * 0.5f);
            // Adds a ±1.5° roll about the forward axis, cycling at 10 rad/s, on top of the turn.
            rot = Quaternion.AngleAxis(wobble * 1.5f, transform.forward) * rot;

            Quaternion upright = Quaternion.FromToRotation(body.transform.up, Vector3.up);
            Vector3 uprightTorque = new Vector3(upright.x, upright.y, upright.z) * 250f * Time.deltaTime;
            body.AddTorque(uprightTorque, ForceMode.Acceleration);

            body.MoveRotation(rot);
            body.MovePosition(body.position + dir * speed * Time.deltaTime);

            if (body.velocity.y < 0f)
            {
                body.AddForce(Vector3.up * (1f - Mathf.Abs(wobble2)) * 85f, ForceMode.Acceleration);
            }

            time -= Time.deltaTime;
            floorCheckTimer += Time.deltaTime;

            if (floorCheckTimer > 0.7f)
            {
                Vector3 downDir = Vector3.down;
                bool floorCheck = Physics.Raycast(transform.position, Vector3.down, 0.5f, wallMask);
                if (!floorCheck)
                {
                    break;
                }

                floorCheckTimer = 0f;
            }
            yield return waitCoroutine;
        }
    }

    /// <summary>
    /// Leaves if the node is occupied. Otherwise it walks to the optional approach point and then
    /// to the node with a tight 0.1 range, and checks again after the walk, since the walk takes
    /// time. It then settles, snaps into the node's pose, plays an optional animation for 2.5–10 s
    /// and tweens back out.
    /// </summary>
    public IEnumerator DoWalkAction(BearActionNode node)
    {
        if (node.IsOccupied()) yield break;

        Vector3 src = transform.position;

        Vector3 dst = node.transform.position;

		if (node.tfmApproach != null)
		{
			yield return DoWalkToward(node.tfmApproach.position, 0.1f);
		}

        yield return DoWalkToward(dst, 0.1f);

        if (node.IsOccupied()) yield break;

        yield return DoWaitStop();
        yield return DoUpright();
        
        Vector3 returnPos = node.transform.position + node.transform.forward * 0.25f;
        if(node.tfmApproach != null)
        {
            returnPos = node.tfmApproach.position;
        }
        // The return point is kept at the bear's height at the time of docking.
        returnPos.y = transform.position.y;

        // too far from node
        Vector3 ofs = transform.position - dst;
        float len = ofs.sqrMagnitude;
        const float min = 2f;
        // The bear gives up if it settled more than 2 units from the node, a squared compare
        // against 4.
        if(len > min * min) yield break;

        // lock in
        transform.DOMove(dst, 0.2f);
        transform.DORotate(node.transform.rotation.eulerAngles, 0.2f);
        yield return new WaitForSeconds(0.2f);

        // animations?
        if(node.overrideAnimations != null)
        {
            // The integer Random.Range excludes the array length, so the index is always within
            // the array.
            int i = Random.Range(0, node.overrideAnimations.Length);
            string anim = node.overrideAnimations[i];
            TrySetAnimation(anim);
        }

        yield return new WaitForSeconds(Random.Range(2.5f, 10f));

        // undock
        Tween twn = transform.DOMove(returnPos, 0.2f);
        yield return twn.WaitForCompletion();
    }

    /// <summary>
    /// Walks to the node and then to each child transform in order. It stops early if a segment
    /// ends more than 1.25 from its child, for example after a timeout or a failed floor check.
    /// Only child segments get that check.
    /// </summary>
    public IEnumerator DoWalkPath(BearTravelPathNode node)
    {
        Vector3 src = transform.position;
        Vector3 dst = node.transform.position;
        yield return DoWalkPathSegment(dst);
        
        for(int i = 0; i < node.transform.childCount; ++i)
        {
            var child = node.transform.GetChild(i);
            src = transform.position;
            dst = child.position;
            yield return DoWalkPathSegment(dst);

            Vector3 ofs = transform.position - dst;
            float lsq = ofs.sqrMagnitude;
            const float arrive = 1.25f;
            if (lsq > arrive * arrive)
            {
                break;
            }
        }

        yield return new WaitForSeconds(0.25f);
        
        yield return DoUpright();
        yield return DoWaitStop();

        yield return DoUpright();
        yield return DoWaitStop();
    }

    /// <summary>
    /// Relies on sfxChat, which DoThink creates before any call. It fades to full volume in 0.2 s,
    /// talks for 2–4.5 s, fades out and pauses again.
    /// </summary>
    public IEnumerator DoMumble()
    {
        TrySetAnimation("TalkingLoop");
        sfxChat.UnPause();
        sfxChat.DOFade(1f, 0.2f);
        yield return new WaitForSeconds(Random.Range(2f, 4.5f));
        yield return sfxChat.DOFade(0f, 0.2f).WaitForCompletion();
        sfxChat.Pause();
        TrySetAnimation("Idle01");
    }
    
    /// <summary>
    /// Fires the animation trigger, if one is given, then plays a one-shot sound event and waits
    /// for its clip length. It returns at once when no clip is found.
    /// </summary>
    public IEnumerator DoBearPassiveChatSoundAnim(string soundKey, string animKey)
    {
        if (!string.IsNullOrEmpty(animKey))
        {
            animator.SetTrigger(animKey);
        }

        if (!string.IsNullOrEmpty(soundKey))
        {
            AudioSource audioEvent = AudioManager.PlayEvent(soundKey); 
            if (audioEvent != null && audioEvent.clip != null)
            {
                yield return new WaitForSeconds(audioEvent.clip.length);
            }
        }
    }

    /// <summary>
    /// Builds five sound options with equal weights. While a 0.5 roll keeps succeeding, each pass
    /// either plays one of the sounds or applies a flap or flip burst. The chatter fades in to the
    /// event's own volume and is paused again at the end.
    /// </summary>
    public IEnumerator DoChat()
    {
        TrySetAnimation("TalkingLoop");
        sfxChat.UnPause();
        sfxChat.DOFade(1f * sfxChatEvent.Volume, 0.2f);

        RandomWeightedHelper<IEnumerator> randomChatAnims = new RandomWeightedHelper<IEnumerator>();

        randomChatAnims.Add(DoBearPassiveChatSoundAnim("bear_pass_alarmed", string.Empty), 0.140f);
        randomChatAnims.Add(DoBearPassiveChatSoundAnim("bear_pass_compliment", string.Empty), 0.140f);
        randomChatAnims.Add(DoBearPassiveChatSoundAnim("bear_pass_disgruntled", string.Empty), 0.140f);
        randomChatAnims.Add(DoBearPassiveChatSoundAnim("bear_pass_sad", string.Empty), 0.140f);
        randomChatAnims.Add(DoBearPassiveChatSoundAnim("bear_pass_scared", string.Empty), 0.140f);

        for (;RandomExtension.Roll(0.5f);)
        {
            if (RandomExtension.Roll(0.5f))
            {
                // The chosen enumerator is run as its own coroutine, and the loop waits for it to
                // finish.
                yield return StartCoroutine(randomChatAnims.GetRandom());

                yield return new WaitForSeconds(Random.Range(0.2f, 0.5f));
            }
            else
            {
                // flap
                if (RandomExtension.Roll(0.5f))
                {
                    // A flap is a strong upward push with a random tumble.
                    body.AddForce(Vector3.up * Random.Range(275f, 375f), ForceMode.Acceleration);
                    body.AddRelativeTorque(Random.onUnitSphere * Random.Range(100f, 200f), ForceMode.Acceleration);
                }
                else
                {// flip
                    // A flip is a weaker lift with a large torque about the local x axis.
                    body.AddForce(Vector3.up * Random.Range(60f, 120f), ForceMode.Acceleration);
                    body.AddRelativeTorque(Vector3.right * Random.Range(1000f, 1300f), ForceMode.Acceleration);
                }
                yield return new WaitForSeconds(Random.Range(0.2f, 0.5f));
            }
        }

        yield return sfxChat.DOFade(0f, 0.2f).WaitForCompletion();
        sfxChat.Pause();
        TrySetAnimation("Idle01");
    }

    public IEnumerator DoHop()
    {
        TrySetAnimation("Idle01");
        // Upward acceleration of 275–375 with a random spin of 200–300, followed by a short wait;
        // callers then settle the bear with DoWaitStop.
        body.AddForce(Vector3.up * Random.Range(275f, 375f), ForceMode.Acceleration);
        body.AddRelativeTorque(Random.onUnitSphere * Random.Range(200f, 300f), ForceMode.Acceleration);
        yield return new WaitForSeconds(Random.Range(0.2f, 0.5f));
    }

    /// <summary>
    /// Finishes only after 16 consecutive frames with squared speed below 0.1, which is speed under
    /// about 0.32. It has no timeout, so a body that keeps moving keeps its caller waiting.
    /// </summary>
    public IEnumerator DoWaitStop()
    {
        int counter = 0;

        // wait until we become still
        while (true)
        {
            float lsq = body.velocity.sqrMagnitude;
            if (lsq < 0.1f)
            {
                counter ++;
            }
            else
            {
                counter = 0;
            }
            if (counter > 15)
            {
                break;
            }
            yield return null;
        }
    }

    public void RequestFace(GameObject from)
    {
        // The timestamp lets DoThink ignore requests older than 5 seconds.
        requestFacing = from;
        requestFacingTime = Time.time;
    }

    public void SoftPushAway(Vector3 pos, float range)
    {
        // Runs separately from the think loop, which DoSoftPushAway pauses and restarts.
        StartCoroutine(DoSoftPushAway(pos, range));
    }

    private IEnumerator DoSoftPushAway(Vector3 pos, float range)
    {
        // Stops thinking first, so that no walk fights the push.
        StopThink();
        float time = 0.5f;
        while(time > 0f)
        {
            Vector3 ofs = transform.position - pos;
            Vector3 dir = ofs.SafeNormalize();
            // The push fades linearly with the time left. At 60 fps the first frame gives about
            // 7500 × 0.0167 × 0.5 ≈ 62.5.
            Vector3 push = dir * 7500f * Time.deltaTime * time;
            Vector3 up = Vector3.up * 250f * Time.deltaTime;
            body.AddForce(push + up, ForceMode.Acceleration);
            // Removes 20 × deltaTime of the velocity each frame, about a third per frame at 60
            // fps.
            body.velocity -= body.velocity * 20f * Time.deltaTime;
            
            time -= Time.deltaTime;
            yield return null;
        }
        // Starting again creates a fresh DoThink, so the interrupted cycle is discarded.
        StartThink();
    }
}
