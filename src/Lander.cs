/*
 * Flies a player-controlled lander rigidbody through a small state machine. FixedUpdate applies
 * thrust and steering only while Flying, and coroutines run the takeoff, landing and respawn moves
 * that hand the body from one state to the next. OnEnable sets up audio, spawns the weapon, starts
 * the background coroutines and subscribes to event-manager and pickup events, and OnDisable
 * removes those subscriptions. Input comes from a controller that DoHandlePlayerConnection binds
 * after enable, so every input path checks for null first. lastTriggerThrust is written in the
 * physics step and read by the audio, particle and trail code in Update, while collisions, damage
 * and pickups change game time, money and trigger respawns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Code.Effects;
using DG.Tweening;
using UnityEngine;

[SelectionBase]
public class Lander : MonoBehaviour
{
	/// <summary>
	/// Current phase. Update and FixedUpdate only branch on Landed and Flying; TakeOff, Landing and
	/// Respawning are set and later cleared by the coroutines that move the body, so nothing else
	/// drives it during those phases.
	/// </summary>
	public LanderState landerState;

	/// <summary>
	/// Widths follow the trigger in UpdateTrails; each trail is cleared on a fresh trigger press
	/// and again at the end of a respawn.
	/// </summary>
	public TrailRenderer[] trails;

	public TrailRenderer trailAntenna;

	/// <summary>
	/// Each system gets its own DoThruster coroutine for emission rate, and their positions are
	/// also the ray origins for the ground-dust effect.
	/// </summary>
	public ParticleSystem[] thrusters;

	public ParticleSystem thrusterGroundParticles;

	public ParticleSystem thrusterBoostParticles;

	public ParticleSystem thrusterRingParticles;

	public PickupCollectionVolume pickupCollectionVolume;

	/// <summary>
	/// Taken from the first slot of meshSpaceShip in OnEnable; both the emission flash and the
	/// frenzy rainbow tween target it.
	/// </summary>
	private Material matSpaceShip;

	/// <summary>
	/// Only set when the mesh has at least three material slots; it stays null otherwise, which
	/// PlayEffectPingAntenna checks for.
	/// </summary>
	private Material matSpaceAntenna;

	public Renderer meshSpaceShip;

	public Renderer meshBear;

	public GameObject pfbWeapon;

	public Transform weaponSlot;

	public Transform weaponPivot;

	public Transform rotationPivot;

	/// <summary>
	/// Instantiated from pfbWeapon under weaponSlot in OnEnable.
	/// </summary>
	[NonSerialized]
	public LanderWeapon weapon;

	/// <summary>
	/// Sampled with round progress (dropoffs this round divided by 5, clamped to 0..1); the result
	/// scales thrust and sets how much gravity is offset.
	/// </summary>
	public AnimationCurve ThrustCurve;

	/// <summary>
	/// Read from the spawned weapon object, so it is null when that prefab has no LanderWinch; the
	/// carry penalty on thrust only applies when it exists.
	/// </summary>
	private LanderWinch winch;

	/// <summary>
	/// Time of the last hit, also stamped at the end of takeoff; TakeDamageShake compares against
	/// it to pick the reduced-stun branch.
	/// </summary>
	private float lastDamageTime;

	/// <summary>
	/// Respawn destination and rotation; without it DoRespawn moves the lander to the world origin
	/// with identity rotation.
	/// </summary>
	public GameObject spawn;

	/// <summary>
	/// While the lander is above this object's y, the upward part of thrust is clamped to zero.
	/// </summary>
	public GameObject ceiling;

	/// <summary>
	/// Falling below this object's y triggers a respawn in every game state except BulletHell.
	/// </summary>
	public GameObject floor;

	public GameObject PrefabRespawnPlatform;

	public GameObject landerLostIcon;

	/// <summary>
	/// Both fuel fields are filled from GameSettings in OnEnable and refilled at the end of each
	/// respawn.
	/// </summary>
	[NonSerialized]
	public float fuelMax;

	[NonSerialized]
	public float fuel;

	/// <summary>
	/// While set, its rigidbody mass lowers thrust, auto-landing on plain ground is skipped and the
	/// passenger-held shooting rule applies.
	/// </summary>
	[NonSerialized]
	public BearPassenger CurrentPassenger;

	/// <summary>
	/// Orientation the physics step steers toward; the controller rewrites it each flying step, and
	/// DoThrusterBoost uses its up axis as the boost direction.
	/// </summary>
	private Quaternion rotationTarget;

	public Rigidbody body;

	private Airfoil airfoil;

	public Rigidbody antennaTipBody;

	public Transform antennaTip;

	[NonSerialized]
	public PlayerControllerLander controller;

	/// <summary>
	/// Trigger value from the latest flying physics step. FixedUpdate zeroes it first, so in any
	/// other state it reads 0 and thruster effects and audio fade out.
	/// </summary>
	private float lastTriggerThrust;

	/// <summary>
	/// Multiplies the thrust acceleration; OnEnable and DoRespawn both reset it to 1.
	/// </summary>
	private float triggerLimitFactor;
	/// <summary>
	/// Forwards to PauseTimeScaleManager, so the value lives on that singleton rather than on this
	/// component.
	/// </summary>
	public float TargetTimescale { get { return SingletonMonoBehaviourOnDemand<PauseTimeScaleManager>.Instance.LanderTargetTimeScale; } set { SingletonMonoBehaviourOnDemand<PauseTimeScaleManager>.Instance.LanderTargetTimeScale = value; } }

	/// <summary>
	/// Thrust is zero until Time.time passes this value; at its default of 0 thrust is always
	/// allowed.
	/// </summary>
	private float nextSlamTime;

	/// <summary>
	/// Non-null while a boost runs, which makes TryThrusterBoost ignore further requests.
	/// </summary>
	private IEnumerator thrusterFunc;
	/// <summary>
	/// Handle kept so a new shot press can stop the previous repeat loop before starting another.
	/// </summary>
	private IEnumerator shotRepeatFunc;
	/// <summary>
	/// Landing and takeoff share one handle, so starting either one stops the other and only one
	/// tween sequence moves the body.
	/// </summary>
	private IEnumerator landingTakeoffFunc;

	public Animator landerAnimator;

	public Animator starbearAnimator;

	public Transform landingAnchor;

	public LanderLandingScanner landingScanner;

	/// <summary>
	/// Scales the rotation approach damping by (1 - takeoffDamping): 0 keeps it in full, 1 removes
	/// it.
	/// </summary>
	private float takeoffDamping;

	public TMPro.TextMeshPro TimerText;

	public Renderer renDestinationArrow;

	private float destinationArrowSwitchTime;

    /// <summary>
    /// Flying shots are allowed when this is set, or when the next flag is set and a passenger is
    /// held.
    /// </summary>
    public bool allowWeaponShoot;
    public bool allowWeaponShootIfPassengerHeld;

    public LayerMask CrateMask;

    /// <summary>
    /// Set for the length of a frenzy; while true, contact with the WorldKill layer does not
    /// respawn.
    /// </summary>
    [ReadOnly]
    public bool Invincible;

    /// <summary>
    /// Hashed once so the per-frame SetFloat in UpdateLanded does not hash the parameter name
    /// again.
    /// </summary>
    private static readonly int animID_Landing =
        Animator.StringToHash("Landing");

    /// <summary>
    /// WaitingOnRadial becomes Landed when a Game, GameHard or BulletHell round starts, so the
    /// trigger can then launch.
    /// </summary>
    public enum LanderState
	{
		WaitingOnRadial,
		Flying,
		TakeOff,
		Landing,
		Landed,
		Respawning
	}

	/// <summary>
	/// Localisation keys; one is picked at random for each bonk popup.
	/// </summary>
	private readonly string[] bonkKeys = new string[3]
	{
		"TAXI/SHIP_BONK_0",
		"TAXI/SHIP_BONK_1",
		"TAXI/SHIP_BONK_1"
	};

	/// <summary>
	/// Looping sources attached in OnEnable and started at volume 0; UpdateLanded and UpdateFlying
	/// fade them, using the event volumes as the ceiling.
	/// </summary>
	private AudioSource audioFly;

	private AudioSource audioThrust;

	private AudioEvent audioFlyEvent;

	private AudioEvent audioThrustEvent;

	public bool IsPaused;

	/// <summary>
	/// Dropoffs made this round; reset when a round state is left, and feeds the ThrustCurve
	/// sample.
	/// </summary>
	private int RoundDropoffCountForThruster;

    /// <summary>
    /// Solid contacts before this time play no bonk. Every solid contact pushes it 0.4 s ahead, and
    /// takeoff pushes it 1.5 s ahead.
    /// </summary>
    private float bonkTimeThreshold;
	
	/// <summary>
	/// Attached effect from OnFrenzyStart, destroyed and cleared in OnFrenzyEnd.
	/// </summary>
	private ParticleSystem FrenzyParticles;

	public GameObject PauseMessage;

	/// <summary>
	/// Handle to the billboard coroutine so unpausing can stop it.
	/// </summary>
	private Coroutine PauseFollowRoutine;

	public AnimationCurve DestinationArrowBounce;

	public AnimationCurve OutOfFuelCurve;

	/// <summary>
	/// The body is fetched before it is made kinematic; the lander stays kinematic until DoTakeoff
	/// releases it. Each thruster gets its own emission coroutine, the weapon prefab is parented
	/// under weaponSlot with zeroed local pose, and event handlers are subscribed last, to be
	/// removed in OnDisable.
	/// </summary>
	public void OnEnable()
	{
        audioFlyEvent = AudioManager.Instance.TryFindEvent("ship_flying");
        audioThrustEvent = AudioManager.Instance.TryFindEvent("ship_thruster");
        audioFly = AudioManager.PlayEventAttachTransform("ship_flying", transform);
		audioThrust = AudioManager.PlayEventAttachTransform("ship_thruster", transform);
		audioFly.volume = 0f;
		audioThrust.volume = 0f;
		TimerText.color = Color.clear;
		TypedObjectTracking<Lander>.OnEnable(this);
		body = GetComponent<Rigidbody>();

		airfoil = GetComponent<Airfoil>();
		matSpaceShip = meshSpaceShip.materials[0];
		if (meshSpaceShip.materials.Length > 2)
		{
			matSpaceAntenna = meshSpaceShip.materials[2];
		}
		body.isKinematic = true;
		triggerLimitFactor = 1f;
		for (int i = 0; i < thrusters.Length; i++)
		{
			StartCoroutine(DoThruster(i));
		}
		rotationTarget = Quaternion.identity;
		GameObject weaponObject = UnityEngine.Object.Instantiate(pfbWeapon);
		weaponObject.transform.SetParent(weaponSlot);
		weaponObject.transform.localPosition = Vector3.zero;
		weaponObject.transform.localRotation = Quaternion.identity;
		weapon = weaponObject.GetComponent<LanderWeapon>();
		weapon.SetParent(base.transform);
		winch = weaponObject.GetComponent<LanderWinch>();
		fuelMax = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderFuelMax;
		fuel = fuelMax;
		pickupCollectionVolume.onFilter += OnPickupFilter;
		pickupCollectionVolume.onCollected += OnPickupCollect;
		StartCoroutine(DoHandleDestinationArrow());
		StartCoroutine(DoHandleDash());
		StartCoroutine(DoHandlePlayerConnection());
		StartCoroutine(DoHandleFinalCountdown());
		StartCoroutine(DoHandleLostIcon());
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderFrenzyStart += OnFrenzyStart;
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderFrenzyEnd += OnFrenzyEnd;
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff += OnDropoff;
	}

	/// <summary>
	/// Removes exactly the handlers OnEnable added, so re-enabling does not subscribe them twice.
	/// </summary>
	public void OnDisable()
	{
		TypedObjectTracking<Lander>.OnDisable(this);
		pickupCollectionVolume.onFilter -= OnPickupFilter;
		pickupCollectionVolume.onCollected -= OnPickupCollect;
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderFrenzyStart -= OnFrenzyStart;
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderFrenzyEnd -= OnFrenzyEnd;
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff -= OnDropoff;
	}

	/// <summary>
	/// Counts each dropoff this round; FixedUpdateFlying divides the count by 5 to sample
	/// ThrustCurve.
	/// </summary>
	private void OnDropoff(Lander lander, DropoffZone pickupZone, DropoffZone deliverZone)
	{
		RoundDropoffCountForThruster++;
	}

	/// <summary>
	/// Leaving the tutorial turns gravity on. Leaving a round state resets the dropoff count,
	/// raises the round-end event, drops the passenger and respawns, then shrinks the destination
	/// arrow and hides it once the tween finishes.
	/// </summary>
	public void OnGameStateChanged(GameState oldState, GameState newState)
	{
		if (oldState == GameState.Tutorial)
		{
			body.useGravity = true;
		}
		if (oldState == GameState.Game || oldState == GameState.BulletHell || oldState == GameState.GameHard)
		{
			RoundDropoffCountForThruster = 0;
			if (SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderRoundEnd != null)
			{
				SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderRoundEnd(this);
			}
			// StartCoroutine runs the sequence up to its first yield at once, so
			// ForceDropPassenger and Respawn run before the passenger check below.
			StartCoroutine(DoGameFinishSequence());
			if (CurrentPassenger != null)
			{
				UnityEngine.Object.Destroy(CurrentPassenger.gameObject);
				CurrentPassenger = null;
			}
			renDestinationArrow.transform.DOScale(0.01f, 0.1f).OnComplete(delegate
			{
				renDestinationArrow.gameObject.SetActive(false);
			});
		}
		// Starting a round from the radial wait sets Landed, so FixedUpdateLanded begins listening
		// for the trigger.
		if (newState == GameState.Game || newState == GameState.GameHard || newState == GameState.BulletHell)
		{
			if (landerState == LanderState.WaitingOnRadial)
			{
				landerState = LanderState.Landed;
			}
		}
		// Returning to the title respawns; DoRespawn ignores the call if a respawn is already
		// running.
		if (newState == GameState.Title)
		{
			Respawn();
		}
		if (newState == GameState.Tutorial)
		{
			landerState = LanderState.Flying;
		}
	}

	/// <summary>
	/// Turns on invincibility, fades the rainbow shader value to 1 in 0.25 s and attaches the
	/// frenzy particles to the lander.
	/// </summary>
	private void OnFrenzyStart(Lander lander)
	{
		Invincible = true;
		matSpaceShip.DOFloat(1f, "_RainbowIntensity", 0.25f);
		FrenzyParticles = ParticleManager.PlayEffectAttachTransform("ship_frenzy", base.transform);
	}

	/// <summary>
	/// The rainbow fades out over 1.5 s, slower than it faded in; the particles are destroyed only
	/// if they still exist.
	/// </summary>
	private void OnFrenzyEnd(Lander lander)
	{
		Invincible = false;
		matSpaceShip.DOFloat(0f, "_RainbowIntensity", 1.5f);
		if (FrenzyParticles != null)
		{
			UnityEngine.Object.Destroy(FrenzyParticles.gameObject);
			FrenzyParticles = null;
		}
	}

	/// <summary>
	/// Kill-layer contact respawns unless invincible and skips the bonk. Other solid contacts give
	/// a haptic pulse, popup, sound, analytics count and bounce impulse, limited by the
	/// bonkTimeThreshold cooldown.
	/// </summary>
	public void OnCollisionEnter(Collision collision)
	{
		GameObject other = collision.gameObject;
		int killMask = LayerMask.GetMask("WorldKill");
		if (!Invincible && other.IsInLayerMask(killMask))
		{
			Respawn();
			return;
		}
		int solidMask = LayerMask.GetMask("Default", "WorldSolid", "Friendly");
		if (other.IsInLayerMask(solidMask))
		{
			if (Time.time > bonkTimeThreshold)
			{
				if (controller != null)
				{
					Vector3 velocity = body.velocity;
					// Scales with impact speed up to 12: speed 6 gives 0.5 * 0.5 = 0.25, and any
					// speed of 12 or more gives 0.5.
					float hapticStrength = 0.5f * Mathf.Clamp01(velocity.magnitude / 12f);
					controller.DoHapticPulsateShort(hapticStrength);
				}
				Vector3 point = collision.contacts[0].point;
				Vector3 normal = collision.contacts[0].normal;
				// Dot of the lander's down vector with the contact normal, remapped from -1..1 to
				// 0..1: 0 becomes 0.5 and 1 becomes 1.
				float undersideFacing = Vector3.Dot(-base.transform.up, normal);
				undersideFacing = undersideFacing * 0.5f + 0.5f;
				// Only contacts whose remapped value is 0.05 or less, that is a raw dot below
				// -0.9, skip the bonk.
				if (undersideFacing > 0.05f)
				{
					ParticleManager.PlayEffect("HitSurface", point);
					string bonkKey = bonkKeys[UnityEngine.Random.Range(0, bonkKeys.Length)];
					GamePopupMessage.PopupLOC(point, bonkKey, Color.white, 0.7f).BounceIn(0.6f).Lift(2.5f, 0.75f)
						.Timer(0.8f);
					PlayEffectBodyFlash(0.25f);
					if (other.GetComponent<Bear>() != null)
					{
						AudioManager.PlayEvent("passenger_hit", collision.transform.position);
						if (AnalyticsManager.CurrentSession != null)
						{
							AnalyticsManager.CurrentSession.BearsKilled++;
						}
					}
					else if (other.GetComponent<CivilianVehicle>() != null)
					{
						if (AnalyticsManager.CurrentSession != null)
						{
							AnalyticsManager.CurrentSession.CarCrashes++;
						}
					}
					else
					{
						AudioManager.PlayEvent("ship_hit_surface", base.transform.position);
						if (AnalyticsManager.CurrentSession != null)
						{
							AnalyticsManager.CurrentSession.BuildingCrashes++;
						}
					}
					// The impulse runs along the contact normal, scaled by the remapped facing and
					// the settings bounce force; a side hit at 0.5 gets half the bounce.
					Vector3 force = normal;
					force *= undersideFacing;
					force *= SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderHitSurfaceBounceForce;
					body.AddForceAtPosition(force, point, ForceMode.Impulse);
				}
			}
			// Renewed on every solid contact, including skipped ones, so contacts closer together
			// than 0.4 s only bonk once.
			bonkTimeThreshold = Time.time + 0.4f;
		}
	}

	public void FixedUpdate()
	{
		// Cleared before the early return so thruster effects and audio fade out during Finish.
		lastTriggerThrust = 0f;
		// During Finish the body gets no thrust or steering, but the zeroed thrust above still
		// lets effects fade.
		if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.Finish)
		{
			return;
		}
		// Only Landed and Flying are handled here; during the other states the coroutines move the
		// body directly.
		if (landerState == LanderState.Landed)
		{
			FixedUpdateLanded();
		}
		if (landerState == LanderState.Flying)
		{
			FixedUpdateFlying();
		}
	}

	/// <summary>
	/// A timescale near zero means the game is paused, so trigger input is ignored. A held trigger
	/// starts takeoff, and the bonk cooldown is pushed 1.5 s ahead so contacts during launch make
	/// no bonk.
	/// </summary>
	public void FixedUpdateLanded()
	{
		if (!(Time.timeScale < 0.001f))
		{
			bool triggerHeld = false;
			if (controller != null)
			{
				triggerHeld = controller.input.DeviceGetHairTrigger();
			}
			if (triggerHeld)
			{
				// DoTakeoff sets TakeOff synchronously, so the next physics step no longer enters
				// this method.
				PlayTakeOffSeq();
				bonkTimeThreshold = Time.time + 1.5f;
			}
		}
	}

	/// <summary>
	/// Stops any landing or takeoff still running so the new tween sequence is the only one driving
	/// the body; boost multiplies the 13 unit launch velocity.
	/// </summary>
	public void PlayTakeOffSeq(float boost = 1f)
	{
		this.StopAndNullify(ref landingTakeoffFunc);
		landingTakeoffFunc = DoTakeoff(boost);
		StartCoroutine(landingTakeoffFunc);
	}

	/// <summary>
	/// Reads the trigger, steers angular velocity toward rotationTarget, and applies thrust plus
	/// gravity offsets as accelerations. Skipped while the timescale is near zero.
	/// </summary>
	public void FixedUpdateFlying()
	{
		if (Time.timeScale < 0.001f)
		{
			return;
		}
		float thrustInput = 0f;
		if (controller != null)
		{
			bool triggerHeld = controller.input.DeviceGetHairTrigger();
			if (triggerHeld)
			{
				float triggerValue = controller.input.DeviceGetTriggerValue();
				// Haptic strength grows with the squared trigger value: 0.5 gives lerp(0.4, 1,
				// 0.25) = 0.55, times 0.03 = 0.0165.
				controller.DoHapticPulsateShort(Mathf.Lerp(0.4f, 1f, Mathf.Pow(triggerValue, 2f)) * 0.03f);
				thrustInput = triggerValue;
				thrusterBoostParticles.Emit(1);
			}
			// Eases the airfoil offset toward 1 by 20% a step while held and back toward 0 by 10%
			// a step once released.
			airfoil.thrustOffset = Mathf.Lerp(airfoil.thrustOffset, triggerHeld ? 1f : 0f, triggerHeld ? 0.2f : 0.1f);
		}
		if (controller != null)
		{
			controller.CalculateTargetRotationFromController(ref rotationTarget);
		}
		Vector3 torque = MathExtension.CalcTorqueTorwards(base.transform, body, rotationTarget);
		// Very small torques are zeroed so the lander settles instead of creeping.
		if (VectorExtension.IsZeroEpsilon(torque))
		{
			torque = Vector3.zero;
		}
		// Predicts the rotation after one step with this torque so the change in angle to the
		// target can be measured; angleChange is negative while closing in.
		Quaternion nextRotation = body.rotation * Quaternion.Euler(torque * Time.fixedDeltaTime);
		float angleNow = Quaternion.Angle(body.rotation, rotationTarget);
		float angleNext = Quaternion.Angle(nextRotation, rotationTarget);
		float angleChange = angleNext - angleNow;
		float torqueLerp = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderTorqueForce;
		float approachDamping = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderTorqueApproachDampen;
		// With positive settings and takeoffDamping below 1, the damping term keeps the sign of
		// angleChange, so the subtraction below always lowers the lerp factor. Example: setting
		// 0.1, power 1, angleChange -2 gives -0.2, and torqueLerp drops by 0.4.
		approachDamping *= angleChange;
		approachDamping *= 1f - takeoffDamping;
		approachDamping = Mathf.Pow(Mathf.Abs(approachDamping), SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderTorqueApproachDampenPower) * Mathf.Sign(approachDamping);
		torqueLerp -= approachDamping * angleChange;
		body.maxAngularVelocity = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderTorqueMaxAngularVelocity;
		// Vector3.Lerp clamps its factor to 0..1, so a factor pushed below zero by damping leaves
		// the angular velocity unchanged this step.
		body.angularVelocity = Vector3.Lerp(body.angularVelocity, torque, torqueLerp);
		float thrustForce = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderThrustForce;
		if (winch != null)
		{
			float passengerMass = 0f;
			BearPassenger currentPassenger = CurrentPassenger;
			if (currentPassenger != null)
			{
				passengerMass = currentPassenger.GetComponent<Rigidbody>().mass;
			}
			// Heavier passengers lower the thrust force by their mass times the carry penalty
			// factor.
			thrustForce -= passengerMass * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderThrustCarryPenaltyMassFactor;
		}
		float thrustAmount = Mathf.Pow(thrustInput, SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderThrustTriggerPower);
		// Thrust runs along the lander's local up and scales with trigger^power; it is zero until
		// nextSlamTime has passed.
		Vector3 thrust = ((Time.time > nextSlamTime) ? (base.transform.up * thrustAmount * thrustForce) : Vector3.zero);
		if (ceiling != null && base.transform.position.y > ceiling.transform.position.y)
		{
			thrust.y = Mathf.Min(thrust.y, 0f);
		}
		lastTriggerThrust = thrustInput;
		var rawTriggerUsage = RoundDropoffCountForThruster;
		// Round progress: 0 dropoffs gives 0, 3 gives 0.6, and 5 or more gives 1.
		var triggerUsageInRange = Mathf.Clamp01((float)rawTriggerUsage / 5.0f);
		var triggerCurve = ThrustCurve.Evaluate(triggerUsageInRange);
		// Hard and BulletHell modes skip the curve and use 1.25 regardless of progress.
		if(SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.GameHard || SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.BulletHell)
			triggerCurve = 1.25f;
        body.AddForce(thrust * triggerLimitFactor * triggerCurve, ForceMode.Acceleration);
		// Gravity is cancelled in proportion to thrustAmount, less the more the thrust points up:
		// thrust straight up with magnitude 1 or more cancels none, and horizontal thrust cancels
		// all of it at full trigger.
		Vector3 gravityCancel = -Physics.gravity * thrustAmount * Mathf.Clamp01(1f - Vector3.Dot(thrust, Vector3.up));
		// At curve 1 this is zero; at 0.6 it cancels 40% of gravity; at 1.25 it adds 25% extra
		// downward pull.
		Vector3 curveGravityOffset = -Physics.gravity * (1f - triggerCurve);
		if (body.useGravity)
		{
			body.AddForce(gravityCancel + curveGravityOffset, ForceMode.Acceleration);
		}
	}

	private IEnumerator DoHandleDash()
	{
		yield break;
	}

	/// <summary>
	/// Update runs the pause check, the floor check, then the per-state work, and the trails in
	/// every state.
	/// </summary>
	public void Update()
	{
		// The lander is paused while a pause menu stops the game.
		if (IsPaused != (SingletonMonoBehaviourOnDemand<PauseTimeScaleManager>.Instance.MenuTargetTimeScale == 0f))
		{
			// Toggles only when the pause state differs, so SetPaused does not restart its
			// coroutine every frame.
			SetPaused(!IsPaused);
		}
		UpdateCommon();
		if (landerState == LanderState.Landed)
		{
			UpdateLanded();
		}
		if (landerState == LanderState.Flying)
		{
			UpdateFlying();
		}
		UpdateTrails();
	}

	/// <summary>
	/// Trail width eases toward 0.15 while the trigger is held (rate 2 per second) and back to 0
	/// (rate 15 per second), so trails fade out faster than they grow.
	/// </summary>
	private void UpdateTrails()
	{
		bool triggerHeld = false;
		bool triggerPressed = false;
		if (controller != null)
		{
			triggerHeld = controller.input.DeviceGetHairTrigger();
			triggerPressed = controller.input.DeviceGetHairTriggerDown();
		}
		for (int i = 0; i < trails.Length; i++)
		{
			TrailRenderer trailRenderer = trails[i];
			float targetWidth = 0.15f * (triggerHeld ? 1f : 0f);
			trailRenderer.widthMultiplier = Mathf.Lerp(trailRenderer.widthMultiplier, targetWidth, (triggerHeld ? 2f : 15f) * UnityEngine.Time.deltaTime);
			if (triggerPressed)
			{
				// Clearing on a new press keeps the fresh trail from joining the points left by
				// the previous burst.
				trailRenderer.Clear();
			}
		}
	}

	/// <summary>
	/// When kinematic, the pivot eases 10% per call back to identity; otherwise it turns toward the
	/// horizontal travel direction in local space, fully at speed 7 and halfway at 3.5.
	/// </summary>
	private void UpdateRotationalPivot()
	{
		if (body.isKinematic)
		{
			rotationPivot.localRotation = Quaternion.Slerp(rotationPivot.localRotation, Quaternion.identity, 0.1f);
		}
		else
		{
			Vector3 velocity = body.velocity;
			Vector3 travelDir = velocity.normalized;
			Vector3 forward = VectorExtension.FlattenXZ(body.transform.InverseTransformVector(travelDir));
			Quaternion travelRotation = Quaternion.LookRotation(forward, Vector3.up);
			rotationPivot.localRotation = Quaternion.Slerp(Quaternion.identity, travelRotation, Mathf.Clamp01(velocity.magnitude / 7f));
		}
	}

	/// <summary>
	/// Falling below the floor respawns in every mode except BulletHell.
	/// </summary>
	public void UpdateCommon()
	{
		if (floor != null && base.transform.position.y < floor.transform.position.y && SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.BulletHell)
		{
			Respawn();
		}
	}

	/// <summary>
	/// Shows or hides the pause message and starts or stops the coroutine that keeps it placed
	/// above the lander.
	/// </summary>
	private void SetPaused(bool paused)
	{
		IsPaused = paused;
		if (PauseMessage != null)
		{
			PauseMessage.SetActive(paused);
		}
		if (paused)
		{
			PauseFollowRoutine = StartCoroutine(DoPauseFollowCamera());
		}
		else
		{
			this.StopAndNullify(ref PauseFollowRoutine);
		}
	}

	/// <summary>
	/// Each frame keeps the message 4.5 units above the lander and aimed along the camera-to-lander
	/// direction; it stops only when SetPaused stops it.
	/// </summary>
	private IEnumerator DoPauseFollowCamera()
	{
		if (PauseMessage == null)
		{
			yield break;
		}
		Transform cam = Player.Instance.head;
		while (true)
		{
			PauseMessage.transform.position = transform.position + Vector3.up * 4.5f;
			Vector3 camPos = cam.position;
			Vector3 toCam = (transform.position - camPos).normalized;
			Quaternion targetLookat = Quaternion.LookRotation(toCam, Vector3.up);
			PauseMessage.transform.rotation = targetLookat;
			yield return null;
		}
	}

	/// <summary>
	/// Fades both loops to silence at 5 per second (full volume to 0 in 0.2 s) and damps the
	/// Animator landing float toward 1.
	/// </summary>
	public void UpdateLanded()
	{
		float winchPressed = 0f;
		if (controller != null && controller.input.DeviceGetPressDown(InputActionButton.BTN_WINCH))
		{
			winchPressed = 1f;
		}
		audioFly.volume = Mathf.MoveTowards(audioFly.volume, 0f, 5f * Time.deltaTime);
		audioThrust.volume = Mathf.MoveTowards(audioThrust.volume, 0f, 5f * Time.deltaTime);
		if (landerAnimator != null)
		{
			landerAnimator.SetFloat(animID_Landing, 1.0f, 0.03f, Time.deltaTime);
		}
	}

	/// <summary>
	/// Handles shooting, auto-landing on open ground and the engine audio and particles.
	/// </summary>
	public void UpdateFlying()
	{
		float shootPressed = 0f;
		if (controller != null && controller.input.DeviceGetPressDown(InputActionButton.BTN_WINCH))
		{
			controller.DoHapticPulsateShort(0.5f);
			shootPressed = 1f;
		}
		bool canShoot = false;
		if (allowWeaponShoot)
		{
			canShoot = true;
		}
		if (allowWeaponShootIfPassengerHeld && CurrentPassenger != null)
		{
			canShoot = true;
		}
		if (!canShoot)
		{
			shootPressed = 0f;
		}
		// A press shoots once; weapons that repeat get a fresh repeat loop, and the previous one
		// is stopped first.
		if (shootPressed >= 1f)
		{
			weapon.Shoot();
			if (weapon.DoesRepeat())
			{
				this.StopAndNullify(ref shotRepeatFunc);
				shotRepeatFunc = DoShotRepeat();
				StartCoroutine(shotRepeatFunc);
			}
		}
		UpdateThrusterGroundEffects();
		if(CurrentPassenger == null) {
			// Auto-landing is only tried with no passenger, and the state is set to Landing before
			// the coroutine starts so the physics step stops flying at once.
			if (landingScanner.IsReadyToLand()) {
				this.StopAndNullify(ref landingTakeoffFunc);
				landerState = LanderState.Landing;
				landingTakeoffFunc = DoLanding(null);
				StartCoroutine(landingTakeoffFunc);
            }
        }
        // Flying loop volume rises slowly (0.4 per second) toward thrust * 0.07 * event volume.
        audioFly.volume = Mathf.MoveTowards(audioFly.volume, lastTriggerThrust * 0.07f * audioFlyEvent.Volume, 0.4f * Time.deltaTime);

		var traveldist01 = Mathf.Clamp01(body.velocity.SafeMagnitude() / 25f);
        // Pitch follows speed: 0 gives 1.0, 12.5 gives 1.35, 25 or more gives 1.7.
        audioFly.pitch = Mathf.MoveTowards(audioFly.pitch, Mathf.Lerp(1f,1.7f, traveldist01), 5f * Time.deltaTime);
        audioThrust.volume = Mathf.MoveTowards(audioThrust.volume, lastTriggerThrust * 0.1f * audioThrustEvent.Volume, 5f * Time.deltaTime);
		ParticleSystem.EmissionModule emission = thrusterRingParticles.emission;
		// The ring particles only emit above 30% trigger.
		emission.enabled = lastTriggerThrust > 0.3f;
	}

	/// <summary>
	/// Only acts while Flying, so calls during an ongoing landing or takeoff are ignored.
	/// </summary>
	public void LandInZone(LandingZone landingZone)
	{
		if (landerState == LanderState.Flying)
		{
			PlayEffectBodyFlash(0.5f);
			PlayEffectRingOutFacingCamera();
			this.StopAndNullify(ref landingTakeoffFunc);
			landerState = LanderState.Landing;
			landingTakeoffFunc = DoLanding(landingZone);
			StartCoroutine(landingTakeoffFunc);
		}
	}

	/// <summary>
	/// Only one boost runs at a time; DoThrusterBoost clears thrusterFunc when it ends.
	/// </summary>
	public void TryThrusterBoost()
	{
		if (thrusterFunc != null)
		{
			return;
		}
		thrusterFunc = DoThrusterBoost();
		StartCoroutine(thrusterFunc);
	}

	/// <summary>
	/// For about 0.12 s of frames, velocity turns toward the target up axis while keeping the speed
	/// it had at the start, and a push that starts at 200 and shrinks 9% a frame is added (the
	/// second frame gets 182).
	/// </summary>
	private IEnumerator DoThrusterBoost()
	{
		Vector3 thrustUp = rotationTarget * Vector3.up;
		Vector3 thrustUpVel = thrustUp * body.velocity.SafeMagnitude();
		Vector3 thrust = thrustUp * 200f;
		float time = 0.12f;
		while (time > 0f)
		{
			body.velocity = Vector3.RotateTowards(body.velocity, thrustUpVel, 0.03f, 0.05f);
			body.AddForce(thrust, ForceMode.Acceleration);
			Vector3 torque = MathExtension.CalcTorqueTorwards(transform, body, rotationTarget);
			body.angularVelocity = Vector3.Lerp(body.angularVelocity, torque, 0.02f);
			thrust = Vector3.Lerp(thrust, Vector3.zero, 0.09f);
			time -= Time.deltaTime;
			yield return null;
		}
		thrusterFunc = null;
	}

	/// <summary>
	/// Dust reach grows with trigger and speed: full trigger at speed 10 gives 2.2^0.7 + 1^0.9 ≈
	/// 1.74 + 1 = 2.74; with no thrust and no speed the range is 0 and no ray hits.
	/// </summary>
	public void UpdateThrusterGroundEffects()
	{
		float scanRange = 0f;
		scanRange += Mathf.Pow(lastTriggerThrust * 2.2f, 0.7f);
		scanRange += Mathf.Pow(body.velocity.SafeMagnitude() * 0.1f, 0.9f);
		EmitThrusterGroundPfx(scanRange);
	}

	/// <summary>
	/// Casts from each thruster along the lander's down axis and emits one dust particle per hit;
	/// the default range of 1 is used for landing and takeoff bursts.
	/// </summary>
	private void EmitThrusterGroundPfx(float scanRange = 1f)
	{
		Vector3 direction = body.rotation * Vector3.down;
		int mask = LayerMask.GetMask("Default", "WorldSolid");
		foreach (ParticleSystem particleSystem in thrusters)
		{
			RaycastHit hitInfo = default(RaycastHit);
			bool hitGround = Physics.Raycast(particleSystem.transform.position, direction, out hitInfo, scanRange, mask, QueryTriggerInteraction.Ignore);
			if (hitGround)
			{
				Vector3 position = hitInfo.point + Vector3.up * 0.025f;
				// Closer hits give bigger, faster dust: distance 0 gives about 0.79 (size about
				// 2.4) and full range gives about 0.43 (size about 1.3).
				float t = Mathf.Pow(Mathf.Lerp(0.75f, 0.35f, hitInfo.distance / scanRange), 0.8f);
				float startSize = t * 3f;
				// Random horizontal direction with speed 1..2 scaled by (t + 1).
				Vector3 velocity = VectorExtension.SafeNormalize(VectorExtension.FlattenXZ(UnityEngine.Random.onUnitSphere)) * UnityEngine.Random.Range(1f, 2f) * (t + 1f);
				float startLifetime = UnityEngine.Random.Range(0.75f, 1.25f);
				ParticleSystem.EmitParams emitParams = default(ParticleSystem.EmitParams);
				emitParams.position = position;
				emitParams.velocity = velocity;
				emitParams.startSize = startSize;
				emitParams.startLifetime = startLifetime;
				emitParams.startColor = Color.white;
				thrusterGroundParticles.Emit(emitParams, 1);
			}
		}
	}

	private bool IsLanded()
	{
		return landerState == LanderState.Landed;
	}

	/// <summary>
	/// The respawn event is raised on every call, even when a respawn is already running and
	/// DoRespawn exits straight away.
	/// </summary>
	public void Respawn()
	{
		if (SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderRespawn != null)
		{
			SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderRespawn(this);
		}
		StartCoroutine(DoRespawn());
	}

	private void ResetControllers()
	{
		controller = null;
	}

	private IEnumerator DoHandleDestinationArrow()
	{
		renDestinationArrow.transform.parent.gameObject.SetActive(false);
		yield break;
	}

	/// <summary>
	/// Start delays are staggered across the 0.1 s update period: with 4 thrusters, index 2 waits
	/// 0.05 s. The rate is trigger^1.5 * 25, so full trigger gives 25 and half gives about 8.8.
	/// </summary>
	private IEnumerator DoThruster(int index)
	{
		ParticleSystem pfx = thrusters[index];
		ParticleSystem.EmissionModule emission = pfx.emission;
		float updateRate = 0.1f;
		emission.rateOverTimeMultiplier = 0f;
		yield return new WaitForSeconds(updateRate / (float)thrusters.Length * (float)index);
		while (true)
		{
			// Writing through the EmissionModule struct changes the particle system itself,
			// because the module only wraps it.
			emission.rateOverTimeMultiplier = Mathf.Pow(lastTriggerThrust, 1.5f) * 25f;
			yield return new WaitForSeconds(updateRate);
		}
	}

	/// <summary>
	/// Fires every 0.25 s while the trigger stays held and a controller is bound; the hold is
	/// checked before each wait, so a shot still follows a release during the wait.
	/// </summary>
	private IEnumerator DoShotRepeat()
	{
		while (controller != null && controller.input != null && controller.input.DeviceGetHairTrigger())
		{
			yield return new WaitForSeconds(0.25f);
			weapon.Shoot();
		}
	}

	private void PlayLandingEffect()
	{
		if (controller != null)
		{
			controller.DoHapticPulsateShort(0.5f);
		}
		ParticleManager.PlayEffect("SingleRingTakeOff", base.transform.position, Quaternion.Euler(90f, 0f, 0f));
		PlayEffectBodyFlash(0.5f);
		EmitThrusterGroundPfx();
		AudioManager.PlayEvent("ship_land", body.transform.position);
	}

	/// <summary>
	/// Created on the first zone landing and reused for later ones, with the Friendly mask looked
	/// up once.
	/// </summary>
	private WorldQuery bearPushQuery;
	private LayerMask bearPushMask;
	/// <summary>
	/// Zone landings push nearby bears away, centre at the current height, then drop to half a unit
	/// above the zone anchor. Ground landings move straight onto the scanner's surface point. Both
	/// set Landed only after the effects and a short pause, so takeoff cannot start mid-tween.
	/// </summary>
	private IEnumerator DoLanding(LandingZone landingZone)
	{
		if (controller != null)
		{
			controller.DoHapticPulsateShort(0.3f);
		}
		if (landingZone != null)
		{
			if(bearPushQuery == null) {
				bearPushQuery = new WorldQuery();
                bearPushMask = LayerMask.GetMask("Friendly");
            }
            var scanradius = 2.5f;
            var scanpos = landingZone.tfmLanding.transform.position;
			// Bears within 2.5 units of the landing anchor are pushed away before the lander comes
			// down.
			bearPushQuery.ScanSphereByComponent<Bear>(scanpos, scanradius, bearPushMask, QueryTriggerInteraction.Ignore);
			foreach(var resultb in bearPushQuery.results)
			{
				var bear = resultb.GetComponent<Bear>();
				bear.SoftPushAway(scanpos, scanradius);
            }
		}
		if (landingZone == null)
		{
			Vector3 groundPoint = landingScanner.CalculateSurfaceLandingPoint();
			Vector3 groundNormal = landingScanner.CalculateSurfaceLandingNormal();
			Vector3 velBefore = body.velocity;
			body.isKinematic = true;
			body.DORotate(Vector3.forward, 0.3f).SetEase(Ease.OutBack);
			if (landerAnimator != null)
			{
				landerAnimator.SetTrigger("TriggerLanding");
			}
			yield return body.DOMove(groundPoint, 0.35f).SetEase(Ease.InBack).WaitForCompletion();
			PlayLandingEffect();
			yield return new WaitForSeconds(0.2f);
			landerState = LanderState.Landed;
		}
		else
		{
			Transform tfmLanding = landingZone.tfmLanding;
			Vector3 snapFloatPos = tfmLanding.position;
			snapFloatPos.y = body.transform.position.y;
			Vector3 move = Vector3.MoveTowards(transform.position, snapFloatPos, 0.75f);
			float timeCentering = 0.3f;
			float timeDropping = 0.3f;
			float timeDone = 0.2f;
			float height = transform.position.y - tfmLanding.position.y;
			// Time scales with height above the anchor: 0 gives a quarter of the time, 5 or more
			// the full time; 2.5 gives 0.625, so each phase lasts about 0.19 s.
			float landingTimeScale = Mathf.Clamp01(Mathf.InverseLerp(0f, 5f, height));
			timeCentering *= Mathf.Lerp(0.25f, 1f, landingTimeScale);
			timeDropping *= Mathf.Lerp(0.25f, 1f, landingTimeScale);
			body.isKinematic = true;
			body.DORotate(Vector3.forward, 0.3f).SetEase(Ease.OutBack);
			yield return body.DOMove(snapFloatPos, timeCentering).SetEase(Ease.OutCubic).WaitForCompletion();
			Vector3 surfacePoint = new Vector3(body.transform.position.x, tfmLanding.position.y, body.transform.position.z) + Vector3.up * 0.5f;
			if (landerAnimator != null)
			{
				landerAnimator.SetTrigger("TriggerLanding");
			}
			yield return body.DOMove(surfacePoint, timeDropping).SetEase(Ease.InBack).WaitForCompletion();
			PlayLandingEffect();
			yield return new WaitForSeconds(timeDone);
			landerState = LanderState.Landed;
		}
	}

	/// <summary>
	/// The state is set to TakeOff first so the Update and FixedUpdate branches stop. The scanner
	/// is disabled for 0.3 s so it cannot start a landing during launch. The kinematic body rises
	/// 4.5 units, then goes dynamic with gravity and a 13 * boost velocity change along its up
	/// axis.
	/// </summary>
	private IEnumerator DoTakeoff(float boost)
	{
		landerState = LanderState.TakeOff;
		if (SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderTakeOff != null)
		{
			SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderTakeOff(this);
		}
		body.isKinematic = true;
		landingScanner.Disable(0.3f);
		if (controller != null)
		{
			controller.DoHapticPulsateLong(0.25f);
		}
		if (landerAnimator != null)
		{
			landerAnimator.SetTrigger("TriggerTakeOff");
		}
		AudioManager.PlayEventAttachTransform("ship_takeoff_start", transform);
		yield return new WaitForSeconds(0.17f);
		EmitThrusterGroundPfx();
		EmitThrusterGroundPfx();
		if (controller != null)
		{
			controller.DoHapticPulsateShort(0.2f);
		}
		ParticleManager.PlayEffect("SingleRingTakeOff", transform.position + Vector3.up * 0.05f, Quaternion.Euler(90f, 0f, 0f));
		EmitThrusterGroundPfx(5f);
		yield return body.DOMove(transform.position + Vector3.up * 4.5f, 0.2f).SetEase(Ease.OutBack).WaitForCompletion();
		body.isKinematic = false;
		body.useGravity = true;
		body.velocity = Vector3.zero;
		if (controller != null)
		{
			controller.DoHapticPulsateLong(0.5f);
		}
		body.AddForce(transform.up * 13f * boost, ForceMode.VelocityChange);
		PlayEffectBodyFlash();
		PlayEffectTwirlFlare();
		ParticleManager.PlayEffect("LanderBurstRays", transform.position, transform.rotation * Quaternion.Euler(90f, 0f, 0f));
		ParticleManager.PlayEffect("ShinyBurst", transform.position + Vector3.up * -0.5f);
		PlayEffectRingOutFacingCamera();
		ParticleManager.PlayEffect("SingleRingTakeOff", transform.position + Vector3.up * 0.05f, Quaternion.Euler(90f, 0f, 0f));
		thrusterBoostParticles.Emit(16);
		// Missiles within 10 units are cleared as the lander launches.
		DestroyMissilesAround();
		// Stamping the damage time here means a hit soon after launch takes the reduced-stun
		// branch in TakeDamageShake.
		lastDamageTime = Time.time;
		landerState = LanderState.Flying;
	}

	/// <summary>
	/// Trigger colliders are included in the scan; each missile found gets two burst effects and is
	/// destroyed.
	/// </summary>
	public void DestroyMissilesAround()
	{
		WorldQuery worldQuery = new WorldQuery();
		int mask = LayerMask.GetMask("Projectile");
		float scanSphereRadius = 10f;
		worldQuery.ScanSphereByComponent<BanditMissile>(base.transform.position, scanSphereRadius, mask, QueryTriggerInteraction.Collide);
		foreach (GameObject result in worldQuery.results)
		{
			ParticleManager.PlayEffect("ShinyBurst", result.transform.position);
			ParticleManager.PlayEffect("SingleRingOut", result.transform.position);
			UnityEngine.Object.Destroy(result);
		}
	}

	/// <summary>
	/// Re-enables the passenger collider, lets the winch drop and retract, then clears the
	/// passenger. The zones are read beforehand so the abort event still gets them. Returns whether
	/// a passenger was held.
	/// </summary>
	public bool ForceDropPassenger()
	{
		if (CurrentPassenger != null)
		{
			DropoffZone pickup = CurrentPassenger.Pickup;
			DropoffZone dropoff = CurrentPassenger.Dropoff;
			if (controller != null)
			{
				controller.DoHapticPulsateShort(0.5f);
			}
			Collider passengerCollider = CurrentPassenger.GetComponent<Collider>();
			if (passengerCollider != null)
			{
				passengerCollider.enabled = true;
			}
			if (winch != null)
			{
				winch.OnDropObject();
				winch.Retract();
			}
			CurrentPassenger = null;
			if (SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnAbort != null)
			{
				SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnAbort(this, pickup, dropoff);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Started by name because StopCoroutine with a string only stops coroutines that were started
	/// with that same string.
	/// </summary>
	public void DebugAutoplay()
	{
		StopCoroutine("DoDebugAutoplay");
		StartCoroutine("DoDebugAutoplay");
	}

	public IEnumerator DoDebugAutoplay()
	{
		while (true)
		{
			yield return new WaitForSeconds(1f);
			DebugGotoObjective();
		}
	}

	/// <summary>
	/// Debug step that zeroes motion, then moves one step toward the current goal: it switches to
	/// Game, takes off, or teleports to a dropoff ring, pickup ring or collection goal. It smashes
	/// the first remaining wrecking crate and places the lander 2 units beside it.
	/// </summary>
	public void DebugGotoObjective()
	{
		body.velocity = Vector3.zero;
		body.angularVelocity = Vector3.zero;
		if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.PerformanceTest)
		{
			return;
		}
		if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.Game && SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard)
		{
			SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.ChangeGameState(GameState.Game);
			return;
		}
		if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.Tutorial)
		{
			SingletonMonoBehaviourOnDemand<TutorialState>.Instance.ForceCompleteStep();
			return;
		}
		if (landerState == LanderState.WaitingOnRadial)
		{
			landerState = LanderState.Landed;
			return;
		}
		if (landerState == LanderState.Landed)
		{
			PlayTakeOffSeq();
			return;
		}
		if (CurrentPassenger != null && CurrentPassenger.GetComponent<BearPassengerTaxi>() != null)
		{
			BearPassengerTaxi taxi = CurrentPassenger.GetComponent<BearPassengerTaxi>();
			DropoffZone dropoff = taxi.Dropoff;
			if (dropoff != null)
			{
				base.transform.position = dropoff.DropoffRing.transform.position;
			}
		}
		if (CurrentPassenger != null && CurrentPassenger.GetComponent<BearPassengerWrecking>() != null)
		{
			BearPassengerWrecking wrecking = CurrentPassenger.GetComponent<BearPassengerWrecking>();
			List<GameObject> spawnedCrates = wrecking.SpawnedCrates;
			// Destroyed crates are dropped from the list first so index 0 is always a live crate.
			spawnedCrates.RemoveAll(crate => crate == null);
			if (spawnedCrates.Count > 0)
			{
				DestructableCrate firstCrate = spawnedCrates[0].GetComponent<DestructableCrate>();
				Vector3 position = firstCrate.transform.position;
				wrecking.SpawnedCrates.Remove(firstCrate.gameObject);
				firstCrate.Damage(100f);
				base.transform.position = position + Vector3.right * 2f;
				body.velocity = Vector3.zero;
				body.angularVelocity = Vector3.zero;
				return;
			}
			else
			{
				DropoffZone wreckingDropoff = wrecking.Dropoff;
				if (wreckingDropoff != null)
				{
					base.transform.position = wreckingDropoff.DropoffRing.transform.position;
				}
			}
		}
		if (CurrentPassenger != null && CurrentPassenger.GetComponent<BearPassengerCollection>() != null)
		{
			BearPassengerCollection collection = CurrentPassenger.GetComponent<BearPassengerCollection>();
			Transform nearest = null;
			if (collection.FindNearestArrowGoal(base.transform.position, ref nearest))
			{
				base.transform.position = nearest.transform.position;
				body.velocity = Vector3.zero;
				body.angularVelocity = Vector3.zero;
				return;
			}
		}
		if (CurrentPassenger == null && TypedObjectTracking<BearOrder>.Instances.Count > 0)
		{
			BearOrder bearOrder = TypedObjectTracking<BearOrder>.Instances[0];
			DropoffZone pickup = bearOrder.Pickup;
			if (pickup != null)
			{
				base.transform.position = pickup.DropoffRing.transform.position;
			}
		}
	}

	/// <summary>
	/// Exits if a respawn is already running. It sets Respawning before waiting for a controller so
	/// a second call also exits. It then hides the lander, moves it to the spawn, shows it again,
	/// and resets motion, trails, fuel, thrust factor and state to Landed.
	/// </summary>
	private IEnumerator DoRespawn()
	{
		if (landerState == LanderState.Respawning)
		{
			yield break;
		}
		ForceHatchClose();
		landerState = LanderState.Respawning;
		while (controller == null)
		{
			yield return null;
		}
		SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.Deaths++;
		if (controller == null)
		{
			yield break;
		}
		if (landerAnimator != null)
		{
			landerAnimator.SetTrigger("TriggerLanding");
		}
		controller.DoHapticPulsateShort(0.5f);
		body.isKinematic = true;
		audioFly.volume = 0f;
		audioThrust.volume = 0f;
		AudioManager.PlayEventAttachTransform("ship_respawn", transform);
		PlayEffectBodyFlash();
		PlayEffectTwirlFlare();
		PlayEffectRingOutFacingCamera();
		// Finishes any running transform tweens so the punch starts from their end values.
		base.transform.DOComplete();
		yield return base.transform.DOPunchScale(Vector3.one * 0.5f, 0.5f).WaitForCompletion();
		meshSpaceShip.enabled = false;
		if (meshBear != null)
		{
			meshBear.enabled = false;
		}
		if (trailAntenna != null)
		{
			trailAntenna.enabled = false;
		}
		controller.DoHapticPulsateShort(0.2f);
		ParticleManager.PlayEffect("ShinyBurst", transform.position);
		ParticleManager.PlayEffectAttachTransform("LanderRespawnStar", transform);
		body.velocity = Vector3.zero;
		if (spawn != null)
		{
			transform.rotation = spawn.transform.rotation;
			yield return transform.DOMove(spawn.transform.position, 0.5f).WaitForCompletion();
		}
		else
		{
			transform.rotation = Quaternion.identity;
			yield return transform.DOMove(Vector3.zero, 0.5f).WaitForCompletion();
		}
		meshSpaceShip.enabled = true;
		if (meshBear != null)
		{
			meshBear.enabled = true;
		}
		if (trailAntenna != null)
		{
			trailAntenna.enabled = true;
			trailAntenna.Clear();
		}
		if (controller != null)
		{
			controller.DoHapticPulsateShort(0.5f);
		}
		ParticleManager.PlayEffect("ShinyBurst", transform.position);
		yield return transform.DOScale(1f, 0.25f).WaitForCompletion();
		body.velocity = Vector3.zero;
		body.angularVelocity = Vector3.zero;
		foreach (TrailRenderer trailRenderer in trails)
		{
			trailRenderer.Clear();
		}
		fuel = fuelMax;
		landerState = LanderState.Landed;
		triggerLimitFactor = 1f;
	}

	/// <summary>
	/// Both triggers are reset before Close is set so a queued Open cannot fire after it.
	/// </summary>
	public void ForceHatchClose()
	{
		if (landerAnimator != null)
		{
			landerAnimator.ResetTrigger("TriggerOpen");
			landerAnimator.ResetTrigger("TriggerClose");
			landerAnimator.SetTrigger("TriggerClose");
		}
	}

	/// <summary>
	/// Raises the player-connected event once, then each frame binds the first tracked controller
	/// if none is bound.
	/// </summary>
	private IEnumerator DoHandlePlayerConnection()
	{
		if (SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventPlayerConnected != null)
		{
			SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventPlayerConnected(Player.Instance);
		}
		while (true)
		{
			yield return null;
			foreach (PlayerControllerLander controller in TypedObjectTracking<PlayerControllerLander>.Instances)
			{
				// A bound controller is replaced by any other tracked controller whose trigger is
				// pressed this frame, and every rebind raises the bind event.
				if (this.controller == null)
				{
					this.controller = controller;
					if (SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderBindToController != null)
					{
						SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderBindToController(this, this.controller);
					}
				}
				else if (this.controller != controller && controller.input.DeviceGetHairTriggerDown())
				{
					this.controller = controller;
					if (SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderBindToController != null)
					{
						SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderBindToController(this, this.controller);
					}
				}
			}
		}
	}

	public void ShowTimerFlash()
	{
	}

	/// <summary>
	/// The abyss sound only plays when a passenger was actually dropped.
	/// </summary>
	private IEnumerator DoGameFinishSequence()
	{
		if (ForceDropPassenger())
		{
			AudioManager.PlayEvent("passenger_hit_abyss", base.transform.position);
		}
		ParticleManager.PlayEffect("ShinyBurstLarge", base.transform.position);
		Respawn();
		yield return null;
	}

	/// <summary>
	/// Shows a countdown above the lander when 0 &lt; remaining &lt; 11 during Game or GameHard.
	/// The round state is tracked by its own event subscription. It ticks each whole second, each
	/// half second below 5, and each quarter second below the next threshold.
	/// </summary>
	private IEnumerator DoHandleFinalCountdown()
	{
		float timeSecsShow = 11f;
		float timeSecsDanger = 5f;
		float timeSecsDanger2 = 2.5f;
		bool prevShow = false;
		bool currShow = false;
		int prevSeconds = 0;
		int currSeconds = 0;
		float prevSecondsFloat = 0f;
		float currSecondsFloat = 0f;
		TimerText.gameObject.SetActive(false);
		Transform player = Player.Instance.head;
		GameState currGameState = SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState;
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += delegate(GameState oldState, GameState newState)
		{
			currGameState = newState;
		};
		while (true)
		{
			prevShow = currShow;
			float remaining = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.GetRemainingTime();
			if (remaining > 0f && remaining < timeSecsShow)
			{
				currShow = true;
			}
			if (remaining <= 0f || remaining > timeSecsShow)
			{
				currShow = false;
			}
			prevSecondsFloat = currSecondsFloat;
			currSecondsFloat = remaining;
			if (currGameState != GameState.Game && currGameState != GameState.GameHard)
			{
				currShow = false;
			}
			if (currShow && !prevShow)
			{
				TimerText.gameObject.SetActive(true);
				TimerText.DOKill(true);
				TimerText.transform.DOKill(true);
				TimerText.color = Color.white;
				TimerText.transform.DOPunchScale(Vector3.one * 0.3f, 0.2f);
				// The show alert plays at double pitch if the countdown first appears with under 5
				// seconds left.
				AudioManager.PlayEvent("game_timer_mid_alert").pitch = ((remaining < timeSecsDanger) ? 2f : 1f);
				if (controller != null)
				{
					controller.DoHapticPulsateShort();
				}
				prevSeconds = (currSeconds = (int)Mathf.Floor(remaining));
			}
			if (!currShow && prevShow)
			{
				TimerText.DOKill(true);
				TimerText.transform.DOKill(true);
				TimerText.color = Color.clear;
				TimerText.gameObject.SetActive(false);
			}
			prevSeconds = currSeconds;
			currSeconds = (int)Mathf.Floor(remaining);
			if (currShow)
			{
				bool tick = false;
				if (currSeconds != prevSeconds)
				{
					tick = true;
				}
				bool underDanger = currSeconds < timeSecsDanger;
				if (underDanger)
				{
					int halfSecondsNow = (int)(currSecondsFloat * 2f);
					int halfSecondsPrev = (int)(prevSecondsFloat * 2f);
					if (halfSecondsNow != halfSecondsPrev)
					{
						tick = true;
					}
				}
				// currSeconds is floored, so this holds from remaining below 3, not 2.5.
				bool underDanger2 = currSeconds < timeSecsDanger2;
				if (underDanger2)
				{
					int quarterSecondsNow = (int)(currSecondsFloat * 4f);
					int quarterSecondsPrev = (int)(prevSecondsFloat * 4f);
					if (quarterSecondsNow != quarterSecondsPrev)
					{
						tick = true;
					}
				}
				if (tick)
				{
					TimerText.transform.DOKill(true);
					TimerText.transform.DOPunchScale(Vector3.one * 0.3f, 0.2f);
					AudioManager.PlayEvent("game_timer_mid_alert_tick");
					if (controller != null)
					{
						controller.DoHapticPulsateShort(0.35f);
					}
				}
				// Below one second the text switches to the format with fractions.
				string text = ((currSeconds <= 0) ? SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.TimeRemainingStringSSMS() : SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.TimeRemainingStringSS());
				TimerText.SetText(text);
				Vector3 forward = (TimerText.transform.position - player.transform.position).normalized;
				TimerText.transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
				TimerText.transform.position = transform.position + Vector3.up * 4f;
				Color dangerColor = Color.Lerp(Color.white, Color.red, 0.75f);
				// Under 5 seconds the text is 75% of the way from white to red.
				TimerText.color = ((remaining < timeSecsDanger) ? dangerColor : Color.white);
			}
			yield return null;
		}
	}

	/// <summary>
	/// After two frames, detaches the icon at zero scale; if the option is off it stays hidden.
	/// Otherwise each frame it places a marker 15 units ahead of the camera, pushed 7 units
	/// sideways toward the lander.
	/// </summary>
	private IEnumerator DoHandleLostIcon()
	{
		yield return null;
		yield return null;
		landerLostIcon.transform.SetParent(null, false);
		landerLostIcon.transform.localScale = Vector3.zero;
		if (!SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameOptionShowOffscreenLanderIcon)
		{
			yield break;
		}
		Transform iconShip = landerLostIcon.transform.Find("PfbNotificationArrowLander/ArrowPickupCrate/Icon");
		Camera mainCam = Player.Instance.mainCamera;
		Transform mainCamTransform = mainCam.transform;
		Transform shipTransform = gameObject.transform;
		Transform lostLanderTransform = landerLostIcon.transform;
		while (true)
		{
			Vector3 camPos = mainCamTransform.position;
			Vector3 camToShip = shipTransform.position - camPos;
			Vector3 camToShipDir = VectorExtension.SafeNormalizeOr(camToShip, Vector3.forward);
			float forwardDot = Vector3.Dot(camToShipDir, mainCamTransform.forward);
			Vector3 sideways = Vector3.ProjectOnPlane(camToShipDir, mainCamTransform.forward);
			Vector3 markerPos = camPos + sideways * 7f + mainCamTransform.forward * 15f;
			Vector3 shipScreen = mainCam.WorldToScreenPoint(shipTransform.position);
			Vector3 markerScreen = mainCam.WorldToScreenPoint(markerPos);
			shipScreen.z = 0f;
			markerScreen.z = 0f;
			Vector3 screenOffset = markerScreen - shipScreen;
			float screenDistSqr = screenOffset.sqrMagnitude;
			float showDistSqr = 350f * 350f;
			// Shown when marker and lander are over 350 pixels apart on screen, or when the lander
			// is more than 120 degrees from the camera's forward (dot below -0.5).
			bool showIcon = screenDistSqr > showDistSqr;
			if (forwardDot < -0.5f)
			{
				showIcon = true;
			}
			Vector3 targetScale = showIcon ? Vector3.one : Vector3.zero;
			Vector3 iconOffset = camToShip * 0.06f;
			// Scale moves 20 per second, so it fully appears or vanishes in 0.05 s.
			lostLanderTransform.localScale = Vector3.MoveTowards(lostLanderTransform.localScale, targetScale, 20f * Time.deltaTime);
			lostLanderTransform.position = markerPos + iconOffset;
			lostLanderTransform.rotation = Quaternion.LookRotation(camToShipDir, Vector3.up);
			iconShip.transform.rotation = shipTransform.rotation;
			yield return null;
		}
	}

	/// <summary>
	/// Accepts only honey, honey burst coins, golden bear fragments and golden bears; every other
	/// pickup is refused.
	/// </summary>
	public void OnPickupFilter(PickupCollectionVolume volume, Pickup pickup, out bool canPickup)
	{
		canPickup = false;
		if (pickup.GetComponent<PickupHoney>() != null || pickup.GetComponent<PickupHoneyBurstCoins>() != null)
		{
			canPickup = true;
			return;
		}
		if (pickup.GetComponent<PickupGoldenBearFragment>() != null)
		{
			canPickup = true;
			return;
		}
		if (pickup.GetComponent<PickupGoldenBear>() != null)
		{
			canPickup = true;
			return;
		}
	}

	/// <summary>
	/// Non-positive amounts do nothing; the popup shows whole seconds, so 2.7 reads +2s.
	/// </summary>
	public void OnPickupCollectTime(float amount)
	{
		if (amount <= 0f)
		{
			return;
		}
		SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.ExtendGametime(amount);
		GamePopupMessage.Popup(base.transform.position + Vector3.up * 0.5f, $"+{(int)amount}s", Color.green, 2f).Lift(4.5f, 1.5f).Timer(2f);
		PlayEffectRingOutFacingCamera();
		PlayEffectBodyFlash();
	}

	/// <summary>
	/// Adds non-zero money and time. On a gamepad head device the time popup lifts to the UI timer.
	/// Honey also plays a coin sound with its pitch from PickupHoney.
	/// </summary>
	public void OnPickupCollect(PickupCollectionVolume volume, Pickup pickup)
	{
		if (controller != null)
		{
			controller.DoHapticPulsateShort(0.2f);
		}
		if (pickup.ValueMoney != 0)
		{
			SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.AddMoney(pickup.ValueMoney);
		}
		if (pickup.ValueTime != 0)
		{
			SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.ExtendGametime(pickup.ValueTime);
			GamePopupMessage gamePopupMessage = GamePopupMessage.Popup(base.transform.position + Vector3.up * 0.5f, $"+{pickup.ValueTime}s", Color.green, 2f);
			if (HardwareSetup.GetHeadDevice() == HardwareSetup.DeviceType.GAMEPAD)
			{
				gamePopupMessage.LiftToUITimer(4.5f, 2.5f, 2f);
			}
			else
			{
				gamePopupMessage.Lift(4.5f, 1.5f).Timer(2f);
			}
		}
		PlayEffectRingOutFacingCamera();
		PlayEffectBodyFlash();
		if (pickup.GetComponent<PickupHoney>() != null)
		{
			AudioSource audioSource = AudioManager.PlayEvent("collect_coin", base.transform.position);
			float pitch = PickupHoney.NextPickupPitch();
			if (audioSource != null)
			{
				audioSource.pitch = pitch;
			}
		}
	}

	/// <summary>
	/// The opposite trigger is reset so a queued exit cannot follow the enter.
	/// </summary>
	public void PlayStarbearAnimationEnterShip()
	{
		if (starbearAnimator != null)
		{
			starbearAnimator.ResetTrigger("TriggerExitShip");
			starbearAnimator.SetTrigger("TriggerEnterShip");
		}
	}

	public void PlayStarbearAnimationExitShip()
	{
		if (starbearAnimator != null)
		{
			starbearAnimator.ResetTrigger("TriggerEnterShip");
			starbearAnimator.SetTrigger("TriggerExitShip");
		}
	}

	/// <summary>
	/// Finishes any pivot tween and resets it before a full spin; FastBeyond360 makes a 360-degree
	/// target actually turn instead of resolving to no change.
	/// </summary>
	public void PlayEffectTwirlFlare()
	{
		rotationPivot.DOKill(true);
		rotationPivot.localRotation = Quaternion.identity;
		rotationPivot.DOLocalRotate(Vector3.up * 360f, 0.7f, RotateMode.FastBeyond360).SetEase(Ease.OutCubic);
	}

	/// <summary>
	/// Finishes the previous material tween, then flashes emission up to white * amount and back
	/// over two 0.1 s yoyo loops.
	/// </summary>
	public void PlayEffectBodyFlash(float flashAmount = 1f)
	{
		matSpaceShip.DOKill(complete: true);
		matSpaceShip.DOColor(Color.white * flashAmount, "_EmissionColor", 0.1f).SetLoops(2, LoopType.Yoyo);
	}

	public ParticleSystem PlayEffectRingOutFacingCamera()
	{
		return ParticleManager.PlayEffectAttachTransform("SingleRingOut", transform);
	}

	/// <summary>
	/// Kicks the antenna tip body upward and flashes the antenna material if it exists.
	/// </summary>
	public void PlayEffectPingAntenna()
	{
		if (antennaTipBody != null)
		{
			antennaTipBody.AddForce(transform.up * 80f, ForceMode.VelocityChange);
			ParticleManager.PlayEffectAttachTransform("LanderTipTriggerRingOut", antennaTip.transform);
			AudioManager.PlayEvent("ship_signal_ping", antennaTip.transform.position);
		}
		if (matSpaceAntenna != null)
		{
			matSpaceAntenna.DOKill(complete: true);
			matSpaceAntenna.DOColor(Color.white, "_EmissionColor", 0.1f).SetLoops(2, LoopType.Yoyo);
		}
	}

	/// <summary>
	/// A hit inside the invincibility window costs no time and gets a lighter stun. Otherwise game
	/// time is lost: base + passenger loss * factor + trouble / 5, floored, with a minimum of 1.
	/// Example: 2 + 1.5 + 1.4 = 4.9 gives 4 seconds.
	/// </summary>
	public void TakeDamageShake(float timeScale = 1f, float velocityScale = 0f)
	{
		float sinceLastDamage = Time.time - lastDamageTime;
		if (sinceLastDamage < SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDamageInvincibleTime)
		{
			lastDamageTime = Time.time;
			float stunTimeScale = timeScale * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDamageInvincibleStunFactor;
			float stunVelocityScale = 1f - SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDamageInvincibleStunFactor;
			StartCoroutine(DoTakeDamageShake(stunTimeScale, stunVelocityScale));
			return;
		}
		lastDamageTime = Time.time;
		// Random.Range with int bounds excludes the maximum, so the key ends in 0 or 1.
		string ouchKey = "TAXI/SHIP_OUCH_" + UnityEngine.Random.Range(0, 2);
		GamePopupMessage.PopupLOC(base.transform.position + Vector3.up * 0.5f, ouchKey, Color.red, 1.3f).Lift(2.5f, 1.35f).Timer(1.5f);
		float timeLoss = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDamageStunLoseGameTime;
		if (CurrentPassenger != null)
		{
			float passengerLossTime = CurrentPassenger.CalculateLossTime();
			float passengerLoss = passengerLossTime * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDamageStunLoseGameTimePassengerTimeFactor;
			timeLoss += passengerLoss;
		}
		timeLoss += SingletonMonoBehaviourOnDemand<TroubleManager>.Instance.TroubleLevel / 5f;
		timeLoss = Mathf.FloorToInt(timeLoss);
		timeLoss = Mathf.Max(timeLoss, 1f);
		SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.RoundEnds -= timeLoss;
		string content = $"-{(int)timeLoss}<sprite=\"IconsTimerScore\" index=0 color=#FF0000FF>";
		GamePopupMessage gamePopupMessage = GamePopupMessage.Popup(base.transform.position + Vector3.up * 0.5f, content, Color.red, 2f);
		if (HardwareSetup.GetHeadDevice() == HardwareSetup.DeviceType.GAMEPAD)
		{
			gamePopupMessage.LiftToUITimer(4.5f, 2.5f, 2f);
		}
		else
		{
			gamePopupMessage.Lift(4.5f, 1.5f).Timer(2f);
		}
		StartCoroutine(DoTakeDamageShake(timeScale, velocityScale));
	}

	/// <summary>
	/// Every frame for the stun time, velocities are multiplied by velocityScale; the default of 0
	/// holds the lander still for the whole stun.
	/// </summary>
	private IEnumerator DoTakeDamageShake(float timeScale, float velocityScale)
	{
		float stunTime = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDamageStunTime * timeScale;
		float remaining = stunTime;
		if (controller != null)
		{
			controller.DoHapticPulsateShort(1f * timeScale);
			controller.DoHapticPulsateLong(0.4f * timeScale);
		}
		PlayEffectBodyFlash();
		PlayEffectRingOutFacingCamera();
		ParticleManager.PlayEffect("LanderBurstRays", base.transform.position, base.transform.rotation * Quaternion.Euler(90f, 0f, 0f));
		rotationPivot.transform.DOPunchRotation(new Vector3(40f, 0f, 40f), stunTime, 20, 1f);
		while (remaining > 0f)
		{
			body.velocity *= velocityScale;
			body.angularVelocity *= velocityScale;
			remaining -= UnityEngine.Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Ends the game only in BulletHell or GameHard; in other states nothing happens.
	/// </summary>
	public void TryInstantKill()
	{
		if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.BulletHell || SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.GameHard)
		{
			SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.ChangeGameState(GameState.Finish);
		}
	}

	public float GetLastTriggerThrust()
	{
		return lastTriggerThrust;
	}
}
