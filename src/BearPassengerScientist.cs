/*
 * Once picked up, this passenger grows a black hole and pulls one civilian vehicle at a time
 * (never a blimp) onto its magnet. OnLanderPickup starts HandleProgress, DoScanForTarget and
 * DoUpdateGoalArrow. HandleProgress eases a displayed value toward ProgressValue and drives the
 * black hole's size, trigger radius, progress bar and audio from it. DoScanForTarget shakes and
 * tugs the nearest car within 25 units. When a vehicle enters the trigger volume it becomes
 * MagnetedBody, and DoFollowMagnet holds it at the magnet while pushing this passenger toward the
 * black hole. Every routine and the arrow goal stop acting once ProgressValue reaches 0.95.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Core;
using UnityEngine.Audio;

public class BearPassengerScientist : BearPassenger
{
    public Transform Magnet;
    public ScientistBlackhole Blackhole;
    public Transform ProgressParent;
    public Slider ProgressSlider;
    public LayerMask MagnetAllowMask;
    public Animator Animations;
    public SphereCollider TriggerVolume;
    public AudioMixer MasterMixer;

    [ReadOnly]
    public float ProgressValue;

    Coroutine ProgressRoutine;

    public Rigidbody[] Joints;
    public Rigidbody MagnetedBody;
    private AudioSource ShakingCarSound;

    public override int CalculateRewardTime()
    {
        // The cast truncates toward zero, so a base of 7 gives 14; doubling an int leaves nothing
        // to truncate.
        return (int)(base.CalculateRewardTime() * 2f);
    }

    public override int CalculateRewardCount()
    {
        return (int)(base.CalculateRewardCount() * 2f);
    }

    IEnumerator HandleProgress()
    {
        // Black hole scale runs from 4 at progress 0 to 20 at progress 1.
        const float maxBlackholeSize = 16f;
        var player = Player.Instance.head.transform;
        var lastProgressValue = ProgressValue;
        var blackholeTrigger = Blackhole.GetComponent<SphereCollider>();

        AudioManager.PlayEvent("black_hole_spawn", Blackhole.transform.position);
        var blackholeIdle = AudioManager.PlayEventAttachTransform("black_hole_idle", Blackhole.transform);
        if(blackholeIdle != null)
            blackholeIdle.volume = 0.25f;
        MasterMixer.SetFloat("BlackholePitch", 1f);
        while (true)
        {
            yield return null;
            // Mathf.Lerp clamps its factor, so this eases exponentially. At 60 fps each frame
            // closes about 3% of the gap, and the display lags well behind ProgressValue.
            lastProgressValue = Mathf.Lerp(lastProgressValue, ProgressValue, Time.deltaTime * 2f);

            ProgressSlider.value = lastProgressValue;
            Blackhole.transform.localScale = Vector3.one * (4f + (lastProgressValue * maxBlackholeSize));


            if (ProgressParent != null)
            {
                // The bar sits below the black hole by half its scale. At 0.5 the scale is 12 and
                // the offset is 4 + 8 = 12.
                ProgressParent.position = Blackhole.transform.position + (Vector3.down * (4f + lastProgressValue * maxBlackholeSize / 2f));
                // Turns the bar toward the player's head every frame.
                var dir = (player.position - ProgressParent.position).normalized;
                var rot = Quaternion.LookRotation(dir, Vector3.up);
                ProgressParent.rotation = rot;
            }

            // The local radius shrinks while the scale grows, so the world radius still rises: 2 ×
            // 4 = 8 at 0, and 0.75 × 20 = 15 at 1.
            blackholeTrigger.radius = Mathf.Lerp(2f, 0.75f, lastProgressValue);
            if (blackholeIdle != null)
            {
                blackholeIdle.volume = Mathf.Lerp(0.25f, 1f, lastProgressValue);
                blackholeIdle.pitch = Mathf.Lerp(1f, 0.5f, lastProgressValue);
                MasterMixer.SetFloat("BlackholePitch", Mathf.Lerp(1f, 0.85f, lastProgressValue));
            }

            // The smoothed value only approaches ProgressValue. If ProgressValue stays below 0.95,
            // the loop never ends.
            if (lastProgressValue >= 0.95f)
                break;
        }
        
        // Tweens the mixer pitch back to normal over 0.9 s, because the loop left it lowered.
        MasterMixer.DOSetFloat("BlackholePitch", 1f, 0.9f);
        if (ProgressParent != null)
            ProgressParent.transform.DOScale(0f, 1f).SetEase(Ease.OutBack);
        Magnet.DOScale(0.01f, 1f).OnComplete(() =>
        {
            Magnet.gameObject.SetActive(false);
        });
        // Completes against the first tracked Lander, which needs at least one registered
        // instance.
        ForcePassengerComplete(TypedObjectTracking<Lander>.Instances[0], Blackhole.transform.position);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        TypedObjectTracking<BearPassengerScientist>.OnEnable(this);
        if(Animations != null)
            Animations.SetTrigger("ScientistHoldOn");
        // With wobbly joints, the animator is turned off and the joints are reparented under this
        // object so physics moves them. Otherwise they are kinematic and follow the animation.
        if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.ScientistBearWobblyJoints)
        {
            if (Animations != null)
                Animations.enabled = false;
            foreach (var joint in Joints)
                joint.transform.SetParent(transform);
        }
        else
        {
            if (Animations != null)
                Animations.enabled = true;
            foreach (var joint in Joints)
                joint.isKinematic = true;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        TypedObjectTracking<BearPassengerScientist>.OnDisable(this);
    }

    public override void DropoffContainerAnimationBeforeMove()
    {
        Magnet.DOScale(0f, 0.25f);
    }

    public override void OnLanderDropoff(DropoffZone zone)
    {
        base.OnLanderDropoff(zone);
        // Only ProgressRoutine is kept, so only the growth loop stops here. The scan, follow and
        // arrow routines are not stopped by this class.
        if (ProgressRoutine != null)
            StopCoroutine(ProgressRoutine);
    }

    protected override void OnLanderDropoffFail()
    {
        base.OnLanderDropoffFail();
        if (ProgressRoutine != null)
            StopCoroutine(ProgressRoutine);

        // Without a black hole there is nothing to tear down, so the mixer pitch is left as it is.
        if (Blackhole == null)
            return;
        if (ProgressParent != null)
            ProgressParent.transform.DOScale(0f, 0.1f).SetEase(Ease.OutBack);
        MasterMixer.DOSetFloat("BlackholePitch", 1f, 0.9f);
        Magnet.DOScale(0.01f, 0.1f).OnComplete(() =>
        {
            Magnet.gameObject.SetActive(false);
        });
    }

    public override bool FindNearestArrowGoal(Vector3 from, ref Transform tfm)
    {
        // Arrow goal priority: none once progress is done, the black hole while a vehicle is held,
        // and otherwise the nearest non-blimp civilian vehicle.
        if (ProgressValue >= 0.95f)
        {
            tfm = null;
            return false;
        }
        if (MagnetedBody != null)
        {
            if(Blackhole == null)
            {
                tfm = null;
                return false;
            }
            tfm = Blackhole.transform;
            return true;
        }

        var blimp = TypedObjectTracking<CivilianVehicle>.FindNearestExcludeType(transform.position, typeof(BlimpVehicle));
        if (blimp == null)
        {
            tfm = null;
            return false;
        }
        tfm = blimp.transform;
        return true;
    }

    public override void OnLanderPickup(Lander lander)
    {
        base.OnLanderPickup(lander);

        // The handle is stored so the drop-off handlers can stop this routine.
        ProgressRoutine = StartCoroutine(HandleProgress());
        StartCoroutine(DoScanForTarget());
        var arrow = SingletonMonoBehaviourOnDemand<NotificationManager>.Instance.Notify(transform, NotificationType.Crate, true, false, false, false);
        StartCoroutine(DoUpdateGoalArrow(arrow));
    }

    public void OnTriggerVolumeEntered(Collider other)
    {
        // Guards run from cheapest to most specific. Only one vehicle is held at a time.
        if (ProgressValue >= 0.95f)
            return;
        if (MagnetedBody != null)
            return;
        if (!other.gameObject.IsInLayerMask((int)MagnetAllowMask))
            return;
        var vehicle = other.GetComponent<CivilianVehicle>();
        if (vehicle == null)
            return;
        if (vehicle as BlimpVehicle != null)
            return;
        // A busy vehicle is skipped by DoScanForTarget's nearest-car shaking.
        vehicle.IsBusy = true;
        

        var trail = vehicle.transform.Find("ParticleExhaustRings");
        if (trail != null)
            Destroy(trail.gameObject);

        var body = other.GetComponentInParent<Rigidbody>();
        if (body == null)
            return;
        MagnetedBody = body;
        StartCoroutine(DoFollowMagnet());

        var civilian = body.GetComponent<CivilianVehicleGold>();
        // Sets CancelDeath on a gold vehicle once it has been grabbed.
        if (civilian != null)
            civilian.CancelDeath = true;
        
        AudioManager.PlayEvent("black_hole_grab", body.position);
    }

    IEnumerator DoFollowMagnet()
    {
        // Removes the pickup ring that DoScanForTarget attached while the car was being targeted.
        var ringPfx = MagnetedBody.gameObject.transform.Find("PickupRing");
        if(ringPfx != null)
            Destroy(ringPfx.gameObject);
        // The car's original gravity setting is saved so it can be restored after the black hole
        // completes.
        var previous = MagnetedBody.useGravity;
        MagnetedBody.useGravity = false;
        var lerp = 0f;
        var body = GetComponent<Rigidbody>();
        var snapped = false;
        while (true)
        {
            yield return null;
            // If the car or black hole is destroyed, the routine exits without restoring gravity.
            if (MagnetedBody == null || Blackhole == null)
                yield break;
            if (ProgressValue >= 0.95f)
                break;
            // Gravity is forced off every frame because DoScanForTarget turns it back on for
            // shaken cars.
            MagnetedBody.useGravity = false;
            var center = Magnet.position - (Magnet.forward * 2f);
            // Each frame the car moves a growing fraction of the way from its current position to
            // 2 units behind the magnet. The fraction rises by deltaTime, so the car settles after
            // roughly a second.
            var targetPos = Vector3.Lerp(MagnetedBody.position, center, lerp);
            if (lerp < 1f)
                lerp += Time.deltaTime;
            // About 0.75 s after the grab, the snap effect and haptic pulse fire once.
            if(lerp > 0.75f && snapped == false)
            {
                ParticleManager.PlayEffect("MagnetDisconnect", center);
                if (ConnectedLander != null && ConnectedLander.controller != null)
                {
                    ConnectedLander.controller.DoHapticPulsateShort(1.5f);
                }
                snapped = true;
            }
            MagnetedBody.MovePosition(targetPos);
            MagnetedBody.MoveRotation(transform.rotation);


            var vec = Blackhole.transform.position - transform.position;
            var dir = vec.normalized;
            var dist = vec.magnitude;
            // Full strength applies within 50 units and falls off as 50/dist beyond that: 100
            // units gives 0.5.
            var strength = Mathf.Clamp01(1f / (dist / 50f));
            var force = (dir * strength) * 200f * Time.deltaTime;
            // This pushes the passenger's own body, not the car, toward the black hole.
            body.AddForce(force, ForceMode.Force);
        }

        if (MagnetedBody == null)
            yield break;
        MagnetedBody.useGravity = previous;
    }

    IEnumerator DoScanForTarget()
    {
        while (true)
        {
            yield return null;
            // After completion or while a car is held, the shake sound is removed and scanning
            // idles without ending.
            if(ProgressValue >= 0.95f || MagnetedBody != null)
            {
                if(ShakingCarSound != null)
                    Destroy(ShakingCarSound.gameObject);
                continue;
            }
            var closestCar = TypedObjectTracking<CivilianVehicle>.FindNearestExcludeType(TriggerVolume.transform.position, typeof(BlimpVehicle));
            // The car is found from the trigger volume's position. Anything busy or more than 25
            // units away is ignored.
            if (closestCar == null || closestCar.IsBusy || Vector3.Distance(TriggerVolume.transform.position, closestCar.transform.position) > 25f)
            {
                if (ShakingCarSound != null)
                    Destroy(ShakingCarSound.gameObject);
                continue;
            }

            var dir = transform.position - closestCar.transform.position;
            // The name lookups stop the effects from being attached again every frame.
            if(closestCar.transform.Find("LightningBolt") == null)
                ParticleManager.PlayEffectAttachTransform("LightningBolt", closestCar.transform);
            if (closestCar.transform.Find("PickupRing") == null)
                ParticleManager.PlayEffectAttachTransform("PickupRing", closestCar.transform);
            if (ShakingCarSound == null)
            {
                ShakingCarSound = AudioManager.PlayEventAttachTransform("black_hole_shake", closestCar.transform);
            }
            else if(ShakingCarSound.transform.parent != closestCar.transform)
            {
                ShakingCarSound.transform.SetParent(closestCar.transform);
                ShakingCarSound.transform.ResetAll();
            }

            var carBody = closestCar.GetComponent<Rigidbody>();
            // Distance is measured from this passenger, not the trigger volume. Intensity is full
            // within 20 units and 0.5 at 22.5.
            var intensity = Mathf.Clamp01((25f - dir.magnitude) * 0.2f);
            carBody.AddTorque(UnityEngine.Random.onUnitSphere * 65f * intensity * Time.deltaTime, ForceMode.Impulse);
            // Per-frame impulses pull the car toward the passenger while it spins.
            carBody.AddForce(dir.normalized * 80f * Time.deltaTime, ForceMode.Impulse);
            // Gravity is re-enabled so a shaken car falls back.
            if (!carBody.useGravity)
                carBody.useGravity = true;
            if(ConnectedLander != null && ConnectedLander.controller != null)
            {
                ConnectedLander.controller.DoHapticPulsateShort(intensity * Time.deltaTime);
            }
        }
    }
}
