/*
 * Moves a Rigidbody car through one of several coroutine behaviours: following a chain of traffic
 * nodes, steering through world waypoints, tweening between points, road rage, or flying a
 * delivery to a target object. Drive, DriveRoute, ForceRoadRage and RequestDeliveryTo each start a
 * coroutine, and the last two first stop all running coroutines so only the new behaviour steers
 * the body. The node and waypoint modes record the next node and speed multiplier, which
 * TrySwapWithNewVehicle reads to hand the drive on to a replacement car. The raging, crashed and
 * IsBusy flags make swaps refuse. Collisions can call Crash, which stops every coroutine, lets the
 * body tumble under gravity and destroys the object after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// In the Unity editor, clicking a child mesh in the scene view selects this object instead.
/// </summary>
[SelectionBase]
public class CivilianVehicle : MonoBehaviour {
    /// <summary>
    /// True while a DoFlyTo or DoFlyToPath coroutine runs; TrySwapWithNewVehicle refuses to swap
    /// while it is set.
    /// </summary>
    public bool IsBusy = false;

    /// <summary>
    /// When true, IsCollisionDanger reports no obstacle, so node driving never brakes for things
    /// ahead; it still stops at impassable nodes.
    /// </summary>
    public bool ignoreCollisions = false;
    public bool canDeliverBear = false;

    /// <summary>
    /// Thresholds on relative collision speed in OnCollisionEnter: above the low value a hit may
    /// crash the car, and above the high value it always does.
    /// </summary>
    public float crashForceLow;
    public float crashForceHigh;

    /// <summary>
    /// Parked cars are still registered with the tracker but get no exhaust or blip effects in
    /// OnEnable.
    /// </summary>
    public bool Parked = false;

    protected Rigidbody body;

    /// <summary>
    /// True during road rage; OnCollisionEnter then skips sounds and crash checks, and swaps are
    /// refused.
    /// </summary>
    protected bool raging = false;

    /// <summary>
    /// Makes Crash run its effects and physics changes once; swaps are also refused once it is set.
    /// </summary>
    protected bool crashed = false;

    /// <summary>
    /// Earliest Time.time at which another impact sound may play, keeping sounds at least 0.1 s
    /// apart.
    /// </summary>
    private float nextCollisionSoundTime;

    private AudioSource audioFly;

    /// <summary>
    /// The Rigidbody is cached first because OnCollisionEnter and Update treat a null body as not
    /// ready.
    /// </summary>
    public virtual void OnEnable() {
        this.body = GetComponent<Rigidbody>();

        // Registers this car with the typed tracker; OnDisable removes it, so the two calls must
        // stay paired.
        TypedObjectTracking<CivilianVehicle>.OnEnable(this);

        if(Parked) {
            return;
        }

        // exhaust
        ParticleSystem exhaustRings = ParticleManager.PlayEffectAttachTransform("ExhaustRings", transform);
        // The effect lookup can return null, so placement is applied only when a system was
        // spawned; the offsets put the rings at the rear (z -2.03), flipped to face backward.
        if(exhaustRings != null) {
            exhaustRings.transform.localPosition = new Vector3(0, -0.21f, -2.03f);
            exhaustRings.transform.localRotation = Quaternion.Euler(0, 180, 180);
            exhaustRings.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
        }

        // effect
        ParticleSystem blipEffect = ParticleManager.PlayEffectAttachTransform("BlipCar", transform);
        if(blipEffect != null) {
            blipEffect.transform.localPosition = new Vector3(0, 0, -1.41f);
            blipEffect.transform.localRotation = Quaternion.Euler(270, 0, 0);
            blipEffect.transform.localScale = Vector3.one * 0.7f;
        }
    }

    public virtual void OnDisable() {
        TypedObjectTracking<CivilianVehicle>.OnDisable(this);
    }

    /// <summary>
    /// Starts waypoint driving. A list of fewer than two points ends the coroutine at once and
    /// leaves the car in place; otherwise the car is destroyed after its last point.
    /// </summary>
    public void DriveRoute(List<Vector3> positions, float speedMultiplier = 1.0f) {
        StartCoroutine(DoDriveRoutePhysical(positions, speedMultiplier));
    }

    /// <summary>
    /// Starts node driving from node; the coroutine destroys the car when the node chain ends.
    /// </summary>
    public void Drive(TrafficNode node, float speedMultiplier = 1.0f) {
        StartCoroutine(DoDriveTrafficNodes(node, speedMultiplier));
    }


    /// <summary>
    /// Node the car is heading for while DoDriveTrafficNodes runs; road rage and waypoint driving
    /// set it to null, which makes TrySwapWithNewVehicle refuse those cars.
    /// </summary>
    private TrafficNode driveTargetNode = null;
    /// <summary>
    /// Speed multiplier of the current node or waypoint drive, passed on to a replacement car.
    /// </summary>
    private float driveSpeedMultiplier;


    /// <summary>
    /// Replaces this car with an instance of replacementPrefab at the same position and rotation,
    /// but only while it is calmly following nodes. A crashed, raging, busy, node-less or
    /// zero-speed car returns false, and nothing is spawned.
    /// </summary>
    public bool TrySwapWithNewVehicle(GameObject replacementPrefab, bool continueDriving = true) {
        if(crashed) {
            return false;
        }
        if(raging) {
            return false;
        }
        if(driveTargetNode == null) {
            return false;
        }
        if(driveSpeedMultiplier <= 0) {
            return false;
        }
        if(IsBusy) {
            return false;
        }

        // Past the checks the swap always goes ahead: the new car is spawned, may continue toward
        // the same node at the same speed, and this object is destroyed at the end of the frame.
        GameObject obj = Instantiate(replacementPrefab, transform.position, transform.rotation);

        CivilianVehicle civ = obj.GetComponent<CivilianVehicle>();
        if(continueDriving) {
            civ.Drive(driveTargetNode, driveSpeedMultiplier);
        }

        ParticleManager.PlayEffect("ShinyBurst", transform.position);
        ParticleManager.PlayEffect("SingleRingOut", transform.position);
        Destroy(this.gameObject);

        return true;
    }

    /// <summary>
    /// Turns the car into a tumbling wreck. Calls after the first return at once, which matters
    /// because several collisions in a row can each call it.
    /// </summary>
    public virtual void Crash() {
        if(crashed) {
            return;
        }
        crashed = true;

        AudioManager.PlayEventAttachTransform("passenger_hit_abyss", transform);

        GamePopupMessage.PopupLOC(transform.position+Vector3.up*0.5f, "TAXI/CAR_CRASH_0", Color.white, 0.8f)
            .Lift(2.5f, 0.8f)
            .BounceIn(0.6f)
            .Timer(0.9f);

        // When the audio manager returns a source, the impact is set to be heard only within 5
        // units and is pitched up.
        AudioSource impact = AudioManager.PlayEvent("traffic_small_crash", transform.position);
        if(impact != null) {
            impact.minDistance = 0;
            impact.maxDistance = 5;
            impact.pitch = 5;
        }

        if(audioFly != null) {
            audioFly.Stop();
            audioFly = null;
        }

        // Stops every driving, honking or flight coroutine so none keeps steering or pushing the
        // body after the crash.
        StopAllCoroutines();

        Rigidbody body = GetComponent<Rigidbody>();
        body.useGravity = true;
        body.drag = 0;
        body.angularDrag = 0;
        // Zero drag lets the random spin of 250 and any earlier knock-back carry the wreck freely;
        // VelocityChange ignores mass.
        body.AddTorque(UnityEngine.Random.onUnitSphere * 250, ForceMode.VelocityChange);

        // The wreck stays in the scene for 15 seconds before removal.
        Destroy(this.gameObject, 15.0f);
    }

    /// <summary>
    /// Sorts each hit. A missile hit always crashes the car with extra knock-back, and any other
    /// projectile-layer hit is ignored. An ordinary hit plays a throttled impact sound and may
    /// crash the car, depending on relative speed.
    /// </summary>
    public virtual void OnCollisionEnter(Collision collision) {

        // A null body means OnEnable has not cached the Rigidbody, so the hit is ignored.
        if(body == null) {
            return; // recycled
        }

        int mask = LayerMask.GetMask("Projectile");
        if(collision.gameObject.IsInLayerMask(mask)) {
            BanditMissile missile = collision.gameObject.GetComponent<BanditMissile>();
            if(missile != null) {
                // Three velocity changes stack before Crash turns on gravity: 50 upward, 50 in a
                // random direction, and the missile's own velocity.
                body.AddForce(Vector3.up * 50.0f, ForceMode.VelocityChange);
                body.AddForce(UnityEngine.Random.onUnitSphere * 50.0f, ForceMode.VelocityChange);
                body.AddForce(missile.GetComponent<Rigidbody>().velocity, ForceMode.VelocityChange);
                Crash();
            }

            return;
        }

        // no effects while raging/fecking off
        if(raging) {
            return;
        }

        // Sound bands by relative speed: 15 is above 12 but not above 20, so the medium crash
        // plays; 2 is below 3 and plays nothing but still starts the 0.1 s cooldown.
        float intensity = collision.relativeVelocity.SafeMagnitude();
        if(Time.time > nextCollisionSoundTime) {
            const float crashSoundLow = 3f;
            const float crashSoundHigh1 = 12f;
            const float crashSoundHigh2 = 20f;

            if(intensity > crashSoundHigh2) {
                AudioManager.PlayEvent("traffic_crash_hard", transform.position);
            } else if(intensity > crashSoundHigh1) {
                AudioManager.PlayEvent("traffic_crash_medium", transform.position);
            } else if(intensity > crashSoundLow) {
                AudioManager.PlayEvent("traffic_crash_soft", transform.position);
            }

            nextCollisionSoundTime = Time.time + 0.1f;
        }

        bool lowCrash = intensity > this.crashForceLow;
        bool highCrash = intensity > this.crashForceHigh;

        // A hit above crashForceHigh always crashes the car; one between the two thresholds
        // crashes only when Roll(0.25f) passes for that collision.
        bool exploded = (lowCrash && RandomExtension.Roll(0.25f)) || highCrash;
        if(exploded) {
            Crash();
        }
    }

    /// <summary>
    /// Splits time into 10-second cycles shifted by seed and returns true for the first 6 seconds
    /// of each. Example: Time.time 13, seed 2 and index 1 give 25, and 25 % 10 = 5, so true; at
    /// Time.time 17 the sum is 29 and the offset 9, so false. C# % keeps the sign of a negative
    /// sum, and such an offset is below 6 and returns true.
    /// </summary>
    private bool IsTrafficStopTest(float seed, int index) {
        float interval = 10f;
        float time = Time.time + seed + (interval * index);
        float offset = time % interval;
        if(offset < 6f) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Scan buffer and layer mask are created on first use and reused, so later scans allocate
    /// nothing.
    /// </summary>
    private RaycastHit[] cacheHit;
    private LayerMask cacheMask;
    /// <summary>
    /// Calls left before the next real scan; until then the last result is returned.
    /// </summary>
    private int collisionScanTickDelay = 0;
    private bool collisionScanLastResult = false;

    /// <summary>
    /// Sphere-casts 4.5 units forward with radius 0.45 and reports danger when anything other than
    /// this car is hit. Real scans happen only every 6 to 19 calls, since integer Range excludes
    /// 20, which spreads the cost over many cars.
    /// </summary>
    private bool IsCollisionDanger() {
        if(cacheHit == null) {
            cacheHit = new RaycastHit[4];
            cacheMask = LayerMask.GetMask("Default", "WorldSolid", "Friendly", "Lander", "RocketPiece");
        }

        if(ignoreCollisions) {
            return false;
        }

        // Post-decrement: a delay of 3 gives three cached answers, and the fourth call scans.
        if(collisionScanTickDelay-- > 0) {
            return collisionScanLastResult;
        }

        Vector3 pos = this.transform.position;
        Vector3 forwardDir = this.transform.forward;

        RaycastHit[] results = this.cacheHit;
        LayerMask mask = this.cacheMask;

        const float SCAN_RANGE = 4.5f;
        const float SCAN_RADIUS = 0.45f;
        int hit = Physics.SphereCastNonAlloc(pos, SCAN_RADIUS, transform.forward, results, SCAN_RANGE, mask, QueryTriggerInteraction.Ignore);

        bool danger = false;
        for(int i = 0; i < hit; i++) {
            // Hits on this car's own collider are skipped rather than counted as danger.
            if(results[i].collider.gameObject == this.gameObject) {
                continue;
            }

            danger = true;
            break;
        }

        collisionScanLastResult = danger;
        collisionScanTickDelay = UnityEngine.Random.Range(6, 20);
        return danger;
    }

    /// <summary>
    /// Drives off aggressively for 20 seconds, then destroys the car. Clearing driveTargetNode and
    /// setting raging make swaps refuse, and collisions play no sound and cause no crash during the
    /// run.
    /// </summary>
    public IEnumerator DoDriveRoadRage() {
        driveTargetNode = null;
        driveSpeedMultiplier = 1.0f;

        raging = true;

        GamePopupMessage.PopupLOC(this.transform.position+Vector3.up*0.5f, "TAXI/CAR_ROAD_RAGE_0", Color.red, 0.8f)
        .Lift(2.5f, 1.35f)
        .Timer(2.5f);

        float accel = 30.0f;
        Rigidbody body = this.GetComponent<Rigidbody>();

        // Scaling y by 0.1 keeps the target near the horizontal plane; on each frame where
        // Roll(0.05f) passes, it shifts by up to 50 units the same way, so the path wanders.
        Vector3 target = transform.forward*100f + Vector3.Scale(new Vector3(1,0.1f,1), UnityEngine.Random.onUnitSphere*200f);
        float time = 20;
        while(time > 0) {
            Vector3 ofs = target - this.transform.position;
            Vector3 dir = ofs.SafeNormalize();
            Quaternion rot = Quaternion.LookRotation(dir);

            if(RandomExtension.Roll(0.05f)) {
                target += Vector3.Scale(new Vector3(1,0.1f,1), UnityEngine.Random.onUnitSphere*50f);
            }

            // Each frame the heading eases 2·deltaTime of the way toward the target, while a fixed
            // velocity change of 30 along the current forward keeps adding speed, so the heading
            // lags behind the target.
            body.MoveRotation(Quaternion.Lerp(body.rotation, rot, 2 * Time.deltaTime));
            body.AddForce(transform.forward * accel, ForceMode.VelocityChange);
            time -= Time.deltaTime;
            yield return null;
        }

        Destroy(this.gameObject);
        yield break;
    }

    /// <summary>
    /// Follows traffic nodes one segment at a time, steering toward the line between the current
    /// and next node and braking for obstacles or impassable nodes. The car is destroyed when the
    /// chain ends, a segment is shorter than 5 units, or road rage finishes.
    /// </summary>
    public IEnumerator DoDriveTrafficNodes(TrafficNode node, float speedMultiplier) {
        driveTargetNode = null;
        driveSpeedMultiplier = speedMultiplier;

        raging = false;

        // A terminal node, or one with no next node, ends the drive before any movement.
        if(node.IsTerminal()) {
            Destroy(this.gameObject);
            yield break;
        }

        TrafficNode srcNode = node;
        TrafficNode dstNode = node.GetNextNode();
        if(dstNode == null) {
            Destroy(this.gameObject);
            yield break;
        }

        this.driveTargetNode = dstNode;

        // Example: speedMultiplier 2 gives a per-frame velocity change of 5 and a starting speed
        // of 2 toward the first node.
        float accel = 2.5f * speedMultiplier;
        Rigidbody body = this.GetComponent<Rigidbody>();

        // start moving at a nice speed towards the next node
        Vector3 initialDir = (dstNode.transform.position - srcNode.transform.position).SafeNormalize();
        body.velocity = (initialDir * 1f * speedMultiplier);

        bool crazy = false;
        Vector3 crazyTarget = Vector3.zero;

        // Patience, in seconds, drains only while an obstacle blocks the car; 20 extra seconds are
        // given when the next node carries a TrafficNodeLight.
        float patience = UnityEngine.Random.Range(10f, 25f);

        // extra patience for waiting on traffic lights
        bool isTrafficLight = dstNode.GetComponent<TrafficNodeLight>() != null;
        if(isTrafficLight) {
            patience += 20;
        }

        Transform transform = gameObject.transform;

        while(true) {
            if(dstNode == null) {
                break;
            }

            float arriveThreshold = 5.0f;

            Vector3 selfPosition = transform.position;
            Vector3 selfForward = transform.forward;

            Vector3 srcNodeTransformPosition = srcNode.transform.position;
            Vector3 dstNodeTransformPosition = dstNode.transform.position;

            Vector3 travelSrc = srcNodeTransformPosition;
            Vector3 travelDst = dstNodeTransformPosition;

            Vector3 travelOfs = travelDst - travelSrc;

            float travelSql = travelOfs.sqrMagnitude;
            // A segment shorter than 5 units (squared length under 25) ends the drive.
            if(travelSql < arriveThreshold*arriveThreshold) {
                break;
            }

            Vector3 travelDir = travelOfs.normalized;

            Vector3 arriveOfs = dstNodeTransformPosition - selfPosition;
            float arriveSql = arriveOfs.sqrMagnitude;

            // The arrival radius grows with speed: at 3 units per second it becomes 8 and is
            // compared as 64 against the squared distance, so faster cars switch nodes or start
            // braking earlier.
            arriveThreshold += body.velocity.SafeMagnitude() * 1f;



            bool mustStopDanger = false;
            bool mustStopNode = false;

            if(IsCollisionDanger()) {
                mustStopDanger = true;
            }

            bool canPassNode = dstNode.CanPass();
            // An impassable node forces a stop only once the car is inside the arrival radius;
            // before that the car keeps approaching.
            if(canPassNode == false && arriveSql < arriveThreshold*arriveThreshold) {
                mustStopNode = true;
            }

            if(crazy) {
                Vector3 toCrazyTarget = crazyTarget-selfPosition;
                Quaternion toCrazyLook = Quaternion.LookRotation(toCrazyTarget.SafeNormalize());
                body.MoveRotation(Quaternion.Lerp(body.rotation, toCrazyLook, 2 * Time.deltaTime));
                body.AddForce(selfForward * accel*8, ForceMode.VelocityChange);
                body.AddForce((crazyTarget-selfPosition).SafeNormalize() * accel*2.5f, ForceMode.VelocityChange);
                yield return null;
                continue;
            }

            if(mustStopDanger) {
                // Example: a patience of 10 blocked for over 2 seconds drops below 8, and from
                // then on Roll(0.005f) each frame can ask for a honk. Below 4, Roll(0.025f) can
                // also ask, and the car creeps forward at half acceleration.
                patience -= Time.deltaTime;

                bool honk = false;
                if(patience < 8f && RandomExtension.Roll(0.005f)) {
                    honk = true;
                }

                if(patience < 4f && RandomExtension.Roll(0.025f)) {
                    honk = true;
                }

                if(patience < 4f) {
                    body.AddForce(selfForward * (accel*0.5f), ForceMode.VelocityChange);
                }

                // Only one honk sequence runs at a time: honkFunc stays non-null until
                // DoHonkSequence finishes and clears it.
                if(this.honkFunc != null) {
                    honk = false;
                }

                if(honk && RandomExtension.Roll(0.3f)) {
                    honkFunc = DoHonkSequence();
                    StartCoroutine(honkFunc);
                }

                // Once patience is spent, each frame where Roll(0.05f) passes starts road rage
                // inside this coroutine, and road rage destroys the car; otherwise 2 seconds are
                // added back.
                if(patience < 0f) {
                    if(RandomExtension.Roll(0.05f)) {
                        yield return DoDriveRoadRage();
                        break;
                    }

                    patience += 2;
                }
            }

            if(mustStopDanger || mustStopNode) {
                // Braking removes 2.5·deltaTime of the velocity per frame, which is 5% per frame
                // at 50 frames per second.
                body.velocity -= body.velocity*2.5f*Time.deltaTime;
                yield return null;
                continue;
            }

            if(mustStopNode == false) {
                // Reaching a passable node moves on to the next one, updates driveTargetNode for
                // swaps and resets patience, with 20 more seconds for a traffic light; a missing
                // next node ends the drive.
                if(canPassNode && (arriveSql < (arriveThreshold*arriveThreshold))) {
                    srcNode = dstNode;
                    dstNode = dstNode.GetNextNode();
                    this.driveTargetNode = dstNode;
                    if(dstNode == null) {
                        break;
                    }

                    patience = UnityEngine.Random.Range(10f, 25f);

                    // extra patience for waiting on traffic lights
                    isTrafficLight = dstNode.GetComponent<TrafficNodeLight>() != null;
                    if(isTrafficLight) {
                        patience += 20;
                    }

                    yield return null;
                    continue;
                }
            }

            // Steering looks 2 units ahead and blends the segment direction toward the closest
            // point on the segment line. Example: that point 2.1 units away gives a blend of 2.1 /
            // 5.25 = 0.4; any distance of 3.675 or more reaches the 0.7 cap, so the car never aims
            // fully sideways.
            Vector3 lineProject = selfPosition + selfForward*2;
            Vector3 lineClosest = travelSrc.ClosestPointOnLine(travelDst, lineProject);
            Vector3 lineOfs = lineClosest - selfPosition;
            float lineLen = lineOfs.SafeMagnitude();

            Vector3 lineDir = lineOfs.SafeNormalize();

            float lineDistance = 5.25f;
            float lineFactor = Mathf.Clamp(lineLen, 0, lineDistance)/lineDistance;
            lineFactor = Mathf.Clamp(lineFactor, 0.0f, 0.7f);
            Vector3 faceDir = Vector3.Slerp(travelDir, lineDir, lineFactor);
            Quaternion faceRot = Quaternion.LookRotation(faceDir);

            body.MoveRotation(Quaternion.Lerp(body.rotation, faceRot, 2.5f * Time.deltaTime));

            // Thrust scales with how well the nose points along faceDir, with a floor of 0.1 so a
            // car facing away still moves. The next force removes speed by misheading: a dot of
            // 0.8 takes 0.2 × 2.25 = 45% of the velocity off in that frame.
            float headingFactor = Vector3.Dot(selfForward, faceDir);
            float moveFactor = Mathf.Max(0.1f, headingFactor);
            body.AddForce(selfForward * accel*moveFactor, ForceMode.VelocityChange);

            float misheading = 1-headingFactor;
            body.AddForce(body.velocity*misheading * -2.25f, ForceMode.VelocityChange);
            yield return null;
        }

        Destroy(this.gameObject);
        yield break;
    }

    /// <summary>
    /// Drives through world-space waypoints with force-based acceleration, holding near each point
    /// until its stop cycle allows passing, and destroys the car after the last point.
    /// </summary>
    public IEnumerator DoDriveRoutePhysical(List<Vector3> positions, float speedMultiplier) {
        driveTargetNode = null;
        driveSpeedMultiplier = speedMultiplier;

        raging = false;

        float accel = 2000f * speedMultiplier;
        int index = 0;
        Rigidbody body = this.GetComponent<Rigidbody>();

        // The obstacle ray runs on the first frame at which the random 0 to 49 countdown is used
        // up, then every 20 frames. rayClear keeps its last value in between and starts false, so
        // the car brakes gently until the first ray.
        int rayDelay = UnityEngine.Random.Range(0, 50);
        bool rayClear = false;
        RaycastHit[] rayHits = new RaycastHit[4];
        int mask = LayerMask.GetMask("Default", "WorldSolid", "Friendly");
        float range = 4f;

        if(positions.Count < 2) {
            yield break;
        }

        // The seed comes from the first two points, so cars on routes with the same first two
        // points share a stop cycle.
        float seed = positions[0].x * positions[1].z;

        // start moving at a nice speed towards the next node
        Vector3 initialDir = (positions[1] - positions[0]).SafeNormalize();
        // The starting speed is 10 whatever speedMultiplier is.
        body.velocity = (initialDir * 10f);

        while(true) {

            if(index >= positions.Count) {
                break;
            }

            Vector3 next = positions[index];

            Vector3 pos = this.transform.position;

            Vector3 ofs = next - pos;

            Vector3 dir = ofs.SafeNormalize();

            if(rayDelay-- <= 0) {
                rayClear = true;
                int rayHit = Physics.RaycastNonAlloc(pos, transform.forward, rayHits, range, mask, QueryTriggerInteraction.Ignore);
                for(int i = 0; i < rayHit; i++) {
                    if(rayHits[i].collider.gameObject == this.gameObject) {
                        continue;
                    }

                    rayClear = false;
                    break;
                }

                rayDelay = 20;
            }


            if(rayClear) {
                // Acceleration here is a force scaled by deltaTime, not the direct velocity change
                // used in node driving.
                body.AddForce(dir * (accel) * Time.deltaTime);

                if(index > 0) {
                    Vector3 prev = positions[index-1];
                    Vector3 next2 = positions[index];

                    Vector3 closest = VectorExtension.ClosestPointOnLine(prev, next2, this.transform.position);

                    if(closest.sqrMagnitude > 0.1f) {
                        Vector3 insideOfs = closest - this.transform.position;
                        Vector3 insideDir = insideOfs.normalized;
                        // Turns the direction back toward the segment by up to 0.75 radians toward
                        // the next point. The velocity then rotates toward that direction by at
                        // most 1 radian per second and keeps its speed.
                        Vector3 combineDir = Vector3.RotateTowards(insideDir, dir, 0.75f, 0);
                        body.velocity = Vector3.RotateTowards(body.velocity, combineDir * body.velocity.SafeMagnitude(), 1f * Time.deltaTime, 0f);
                        body.AddForce(combineDir * 25 * Time.deltaTime);
                    }
                }
            }

            // A blocked ray removes 0.5·deltaTime of the velocity each frame.
            if(rayClear == false) {
                body.velocity -= body.velocity * 0.5f * Time.deltaTime;
            }

            // Rotation is skipped when the car sits almost exactly on the point, where
            // LookRotation would get a near-zero direction.
            if(ofs.sqrMagnitude > 0.0001f) {
                body.MoveRotation(Quaternion.Lerp(body.rotation, Quaternion.LookRotation(dir), 5 * Time.deltaTime));
            }

            // Within 5 units of the point (squared 25), the car moves on only when
            // IsTrafficStopTest returns true. Otherwise rayClear is forced false, so the car
            // brakes until the next ray scan sets it again.
            if(ofs.sqrMagnitude < 25.0f) {
                if(IsTrafficStopTest(seed, index) == false) {
                    rayClear = false;
                } else {
                    index++;
                }
                
            }

            yield return null;
        }

        Destroy(this.gameObject);
        yield break;
    }

    /// <summary>
    /// Tweens the transform straight to each point at 6.2 units per second without physics, then
    /// destroys the car; a 12.4-unit leg takes 2 seconds.
    /// </summary>
    public IEnumerator DoDriveRoute(List<Vector3> positions) {
        float speed = 6.2f;

        for(int i = 0; i < positions.Count; i++) {
            Vector3 pos = positions[i];

            Vector3 src = this.transform.position;
            Vector3 dst = pos;

            float time = (dst - src).SafeMagnitude() / speed;

            this.transform.position = src;
            this.transform.LookAt(dst);

            yield return this.transform.DOMove(dst, time).SetEase(Ease.Linear).WaitForCompletion();
        }

        Destroy(this.gameObject);
    }

    /// <summary>
    /// Running honk coroutine, or null when none is playing.
    /// </summary>
    private IEnumerator honkFunc = null;

    /// <summary>
    /// Picks counts of beeps, honks and long honks and may double some of them. Each group then
    /// plays in that order, with a random gap chosen once per group. Integer Range calls exclude
    /// their upper bound.
    /// </summary>
    private IEnumerator DoHonkSequence() {
        int longHonks = Mathf.Max(0, UnityEngine.Random.Range(-2, 1));
        int honks = UnityEngine.Random.Range(0, 2) - (longHonks / 2);
        int beeps = UnityEngine.Random.Range(0, 1) - longHonks;

        if(RandomExtension.Roll(0.5f)) {
            longHonks *= 2;
        }

        if(RandomExtension.Roll(0.3f)) {
            honks *= 2;
        }

        float beepDelay = UnityEngine.Random.Range(0.5f, 0.7f);
        float honkDelay = UnityEngine.Random.Range(0.4f, 0.6f);
        float longHonkDelay = UnityEngine.Random.Range(0.5f, 0.7f);

        for(int i = 0; i < beeps; i++) {
            AudioManager.PlayEvent("traffic_beep", transform.position);
            yield return new WaitForSeconds(beepDelay);
        }

        for(int i = 0; i < honks; i++) {
            AudioManager.PlayEvent("traffic_honk", transform.position);
            yield return new WaitForSeconds(honkDelay);
        }

        for(int i = 0; i < longHonks; i++) {
            AudioManager.PlayEvent("traffic_long_honk", transform.position);
            yield return new WaitForSeconds(longHonkDelay);
        }

        // Clearing honkFunc lets DoDriveTrafficNodes start another sequence.
        this.honkFunc = null;
    }

    /// <summary>
    /// Stops every running coroutine first, so no other mode keeps steering the body during road
    /// rage.
    /// </summary>
    public void ForceRoadRage() {
        StopAllCoroutines();
        StartCoroutine(DoDriveRoadRage());
    }

    /// <summary>
    /// Fades the fly sound toward a volume equal to the speed, capped at 1, changing by at most 1
    /// per second.
    /// </summary>
    public void Update() {
        if(this.audioFly != null) {
            if(this.body != null) {
                float targetVol = Mathf.Clamp01(this.body.velocity.SafeMagnitude()/1.0f);
                this.audioFly.volume = Mathf.MoveTowards(this.audioFly.volume, targetVol, 1*Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Runs until the speed falls to 0.01 or below, changing the velocity once per frame after the
    /// first yield.
    /// </summary>
    protected IEnumerator DoBrake() {
        while(body.velocity.magnitude > 0.01f) {
            yield return null;

            body.velocity = Vector3.Lerp(body.velocity*Time.deltaTime, Vector3.zero, 0.1f);
        }
    }

    /// <summary>
    /// Flies toward a fixed point under forces until within the collider's extent plus distance, or
    /// until timeLimit runs out, marking the car busy meanwhile.
    /// </summary>
    protected IEnumerator DoFlyTo(Vector3 target, float speed, float distance, float timeLimit) {
        IsBusy = true;

        Collider[] results = new Collider[8];
        int mask = LayerMask.GetMask("Default", "WorldSolid", "WorldKill");
        Collider collider = this.GetComponent<Collider>();

        Quaternion rot = Quaternion.LookRotation(transform.forward);
        Vector3 targetPos = target;

        float remaining = timeLimit;
        while(true) {
            remaining -= Time.deltaTime;
            if(remaining <= 0) {
                break;
            }

            Vector3 ofs = targetPos - transform.position;
            float len = ofs.SafeMagnitude();
            // Arrival uses the length of the bounds' extents, so larger cars stop farther from the
            // point.
            if(len <= collider.bounds.extents.magnitude + distance) {
                break;
            }

            // Nearby colliders push the car away. Example: extents of length 1.5 give a range of
            // 3.5; a surface 2 units away gives a magnitude of 0.5, a factor of 3 / 3.5 ≈ 0.86 and
            // a push of about 0.86^1.5 × 10 ≈ 7.9 away from it.
            float range = collider.bounds.extents.magnitude + 2;
            int hit = Physics.OverlapSphereNonAlloc(transform.position, range, results, mask, QueryTriggerInteraction.Ignore);
            for(int i = 0; i < hit; i++) {
                Vector3 delta = results[i].ClosestPoint(transform.position) - transform.position;

                float magnitude = delta.SafeMagnitude() - collider.bounds.extents.magnitude;
                Vector3 normal = delta.SafeNormalize();
                float factor = Mathf.Clamp01((range-magnitude)/range);

                body.AddForce(normal * Mathf.Pow(factor, 1.5f) * -10, ForceMode.VelocityChange);
            }

            Vector3 dir = ofs.SafeNormalize();

            // Thrust follows the dot product of forward and the target direction: full when facing
            // the target, zero when side-on, and backward when the target is behind.
            float facingFactor = Vector3.Dot(transform.forward, dir);
            Vector3 force = transform.forward * 1.0f * facingFactor;
            Quaternion look = Quaternion.LookRotation(dir);

            body.TorqueTowards(look, Time.deltaTime * 15, 360);
            body.AddForce(force * speed, ForceMode.VelocityChange);

            // A sideways sway with amplitude 0.5 repeats about every 12.6 seconds (2π / 0.5).
            body.AddForce(transform.right * Mathf.Sin(Time.time * 0.5f) * 0.5f, ForceMode.VelocityChange);

            yield return null;
        }

        IsBusy = false;
    }

    /// <summary>
    /// Same flight as the point overload, but toward a GameObject plus offset. With dynamic set,
    /// the target position is read again every frame; otherwise it is fixed at the start. A
    /// destroyed target ends the flight, and the turn rate defaults to 20.
    /// </summary>
    protected IEnumerator DoFlyTo(GameObject target, Vector3 offset, bool dynamic, float speed, float distance, float timeLimit, float turnRate = 20f) {
        IsBusy = true;

        if(target == null) {
            IsBusy = false;
            yield break;
        }

        Collider[] results = new Collider[8];
        int mask = LayerMask.GetMask("Default", "WorldSolid", "WorldKill");
        Collider collider = this.GetComponent<Collider>();

        Quaternion rot = Quaternion.LookRotation(transform.forward);
        Vector3 targetPos = target.transform.position + offset;

        float remaining = timeLimit;
        while(true) {
            remaining -= Time.deltaTime;
            if(remaining <= 0) {
                break;
            }

            if(target == null) {
                break;
            }

            if(dynamic) {
                targetPos = target.transform.position + offset;
            }

            Vector3 ofs = targetPos - transform.position;
            float len = ofs.SafeMagnitude();
            if(len <= collider.bounds.extents.magnitude + distance) {
                break;
            }

            // The repulsion range here is extents plus 1, and every overlapping collider also adds
            // an upward velocity change of 3 that frame.
            float range = collider.bounds.extents.magnitude + 1;
            int hit = Physics.OverlapSphereNonAlloc(transform.position, range, results, mask, QueryTriggerInteraction.Ignore);
            for(int i = 0; i < hit; i++) {
                Vector3 delta = results[i].ClosestPoint(transform.position) - transform.position;

                float magnitude = delta.SafeMagnitude() - collider.bounds.extents.magnitude;
                Vector3 normal = delta.SafeNormalize();
                float factor = Mathf.Clamp01((range-magnitude)/range);

                body.AddForce(normal * Mathf.Pow(factor, 1.5f) * -10, ForceMode.VelocityChange);
                body.AddForce(transform.up * 3.0f, ForceMode.VelocityChange);
            }

            Vector3 dir = ofs.SafeNormalize();
            Vector3 force = transform.forward * 1.0f * Vector3.Dot(transform.forward, dir);
            Quaternion look = Quaternion.LookRotation(dir);

            body.TorqueTowards(look, Time.deltaTime * turnRate, 360);
            body.AddForce(force * speed, ForceMode.VelocityChange);

            body.AddForce(transform.right * Mathf.Sin(Time.time * 0.5f) * 0.5f, ForceMode.VelocityChange);

            yield return null;
        }

        IsBusy = false;
    }

    /// <summary>
    /// Flies to a point along a grid path. The goal is pulled back toward the start by distance
    /// plus 0.7 of a cell, the grid path query runs, and DoFlyTo flies each returned point in turn.
    /// Without a GridManager instance nothing moves and onComplete is not called.
    /// </summary>
    protected IEnumerator DoFlyToPath(Vector3 target, float speed, float distance, float timeLimit, System.Action onComplete = null) {
        IsBusy = true;

        Vector3 src = transform.position;
        Vector3 dst = target;

        GridManager grid = GridManager.Instance;
        if(grid != null) {
            Vector3 ofs = dst - src;
            float len = ofs.SafeMagnitude();
            Vector3 dir = ofs.SafeNormalize();

            float buffer = distance + (grid.cellSize * 0.7f);
            // Example: distance 0.5 and a cell size of 2 give a buffer of 1.9, so the path ends
            // 1.9 units short of the target on the straight line from the start.
            dst = dst + (dir * buffer * -1);

            List<Vector3> results = new List<Vector3>();
            int frameStart = Time.frameCount;

            // Stepping the query enumerator and yielding each value lets a path search that spans
            // several frames run inside this coroutine.
            IEnumerator queryFunc = grid.DoQueryPath(results, src, dst, -1);
            while(queryFunc.MoveNext()) {
                yield return queryFunc.Current;
            }

            int frameEnd = Time.frameCount;

            foreach(Vector3 pos in results) {
                // Each waypoint counts as reached within half a cell and gets its own 30-second
                // limit.
                IEnumerator flyFunc = DoFlyTo(pos, speed, grid.cellSize*0.5f, 30f);
                while(flyFunc.MoveNext()) {
                    yield return flyFunc.Current;
                }
            }

            if(onComplete != null) {
                onComplete();
            }
        }
    }

    /// <summary>
    /// GameObject form of the path flight: the target position plus offset is read once, before the
    /// query, and a null target returns at once with IsBusy cleared.
    /// </summary>
    protected IEnumerator DoFlyToPath(GameObject target, Vector3 offset, bool dynamic, float speed, float distance, float timeLimit, System.Action onComplete = null) {
        IsBusy = true;

        if(target == null) {
            IsBusy = false;
            yield break;
        }

        Vector3 src = transform.position;
        Vector3 dst = target.transform.position + offset;

        GridManager grid = GridManager.Instance;
        if(grid != null) {
            Vector3 ofs = dst - src;
            float len = ofs.SafeMagnitude();
            Vector3 dir = ofs.SafeNormalize();

            float buffer = distance + (grid.cellSize * 0.7f);
            dst = dst + (dir * buffer * -1);

            List<Vector3> results = new List<Vector3>();
            int frameStart = Time.frameCount;

            IEnumerator queryFunc = grid.DoQueryPath(results, src, dst, -1);
            while(queryFunc.MoveNext()) {
                yield return queryFunc.Current;
            }

            int frameEnd = Time.frameCount;

            foreach(Vector3 pos in results) {
                IEnumerator flyFunc = DoFlyTo(pos, speed, grid.cellSize*0.5f, 30f);
                while(flyFunc.MoveNext()) {
                    yield return flyFunc.Current;
                }
            }

            if(onComplete != null) {
                onComplete();
            }
        }
    }

    /// <summary>
    /// Stops whatever the car was doing before the delivery flight begins.
    /// </summary>
    public void RequestDeliveryTo(GameObject target, System.Action onComplete) {
        StopAllCoroutines();
        StartCoroutine(DoDeliveryPath(target, onComplete));
    }

    /// <summary>
    /// Delivers in stages: move vertically to the target's height, path-fly to just above the
    /// target, make a slower final approach, settle, call onComplete, then fly off and schedule
    /// removal.
    /// </summary>
    private IEnumerator DoDeliveryPath(GameObject target, System.Action onComplete) {

        // Point at the car's own x and z but at the target's height.
        Vector3 vertical = new Vector3(this.transform.position.x, target.transform.position.y, this.transform.position.z);

        // The base speed of 7 is scaled by the global traffic setting; a multiplier of 1.5 gives
        // 10.5.
        float speed = 7.0f * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TrafficCarSpeedMultiplier;

        yield return DoFlyTo(vertical, speed, 2, 30f);
        yield return DoFlyToPath(target, Vector3.up * 0.25f, false, speed, 0.5f, 30f);

        // If the target was destroyed during the flight, onComplete is skipped and the car just
        // flies away.
        if(target != null) {
            yield return DoFlyTo(target.transform.position, speed * 0.75f, 0.5f, 5);

            float time = 1f;
            while(time > 0) {
                time -= Time.deltaTime;
                // Settling removes 10·deltaTime of the linear and angular velocity per frame for
                // one second, which is 20% per frame at 50 frames per second.
                body.AddForce(body.velocity * -10 * Time.deltaTime, ForceMode.VelocityChange);
                body.angularVelocity -= body.angularVelocity*10*Time.deltaTime;
                yield return null;
            }

            yield return new WaitForSeconds(0.25f);

            onComplete();
        }

        yield return new WaitForSeconds(1.0f);

        // A random horizontal direction 500 units from the world origin, flown to at five times
        // the delivery speed.
        Vector3 far = ((UnityEngine.Random.onUnitSphere).FlattenXZ().SafeNormalize()) * 500;

        // The lines after this call still run in the same step, starting the departure flight and
        // scheduling removal in 30 seconds.
        StopAllCoroutines();

        StartCoroutine(DoFlyToPath(far, speed * 5, 5, 30f));

        Destroy(this.gameObject, 30f);
    }
}
