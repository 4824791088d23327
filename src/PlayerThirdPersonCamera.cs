using DG.Tweening;
using UnityEngine;

/// <summary>
/// Chase camera for gamepad play. It follows the lander, or the game-over panel once the run
/// finishes.
/// </summary>
public class PlayerThirdPersonCamera : MonoBehaviour {	
	public GameObject target;
	private Camera cam;

	public float raiseOffset = 0f;

	public Vector3 FreeformPos;
	public Vector3 LastDir;

	private Vector3 LastTargetPos = new Vector3(0,0,0);
	
	[System.NonSerialized]
	public float fieldOfView = 50;

	[System.NonSerialized]
	public float followRaise = 5;
	[System.NonSerialized]
	public float followLerpPosRate = 10;
	[System.NonSerialized]
	public float followLerpRotRate = 10;

	public bool TrackRotation = true;
	public bool TrackPosition = true;

	public bool Freeform;
	public bool Targeting;
	private float range;
	public float rangeMult = 1.5f;

	private float endGameOffset;

	/// <summary>
	/// Subscribes on enable and unsubscribes on disable, so the handler stays attached only while
	/// the camera is active.
	/// </summary>
	private void OnEnable() {
		range = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.CameraDistance;
		endGameOffset = 0;
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += this.OnGameStateChanged;
	}

	private void OnDisable() {
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= this.OnGameStateChanged;
	}

	void OnGameStateChanged(GameState oldState, GameState newState) {
		// Setup a slow A2B2A animation on the end of run
		if (newState == GameState.Finish) {
			target = FindObjectOfType<GameOverPanel>().gameObject;
			range = 35f;

			// Raises the camera target by 10 units over 0.25 s at the finish; other states tween
			// it back to 0.
			DOTween.To(() => endGameOffset, (x) => endGameOffset = x, 10f, 0.25f);
		}
		else {
			// Uses the first tracked Lander, or no target until LateUpdate finds one.
			target = TypedObjectTracking<Lander>.Instances.Count > 0 ? TypedObjectTracking<Lander>.Instances[0].gameObject : null;
			range = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.CameraDistance;

			DOTween.To(() => endGameOffset, (x) => endGameOffset = x, 0f, 0.25f);
		}
	}

	public void LateUpdate() {
		// Maybe our target was deleted as the user went back to menu? (Oculus are good for debugging *and* removing assets)
		if (target == null && TypedObjectTracking<Lander>.Instances.Count > 0) {
			target = TypedObjectTracking<Lander>.Instances[0].gameObject;
			LastTargetPos = target.transform.position;
		}

		if (target == null) {
			return;
		}

		if (!cam) {
			cam = GetComponent< Camera>();
		}

		var position = target.transform.position;

		// Use relative position to decide whether to adjust position to have the ship in frame
		var targetViewportPosition = cam.WorldToViewportPoint(position);
		var dist = Vector3.Distance(targetViewportPosition, new Vector3(0.5f, 0.5f, targetViewportPosition.z));
		// Faster catch-up when the ship is far from screen centre or its depth is far from 33. The
		// result is capped at 1; for example, dist 0.2 and depth 43 give 0.18 + 1.5, clamped to 1.
		var lerpRate = Mathf.Clamp01(dist * 0.9f + Mathf.Abs(targetViewportPosition.z - 33) * 0.15f);
		
		if (Targeting) {
			lerpRate = 20;
		}

		// For debugging purposes!
		cam.stereoTargetEye = StereoTargetEyeMask.None;
		cam.fieldOfView = fieldOfView;

		Vector3 followToPosition = target.transform.position;
		followToPosition += (target.transform.right.FlattenXZ()).normalized * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.CameraOffsetX;
		followToPosition += Vector3.up * (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.CameraOffsetY + endGameOffset);
		followToPosition += (target.transform.forward.FlattenXZ()).normalized * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.CameraOffsetZ;

		// TECHDEBT - Just a quick way to tweak behaviour in some built builds
		if (Freeform) {
			return;
		}

		// Smoothing or not, remember the last lookAt position to give us a smoother camera over time
		if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.InputOptionSmoothThirdPersonCamera) {
			LastTargetPos = Vector3.Lerp(LastTargetPos, followToPosition, Time.unscaledDeltaTime * 10f * lerpRate);
		} else {
			LastTargetPos = followToPosition;
		}

		Vector3 lastDirectionIdealCalc = transform.position - LastTargetPos;
		Vector3 newDirectionIdealCalc = lastDirectionIdealCalc;
		// The vertical part of the ideal direction is replaced by a fixed value. With raiseOffset
		// 1 and rangeMult 1.5, y becomes 3 before normalising.
		newDirectionIdealCalc.y = ((raiseOffset * (rangeMult * 2.0f)));
		newDirectionIdealCalc = newDirectionIdealCalc.SafeNormalize();

		float mag = lastDirectionIdealCalc.SafeMagnitude();

		// add velocity chase in
		var rig = target.GetComponent<Rigidbody>();

		var velocity = Vector3.zero;
		if (rig != null) {
			velocity = (rig.velocity).FlattenXZ();
		}

		Vector3 chaseCameraDecorationModifier = (-velocity.SafeNormalize()) * 1.5f;

		// Above a flat speed of 1, the camera drifts behind the direction of travel; faster
		// movement gives a faster drift.
		if (velocity.magnitude > 1 && SingletonMonoBehaviourOnDemand<GameSettings>.Instance.InputOptionChaseCam) {
			LastDir = Vector3.Lerp(LastDir, chaseCameraDecorationModifier, Time.unscaledDeltaTime * 0.03f * velocity.SafeMagnitude());
		} else if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.InputOptionSmoothThirdPersonCameraAngles) {
			LastDir = Vector3.Lerp(LastDir, newDirectionIdealCalc, Time.unscaledDeltaTime * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.InputOptionAngleLerpRate);
		} else {
			LastDir = newDirectionIdealCalc;
		}

		// Modify our ideal camera position so it's relative to the lander and zoom level
		Vector3 newCameraPosition = LastTargetPos;
		// Distance is capped at 1 to 100 units. With the default rangeMult of 1.5 and a range of
		// 35, the camera sits 52.5 units out.
		Vector3 finalPositionModifier = (LastDir * Mathf.Clamp(range * rangeMult, 1, 100));
		Vector3 finalPosition = newCameraPosition + finalPositionModifier;


		// Update our target, setup an artificial max height, and update position while mainting rotation pointed at lookAt
		if (TrackPosition) {
			transform.position = finalPosition;
		}
		if (TrackRotation) {
			transform.rotation = Quaternion.LookRotation(-LastDir, Vector3.up);
		}
	}
}
