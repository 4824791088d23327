/*
 * A base per-hand input component. Device subclasses override the Device* queries, the throw
 * velocities and UpdateHapticFrame, while this class does the shared work. Each frame, Update
 * blends three decaying haptic layers into one value for the device. It also watches for the menu
 * button or Escape to open the pause menu in front of the head, or to ask for quit confirmation.
 * Awake finds the helper rigidbody, touch box and hold point under a Helper child, and ScanTouch
 * uses the touch box to find an overlapping interactive object.
 */
using System;
using System.Collections;
using UnityEngine;
using Rewired;

/// <summary>
/// The decaying strength of one haptic layer: val is the current level, scale weights it in the
/// frame total, and lerpCoeff is the fraction removed at each update.
/// </summary>
class InputHapticData
{
	public float val;
	public float scale = 1.0f;
	public float lerpCoeff = 0.1f;
}

public class PlayerControllerInput: MonoBehaviour
{
	private BoxCollider controllerTouchVolume;
	public PlayerMoveableRig movableRig;

	/// <summary>
	/// Point of impact if hand is touching the object
	/// </summary>
	/// <value>The touch point.</value>
	public Vector3 TouchPoint { get; private set; }
	public Transform HoldPoint { get; private set; }

	protected Rigidbody throwVolumeHelper;
	/// <summary>
	/// A fixed buffer for OverlapBoxNonAlloc, so at most 8 overlaps are examined per scan.
	/// </summary>
	private Collider[] touchVolumeColliders = new Collider[8];
	private string[] touchMasksString = new string[] { "Interactive" };

	private GameObject touchObj;
	private PauseMenu pauseMenu;

	// haptic data
	InputHapticData[] hapticLayers = new InputHapticData[Enum.GetNames(typeof(InputHapticLayerType)).Length];

	private void OnEnable()
	{
		TypedObjectTracking<PlayerControllerInput>.OnEnable(this);

		// The layers are rebuilt with zero levels here, so any pulse still decaying when the
		// object was disabled is cleared.
		InitHaptics ();
	}

	private void OnDisable()
	{
		TypedObjectTracking<PlayerControllerInput>.OnDisable(this);
	}

	private void Awake()
	{
		InitHaptics ();
		DoHapticPulsate (0.5f);

		Transform throwVolumeHelperTransform = transform.Find("Helper/ThrowVolumeHelper");
		if (throwVolumeHelperTransform != null )
		{
			throwVolumeHelper = throwVolumeHelperTransform.gameObject.GetComponent<Rigidbody>();
		}

		Transform controllerTouchVolumeTransform = transform.Find("Helper/TouchVolume");
		if (controllerTouchVolumeTransform != null )
		{
			controllerTouchVolume = controllerTouchVolumeTransform.gameObject.GetComponent<BoxCollider>();
		}

		// Start rotates HoldPoint without a null check, so a Helper/HoldPoint child is required
		// even though GetBeamTip handles its absence.
		HoldPoint = transform.Find("Helper/HoldPoint");

		gameObject.AddComponent<PlayerControllerPointer>();
		pauseMenu = GameObject.FindObjectOfType<PauseMenu>();
	}

	public virtual void Start()
	{
		if (throwVolumeHelper != null &&
			controllerTouchVolume != null )
		{
			StartCoroutine(DoHandleTouch());
		}

		// Turns the hold point half a turn about its local Y axis, once at start.
		HoldPoint.localEulerAngles = new Vector3( HoldPoint.localEulerAngles.x, HoldPoint.localEulerAngles.y - 180, HoldPoint.localEulerAngles.z);
	}

	protected virtual Transform GetBeamTip()
	{
		if( HoldPoint == null )
		{
			return transform;
		}

		return HoldPoint;
	}

