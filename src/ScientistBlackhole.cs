/*
 * A black hole that appears with a scientist passenger. On enable it detaches, jumps above the
 * player spawn (or above the nearest dropoff ring when the lander has no spawn), and keeps turning
 * to face the player's head. Rigidbodies entering its trigger on the scientist's magnet layers are
 * spiralled in for two seconds and then destroyed, while blimps are pushed away instead. Bodies
 * that a scientist's magnet was holding raise the scientist's progress and pay out pickups to the
 * lander. The Absorbing list is shared with DoDestroy, which waits for it to empty of live bodies
 * before shrinking the hole away on dropoff, abort or a game state change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine.UI;

public class ScientistBlackhole : MonoBehaviour
{
    /// <summary>
    /// Base number of pickups paid per held body, added to any bandit's stolen total; golden cars
    /// and golden birds replace the sum with their reward from GameSettings.
    /// </summary>
    public int PickupCount;
    /// <summary>
    /// One prefab is chosen at random for each pickup paid, so this must hold at least one entry
    /// whenever a held body is absorbed.
    /// </summary>
    public GameObject[] PickupPrefabs;
    /// <summary>
    /// Instantiated once per absorbed body; it needs a TrailRenderer, because
    /// DoSpawnTrailFollowBody shrinks that component before destroying the object.
    /// </summary>
    public GameObject PfbTrailRendererForAbsorbedThings;

    /// <summary>
    /// Cached in OnEnable. It supplies the magnet layer mask, the progress value and the connected
    /// lander.
    /// </summary>
    private BearPassengerScientist Parent;

    /// <summary>
    /// Bodies currently spiralling in. Finished bodies are removed before they are destroyed, but a
    /// body destroyed elsewhere stays in the list as a dead entry.
    /// </summary>
    private List<GameObject> Absorbing = new List<GameObject>();

    /// <summary>
    /// Set once by DoDestroy; from then on OnTriggerEnter accepts nothing and later teardown
    /// requests return at once.
    /// </summary>
    private bool SetToDestroy;

    /// <summary>
    /// True only if some entry still refers to a live object. Unity's null comparison treats
    /// destroyed objects as null, so a list holding only dead entries counts as idle.
    /// </summary>
    public bool BusyAbsorbing()
    {
        if (Absorbing.Count == 0)
        {
            return false;
        }
        foreach (var item in Absorbing)
        {
            if (item != null)
            {
                return true;
            }
        }
        return false;
    }
    private void OnEnable()
    {
        // Without a scientist ancestor there is no mask or progress target, so the hole removes
        // itself before starting coroutines or subscribing to events.
        Parent = GetComponentInParent<BearPassengerScientist>();
        if (Parent == null)
        {
            Destroy(gameObject);
            return;
        }
        // StartCoroutine runs a coroutine's body at once up to its first yield, so the hole is
        // already unparented here; Parent had to be cached first because GetComponentInParent
        // would no longer find the scientist.
        StartCoroutine(DoDisconnectAndGoUp());
        StartCoroutine(DoWatchPlayer());

        EventManager.Instance.EventGameStateChanged += OnGameStateChanged;
        EventManager.Instance.EventOnDropoff += OnPassengerOver;
        EventManager.Instance.EventOnAbort += OnPassengerOver;
    }
    private void OnDisable()
    {
        EventManager.Instance.EventGameStateChanged -= OnGameStateChanged;
        EventManager.Instance.EventOnDropoff -= OnPassengerOver;
        EventManager.Instance.EventOnAbort -= OnPassengerOver;
    }
    private void OnPassengerOver(Lander lander, DropoffZone pickup, DropoffZone deliver)
    {
        StartCoroutine(DoDestroy());
    }
    private void OnGameStateChanged(GameState oldState, GameState newState)
    {
        StartCoroutine(DoDestroy());
    }

    /// <summary>
    /// The flag makes every event after the first a no-op. After the busy wait, any entries still
    /// in the list are dead ones, and only then is the extra second added before the one-second
    /// elastic shrink to 0.01 scale.
    /// </summary>
    IEnumerator DoDestroy()
    {
        if (SetToDestroy == true)
        {
            yield break;
        }
        SetToDestroy = true;
        while (BusyAbsorbing() == true)
        {
            yield return null;
        }
        if (Absorbing.Count > 0)
        {
            yield return new WaitForSeconds(1f);
        }
        yield return transform.DOScale(0.01f, 1f).SetEase(Ease.InElastic).WaitForCompletion();
        AudioManager.PlayEvent("black_hole_despawn", transform.position);
        ParticleManager.PlayEffect("BlackHolePoof", transform.position);
        Destroy(gameObject);
    }

    /// <summary>
    /// Has no yield before its end, so it finishes within OnEnable. It needs at least one tracked
    /// Lander and one DropoffZone with a ring, and it places the hole 5 units above the ring
    /// nearest the scientist.
    /// </summary>
    IEnumerator DoDisconnectAndGoUp()
    {
        // Disconnect
        transform.SetParent(null);

        // Identify where to go:

        // Where do the players spawn?
        Lander lander = TypedObjectTracking<Lander>.Instances[0];
        GameObject spawn = lander.spawn;

        // What's the nearest dropoff zone?
        DropoffZone dropPoint = TypedObjectTracking<DropoffZone>.FindNearest(Parent.transform.position);
        DropoffRing dropRing = dropPoint.DropoffRing;

        Vector3 posDropPoint = dropPoint.transform.position;
        Vector3 posDropRingRoof = dropRing.transform.position + Vector3.up * 5;

        // When the first lander has a spawn object, it overrides the ring, and the hole goes 20
        // units above the spawn instead.
        if (spawn != null)
        {
            posDropPoint = spawn.transform.position;
            posDropRingRoof = spawn.transform.position + Vector3.up * 20;
        }

        transform.position = posDropRingRoof;
        ParticleManager.PlayEffect("BlackHolePoof", posDropRingRoof);
        yield break;
    }

    /// <summary>
    /// Filters in order: teardown pending, layer outside the scientist's magnet mask, anything
    /// under a scientist (so the passenger itself is never eaten), and colliders without a
    /// Rigidbody on their own object.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (SetToDestroy == true)
        {
            return;
        }
        if (other.gameObject.IsInLayerMask(Parent.MagnetAllowMask) == false)
        {
            return;
        }
        if ((bool)other.GetComponentInParent<BearPassengerScientist>())
        {
            return;
        }
        Rigidbody body = other.GetComponent<Rigidbody>();
        if (body == null)
        {
            return;
        }
        BlimpVehicle blimp = other.GetComponent<BlimpVehicle>();
        if (blimp != null)
        {
            // The direction points from the hole to the blimp, so the 200-unit impulse pushes it
            // straight away; a blimp directly above gets 200 upward.
            Vector3 dirToThis = (blimp.transform.position - base.transform.position).normalized;
            Vector3 fleeDir = dirToThis * 200;
            body.AddForce(fleeDir, ForceMode.Impulse);
            return;
        }
        StartCoroutine(DoAbsorb(body));
    }

    /// <summary>
    /// Each frame it sets the rotation to look at the player's head with world up, and it runs
    /// until the object is gone.
    /// </summary>
    IEnumerator DoWatchPlayer()
    {
        Transform player = Player.Instance.head.transform;
        float rotateSpeed = 10f;
        float rotateOffset = 0;
        while (true)
        {
            yield return null;
            rotateOffset += rotateSpeed * Time.deltaTime;

            Vector3 dirToFace = (player.position - transform.position).normalized;
            Quaternion lookAt = Quaternion.LookRotation(dirToFace, Vector3.up);
            base.transform.rotation = lookAt;
        }
    }

    /// <summary>
    /// Clears the first scientist whose magnet holds this body. The true result marks the body as
    /// held, which decides progress and payout in DoAbsorb.
    /// </summary>
    bool RemoveCarFromScientists(Rigidbody body)
    {
        foreach (var item in TypedObjectTracking<BearPassengerScientist>.Instances)
        {
            if (item.MagnetedBody == body)
            {
                item.MagnetedBody = null;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The trail tracks the body until the body is destroyed, then shrinks both widths to zero over
    /// 0.25 s and removes itself.
    /// </summary>
    IEnumerator DoSpawnTrailFollowBody(Rigidbody body)
    {
        var newTrailObj = Instantiate(this.PfbTrailRendererForAbsorbedThings, body.transform.position, Quaternion.identity);
        newTrailObj.gameObject.SetActive(true);
        TrailRenderer renderer = newTrailObj.GetComponent<TrailRenderer>();

        Transform trailTransform = newTrailObj.transform;
        while (body != null)
        {
            trailTransform.position = body.position;
            yield return null;
        }

        yield return renderer.DOResize(0, 0, 0.25f).WaitForCompletion();
        Destroy(newTrailObj);
    }

    /// <summary>
    /// All colliders are disabled so the body can't retrigger or collide, and it is made kinematic
    /// without gravity so that only this loop moves it.
    /// </summary>
    IEnumerator DoAbsorb(Rigidbody body)
    {
        StartCoroutine(DoSpawnTrailFollowBody(body));
        AudioManager.PlayEvent("black_hole_slurp", this.transform.position);
        Absorbing.Add(body.gameObject);
        Collider[] allColliders = body.gameObject.GetComponentsInChildren<Collider>();
        foreach (var item in allColliders)
        {
            item.enabled = false;
        }

        bool isGolden = body.GetComponent<CivilianVehicleGold>() != null;
        bool isGoldenBirdCollectable = body.GetComponent<GoldBirdCollectable>() != null;
        // Called before any other change, so the scientist's grip is known while it still exists.
        bool scientistWasHolding = RemoveCarFromScientists(body);
        Transform player = Player.Instance.head.transform;

        if (isGolden)
        {
            if (AnalyticsManager.CurrentSession != null)
            {
                AnalyticsManager.CurrentSession.GoldCarsBlackHoled += 1;
            }
        }
        if (isGoldenBirdCollectable)
        {
            if (AnalyticsManager.CurrentSession != null)
            {
                AnalyticsManager.CurrentSession.GoldBirdsBlackHoled += 1;
            }
        }

        int addToTotal = 0;
        // Flagging the bandit happens whether or not it stole anything; only a positive stolen
        // total counts as recovered and increases the payout.
        var bandit = body.GetComponent<BanditMagnet>();
        if (bandit != null)
        {
            bandit.blackHoled = true;
        }
        if (bandit != null && bandit.stolenTotal > 0)
        {
            if (AnalyticsManager.CurrentSession != null)
            {
                AnalyticsManager.CurrentSession.RecoveredByMagnet += bandit.stolenTotal;
            }
            addToTotal += bandit.stolenTotal;
        }

        body.useGravity = false;
        body.isKinematic = true;

        Vector3 vec = (transform.position - body.position);
        Vector3 targetStartPos = transform.position + Vector3.ProjectOnPlane(vec.normalized, transform.forward).normalized * 1.75f;

        if (scientistWasHolding)
        {
            ParticleManager.PlayEffect("MagnetDisconnect", body.position);
            Lander lander = TypedObjectTracking<Lander>.Instances[0];
            if (lander != null && lander.controller != null)
            {
                lander.controller.DoHapticPulsateShort(0.5f);
            }
            if (Parent != null)
            {
                // A golden car fills 1 progress and any other held body fills 1/3, so three
                // ordinary bodies equal one golden car.
                Parent.ProgressValue += isGolden ? 1f : 1f / 3f;
            }
        }

        // Spiral state: distance decays by a factor of (1 - 1.5·dt) per frame, which at 60 fps is
        // 0.975 per frame and leaves about 5% of the start distance after the 2 s window.
        // additionalSpeed falls by only 0.33 per second, from 10 to about 9.3.
        float distance = Vector3.Distance(transform.position, body.position);
        float speed = 5;
        float additionalSpeed = 10;

        float until = Time.time + 2f;
        GameObject ourGO = this.gameObject;
        while (Time.time < until)
        {
            yield return null;
            if (ourGO == null)
            {
                break;
            }
            // A body destroyed elsewhere ends the coroutine, leaving its dead entry for
            // BusyAbsorbing to skip.
            if (body == null)
            {
                yield break;
            }

            if (additionalSpeed > 0)
            {
                additionalSpeed -= Time.deltaTime * 0.33f;
            }
            else
            {
                additionalSpeed = 0;
            }

            // Repeated every frame, so a scientist can't magnet the body again mid-spiral.
            RemoveCarFromScientists(body);

            distance = Mathf.Lerp(distance, 0, Time.deltaTime * 1.5f);
            body.transform.localScale = Vector3.Lerp(body.transform.localScale, Vector3.one * 0.0001f, Time.deltaTime * 1f);
            Vector3 dirToTarget = (body.position - transform.position).normalized;
            Vector3 rightOfTarget = -Vector3.Cross(transform.forward, dirToTarget);
            // rightOfTarget is perpendicular to both the hole's forward and the radial direction.
            // Adding it scaled by (5 + 10)·dt·0.5 ≈ 0.125 at 60 fps swings the radial direction
            // about 7 degrees per frame around the hole.
            Vector3 targetDir = dirToTarget + rightOfTarget * (speed + additionalSpeed) * Time.deltaTime * 0.5f;
            Vector3 targetPos = transform.position + targetDir.normalized * distance;
            body.transform.position = targetPos;
            // Faces along the spiral tangent and twists around the hole's forward axis by 15
            // degrees per second of game time.
            body.transform.rotation = Quaternion.LookRotation(rightOfTarget) * Quaternion.AngleAxis(Time.time * 15, transform.forward);
        }

        if (body == null)
        {
            yield break;
        }

        // Bodies that no scientist was holding are simply destroyed, with no payout.
        if (scientistWasHolding == false)
        {
            Absorbing.Remove(body.gameObject);
            Destroy(body.gameObject);
            yield break;
        }

        // The payout goes to the scientist's connected lander, or to the first tracked lander if
        // the scientist is gone.
        Lander targetLander = Parent != null ? Parent.ConnectedLander : TypedObjectTracking<Lander>.Instances[0];
        if (targetLander != null)
        {
            // Example: PickupCount 3 and a bandit with 2 stolen give 5 pickups; a golden car or
            // bird ignores both and uses its settings reward.
            int amount = this.PickupCount + addToTotal;
            if (isGolden)
            {
                amount = GameSettings.Instance.GoldenCarBlackHoleReward;
            }
            else if (isGoldenBirdCollectable)
            {
                amount = GameSettings.Instance.GoldenBirdBlackHoleReward;
            }
            // One pickup is spawned per frame at the hole and handed straight to the lander's
            // collection volume.
            for (int p = 0; p < amount; p++)
            {
                GameObject pickupPrefab = PickupPrefabs[UnityEngine.Random.Range(0, PickupPrefabs.Length)];
                GameObject pickupObject = Instantiate(pickupPrefab, this.transform.position, Quaternion.identity);
                Pickup pickup = pickupObject.GetComponent<Pickup>();
                PickupCollectionVolume volume = targetLander.pickupCollectionVolume;
                volume.Collect(pickup);
                yield return null;
            }
        }
        // Removing the entry before destroying it lets BusyAbsorbing report idle, so a pending
        // DoDestroy can continue.
        Absorbing.Remove(body.gameObject);
        Destroy(body.gameObject);
    }
}
