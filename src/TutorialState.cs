/*
 * Runs a guided flight tutorial for the lander the first time the game starts, or on every return
 * to Title when ForceTutorialAlways is set. OnEnable picks a controller sprite and button term
 * from the input device, then a delayed coroutine switches the game to the Tutorial state.
 * OnGameStateChanged reacts to that state: it resets the instruction texts and starts two
 * coroutines side by side. DoCaptureLander holds the lander near landerCapture with forces.
 * DoTutorialSequence walks through tilting left, right, forward and backward, then full thrust,
 * each held for a set time. Leaving the Tutorial state by any route stops every coroutine and
 * tweens TaxiJoint back to the pose saved in OnEnable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Rewired;
using DG.Tweening;

[SelectionBase]
public class TutorialState : SingletonMonoBehaviourOnDemand<TutorialState>
{
	/// <summary>
	/// Shrunk, dropped and deactivated while the tutorial runs, then tweened back to
	/// taxiJointStartPosition and taxiJointStartScale.
	/// </summary>
	public Transform		TaxiJoint;
	/// <summary>
	/// Captured in OnEnable only when TaxiJoint is set; every tween that restores the joint uses it
	/// as its target.
	/// </summary>
	private Vector3 		taxiJointStartPosition;
	private Vector3 		taxiJointStartScale;
	/// <summary>
	/// Popup shown at the start of the sequence; Timer(0) closes it early, and the teardown in
	/// OnGameStateChanged also clears the field.
	/// </summary>
	private GamePopupMessage	popupSelfText;
	/// <summary>
	/// Created once per sequence run and stopped at once, so each step can call Play and Stop on
	/// the same source while its counter charges or resets.
	/// </summary>
	private AudioSource		sfxChargeLoop;

	public Transform		tutorialNode;
	public Transform		landerCapture;
	public Transform		instructionsBillboard;
	public SpriteRenderer	instructionsSprite;
	public SpriteRenderer	controllerSprite;
	/// <summary>
	/// Progress ring driven by each step: SetEmpty before the step, SetProgress every frame with
	/// the counter, SetComplete when the counter reaches 1.
	/// </summary>
	public RadialCheckTutorial radial;

	/// <summary>
	/// The plain sprite alternates with instructionsNone while the player has not tilted yet; the
	/// matching Thruster sprite is shown once the tilt is reached.
	/// </summary>
	public Sprite           instructionsNone;
	public Sprite           instructionsLeft;
	public Sprite           instructionsRight;
	public Sprite           instructionsForward;
	public Sprite           instructionsBackward;
	public Sprite           instructionsLeftThruster;
	public Sprite           instructionsRightThruster;
	public Sprite           instructionsForwardThruster;
	public Sprite           instructionsBackwardThruster;
	public Sprite           instructionsThruster;

	public Sprite           pc_instructionsNone;
	public Sprite           pc_instructionsLeft;
	public Sprite           pc_instructionsRight;
	public Sprite           pc_instructionsForward;
	public Sprite           pc_instructionsBackward;
	public Sprite           pc_instructionsLeftThruster;
	public Sprite           pc_instructionsRightThruster;
	public Sprite           pc_instructionsForwardThruster;
	public Sprite           pc_instructionsBackwardThruster;
	public Sprite           pc_instructionsThruster;

	/// <summary>
	/// One of these is assigned to controllerSprite in OnEnable, based on HardwareSetup's input
	/// device.
	/// </summary>
	public Sprite			controllerVive;
	public Sprite			controllerOculus;
	public Sprite			controllerMobile;
	public Sprite			controllerOculusGo;
	
	public TextMeshPro		textLeft;
	public TextMeshPro		textRight;
	public TextMeshPro		textForward;
	public TextMeshPro		textBackward;
	public TextMeshPro		textThruster;
	public TextMeshPro		textCalibrate;
	public TextMeshPro		textOK;
	public TextMeshPro		textProgress;
	public TextMeshPro		textReleaseThruster;
	
	public TextMeshPro		textController;

	public Transform		previewLeft;
	public Transform		previewRight;
	public Transform		previewForward;
	public Transform		previewBackward;
	public Transform		previewThruster;
	
	public GameObject		ArrowLeft;
	public GameObject		ArrowRight;
	public GameObject		ArrowForward;
	public GameObject		ArrowBackward;
	public GameObject       Bear;
	public GameObject       InstructionsBillboard;

	public Renderer			Overlay;
	
	/// <summary>
	/// Material of Overlay, read once in OnEnable; DoFlash animates its color alpha.
	/// </summary>
	private Material		Flash;
	/// <summary>
	/// Resting scale of the billboard; entering the tutorial scales it to zero, and the end of the
	/// sequence scales it back to this value.
	/// </summary>
	private Vector3			InstructionScale;

	/// <summary>
	/// Set by ForceCompleteStep and read by the step loops in DoTutorialSequence.
	/// </summary>
	private bool			forceSkipTutorialStep = false;

	/// <summary>
	/// Pending delayed-start coroutine; it is stopped before each restart so that no more than one
	/// start is pending at a time.
	/// </summary>
	private Coroutine		tutorialCoroutine = null;
	private bool			offerTutorial;
	/// <summary>
	/// Localization term for the action button; OnGameStateChanged passes its localized text as {0}
	/// into every instruction template.
	/// </summary>
	private string			buttonTerm;
	/// <summary>
	/// CaptureRoutine is stopped when the thrust step completes; both handles are cleared when the
	/// Tutorial state is left.
	/// </summary>
	private Coroutine		CaptureRoutine = null;
	private Coroutine		TutorialRoutine = null;

	/// <summary>
	/// Setup order matters here: the billboard scale must be read before the tutorial could shrink
	/// it, and tutorialNode is hidden before any start is scheduled.
	/// </summary>
	public void OnEnable()
	{
		if (TaxiJoint != null) {
			taxiJointStartPosition = TaxiJoint.position;
			taxiJointStartScale = TaxiJoint.localScale;
		}

		I2.Loc.Localize localize = textController.GetComponent<I2.Loc.Localize>();
		string term = "TAXI/BUTTON_TRIGGER";
		Sprite sprite = controllerVive;
		// The default is the Vive sprite with the trigger term. Oculus keeps the trigger term, and
		// the mobile devices (Oculus Go, Daydream, Wave) switch to the touchpad term.
		var type = HardwareSetup.GetInputDevice();
		if (type == HardwareSetup.DeviceType.OCULUS) {
			term = "TAXI/BUTTON_TRIGGER";
			sprite = controllerOculus;
		}
		if (type == HardwareSetup.DeviceType.OCULUSGO) {
			term = "TAXI/BUTTON_TOUCHPAD";
			sprite = controllerMobile;
			// Under the OCULUSGO device type, the generic mobile sprite is kept unless the OVR
			// product name exactly matches "Oculus Go".
			string model = OVRPlugin.productName;
			if (model == "Oculus Go") {
				sprite = controllerOculusGo;
			}
		}
		if (type == HardwareSetup.DeviceType.DAYDREAM) {
			term = "TAXI/BUTTON_TOUCHPAD";
			sprite = controllerMobile;
		}
		if (type == HardwareSetup.DeviceType.WAVE)
		{
			term = "TAXI/BUTTON_TOUCHPAD";
			sprite = controllerMobile;
		}
		localize.SetTerm(term, "NormalFont");
		buttonTerm = term;
		controllerSprite.sprite = sprite;

		// Reading Renderer.material gives this renderer its own material instance, so the flash
		// fades do not touch other objects that share the asset.
		Flash = Overlay.material;
		Overlay.gameObject.SetActive(false);

		// Paired with the unsubscribe in OnDisable, so a disabled instance stops receiving state
		// changes.
		EventManager.Instance.EventGameStateChanged += OnGameStateChanged;

		InstructionScale = InstructionsBillboard.transform.localScale;
		tutorialNode.gameObject.SetActive(false);
		
		// The key is written as soon as the tutorial is offered, before it runs. A player who
		// quits midway is not offered it again unless ForceTutorialAlways is on.
		offerTutorial = GameSettings.Instance.ForceTutorialAlways || !PlayerPrefs.HasKey("TutorialPlayed");
		if (offerTutorial) {
			PlayerPrefs.SetInt("TutorialPlayed", 1);

			if (tutorialCoroutine != null) {
				StopCoroutine(tutorialCoroutine);
			}
			tutorialCoroutine = StartCoroutine(DoDelayedStartFirstTutorial());
		}
	}

	public void OnDisable()
	{
		EventManager.Instance.EventGameStateChanged -= OnGameStateChanged;
	}

	/// <summary>
	/// Waits seven frames, presumably so that other start-up objects run their first frames before
	/// the state change. Gamepad players skip the tutorial entirely; no state change happens for
	/// them.
	/// </summary>
	private IEnumerator DoDelayedStartFirstTutorial()
	{
		for (int i=0; i<7; ++i) {
			yield return null;
		}

		if (HardwareSetup.GetInputDevice() == HardwareSetup.DeviceType.GAMEPAD) {
			yield break;
		}

		// This local RadialCheck is a different type from the radial field; any such object found
		// in the scene is destroyed before the tutorial starts.
		var radial = FindObjectOfType<RadialCheck>();
		if (radial != null) {Destroy(radial.gameObject);}

		// Switching to Tutorial triggers the setup branch in OnGameStateChanged, which is where
		// the tutorial coroutines actually start.
		GameStateManager.Instance.ChangeGameState(GameState.Tutorial);		
	}

	/// <summary>
	/// Handles three concerns in a fixed order: scheduling a delayed start, tearing down when
	/// leaving Tutorial, then setting up when entering it.
	/// </summary>
	public void OnGameStateChanged(GameState oldState, GameState newState)
	{
		if (newState == GameState.FirstTimeStartup && offerTutorial) {
			if (tutorialCoroutine != null) {
				StopCoroutine(tutorialCoroutine);
			}
			tutorialCoroutine = StartCoroutine(DoDelayedStartFirstTutorial());
		}

		if (newState == GameState.Title && GameSettings.Instance.ForceTutorialAlways) {
			if (tutorialCoroutine != null) {
				StopCoroutine(tutorialCoroutine);
			}
			tutorialCoroutine = StartCoroutine(DoDelayedStartFirstTutorial());
		}

		// Runs both when the sequence finishes (it switches to Title) and when another system
		// changes state mid-tutorial.
		if (oldState == GameState.Tutorial) {
			TaxiJoint.gameObject.SetActive(true);
			TaxiJoint.DOKill();
			TaxiJoint.DOMove(taxiJointStartPosition, 1.0f).SetEase(Ease.InOutBack);
			TaxiJoint.DOScale(taxiJointStartScale, 1.0f).SetEase(Ease.InOutBack);

			textThruster.transform.DOKill();
			textThruster.transform.DOScale(0, 0.1f).OnComplete(() => { textThruster.gameObject.SetActive(false); });
			if (InstructionsBillboard.gameObject.activeSelf) {
				InstructionsBillboard.transform.DOKill();
				// A zero-length tween snaps the billboard back to its resting scale and then
				// deactivates it on completion.
				InstructionsBillboard.transform.DOScale(InstructionScale, 0).SetEase(Ease.InOutBack).OnComplete(() => {
					InstructionsBillboard.gameObject.SetActive(false);
				});
			}

			CaptureRoutine = null;
			TutorialRoutine = null;
			// StopAllCoroutines does not stop audio, so the charge loop is stopped here by hand.
			// Stopping all coroutines also ends DoFlash and DoWaitReleaseThruster.
			if (sfxChargeLoop != null) sfxChargeLoop.Stop();
			StopAllCoroutines();

			tutorialNode.gameObject.SetActive(false);
			if (popupSelfText != null) { popupSelfText.Timer(0); popupSelfText = null; }
		}

		// The node grows from zero to full size over 0.25 s, after a 0.25 s delay.
		if (newState == GameState.Tutorial) {
			tutorialNode.transform.localScale = Vector3.zero;
			tutorialNode.gameObject.SetActive(true);
			tutorialNode.transform.DOScale(1, 0.25f).SetDelay(0.25f);

			// Each template takes the localized button name as {0}. For example, on Daydream every
			// line names the touchpad.
			string input = buttonTerm;
			textLeft.text = string.Format(LOC.Get("TAXI/TUTORIAL_INSTRUCT_LEFT"), LOC.Get(input));
			textRight.text = string.Format(LOC.Get("TAXI/TUTORIAL_INSTRUCT_RIGHT"), LOC.Get(input));
			textForward.text = string.Format(LOC.Get("TAXI/TUTORIAL_INSTRUCT_FORWARD"), LOC.Get(input));
			textBackward.text = string.Format(LOC.Get("TAXI/TUTORIAL_INSTRUCT_BACKWARD"), LOC.Get(input));
			textThruster.text = string.Format(LOC.Get("TAXI/TUTORIAL_INSTRUCT_THRUST"), LOC.Get(input));
			textCalibrate.text = string.Format(LOC.Get("TAXI/TUTORIAL_CALIBRATE"), LOC.Get(input));
			textReleaseThruster.text = string.Format(LOC.Get("TAXI/TUTORIAL_RELEASE_THRUST"), LOC.Get(input));
			
			// Every instruction text starts hidden; DoTutorialSequence reveals one at a time as
			// each step begins.
			textLeft.gameObject.SetActive(false);
			textRight.gameObject.SetActive(false);
			textForward.gameObject.SetActive(false);
			textBackward.gameObject.SetActive(false);
			textThruster.gameObject.SetActive(false);
			textCalibrate.gameObject.SetActive(false);
			textOK.gameObject.SetActive(false);
			textReleaseThruster.gameObject.SetActive(false);

			textProgress.text = "0%";
			
			previewLeft.gameObject.SetActive(false);
			previewRight.gameObject.SetActive(false);
			previewForward.gameObject.SetActive(false);
			previewBackward.gameObject.SetActive(false);
			previewThruster.gameObject.SetActive(false);

			InstructionsBillboard.gameObject.SetActive(true);
			// Shrinking to zero hides the billboard during the tutorial; its resting scale is
			// restored when the sequence ends.
			InstructionsBillboard.transform.DOScale(Vector3.zero, 0.25f).SetEase(Ease.InOutBack);

			// These run in parallel: the capture routine only applies forces, while the sequence
			// only reads the lander's pose and thrust.
			TutorialRoutine = StartCoroutine(DoTutorialSequence());
			CaptureRoutine = StartCoroutine(DoCaptureLander());
		}
	}

	/// <summary>
	/// Uses the first tracked Lander. It first plays take-off sequence 0, then waits until the
	/// lander is Flying, then waits 0.1 s more before turning gravity off.
	/// </summary>
	private IEnumerator DoCaptureLander()
	{
		yield return null;

		while (TypedObjectTracking<Lander>.Instances.Count <= 0) {
			yield return null;
		}
		Lander lander = TypedObjectTracking<Lander>.Instances[0];
		Rigidbody landerBody = lander.GetComponent<Rigidbody>();
		lander.PlayTakeOffSeq(0);
		while (lander.landerState != Lander.LanderState.Flying) {
			yield return null;
		}
		yield return new WaitForSeconds(0.1f);

		landerBody.useGravity = false;
		// Loops with no exit of its own. It ends when DoTutorialSequence stops CaptureRoutine or
		// when StopAllCoroutines runs on leaving Tutorial.
		while (true) {

			// Re-launches the lander if it touches down while being held.
			if (lander.landerState == Lander.LanderState.Landed) {
				lander.PlayTakeOffSeq(1);
			}

			Vector3 ofs = landerCapture.position - lander.transform.position;
			Vector3 dir = ofs.SafeNormalize();

			// A long-range pull applies only beyond 3.5 units and scales with distance. At 4 units
			// it is 4 × 1500 = 6000 per second, times deltaTime.
			if (ofs.SafeMagnitude() > 3.5f) {
				landerBody.AddForce(dir * Time.deltaTime * 1500 * ofs.SafeMagnitude(), ForceMode.Acceleration);
			}
			// While the player is not thrusting, a spring of distance^0.6 × 3000 and a velocity
			// damper pull the lander in. At 4 units the spring is about 2.3 × 3000 ≈ 6900.
			if (lander.GetLastTriggerThrust() < 0.1f) {
				float strength = Mathf.Pow(ofs.SafeMagnitude(), 0.6f);
				landerBody.AddForce(dir * strength * 3000 * Time.deltaTime, ForceMode.Acceleration);
				landerBody.AddForce(-landerBody.velocity * Time.deltaTime * 500, ForceMode.Acceleration);
			}


			yield return null;
		}
	}

	/// <summary>
	/// Ends at once if thrust is already at or below 0.1. Otherwise it flashes, shows the release
	/// prompt, waits for the release, pulses haptics and hides the prompt.
	/// </summary>
	private IEnumerator DoWaitReleaseThruster()
	{
		while (TypedObjectTracking<Lander>.Instances.Count <= 0) {
			yield return null;
		}
		Lander lander = TypedObjectTracking<Lander>.Instances[0];
		PlayerControllerInput controller = TypedObjectTracking<PlayerControllerInput>.Instances[0];
	
		if (lander.GetLastTriggerThrust() <= 0.1f) {
			yield break;
		}

		StartCoroutine(DoFlash());

		textReleaseThruster.gameObject.SetActive(true);
		textReleaseThruster.transform.localScale = Vector3.one * 0.01f;
		// Waiting for the tween to finish keeps the prompt from being checked or hidden mid-grow.
		yield return textReleaseThruster.transform.DOScale(1, 0.25f).SetEase(Ease.OutBack).WaitForCompletion();
		
		while (lander.GetLastTriggerThrust() > 0.1f) {
			yield return null;
		}

		controller.DoHapticPulsateShort(0.5f);
		yield return textReleaseThruster.transform.DOScale(0, 0.25f).SetEase(Ease.InBack).WaitForCompletion();
		textReleaseThruster.gameObject.SetActive(false);
	}

	/// <summary>
	/// Steps run in a fixed order, and each one completes only after its counter reaches 1. Between
	/// steps it waits for the thrust to be released, so a held thrust cannot carry into the next
	/// step.
	/// </summary>
	private IEnumerator DoTutorialSequence()
	{
		yield return null;
		// The whole tutorial object starts at zero scale and is revealed only after the player
		// first thrusts or 10 seconds pass.
		this.transform.localScale = Vector3.zero;

		// Passing true disables colliders on inactive children as well.
		var collidersStart = GetComponentsInChildren<Collider>(true);
		foreach (var c in collidersStart) { c.enabled = false; }

		textLeft.transform.localScale = Vector3.one;
		textRight.transform.localScale = Vector3.one;
		textForward.transform.localScale = Vector3.one;
		textBackward.transform.localScale = Vector3.one;
		textThruster.transform.localScale = Vector3.one;
		textReleaseThruster.transform.localScale = Vector3.one;

		bool beginAudio = false;
		sfxChargeLoop = AudioManager.PlayEvent("play_ring_charge_loop", transform.position);
		sfxChargeLoop.Stop();
		textProgress.text = "??";

		Animator bearAnim = Bear.GetComponent<Animator>();

		while (TypedObjectTracking<Lander>.Instances.Count <= 0) {
			yield return null;
		}
		while (TypedObjectTracking<PlayerControllerInput>.Instances.Count <= 0) {
			yield return null;
		}

		yield return new WaitForSeconds(0.5f);

		Lander lander = TypedObjectTracking<Lander>.Instances[0];
		PlayerControllerInput controller = TypedObjectTracking<PlayerControllerInput>.Instances[0];
		// Waits for any respawn to finish, so the pose checks below read a settled lander.
		while (lander.landerState == Lander.LanderState.Respawning) {
			yield return null;
		}

		TaxiJoint.DOKill();
		TaxiJoint.DOScale(0.01f, 1.0f).SetEase(Ease.InBack);
		// The joint shrinks and sinks 100 units locally over one second, then deactivates itself
		// when the tween completes.
		TaxiJoint.DOLocalMoveY(-100, 1.0f).SetEase(Ease.InBack).OnComplete(() => { TaxiJoint.gameObject.SetActive(false); });

		if (popupSelfText != null) { popupSelfText.Timer(0); }
		popupSelfText = GamePopupMessage.PopupLOC(
			transform.position,
			"TAXI/TUTORIAL_INSTRUCT_SELF",
			Color.white, 1.0f).Lift(6, 2).Timer(10);

		// Waits up to 10 s for the first thrust, matching the popup's 10 s timer.
		float until = Time.time + 10;
		while (Time.time < until && lander.GetLastTriggerThrust() < 0.1f) {
			yield return null;
		}

		if (popupSelfText != null) { popupSelfText.Timer(0); }

		this.transform.DOScale(1, 0.25f).SetEase(Ease.OutBack);

		instructionsSprite.sprite = instructionsNone;

		yield return StartCoroutine(DoWaitReleaseThruster());

		radial.SetEmpty();

		textLeft.gameObject.SetActive(true);
		textLeft.transform.localScale = Vector3.zero;
		textLeft.transform.DOScale(1, 0.25f).SetEase(Ease.OutBack);

		float counter = 0;
		Material arrowMat = ArrowLeft.GetComponent<Renderer>().material;
		bool beginArrow = false;
		StartCoroutine(DoFlash());


		// One frame of the left step. Progress builds only while the lander is tilted past the
		// target and the thrust is at least 0.1; any frame that fails resets progress to zero.
		while (counter < 1) {
			float angle = lander.transform.rotation.eulerAngles.z;
			float thrust = lander.GetLastTriggerThrust();
			// Only the sign of d is used. For z = 45°, DeltaAngle(45, 30) = −15, so d < 0 and the
			// tilt counts; for z = 10°, d > 0 and it does not.
			float d = Mathf.DeltaAngle(angle, 30) / 360;
			if (d < 0) {
				arrowMat.SetColor("_EmissionColor", Color.white);
				// beginArrow marks the first frame of a tilt, so the ping, haptic pulse and
				// effects fire once per tilt rather than every frame.
				if (!beginArrow) {
					beginArrow = true;
					AudioManager.PlayEvent("tutorial_ping", transform.position);
					controller.DoHapticPulsateShort(0.5f);
					lander.PlayEffectPingAntenna();
					lander.PlayEffectRingOutFacingCamera();

					ArrowLeft.transform.DOComplete();
					ArrowLeft.transform.DOPunchPosition(Vector3.left * 1, 0.4f, 5);

				}
				instructionsSprite.sprite = instructionsLeftThruster;
			} else {
				arrowMat.SetColor("_EmissionColor", Color.black);
				beginArrow = false;
			}

			if (d < 0 && thrust >= 0.1f) {
				// Counting in seconds means about one second of unbroken hold is needed.
				counter += 1 * Time.deltaTime;
				arrowMat.SetColor("_EmissionColor", Color.yellow);
				if (!beginAudio) {
					AudioManager.PlayEvent("tutorial_ping", transform.position);
					sfxChargeLoop.Play();
					beginAudio = true;
				}
			} else {
				counter = 0;
				beginAudio = false;
				sfxChargeLoop.Stop();
			}
			if (thrust < 0.1f && d >= 0) {
				arrowMat.SetColor("_EmissionColor", Color.black);
			}
			// ForceCompleteStep finishes the current step on its next frame; the flag is then
			// cleared for the steps after it.
			if (forceSkipTutorialStep) {
				counter = 1;
				forceSkipTutorialStep = false;
			}
			
			// Shown as a whole number: a counter of 0.5 displays 49. The text is replaced with
			// "OK" once the loop ends.
			textProgress.text = string.Format("{0}", (int)(counter * 99));

			if (!beginArrow) {
				// PingPong over 0.5 cycles once a second, so the hint sprite alternates every half
				// second until the tilt is reached.
				instructionsSprite.sprite = (Mathf.PingPong(Time.time, 0.5f) > 0.25f) ? instructionsNone : instructionsLeft;
			}

			radial.SetProgress(counter);
			yield return null;
		}

		controller.DoHapticPulsate(0.5f);
		textProgress.text = "OK";
		bearAnim.SetTrigger("PointingFull");

		// Completion feedback: a haptic pulse, the bear's point animation, an arrow punch and a
		// full ring, followed by a one-second pause.
		ArrowLeft.transform.DOPunchScale(Vector3.one * 0.75f, 0.3f, 10);
		radial.SetComplete();

		arrowMat.SetColor("_EmissionColor", Color.black);
		yield return new WaitForSeconds(1);

		textLeft.transform.DOScale(0, 0.1f).OnComplete(() => { textLeft.gameObject.SetActive(false); });

		yield return StartCoroutine(DoWaitReleaseThruster());

		yield return new WaitForSeconds(0.1f);
		
		textRight.gameObject.SetActive(true);
		textRight.transform.localScale = Vector3.zero;
		textRight.transform.DOScale(1, 0.25f).SetEase(Ease.OutBack);
		radial.SetEmpty();
		counter = 0;
		StartCoroutine(DoFlash());
		
		beginAudio = false;
		arrowMat = ArrowRight.GetComponent<Renderer>().material;
		// Mirrors the left step around −30° of z. For z = 320°, DeltaAngle(320, −30) = 10, so d >
		// 0 and the tilt counts.
		while (counter < 1) {
			float angle = lander.transform.rotation.eulerAngles.z;
			float thrust = lander.GetLastTriggerThrust();
			float d = Mathf.DeltaAngle(angle, -30) / 360;

			if (d > 0) {
				arrowMat.SetColor("_EmissionColor", Color.white);
				if (!beginArrow) {
					beginArrow = true;
					AudioManager.PlayEvent("tutorial_ping", transform.position);
					controller.DoHapticPulsateShort(0.5f);
					lander.PlayEffectPingAntenna();
					lander.PlayEffectRingOutFacingCamera();

					ArrowRight.transform.DOComplete();
					ArrowRight.transform.DOPunchPosition(Vector3.right * 1, 0.4f, 5);
					instructionsSprite.sprite = instructionsRightThruster;
				}
			} else {
				arrowMat.SetColor("_EmissionColor", Color.black);
				beginArrow = false;
			}
			
			if (d > 0 && thrust >= 0.1f) {
				counter += 1 * Time.deltaTime;
				arrowMat.SetColor("_EmissionColor", Color.yellow);
				if (!beginAudio) {
					AudioManager.PlayEvent("tutorial_ping", transform.position);
					sfxChargeLoop.Play();
					beginAudio = true;
				}
			} else {
				counter = 0;
				beginAudio = false;
				sfxChargeLoop.Stop();
			}
			if (thrust < 0.1f && d <= 0) {
				arrowMat.SetColor("_EmissionColor", Color.black);
			}
			if (forceSkipTutorialStep) {
				counter = 1;
				forceSkipTutorialStep = false;
			}
			textProgress.text = string.Format("{0}", (int)(counter * 99));

			if (!beginArrow) {
				instructionsSprite.sprite = (Mathf.PingPong(Time.time, 0.5f) > 0.25f) ? instructionsNone : instructionsRight;
			}
			radial.SetProgress(counter);
			yield return null;
		}
		
		controller.DoHapticPulsate(0.5f);
		textProgress.text = "OK";
		bearAnim.SetTrigger("PointingFull");
		ArrowRight.transform.DOPunchScale(Vector3.one * 0.75f, 0.3f, 10);
		radial.SetComplete();
		
		yield return new WaitForSeconds(1);
		
		textRight.transform.DOScale(0, 0.1f).OnComplete(() => { textRight.gameObject.SetActive(false); });
		
		yield return StartCoroutine(DoWaitReleaseThruster());

		yield return new WaitForSeconds(0.1f);

		textForward.gameObject.SetActive(true);
		textForward.transform.localScale = Vector3.zero;
		textForward.transform.DOScale(1, 0.25f).SetEase(Ease.OutBack);

		arrowMat.SetColor("_EmissionColor", Color.black);
		radial.SetEmpty();
		counter = 0;
		StartCoroutine(DoFlash());
		
		beginAudio = false;
		arrowMat = ArrowForward.GetComponent<Renderer>().material;
		beginArrow = false;

		// Same logic as the left step, but on the x angle: tilting past 30° counts as forward.
		while (counter < 1) {
			float angle = lander.transform.rotation.eulerAngles.x;
			float d = Mathf.DeltaAngle(angle, 30) / 360;
			float thrust = lander.GetLastTriggerThrust();
			if (d < 0) {
				arrowMat.SetColor("_EmissionColor", Color.white);
				if (!beginArrow) {
					beginArrow = true;
					AudioManager.PlayEvent("tutorial_ping", transform.position);
					instructionsSprite.sprite = instructionsForwardThruster;
					controller.DoHapticPulsateShort(0.5f);
					lander.PlayEffectPingAntenna();
					lander.PlayEffectRingOutFacingCamera();

					ArrowForward.transform.DOComplete();
					ArrowForward.transform.DOPunchPosition(Vector3.forward * 1, 0.4f, 5);
				}
			} else {
				arrowMat.SetColor("_EmissionColor", Color.black);
				beginArrow = false;
			}
			
			if (d < 0 && thrust >= 0.1f) {
				counter += 1 * Time.deltaTime;
				arrowMat.SetColor("_EmissionColor", Color.yellow);
				if (!beginAudio) {
					AudioManager.PlayEvent("tutorial_ping", transform.position);
					sfxChargeLoop.Play();
					beginAudio = true;
				}
			} else {
				counter = 0;
				beginAudio = false;
				sfxChargeLoop.Stop();
			}
			if (thrust < 0.1f && d >= 0) {
				arrowMat.SetColor("_EmissionColor", Color.black);
			}
			if (forceSkipTutorialStep) {
				counter = 1;
				forceSkipTutorialStep = false;
			}
			textProgress.text = string.Format("{0}", (int)(counter * 99));
	
			if (!beginArrow) {
				instructionsSprite.sprite = (Mathf.PingPong(Time.time, 0.5f) > 0.25f) ? instructionsNone : instructionsForward;
			}
			radial.SetProgress(counter);
			yield return null;
		}

		controller.DoHapticPulsate(0.5f);
		textProgress.text = "OK";
		bearAnim.SetTrigger("PointingFull");
		ArrowForward.transform.DOPunchScale(Vector3.one * 0.75f, 0.3f, 10);
		radial.SetComplete();
		
		yield return new WaitForSeconds(1);
		
		textForward.transform.DOScale(0, 0.1f).OnComplete(() => { textForward.gameObject.SetActive(false); });
		
		yield return StartCoroutine(DoWaitReleaseThruster());

		yield return new WaitForSeconds(0.1f);
		
		textBackward.gameObject.SetActive(true);
		textBackward.transform.localScale = Vector3.zero;
		textBackward.transform.DOScale(1, 0.25f).SetEase(Ease.OutBack);
		
		arrowMat.SetColor("_EmissionColor", Color.black);
		radial.SetEmpty();
		counter = 0;
		StartCoroutine(DoFlash());
		
		beginAudio = false;
		arrowMat = ArrowBackward.GetComponent<Renderer>().material;
		beginArrow = false;
		// Backward uses x against −30°: d > 0 means the lander is pitched past it.
		while (counter < 1) {
			float angle = lander.transform.rotation.eulerAngles.x;
			float thrust = lander.GetLastTriggerThrust();
			float d = Mathf.DeltaAngle(angle, -30) / 360;
			if (d > 0) {
				arrowMat.SetColor("_EmissionColor", Color.white);
				if (!beginArrow) {
					beginArrow = true;
					AudioManager.PlayEvent("tutorial_ping", transform.position);
					instructionsSprite.sprite = instructionsBackwardThruster;
					controller.DoHapticPulsateShort(0.5f);
					lander.PlayEffectPingAntenna();
					lander.PlayEffectRingOutFacingCamera();

					ArrowBackward.transform.DOComplete();
					ArrowBackward.transform.DOPunchPosition(Vector3.back * 1, 0.4f, 5);
				}
			} else {
				arrowMat.SetColor("_EmissionColor", Color.black);
				beginArrow = false;
			}
			
			if (d > 0 && thrust >= 0.1f) {
				counter += 1 * Time.deltaTime;
				arrowMat.SetColor("_EmissionColor", Color.yellow);
				if (!beginAudio) {
					AudioManager.PlayEvent("tutorial_ping", transform.position);
					sfxChargeLoop.Play();
					beginAudio = true;
				}
			} else {
				counter = 0;
				beginAudio = false;
				sfxChargeLoop.Stop();
			}
			if (thrust < 0.1f && d <= 0) {
				arrowMat.SetColor("_EmissionColor", Color.black);
			}
			if (forceSkipTutorialStep) {
				counter = 1;
				forceSkipTutorialStep = false;
			}
			textProgress.text = string.Format("{0}", (int)(counter * 99));
	
			if (!beginArrow) {
				instructionsSprite.sprite = (Mathf.PingPong(Time.time, 0.5f) > 0.25f) ? instructionsNone : instructionsBackward;
			}
			radial.SetProgress(counter);
			yield return null;
		}
		
		controller.DoHapticPulsate(0.5f);
		textProgress.text = "OK";
		bearAnim.SetTrigger("PointingFull");
		ArrowBackward.transform.DOPunchScale(Vector3.one * 0.75f, 0.3f, 10);
		radial.SetComplete();
		
		yield return new WaitForSeconds(1);
		
		textBackward.transform.DOScale(0, 0.1f).OnComplete(() => { textBackward.gameObject.SetActive(false); });

		yield return StartCoroutine(DoWaitReleaseThruster());

		yield return new WaitForSeconds(0.1f);
		
		textThruster.gameObject.SetActive(true);
		textThruster.transform.localScale = Vector3.zero;
		textThruster.transform.DOScale(1, 0.25f).SetEase(Ease.OutBack);
		
		arrowMat.SetColor("_EmissionColor", Color.black);
		counter = 0;
		StartCoroutine(DoFlash());
		
		beginAudio = false;
		arrowMat = ArrowForward.GetComponent<Renderer>().material;
		beginArrow = false;

		// The thrust step ignores tilt and needs thrust above 0.9. The counter gains 10 per
		// second, so about 0.1 s of full thrust completes it.
		while (counter < 1) {
			float angle = lander.transform.rotation.eulerAngles.x;
			float thrust = lander.GetLastTriggerThrust();
			float d = Mathf.DeltaAngle(angle, -30) / 360;
			if (thrust > 0.9f) {
				counter += 10 * Time.deltaTime;
				if (!beginAudio) {
					AudioManager.PlayEvent("tutorial_ping", transform.position);
					sfxChargeLoop.Play();
					beginAudio = true;
				}
			} else {
				counter = 0;
				beginAudio = false;
				sfxChargeLoop.Stop();
			}
			if (forceSkipTutorialStep) {
				counter = 1;
				forceSkipTutorialStep = false;
			}
			textProgress.text = string.Format("{0}", (int)(counter * 99));
			
			if (!beginArrow) {
				instructionsSprite.sprite = (Mathf.PingPong(Time.time, 0.5f) > 0.25f) ? instructionsNone : instructionsThruster;
			}
			radial.SetProgress(counter);
			yield return null;
		}
		sfxChargeLoop.Stop();
		AudioManager.PlayEvent("play_ring_lets_go", transform.position);

		// Releasing the lander: the hold forces stop and gravity returns, so it falls and flies
		// normally.
		if (CaptureRoutine != null) {
			StopCoroutine(CaptureRoutine);
		}
		
		Rigidbody landerBody = lander.GetComponent<Rigidbody>();
		landerBody.useGravity = true;

		textThruster.transform.DOScale(0,0.1f).OnComplete( 
			() => {
				textThruster.gameObject.SetActive(false); 
			}
		);

		// When this 0.5 s tween completes, the state changes to Title, which runs the teardown in
		// OnGameStateChanged, including StopAllCoroutines.
		InstructionsBillboard.transform.DOScale(InstructionScale, 0.5f).SetEase(Ease.InOutBack).OnComplete(() => { 
			GameStateManager.Instance.ChangeGameState(GameState.Title);
		});

		TaxiJoint.gameObject.SetActive(true);
		TaxiJoint.DOKill();
		TaxiJoint.DOScale(taxiJointStartScale, 0.5f).SetEase(Ease.OutBack);
		TaxiJoint.DOMove(taxiJointStartPosition, 1.0f).SetEase(Ease.OutBack);

		// Only active colliders are found here, unlike the include-inactive search at the start.
		var allColliders = this.gameObject.GetComponentsInChildren<Collider>();
		foreach (var c in allColliders) {
			c.enabled = false;
		}

		// This 0.25 s scale-out is shorter than the billboard's 0.5 s tween, so the burst normally
		// plays before the state change stops this coroutine.
		yield return this.transform.DOScale(0, 0.25f).WaitForCompletion();
		ParticleManager.PlayEffect("ShinyBurst", this.transform.position);
	}

	/// <summary>
	/// Each step start calls this without waiting. Every call resets the alpha to zero, briefly
	/// fades it up to an over-bright white, then fades it out and hides the overlay.
	/// </summary>
	private IEnumerator DoFlash()
	{
		Overlay.gameObject.SetActive(true);
		Flash.color = new Color(1, 1, 1, 0);

		yield return Flash.DOColor(Color.white * 1.15f, 0.05f).SetEase(Ease.OutBack).WaitForCompletion();
		yield return Flash.DOColor(new Color(1,1,1,0), 0.2f).SetEase(Ease.InBack).WaitForCompletion();

		Overlay.gameObject.SetActive(false);
	}

	/// <summary>
	/// The flag waits until some step loop reads it. A call made during a release wait or a pause
	/// therefore completes the next step on its first frame.
	/// </summary>
	public void ForceCompleteStep()
	{
		forceSkipTutorialStep = true;
	}

}