	public virtual void Update()
	{
		UpdateHaptics ();

		if (pauseMenu != null)
		{
			Boolean doOpenMenu = false;

			if( DeviceGetPressDown(InputActionButton.BTN_MENU))
			{
				doOpenMenu = true;
			}
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				doOpenMenu = true;
			}

			// A menu press while pauseMenu.state is true asks the platform to confirm quitting
			// instead of toggling the menu.
			if( doOpenMenu && pauseMenu.state )
			{
				OVRManager.PlatformUIConfirmQuit ();
				return;
			}

			if ( doOpenMenu )
			{
				// align the menu to the user's head
				Transform head = Player.Instance.mainCamera.transform;
				Vector3 forwardDirection = Player.Instance.mainCamera.transform.forward;

				// Places the menu 30 units ahead along the head's forward direction flattened to
				// XZ (with Vector3.forward as the fallback argument), then 5 units lower; for
				// example, a head at (0,10,0) facing +X puts it at (30,5,0).
				Vector3 position = Player.Instance.mainCamera.transform.position + forwardDirection.FlattenXZ().SafeNormalizeOr(Vector3.forward) * 30.0f;
				position.y -= 5;
				pauseMenu.transform.position = position;
				// LookAt turns the menu's forward axis toward the head, so it faces the viewer.
				pauseMenu.transform.LookAt( head );

				// set this device as the pause menu input
				pauseMenu.SetInput( this, GetBeamTip());
				pauseMenu.Toggle();
			}
		}
	}

	private void InitHaptics()
	{
		hapticLayers = new InputHapticData[Enum.GetNames(typeof(InputHapticLayerType)).Length];
		// Slots are indexed by enum value and only these three get data, so any further
		// InputHapticLayerType member would leave a null slot that UpdateHaptics would
		// dereference. Each update keeps 70% of the long level, 95% of the normal one and 98.1% of
		// the short one.
		hapticLayers[(int)InputHapticLayerType.HAPTIC_LONG] = new InputHapticData();
		hapticLayers[(int)InputHapticLayerType.HAPTIC_LONG].lerpCoeff = 0.3f;
		hapticLayers[(int)InputHapticLayerType.HAPTIC_LONG].scale = 7.0f;
		hapticLayers[(int)InputHapticLayerType.HAPTIC] = new InputHapticData();
		hapticLayers[(int)InputHapticLayerType.HAPTIC].lerpCoeff = 0.05f;
		hapticLayers[(int)InputHapticLayerType.HAPTIC].scale = 1.5f;
		hapticLayers[(int)InputHapticLayerType.HAPTIC_SHORT] = new InputHapticData();
		hapticLayers[(int)InputHapticLayerType.HAPTIC_SHORT].lerpCoeff = 0.019f;
		hapticLayers[(int)InputHapticLayerType.HAPTIC_SHORT].scale = 1.5f;
	}

	private void DoHapticPulsateLayer( InputHapticLayerType layer, float value = 1.0f )
	{
		if ( !GameSettings.Instance.InputOptionEnableVibrations)
			return;
		// Taking the max means pulses on one layer do not stack: 0.4 then 1.0 leaves 1.0, not 1.4.
		// With vibrations off, requests are dropped rather than stored.
		hapticLayers[(int)layer].val = Mathf.Max( hapticLayers[(int)layer].val, value );
	}

	/// <summary>
	/// Gets the current throw velocity.
	/// </summary>
	/// <returns>The throw velocity.</returns>
	public virtual Vector3 GetThrowVelocity()
	{
		return Vector3.zero;
	}

	/// <summary>
	/// Gets the throw velocity of a point on the controller.
	/// This is useful for when you want the velocity at a different point than the controller root at the time of release.
	/// </summary>
	/// <returns>The throw velocity.</returns>
	/// <param name="pos">Position.</param>
	public virtual Vector3 GetThrowVelocity( Vector3 pos )
	{
		return Vector3.zero;
	}

	public virtual Vector3 GetThrowAngularVelocity()
	{
		return Vector3.zero;
	}


	public void DoHapticPulsate( float value = 1.0f )
	{
		DoHapticPulsateLayer( InputHapticLayerType.HAPTIC, value );
	}

	public void DoHapticPulsateLong( float value = 1.0f )
	{
		DoHapticPulsateLayer( InputHapticLayerType.HAPTIC_LONG, value );
	}

	public void DoHapticPulsateShort( float value = 1.0f )
	{
		DoHapticPulsateLayer( InputHapticLayerType.HAPTIC_SHORT, value );
	}

	private void UpdateHaptics()
	{
		// While disconnected or with vibrations off, levels are neither sent nor decayed, so they
		// pick up where they stopped.
		if ( !DeviceIsConnected() )
			return;

		if ( !GameSettings.Instance.InputOptionEnableVibrations)
			return;

		float hapticVal = 0;

		// Adds each layer's level times its scale, then decays the level toward zero by lerpCoeff;
		// for example, a fresh short pulse of 1.0 adds 1.5 this frame and drops to 0.981.
		for( int i = 0; i < hapticLayers.Length; ++i )
		{
			hapticVal += hapticLayers[i].val * hapticLayers[i].scale;
			hapticLayers[i].val = Mathf.Lerp( hapticLayers[i].val, 0.0f, hapticLayers[i].lerpCoeff );
		}

		UpdateHapticFrame( hapticVal );
	}

	/// <summary>
	/// Updates the controller haptic vibration for this frame.  Usual operation is to be invoked in Update().
	/// </summary>
	/// <param name="hapticVal">Haptic value for this frame</param>
	protected virtual void UpdateHapticFrame( float hapticVal )
	{
	}

	private IEnumerator DoHandleTouch()
	{
		yield break;
	}

	public GameObject ScanTouch(LayerMask mask)
	{
		Vector3 center = controllerTouchVolume.transform.TransformPoint(controllerTouchVolume.center);
		Vector3 size = controllerTouchVolume.size;

		// OverlapBoxNonAlloc takes half extents, hence size * 0.5, with the box center moved into
		// world space.
		int numColliders = Physics.OverlapBoxNonAlloc(center, size * 0.5f, touchVolumeColliders, controllerTouchVolume.transform.rotation, mask);
				for (int i = 0; i < numColliders; i++)
				{
					GameObject touchObj = touchVolumeColliders[i].gameObject;
		
					InteractiveCore interactiveCore;
					// An object matches if it or any parent has an InteractiveCore; the first
					// match in overlap order wins, not the closest one.
					if (touchObj.GetComponent<InteractiveCore>() != null)
					{
						interactiveCore = touchObj.GetComponent<InteractiveCore>();
					}
					else
					{
						interactiveCore = touchObj.GetComponentInParent<InteractiveCore>();
					}

					if (interactiveCore != null )
					{
						// TouchPoint is the point on the hit collider's bounds closest to this
						// controller's position.
						TouchPoint = touchVolumeColliders[i].ClosestPointOnBounds(gameObject.transform.position);
						return touchObj;
					}
				}

				// With no match, TouchPoint resets to Vector3.zero and null is returned.
				TouchPoint = Vector3.zero;
				return null;
	}

	/// <summary>
	/// By default, the device queries report nothing pressed or touched, so the base class acts as
	/// an inert input until a subclass overrides them.
	/// </summary>
	public virtual bool DeviceGetPress(InputActionButton actionBtn)
	{
		return false;
	}

	public virtual bool DeviceGetPressDown(InputActionButton actionBtn)
	{
		return false;
	}

	public virtual bool DeviceGetPressUp(InputActionButton actionBtn)
	{
		return false;
	}

	public virtual float DeviceGetTriggerValue()
	{
		return 0.0f;
	}

	public virtual bool DeviceGetHairTrigger()
	{
		return false;
	}

	public virtual bool DeviceGetHairTriggerUp()
	{
		return false;
	}

	public virtual bool DeviceGetHairTriggerDown()
	{
		return false;
	}

	public virtual Vector2 DeviceGetAxis()
	{
		return Vector2.zero;
	}

	public virtual bool DeviceGetAxisTouch()
	{
		return false;
	}

	public virtual bool DeviceGetAxisTouchDown()
	{
		return false;
	}

	public virtual bool DeviceGetAxisTouchUp()
	{
		return false;
	}

	public virtual bool DeviceGetTouch(InputActionButton actionBtn)
	{
		return false;
	}

	public virtual bool DeviceGetTouchUp(InputActionButton actionBtn)
	{
		return false;
	}

	public virtual bool DeviceGetTouchDown(InputActionButton actionBtn)
	{
		return false;
	}

	/// <summary>
	/// Returning false here means the base class never reaches UpdateHapticFrame, because
	/// UpdateHaptics returns first.
	/// </summary>
	public virtual bool DeviceIsConnected()
	{
		return false;
	}
}
