using System.Collections;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.XR;

/// <summary>
/// Builds the player rig in Awake for whichever head and input device is detected. Each device
/// branch sets graphics, physics and scale, and later settings overrides win over per-device
/// values.
/// </summary>
public class PlayerRigAutoselect : MonoBehaviour {
	public GameObject PfbWaveVR;
	public GameObject PfbWaveVRControllerRight;
	public GameObject PfbWaveVRControllerLeft;
	public GameObject PfbWaveVRControllerLander;

	void Awake() {
		// Grab the camera from our child rig so we can attach scripts from the parent
		Camera myCam = gameObject.GetComponentInChildren<Camera>();
		AudioListener myAudioListener = gameObject.GetComponentInChildren<AudioListener>();

		Player.Instance.mainCamera = myCam;

		// Leaderboard game-over panel is only for steam and oculus; every other platform gets the
		// plain panel.
		if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.PlatformSDK == "steam") {
			// Choose which UI panel to load
			PlayerSteamworks steamworks = SingletonMonoBehaviourOnDemand<PlayerSteamworks>.Instance;
			Object gameOverPanelPrefab = Resources.Load("Prefabs/UI/PfbGameOverPanelLeaderboard");
			Object gameOverPanel = Object.Instantiate(gameOverPanelPrefab);

		} else if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.PlatformSDK == "oculus") {
			Object gameOverPanelPrefab = Resources.Load("Prefabs/UI/PfbGameOverPanelLeaderboard");
			Object gameOverPanel = Object.Instantiate(gameOverPanelPrefab);
		} else {
			Object gameOverPanelPrefab = Resources.Load("Prefabs/UI/PfbGameOverPanel");
			Object gameOverPanel = Object.Instantiate(gameOverPanelPrefab);
		}

		// Platform specific setup
		if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.PlatformSDK == "daydream") {
			GvrDaydreamApi.CreateAsync(success => Debug.LogFormat("GvrDaydreamApi.CreateAsync(): success: {0}", success));
		} 

		// Head and input are detected separately, so the two branch chains below may pick
		// different devices.
		HardwareSetup.DeviceType vrDevice = HardwareSetup.GetHeadDevice();
		HardwareSetup.DeviceType inputDevice = HardwareSetup.GetInputDevice();

		Debug.LogFormat("Initializing vrDevice: {0}, inputDevice: {1}", vrDevice.ToString(), inputDevice.ToString());

		if (vrDevice == HardwareSetup.DeviceType.OCULUS) {
			//setup oculus rift
			OVRManager oc = gameObject.AddComponent<OVRManager>();
            oc.trackingOriginType = OVRManager.TrackingOrigin.FloorLevel;
			oc.useRecommendedMSAALevel = true;
			// Set after OVRManager so this value is the one in place once Awake ends.
			QualitySettings.antiAliasing = 8;

			// Make our world feel less giant
			Transform head = transform.Find ("MovableRig");
			// Scale and position are reset on MovableRig, so its children keep their own offsets.
			// A scale of 0.5 halves the rig's size.
			head.localScale = Vector3.one * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameCameraScale;
			head.localPosition = new Vector3 (0, 0, 0);


			Application.targetFrameRate = 0;
			// Physics steps at 90 per second to match the frame rate; 1/90 is about 0.0111 s.
			Time.fixedDeltaTime = (1f / 90);

		} else if (vrDevice == HardwareSetup.DeviceType.STEAMVR) {
			// No setup required, now inside plugin git folders

		} else if (vrDevice == HardwareSetup.DeviceType.GAMEPAD) {
			// setup 3rd person camera which orbits our player prior to start of game
			myCam.gameObject.AddComponent<PlayerThirdPersonCamera>();

			// Make our world feel less giant
			Transform head = transform.Find ("MovableRig");
			head.localScale = Vector3.one * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameCameraScale;
			head.localPosition = new Vector3 (0, 0, 0);

			// Move the position of the first AudioListener in the scene to the lander later
			AudioListener cameraListener = myCam.GetComponent<AudioListener>();
			// Only one AudioListener should be active, so the camera's listener is removed before
			// the lander gets one.
			Destroy(cameraListener);
			// Assumes a Lander already exists in the scene; if none is found, the parenting below
			// throws.
			Lander lander = FindObjectOfType<Lander>();
			GameObject audioSetup = new GameObject();
            audioSetup.AddComponent<AudioListener>();
            audioSetup.transform.SetParent(lander.transform);
            audioSetup.transform.localPosition = new Vector3(0, 1, 0);
            audioSetup.transform.localRotation = Quaternion.identity;
            audioSetup.transform.localScale = Vector3.one;
			
			// Enable antialising on gamepad only
			QualitySettings.antiAliasing = 8;

        } else if (vrDevice == HardwareSetup.DeviceType.DAYDREAM) {
			// Get the footpad, change its position to match the size of our scale changer
			Transform footPad = transform.Find ("MovableRig/FootPad");

			float currentScale = 1;
			// Guards the division below: a scale of zero or near zero falls back to 1. With a
			// scale of 0.5 the footpad sits at -25 / 0.5 = -50.
			if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameCameraScale > 0.001f) {
				currentScale = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameCameraScale;
			}

			if (footPad != null) {
				footPad.transform.localPosition = new Vector3(0, -25 / currentScale, 0);
			}

			// Make our world feel less giant
			Transform head = transform.Find ("MovableRig");
			head.localScale = Vector3.one * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameCameraScale;

			// Setup daydream-specific performance improvements
			myCam.depthTextureMode = DepthTextureMode.None;
			Physics.defaultSolverIterations = 1; 
			Physics.defaultSolverVelocityIterations = 1; 
			Physics.sleepThreshold = 0.25f; 
			// With auto sync off, transform changes reach physics only at the next simulation step
			// or an explicit sync.
			Physics.autoSyncTransforms = false; 
			Application.targetFrameRate = 60;
			QualitySettings.vSyncCount = 1;
			QualitySettings.maxQueuedFrames = 2;
			QualitySettings.particleRaycastBudget = 0;
			QualitySettings.pixelLightCount = 0;
			QualitySettings.asyncUploadTimeSlice = 1;
			QualitySettings.asyncUploadBufferSize = 8;
			QualitySettings.antiAliasing = 4;

        } else if (vrDevice == HardwareSetup.DeviceType.WAVE) {
			// Init all the GameObjects enabled/disabled for the build-specific stuff
			myCam.gameObject.SetActive(false);

			// Make our world feel less giant
			Transform head = transform.Find ("MovableRig");
			head.localScale = Vector3.one * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameCameraScale;
			head.localPosition = new Vector3 (0, 0, 0);

			// WVR 1x1 SETUP
			// Powers up 3DOF feeds, connection staff, etc
			GameObject waveRig = Instantiate<GameObject>(PfbWaveVR, head.transform);
			Player playerController = GetComponent<Player>();
			playerController.head = waveRig.transform.Find("head");
            // Player.Instance is replaced with this rig's Player, so later lookups see the Wave
            // head.
            Player.Instance = playerController;
			if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameGraphicsEnablePostProcessing) {
				// Post-processing is copied to the per-eye cameras only after a few frames, once
				// the Wave rig has created them.
				StartCoroutine(DoDelayedBloomSetup(myCam.GetComponent<PostProcessingBehaviour>(), playerController.head));
			}
			// Make sure our wave cameras are appropriately sized
			StartCoroutine(DoDelayedWaveCameraTweaks(playerController.head));


			// Tweak Settings based on recommendations from Wave developer support
			Application.targetFrameRate = 75;
			// Quality settings taken from 'mobile low' build properties
			QualitySettings.particleRaycastBudget = 0;
			QualitySettings.pixelLightCount = 0;
			QualitySettings.asyncUploadTimeSlice = 1;
			QualitySettings.asyncUploadBufferSize = 8;
			QualitySettings.antiAliasing = 4;

        }
		else if (vrDevice == HardwareSetup.DeviceType.OCULUSGO)
		{
			//setup oculus go
			OVRManager oc = gameObject.AddComponent<OVRManager>();
			oc.trackingOriginType = OVRManager.TrackingOrigin.FloorLevel;
			oc.useRecommendedMSAALevel = true;

			// Make our world feel less giant
			Transform head = transform.Find("MovableRig");
			head.localScale = Vector3.one * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameCameraScale;
			head.localPosition = new Vector3(0, 0, 0);

			Physics.defaultSolverIterations = 1;
			Physics.defaultSolverVelocityIterations = 1;
			Physics.sleepThreshold = 0.25f;
			Physics.autoSyncTransforms = false;
			Time.fixedDeltaTime = (1f / 60f);
			// A value of -1 leaves the frame rate to the platform, which on this device follows
			// the display frequency below.
			Application.targetFrameRate = -1;
			QualitySettings.vSyncCount = 1;
			QualitySettings.maxQueuedFrames = 2;
			QualitySettings.particleRaycastBudget = 0;
			QualitySettings.pixelLightCount = 0;
			QualitySettings.asyncUploadTimeSlice = 1;
			QualitySettings.asyncUploadBufferSize = 8;
			QualitySettings.antiAliasing = 4;
			OVRManager.tiledMultiResLevel = OVRManager.TiledMultiResLevel.LMSHigh;

			OVRPlugin.systemDisplayFrequency = 60.0f;
			OVRPlugin.occlusionMesh = true;

			// If 72 Hz is offered, it replaces the 60 Hz default, and the physics step follows it
			// to 1/72 s.
			foreach (float frequency in OVRPlugin.systemDisplayFrequenciesAvailable)
			{
				if (frequency == 72)
				{
					Time.fixedDeltaTime = (1f / 72f);
					OVRPlugin.systemDisplayFrequency = frequency;
				}
			}
		} else {
			// No vr headset, desktop generic fallback
		}

		if (inputDevice == HardwareSetup.DeviceType.OCULUS) {
			gameObject.AddComponent<PlayerInputManagerOculus> ();

		} else if (inputDevice == HardwareSetup.DeviceType.STEAMVR) {
			// No setup required, now inside plugin git folders

		} else if (inputDevice == HardwareSetup.DeviceType.GAMEPAD) {
			gameObject.AddComponent<PlayerInputManagerGamepad> ();

		} else if (inputDevice == HardwareSetup.DeviceType.DAYDREAM) {
			gameObject.AddComponent<PlayerInputManagerDaydream> ();

		} else if (inputDevice == HardwareSetup.DeviceType.OCULUSGO) {
			gameObject.AddComponent<PlayerInputManagerOculusGo>();

		} else if (inputDevice == HardwareSetup.DeviceType.WAVE) {
			// Depends on the Wave head branch having set playerController.head; any other head
			// device leaves it unset here.
			Player playerController = GetComponent<Player>();

			// The right and left controllers differ only in their prefab and their sideways offset
			// of 0.1 each way.
			SetupWaveController(PfbWaveVRControllerRight, PfbWaveVRControllerLander, playerController.head, new Vector3(0.1f, -0.3f, 0.1f));
			SetupWaveController(PfbWaveVRControllerLeft, PfbWaveVRControllerLander, playerController.head, new Vector3(-0.1f, -0.3f, 0.1f));

		} else {
			// Setup the generic, to allow debug to proceed
			gameObject.AddComponent<PlayerInputManagerGamepad> ();

		}

		// We can still let the _head_ interact with UI (i.e. gaze based UI) if we like
		if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.EnableCameraMouseEvents == false) {
			// An event mask of zero stops the camera from sending mouse events to any layer.
			myCam.eventMask = 0;
		}

		// Common - Enable/Disable post processing camera components
		PostProcessingBehaviour ppb = myCam.gameObject.GetComponent<PostProcessingBehaviour>();
		if (ppb != null) {
			// Only runs when the rig camera has a PostProcessingBehaviour; otherwise the setting
			// is ignored.
			if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameGraphicsEnablePostProcessing == false) {
				ppb.enabled = false;
			}
			if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameGraphicsEnablePostProcessing == true) {
				ppb.enabled = true;
			}
		} 

		// Common - tweak framerate, this is to help debug devices
		if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.OverrideTargetFramerate > 0) {
			Application.targetFrameRate = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.OverrideTargetFramerate;
		}

		// Common - Tweak XR overrides
		// TECHDEBT: This can be used to help debug 
		if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.OverrideXRRenderViewportScale > 0) {
			XRSettings.renderViewportScale = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.OverrideXRRenderViewportScale; // 1.0 - 2.0
		}
		if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.OverrideXREyeResolutionScale > 0) {
			XRSettings.eyeTextureResolutionScale = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.OverrideXREyeResolutionScale;
		}
	}

	// Used to enable cameras & set correct sizes
	private IEnumerator DoDelayedWaveCameraTweaks(Transform CameraRoot) {
		yield return null;
		yield return null;
		yield return null;
		Transform cameraLeft = CameraRoot.Find("Eye Left");
		Transform cameraRight = CameraRoot.Find("Eye Right");

		Camera camLeft = cameraLeft.GetComponent<Camera>();
		camLeft.allowHDR = false;
		camLeft.allowMSAA = false;
		camLeft.useOcclusionCulling = false;

		Camera camRight = cameraRight.GetComponent<Camera>();
		camRight.allowHDR = false;
		camRight.allowMSAA = false;
		camRight.useOcclusionCulling = false;
	}

	// Used to enable cameras & set correct post-process effects
	private IEnumerator DoDelayedBloomSetup(PostProcessingBehaviour oldBehaviour, Transform CameraRoot) {
		yield return null;
		yield return null;
		yield return null;
		Transform cameraLeft = CameraRoot.Find("Eye Left");
		Transform cameraRight = CameraRoot.Find("Eye Right");

		// Add post processing components to each _eye_
		PostProcessingBehaviour newPostProcessingLeft = cameraLeft.gameObject.AddComponent<PostProcessingBehaviour>();
		PostProcessingBehaviour newPostProcessingRight = cameraRight.gameObject.AddComponent<PostProcessingBehaviour>();

		newPostProcessingLeft.profile = oldBehaviour.profile;
		newPostProcessingRight.profile = oldBehaviour.profile;
	}

	// Used to setup hand controllers in the a pretty nasty way which we might be able to clean up
	private void SetupWaveController(GameObject originalPrefab, GameObject newPrefab, Transform head, Vector3 localOffset) {
		// Grab our components from the example scene (so we get the meshes and buttons and controller-current detection)
		WaveVR_DevicePoseTracker poseTracker =originalPrefab.GetComponent<WaveVR_DevicePoseTracker>();
		ControllerConnectionStateReactor originalReactor = originalPrefab.GetComponent<ControllerConnectionStateReactor>();

		// Setup a new hand controller based off one of our scripts
		// That persists through scene changes
		GameObject waveController = Instantiate<GameObject>(newPrefab, head.parent);
		// This position is set while the controller is still under head.parent. SetParent below
		// keeps the world position.
		waveController.transform.position = head.position + localOffset;

		// Copy our components across, and add our own mixins
		WaveVR_DevicePoseTracker waveControllerPoseTracker = waveController.AddComponent<WaveVR_DevicePoseTracker>();
		waveControllerPoseTracker.type = poseTracker.type;
		waveControllerPoseTracker.inversePosition = poseTracker.inversePosition;
		waveControllerPoseTracker.trackPosition = poseTracker.trackPosition;
		waveControllerPoseTracker.trackRotation = poseTracker.trackRotation;

		// newPrefab must carry a PlayerControllerLanderWave, or the next line throws.
		PlayerControllerLanderWave landerWaveController = waveController.GetComponent<PlayerControllerLanderWave>();
		landerWaveController.PlayerHead = head;
		landerWaveController.LocalOffset = localOffset;

		ControllerConnectionStateReactor reactor = waveController.AddComponent<ControllerConnectionStateReactor>();
		reactor.targetGameObjects = originalReactor.targetGameObjects;
		reactor.type = originalReactor.type;

		Transform playerRoot = head.parent;
		Transform offset = playerRoot.Find("HeadOffset");
		// Created only once, so the second controller reuses the offset made for the first.
		if (offset == null) {
			offset = new GameObject("HeadOffset").transform;
			offset.SetParent(head.parent);
			offset.ResetAll();
			offset.localPosition = Vector3.up * 1.2f;
		}

		waveController.transform.SetParent(offset);
	}
}
