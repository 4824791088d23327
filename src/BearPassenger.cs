/*
 * Runs one passenger bear through a delivery from a pickup zone to a dropoff zone. StartMission
 * records the two zones. OnLanderPickup attaches the bear to a lander, pays part of the reward
 * time up front and subscribes to the abort event. DoReadyforDropoff draws a trail to the
 * destination and marks that zone ready, which is the condition the goal arrow looks for. A
 * delivery ends in one of three ways: OnLanderDropoff runs an animated reward sequence, an abort
 * routes to OnLanderDropoffFail, and ForcePassengerComplete pays out at once. Each ending destroys
 * the bear, and only the abort path gives no reward. ConnectedLander is shared state, read every
 * frame by Update and HandleUnstuck.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;

using Random = UnityEngine.Random;

public class BearPassenger : MonoBehaviour
{
  /// <summary>
  /// Pickup and Dropoff are set by StartMission and read by the reward-time calculation, the goal
  /// arrow and the ready-for-dropoff coroutine.
  /// </summary>
  public DropoffZone Pickup;
  public DropoffZone Dropoff;
  /// <summary>
  /// Set on pickup and cleared on dropoff or failure; while it is null, Update applies no force and
  /// HandleUnstuck does nothing.
  /// </summary>
  public Lander ConnectedLander;
  public ConnectionSlotHost Connector;
  public GameObject pfbRewardPickup;
  private Rigidbody body;
  /// <summary>
  /// Handle to the running DoReadyforDropoff coroutine, kept so a restart or a failed delivery can
  /// stop it first.
  /// </summary>
  IEnumerator readyDropoffFunc;
  /// <summary>
  /// Seconds granted at pickup and the time they were granted; CalculateLossTime uses both to work
  /// out how much of that grant is still unspent.
  /// </summary>
  int pickupTimeEarned;
  float pickupTimeStart;
  /// <summary>
  /// Registers the bear for typed lookups and starts kinematic, so physics does not move it until a
  /// lander picks it up.
  /// </summary>
  protected virtual void OnEnable()
  {
    TypedObjectTracking<BearPassenger>.OnEnable(this);

    body = GetComponent<Rigidbody>();
    body.isKinematic = true;
    TrailRenderer trailRender = GetComponentInChildren<TrailRenderer>();
    // Clearing removes any trail points still stored, so no streak is drawn from where the object
    // was before.
    if (trailRender != null) {
      trailRender.Clear();
    }
    // Runs for the object's lifetime; Unity stops it on disable, and each OnEnable starts a fresh
    // copy.
    StartCoroutine(HandleUnstuck());
  }
  /// <summary>
  /// Turns the bear's colliders off while solid terrain blocks the straight line to its lander, so
  /// the bear can follow through the ground instead of snagging; they come back on once the line is
  /// clear.
  /// </summary>
  private IEnumerator HandleUnstuck()
  {
    int terrainMask = LayerMask.GetMask("WorldSolid");
    List<Collider> colliders = new List<Collider>();
    // Only colliders that are enabled at this moment are captured, so any collider that was
    // already off is never switched on here.
    foreach (Collider col in GetComponentsInChildren<Collider>()) {
      if (col.enabled) {
        colliders.Add(col);
      }
    }
    bool collidersEnabled = true;
    // Checks once per frame. The collidersEnabled flag makes sure colliders are toggled only when
    // the blocked state changes, not every frame.
    while (true) {
      yield return null;
      if (ConnectedLander == null) {
        continue;
      }
      Vector3 toLander = (ConnectedLander.transform.position - transform.position);
      // The ray runs from the bear to the lander and stops at the lander's distance, so terrain
      // beyond the lander is ignored; only the WorldSolid layer counts.
      bool terrainInWay = Physics.Raycast(transform.position, toLander.normalized, toLander.magnitude, terrainMask);
      if (!terrainInWay) {
        if (!collidersEnabled) {
          collidersEnabled = true;
          foreach (Collider col in colliders) {
            col.enabled = collidersEnabled;
          }
        }
        continue;
      }
      // Terrain is in the way: disable the colliders once, and leave them off until a later frame
      // finds the line clear.
      if (collidersEnabled) {
        collidersEnabled = false;
          foreach (Collider col in colliders) {
            col.enabled = collidersEnabled;
          }
      }
    }
  }
  protected virtual void OnDisable()
  {
    TypedObjectTracking<BearPassenger>.OnDisable(this);
    SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnAbort -= OnAbortHandler;
  }

  protected virtual void OnDestroy()
  {

  }
  /// <summary>
  /// While carried, each frame pushes the bear's rigidbody opposite to the lander's velocity, with
  /// a strength of five times the frame time.
  /// </summary>
  protected virtual void Update()
  {
    if (ConnectedLander != null)
    {
      body.AddForce(-ConnectedLander.body.velocity * Time.deltaTime * 5);
    }
  }
  /// <summary>
  /// Adds the time to the game clock and shows a green popup with the amount above the bear.
  /// </summary>
  protected virtual void GiveStartingTime(float startingTime)
  {
    SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.ExtendGametime(startingTime);
    GamePopupMessage popup = GamePopupMessage.Popup(transform.position + Vector3.up * 2,
      string.Format("+{0}<sprite=\"IconsTimerScore\" index=0 color=#00FF17FF>", startingTime), Color.green, 2f);
    // With a gamepad head device, the popup flies to the UI timer; otherwise it rises and then
    // expires after two seconds.
    if (HardwareSetup.GetHeadDevice() == HardwareSetup.DeviceType.GAMEPAD)
    {
      popup.LiftToUITimer(4.5f, 2.5f, 2f);
    }
    else
    {
      popup.Lift(4.5f, 1.5f).Timer(2f);
    }
  }
  /// <summary>
  /// Points the arrow at whatever FindNearestArrowGoal returns, with a one-second cooldown between
  /// switches. Example: with the last change at t=3.0, a new nearest goal found at t=3.4 is ignored
  /// until t passes 4.0.
  /// </summary>
  protected IEnumerator DoUpdateGoalArrow(NotificationArrow goalArrow)
  {
    Transform LastGoal = null;
    float LastGoalChange = Time.time;
    int GoalChangeCooldown = 1;
    while (true)
    {
      yield return null;
      // Object may have died
      if (goalArrow == null)
      {
        yield break;
      }
      Transform nearestGoal = null;
      bool found = FindNearestArrowGoal(goalArrow.transform.position, ref nearestGoal);
      if (found)
      {
        // The first goal found is taken at once; after that, a different goal is taken only once
        // the cooldown has passed.
        if ((LastGoal == null) || ((LastGoal != nearestGoal) && (Time.time > LastGoalChange + GoalChangeCooldown)))
        {
          LastGoalChange = Time.time;
          LastGoal = goalArrow.Tracking = nearestGoal;
        }

      }
      else
      {
        // Once no goal is found, the arrow is killed; a later frame ends the loop when the
        // destroyed arrow compares equal to null.
        goalArrow.Kill();
      }

    }
  }

  /// <summary>
  /// Reports a goal only when the dropoff zone exists and is marked DropoffReady, which
  /// DoReadyforDropoff sets after its trail finishes. Otherwise it returns false and leaves tfm
  /// unchanged.
  /// </summary>
  public virtual bool FindNearestArrowGoal(Vector3 from, ref Transform tfm)
  {
    if (Dropoff == null)
    {
      return false;
    }
    if (Dropoff.Status != DropoffStatus.DropoffReady)
    {
      return false;
    }
    tfm = Dropoff.DropoffRing.transform;
    return true;
  }
  /// <summary>
  /// Returns how much of the pickup grant is still unspent, never below zero. Example: 9 seconds
  /// earned and 4 seconds since pickup gives 5; 12 seconds since pickup gives 0.
  /// </summary>
  public float CalculateLossTime()
  {
    float timeSpent = Time.time - pickupTimeStart;
    float rv = Mathf.Max(0, pickupTimeEarned - timeSpent);
    return rv;
  }
  // A mission is defined at the start by the pickup and dropoff location
  public virtual void StartMission(DropoffZone pickup, DropoffZone dropoff)
  {
    Pickup = pickup;
    Dropoff = dropoff;

  }
  /// <summary>
  /// Attaches the bear to the lander, places it 4 units above, hands it to physics and pays the
  /// pickup share of the reward time.
  /// </summary>
  public virtual void OnLanderPickup(Lander lander)
  {
    ConnectedLander = lander;
    ConnectedLander.CurrentPassenger = this;
    // Matched by removals in OnLanderDropoff, OnLanderDropoffFail and OnDisable; removing a
    // handler that is not subscribed has no effect in C#.
    SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnAbort += OnAbortHandler;
    ParticleManager.PlayEffectAttachTransform("SingleRingOut", transform);
    // The body is still kinematic at this point, so the position is set directly before physics
    // takes over on the next line.
    body.position = lander.transform.position + Vector3.up * 4;
    body.isKinematic = false;
    // CalculateRewardTime rolls its own random factor, so this share and the later delivery
    // payment come from separate rolls. Example: a roll of 30 with a pickup weight of 0.3 gives
    // (int)9 seconds.
    int timeEarned = CalculateRewardTime();
    int partialTimeGive = (int)(timeEarned * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.PassengerRewardTimeWeightPickup);
    GiveStartingTime(partialTimeGive);
    pickupTimeStart = Time.time;
    pickupTimeEarned = partialTimeGive;
  }

  /// <summary>
  /// Detaches the bear and stops listening for aborts before the reward sequence starts, so an
  /// abort during the animation cannot destroy the bear a second time.
  /// </summary>
  public virtual void OnLanderDropoff(DropoffZone zone)
  {
    ConnectedLander = null;
    SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnAbort -= OnAbortHandler;
    SingletonMonoBehaviourOnDemand<PickupManager>.Instance.StopCurveForObject(gameObject);
    SingletonMonoBehaviourOnDemand<TroubleManager>.Instance.AddTroubleChance(SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TroubleChanceAddOnDelivery);
    StartCoroutine(DoDropOffSeq(zone));
  }

  void OnAbortHandler(Lander lander, DropoffZone from, DropoffZone to)
  {
    this.OnLanderDropoffFail();
  }

  /// <summary>
  /// Abort path: stops any pending ready-for-dropoff run, detaches, plays failure feedback, then
  /// shrinks the bear over 0.5 s after a 2 s delay and destroys it. No time or coins are paid.
  /// </summary>
  protected virtual void OnLanderDropoffFail()
  {
    this.StopAndNullify(ref readyDropoffFunc);
    ConnectedLander = null;
    SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnAbort -= OnAbortHandler;
    GamePopupMessage popup = GamePopupMessage.Popup(transform.position + Vector3.up * .5f, "AHHHH!", Color.white, .8f);
    popup.Lift(2.5f, .8f).Timer(.9f);
    AudioManager.PlayEvent("del_incomplete");
    AudioManager.PlayEventAttachTransform("del_incomplete_bear", transform);

    transform.DOScale(0.01f, 0.5f).SetDelay(2f).OnComplete(
        () =>
        {
          Destroy(gameObject);
        }
      );
  }
  /// <summary>
  /// Moves a particle effect from src to dst along a Hermite curve at 55 units per second, after
  /// the given delay. Example: a distance of 110 gives a 2-second flight.
  /// </summary>
  protected IEnumerator DoTrailAnimationSeq(Vector3 src, Vector3 dst, float delay = 0.25f)
  {
    yield return new WaitForSeconds(delay);
    ParticleSystem pfx = ParticleManager.PlayEffect("DropOffTrail", src);
    Vector3 ofs = dst - src;
    float len = ofs.SafeMagnitude();

    // Because the flight time comes from a fixed speed, longer trips take longer. If the distance
    // is zero, time is zero, the loop below never runs and frac is never computed.
    float speed = 55f;
    float time = len / speed;

    float remaining = time;

    Vector3 tan0 = Vector3.up * 30;
    Vector3 tan1 = Vector3.up * 5;

    if (pfx != null)
      pfx.transform.LookAt(dst, Vector3.up);


    AudioSource src3d = AudioManager.PlayEvent("ship_pickup_trail", src);

    // frac rises from 0 toward 1 as remaining counts down, so the effect starts at src. The strong
    // upward start tangent and the weaker end tangent shape the arc; the last frame may stop
    // short, so the effect is snapped to dst after the loop.
    while (remaining > 0f)
    {
      float frac = 1f - (remaining / time);
      Vector3 pos = MathExtension.Hermite(src, dst, tan0, tan1, frac);
      if (pfx != null)
        pfx.transform.position = pos;
      remaining -= Time.deltaTime;
      yield return null;
    }
    src3d.Stop();
    if (pfx != null)
    {
      pfx.transform.position = dst;
      pfx.Stop();
    }

  }

  public virtual void DropoffContainerAnimationBeforeMove() {
    
  }

  public virtual void DropoffContainerAnimationAfterMove() {
    
  }
  
  /// <summary>
  /// Delivery sequence: snap above the ring, pay time and coins, flip, drop to a spawn point, hand
  /// the coins to the nearest lander, then destroy the bear.
  /// </summary>
  IEnumerator DoDropOffSeq(DropoffZone zone)
  {
    ParticleManager.PlayEffect("ShinyBurst", transform.position);
    DropoffContainerAnimationBeforeMove();
    // Kinematic with colliders off, so the tweens below move the transform without physics or
    // collisions fighting them.
    body.isKinematic = true;
    gameObject.DisableCollidersInChildren();
    transform.rotation = Quaternion.identity;

    Vector3 center = zone.DropoffRing.transform.position;
    Vector3 landingOffset = Vector3.zero;

    Vector3 pfxOffset = center + Vector3.up;
    ParticleManager.PlayEffect("BearDropOff", pfxOffset);

    // Move above the platform
    yield return transform.DOMove(center, 0.15f).SetEase(Ease.InOutCubic).WaitForCompletion();

    DropoffContainerAnimationAfterMove();

    // Each call rolls a fresh random factor. The time is then scaled by the delivery weight and
    // truncated; for example, 30 × 0.7 gives 21.
    int rewardTime = CalculateRewardTime();
    int rewardCount = CalculateRewardCount();

    rewardTime = (int)(rewardTime * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.PassengerRewardTimeWeightDelivery);

    if (rewardTime > 0)
    {
      SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.ExtendGametime(rewardTime);
      GamePopupMessage popup = GamePopupMessage.Popup(center + Vector3.up * .5f, string.Format(
        "+{0}<sprite=\"IconsTimerScore\" index=0 color=#00FF17FF>", rewardTime), Color.green, 2f);
      if (HardwareSetup.GetHeadDevice() == HardwareSetup.DeviceType.GAMEPAD)
      {
        popup.LiftToUITimer(4.5f, 2.5f, 2f);
      }
      else
      {
        popup.Lift(4.5f, 1.5f).Timer(2f);
      }
    }

    if (rewardCount > 0)
    {
      // The coin popup is delayed 0.75 s so it appears after the time popup instead of overlapping
      // it.
      DOVirtual.DelayedCall(0.75f, () =>
       {
         GamePopupMessage popup = GamePopupMessage.Popup(center + Vector3.up * .5f, string.Format(
          "+{0}<sprite=\"IconsTimerScore\" index=1>", rewardCount), Color.yellow, 2f);
         if (HardwareSetup.GetHeadDevice() == HardwareSetup.DeviceType.GAMEPAD)
         {
           popup.LiftToUITimer(4.5f, 2.5f, 2.5f);
         }
         else
         {
           popup.Lift(4.5f, 1.5f).Timer(2.5f);
         }

       });
    }

    ParticleManager.PlayEffect("ShinyBurstLarge", center);
    AudioManager.PlayEvent("bear_yipee", transform.position);

    yield return new WaitForSeconds(.35f);

    // do a little flip in the air!
    AudioManager.PlayEvent("bear_del_complete_bear_start_flip", transform.position);
    // Adds 540 + 180 = 720 degrees around the local x axis, which is two full turns.
    yield return transform.DORotate(Vector3.right * 540 + Vector3.right * 180, 0.25f, RotateMode.LocalAxisAdd);

    // Physics is restored only when the descent tween completes, so the bear lands as a rigidbody
    // at the spawn point.
    Vector3 dst = zone.CalcSpawnPoint();
    yield return transform.DOMove(dst + landingOffset, 0.45f).SetEase(Ease.InExpo).OnComplete(() =>
      {
        body.isKinematic = false;
      }).WaitForCompletion();

    // The nearest lander gets a haptic pulse and the timer flash, and it is also the one that
    // collects the coins below.
    gameObject.EnableCollidersInChildren();

    Lander l = TypedObjectTracking<Lander>.FindNearest(transform.position);
    if (l != null && l.controller != null) {
      l.controller.DoHapticPulsate(0.4f);
    }
    l.ShowTimerFlash();

    zone.DoPlatformDipAnimation();
    zone.DoPlatformFlashAnimation();

    ParticleManager.PlayEffect("ShinyBurstLarge", transform.position);
    ParticleManager.PlayEffect("SingleRingTakeOff", transform.position + Vector3.up * 0.05f, Quaternion.Euler(90, 0, 0));
    ParticleManager.PlayEffect("LanderBurstRays", transform.position + Vector3.up * 0.05f, Quaternion.Euler(90, 0, 0));

    ParticleManager.PlayEffect("BearSpawn", transform.position + Vector3.up);

    AudioManager.PlayEvent("del_complete_bear_hit_surface", transform.position);

    // Random.Range with ints excludes the upper bound, so the key ends in a number from 0 to 7.
    string thanksKey = string.Format("TAXI/BEAR_EMOTE_THANKS_{0}", Random.Range(0, 8));
    GamePopupMessage popup2 = GamePopupMessage.PopupLOC(transform.position + Vector3.up * 2, thanksKey, Color.white, .8f);
    popup2.Lift(2.5f, .8f).Timer(.9f);
    // Make bear invisible
    transform.localScale = Vector3.zero;

    // Spawns one coin pickup per reward and hands each straight to the lander's collection volume,
    // 0.1 s apart; 5 coins take 0.5 s.
    for (int i = 0; i < rewardCount; ++i)
    {
      GameObject pickupObject = Instantiate(pfbRewardPickup, transform.position, Quaternion.identity);
      Pickup pickup = pickupObject.GetComponent<Pickup>();
      PickupCollectionVolume volume = l.pickupCollectionVolume;
      volume.Collect(pickup);

      yield return new WaitForSeconds(0.1f);
    }

    // A separate random check may add a golden fragment, which grows from nothing and rises 5
    // units, with a burst when it arrives.
    bool spawnFragment = SingletonMonoBehaviourOnDemand<PickupManager>.Instance.GoldenDropChanceCheck();
    if (spawnFragment)
    {
      GameObject pickupObject = SingletonMonoBehaviourOnDemand<PickupManager>.Instance.TrySpawnGoldenBearFragmentReward();
      if (pickupObject != null)
      {
        pickupObject.transform.position = transform.position;
        pickupObject.transform.localScale = Vector3.zero;
        pickupObject.transform.DOScale(1f, 0.5f);

        Vector3 target = transform.position + Vector3.up * 5f;
        pickupObject.transform.DOMove(target, 1.25f).OnComplete(() => ParticleManager.PlayEffect("ShinyBurst", target));

      }
    }

    // Rises half a unit, then scales to zero starting 0.3 s later and destroys the object when
    // that tween completes.
    yield return new WaitForSeconds(.5f);

    transform.DOMove(transform.position + Vector3.up * .5f, 0.3f).SetEase(Ease.InOutBack);
    transform.DOScale(0, 0.2f).SetDelay(0.3f).OnComplete(
        () =>
        {
          Destroy(gameObject);
        }
      );
  }

  /// <summary>
  /// A variant of DoDropOffSeq. It has a shorter pause before the flip, waits for the flip to
  /// finish, uses an InBack descent, spaces coins 0.05 s apart and keeps the bear visible. It has
  /// no container animation hooks or BearDropOff/BearSpawn effects.
  /// </summary>
  IEnumerator DoDropOffSeqSlam(DropoffZone zone)
  {
    ParticleManager.PlayEffect("ShinyBurst", transform.position);
    body.isKinematic = true;
    gameObject.DisableCollidersInChildren();
    transform.rotation = Quaternion.identity;

    Vector3 center = zone.DropoffRing.transform.position;
    Vector3 landingOffset = Vector3.zero;

    // Move above the platform
    yield return transform.DOMove(center, 0.15f).SetEase(Ease.InOutCubic).WaitForCompletion();

    int rewardTime = CalculateRewardTime();
    int rewardCount = CalculateRewardCount();

    rewardTime = (int)(rewardTime * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.PassengerRewardTimeWeightDelivery);

    if (rewardTime > 0)
    {
      SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.ExtendGametime(rewardTime);
      GamePopupMessage popup = GamePopupMessage.Popup(center + Vector3.up * .5f, string.Format(
        "+{0}<sprite=\"IconsTimerScore\" index=0 color=#00FF17FF>", rewardTime), Color.green, 2f);
      if (HardwareSetup.GetHeadDevice() == HardwareSetup.DeviceType.GAMEPAD)
      {
        popup.LiftToUITimer(4.5f, 2.5f, 2f);
      }
      else
      {
        popup.Lift(4.5f, 1.5f).Timer(2f);
      }
    }

    if (rewardCount > 0)
    {
      DOVirtual.DelayedCall(0.75f, () =>
       {
         GamePopupMessage.Popup(center + Vector3.up * .5f, string.Format(
                     "+{0}<sprite=\"IconsTimerScore\" index=1>", rewardCount), Color.yellow, 2f).Lift(4.5f, 1.75f).Timer(2.5f);
       });
    }

    ParticleManager.PlayEffect("ShinyBurstLarge", center);

    yield return new WaitForSeconds(.2f);

    // do a little flip in the air!
    AudioManager.PlayEvent("bear_del_complete_bear_start_flip", transform.position);
    yield return transform.DORotate(Vector3.right * 540 + Vector3.right * 180, 0.25f, RotateMode.LocalAxisAdd).WaitForCompletion();

    Vector3 dst = zone.CalcSpawnPoint();
    yield return transform.DOMove(dst + landingOffset, 0.45f).SetEase(Ease.InBack).OnComplete(() =>
      {
        body.isKinematic = false;
      }).WaitForCompletion();

    gameObject.EnableCollidersInChildren();

    Lander l = TypedObjectTracking<Lander>.FindNearest(transform.position);
    if (l != null && l.controller != null) {
      l.controller.DoHapticPulsate(0.4f);
    }
    l.ShowTimerFlash();
    
    zone.DoPlatformDipAnimation();
    zone.DoPlatformFlashAnimation();

    ParticleManager.PlayEffect("ShinyBurstLarge", transform.position);
    ParticleManager.PlayEffect("SingleRingTakeOff", transform.position + Vector3.up * 0.05f, Quaternion.Euler(90, 0, 0));
    ParticleManager.PlayEffect("LanderBurstRays", transform.position + Vector3.up * 0.05f, Quaternion.Euler(90, 0, 0));

    AudioManager.PlayEvent("del_complete_bear_hit_surface", transform.position);

    string thanksKey = string.Format("TAXI/BEAR_EMOTE_THANKS_{0}", Random.Range(0, 8));
    GamePopupMessage popup2 = GamePopupMessage.PopupLOC(transform.position + Vector3.up * 2, thanksKey, Color.white, .8f);
    popup2.Lift(2.5f, .8f).Timer(.9f);

    for (int i = 0; i < rewardCount; ++i)
    {
      GameObject pickupObject = Instantiate(pfbRewardPickup, transform.position, Quaternion.identity);
      Pickup pickup = pickupObject.GetComponent<Pickup>();
      PickupCollectionVolume volume = l.pickupCollectionVolume;
      volume.Collect(pickup);

      yield return new WaitForSeconds(0.05f);
    }

    bool spawnFragment = SingletonMonoBehaviourOnDemand<PickupManager>.Instance.GoldenDropChanceCheck();
    if (spawnFragment)
    {
      GameObject pickupObject = SingletonMonoBehaviourOnDemand<PickupManager>.Instance.TrySpawnGoldenBearFragmentReward();
      if (pickupObject != null)
      {
        pickupObject.transform.position = transform.position;
        pickupObject.transform.localScale = Vector3.zero;
        pickupObject.transform.DOScale(1f, 0.5f);

        Vector3 target = transform.position + Vector3.up * 5f;
        pickupObject.transform.DOMove(target, 1.25f).OnComplete(() => ParticleManager.PlayEffect("ShinyBurst", target));

      }
    }

    yield return new WaitForSeconds(.5f);

    transform.DOMove(transform.position + Vector3.up * .5f, 0.3f).SetEase(Ease.InOutBack);
    transform.DOScale(0, 0.2f).SetDelay(0.3f).OnComplete(
        () =>
        {
          Destroy(gameObject);
        }
      );
  }
  /// <summary>
  /// Base time plus time per unit of straight-line distance between the two zones, times a random
  /// factor from 0.75 to 1.25, truncated to an int. Example: base 10, 0.5 per unit and 40 units
  /// give 30, so the result is between 22 and 37.
  /// </summary>
  public virtual int CalculateRewardTime()
  {
    // Get the total time earned
    float baseTime = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.PassengerDeliverRewardTimeBase;
    float distTime = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.PassengerDeliverRewardTimePerUnitDistance;

    DropoffZone pickup = this.Pickup;
    DropoffZone dropoff = this.Dropoff;

    // Without both zones there is no distance, so only the base time is randomized.
    if (pickup == null || dropoff == null)
    {
      return (int)(baseTime * Random.Range(0.75f, 1.25f));
    }
    Vector3 ofs = dropoff.transform.position - pickup.transform.position;
    float len = ofs.SafeMagnitude();

    float total = baseTime + distTime * len;
    return (int)(total * Random.Range(0.75f, 1.25f));
  }
  /// <summary>
  /// Configured coin count times the same 0.75 to 1.25 factor, truncated; a setting of 4 gives a
  /// value from 3 to 5.
  /// </summary>
  public virtual int CalculateRewardCount()
  {
    int count = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.PassengerDeliverRewardMoney;
    return (int)(count * Random.Range(0.75f, 1.25f));
  }
  /// <summary>
  /// Stops any earlier run before starting a new one, so only one trail-and-ready sequence is
  /// active at a time.
  /// </summary>
  protected virtual void ConfigureReadyForDropoff()
  {
    this.StopAndNullify(ref readyDropoffFunc);
    readyDropoffFunc = DoReadyforDropoff();
    StartCoroutine(readyDropoffFunc);
  }
  /// <summary>
  /// Shows a destination arrow and plays the trail from the bear to the dropoff ring. The zone
  /// becomes DropoffReady only after the trail finishes, and FindNearestArrowGoal depends on that
  /// status.
  /// </summary>
  protected virtual IEnumerator DoReadyforDropoff()
  {
    NotificationArrow goalArrow = SingletonMonoBehaviourOnDemand<NotificationManager>.Instance.Notify(Dropoff.DropoffRing.transform, NotificationType.Destination, true, true, false, true);

    Vector3 src = transform.position;
    Vector3 dst = Dropoff.DropoffRing.transform.position;

    IEnumerator trailFunc = DoTrailAnimationSeq(src, dst, 0.25f);
    yield return StartCoroutine(trailFunc);

    Dropoff.SetStatus(DropoffStatus.DropoffReady);
  }

  /// <summary>
  /// Completes the delivery at once without a coroutine: it breaks the winch joint, raises the
  /// dropoff event and pays time and coins at moneyPosition. The order counter is incremented
  /// before the passenger check.
  /// </summary>
  public virtual void ForcePassengerComplete(Lander lander, Vector3 moneyPosition) {
    SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.OrdersCompleted++;

    BearPassenger passenger = lander.CurrentPassenger;
    // Nothing further happens unless this bear is the lander's current passenger.
    if (passenger == null || passenger != this) {
      return;
    }
    lander.controller.DoHapticPulsateShort(0.75f);

    passenger.GetComponent<Collider>().enabled = true;
    LanderWinch winch = lander.GetComponentInChildren<LanderWinch>();
    ConnectionSlotHost joint = winch.GetComponentInChildren<ConnectionSlotHost>();

    // The joint holding the bear to the winch is broken before the passenger is cleared and the
    // event is raised.
    joint.ForceJointBreak();
    lander.CurrentPassenger = null;

    // Spawn a pretty twirl-flare
    lander.PlayEffectTwirlFlare();

    DropoffZone from = passenger.Pickup;
    DropoffZone to = passenger.Dropoff;

    // The event is raised only if it has subscribers, using the zones recorded for this passenger.
    if (SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff != null)
    {
      SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff(lander, from, to);
    }
    
    ParticleManager.PlayEffect("ShinyBurst", transform.position);
    body.isKinematic = true;
    gameObject.DisableCollidersInChildren();
    transform.rotation = Quaternion.identity;

    Vector3 center = moneyPosition;
    Vector3 landingOffset = Vector3.zero;

    int rewardTime = CalculateRewardTime();
    int rewardCount = CalculateRewardCount();

    rewardTime = (int)(rewardTime * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.PassengerRewardTimeWeightDelivery);

    if (rewardTime > 0)
    {
      SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.ExtendGametime(rewardTime);
      GamePopupMessage popup = GamePopupMessage.Popup(center + Vector3.up * .5f, string.Format(
        "+{0}<sprite=\"IconsTimerScore\" index=0 color=#00FF17FF>", rewardTime), Color.green, 2f);
      if (HardwareSetup.GetHeadDevice() == HardwareSetup.DeviceType.GAMEPAD)
      {
        popup.LiftToUITimer(4.5f, 2.5f, 2f);
      }
      else
      {
        popup.Lift(4.5f, 1.5f).Timer(2f);

      }
    }

    if (rewardCount > 0)
    {
      DOVirtual.DelayedCall(0.75f, () =>
       {
         GamePopupMessage popup = GamePopupMessage.Popup(center + Vector3.up * .5f, string.Format(
                     "+{0}<sprite=\"IconsTimerScore\" index=1>", rewardCount), Color.yellow, 2f);
         if (HardwareSetup.GetHeadDevice() == HardwareSetup.DeviceType.GAMEPAD)
         {
           popup.LiftToUITimer(4.5f, 2.5f, 2.5f);
         }
         else
         {
           popup.Lift(4.5f, 1.75f).Timer(2.5f);
         }
       });
    }

    ParticleManager.PlayEffect("ShinyBurstLarge", center);
    gameObject.EnableCollidersInChildren();

    lander.ShowTimerFlash();

    // Coins are scheduled with DOVirtual.DelayedCall 0.05 s apart instead of yielded, because this
    // method is not a coroutine; coin i spawns at i × 0.05 s.
    for (int i = 0; i < rewardCount; ++i)
    {
      DOVirtual.DelayedCall(i * 0.05f, () =>
      {
        GameObject pickupObject = Instantiate(pfbRewardPickup, moneyPosition, Quaternion.identity);
        Pickup pickup = pickupObject.GetComponent<Pickup>();
        PickupCollectionVolume volume = lander.pickupCollectionVolume;
        volume.Collect(pickup);
      });
    }

    bool spawnFragment = SingletonMonoBehaviourOnDemand<PickupManager>.Instance.GoldenDropChanceCheck();
    if (spawnFragment)
    {
      GameObject pickupObject = SingletonMonoBehaviourOnDemand<PickupManager>.Instance.TrySpawnGoldenBearFragmentReward();
      if (pickupObject != null)
      {
        pickupObject.transform.position = transform.position;
        pickupObject.transform.localScale = Vector3.zero;
        pickupObject.transform.DOScale(1f, 0.5f);

        Vector3 target = transform.position + Vector3.up * 5f;
        pickupObject.transform.DOMove(target, 1.25f).OnComplete(() => ParticleManager.PlayEffect("ShinyBurst", target));

      }
    }

    // The shrink starts after all coins are scheduled. For example, 4 coins spawn at 0 to 0.15 s
    // and the shrink begins at 0.30 + 0.20 = 0.50 s, after which the object is destroyed.
    transform.DOScale(0, 0.2f).SetDelay(0.30f + rewardCount * 0.05f).OnComplete(
        () =>
        {
          Destroy(gameObject);
        }
      );
  }
}
