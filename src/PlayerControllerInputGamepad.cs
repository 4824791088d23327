/*
 * Turns a Rewired gamepad into the PlayerControllerInput interface and drives the third-person
 * camera from the same controller. Start picks the Rewired player, a vibration strength by
 * controller brand, and the camera. Update handles camera toggles and zoom. LateUpdate orbits or
 * flies the camera, frames the target, and then tilts this object from the tilt stick. The Device*
 * overrides answer button, trigger and axis queries from named Rewired actions, while throw and
 * touch queries report zero or false.
 */
using UnityEngine;
using DG.Tweening;

public class PlayerControllerInputGamepad : PlayerControllerInput
{
    private Rewired.Player rewiredPlayer;

    /// <summary>
    /// Stays null when the scene has no such camera, and then all camera handling in Update and
    /// LateUpdate is skipped.
    /// </summary>
    private PlayerThirdPersonCamera thirdPerson;

    private Vector3 lastDirBehind;

    /// <summary>
    /// Excluded from Unity serialization, so the value comes from this initializer; LateUpdate uses
    /// it to turn tilt magnitude into degrees of pitch.
    /// </summary>
    [System.NonSerialized]
    public float pitchAngleLimit = 75f;

    [System.NonSerialized]
    public float rollAngleLimit = 75f;

    /// <summary>
    /// Degrees of orbit per frame at full horizontal camera stick, before sensitivity; it is not
    /// scaled by frame time.
    /// </summary>
    [System.NonSerialized]
    public float orbitRate = 2f;

    /// <summary>
    /// Scales motor 0 in UpdateHapticFrame; Start replaces the 0.1 default with a setting chosen by
    /// controller brand.
    /// </summary>
    private float HapticIntensity = 0.1f;

    public override void Start()
    {
        base.Start();
        rewiredPlayer = Rewired.ReInput.players.GetPlayer("Lander1");
        HapticIntensity = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.InputOptionVibrationIntensityOther;
        var controllers = rewiredPlayer.controllers.Controllers;
        // Unmatched controllers keep the generic setting, and each match overwrites the value, so
        // the last matching controller in the list decides.
        foreach (var c in controllers)
        {
            var cLower = c.name.ToLower();
            if (cLower.Contains("xbox") || cLower.Contains("microsoft") || cLower.Contains("xinput"))
            {
                HapticIntensity = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.InputOptionVibrationIntensityXInput;
            }
            else if (cLower.Contains("sony") || cLower.Contains("dualshock"))
            {
                HapticIntensity = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.InputOptionVibrationIntensityDS4;
            }
        }
        thirdPerson = FindObjectOfType<PlayerThirdPersonCamera>();
    }

    public override void Update()
    {
        base.Update();


        if (thirdPerson != null)
        {
            // Each toggle needs its settings flag plus GetButtonDown, which fires only on the
            // press frame, so holding the button flips the state once.
            if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.InputOptionAllowLockedPositionToggle && rewiredPlayer.GetButtonDown("Camera Lock Position"))
            {
                thirdPerson.TrackPosition = !thirdPerson.TrackPosition;
            }
            if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.InputOptionAllowLockedRotationToggle && rewiredPlayer.GetButtonDown("Debug_LockRotation"))
            {
                thirdPerson.TrackRotation = !thirdPerson.TrackRotation;
                var cam = thirdPerson.GetComponent<Camera>();
                // Turning rotation tracking off also makes the camera orthographic, and turning it
                // back on restores perspective.
                cam.orthographic = !thirdPerson.TrackRotation;
            }
            if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.InputOptionAllowFreeformToggle && rewiredPlayer.GetButtonDown("Debug_Freeform"))
            {
                thirdPerson.Freeform = !thirdPerson.Freeform;
            }

            if (rewiredPlayer.GetButtonDown("Camera Zoom"))
            {
                // Zoom steps by 0.1 and wraps: from 2.45 the next value, 2.55, exceeds 2.5, so it
                // resets to 1.
                var newVal = thirdPerson.rangeMult + 0.1f;
                if (newVal > 2.5f)
                    newVal = 1f;

                // Eases over 0.25 s; SetUpdate(true) makes the tween ignore Time.timeScale, so
                // zoom still animates when time is slowed or stopped.
                DOTween.To(() => thirdPerson.rangeMult, (x) => thirdPerson.rangeMult = x, newVal, 0.25f).SetEase(Ease.OutCubic).SetUpdate(true);

                var cam = thirdPerson.GetComponent<Camera>();
                cam.orthographicSize = 10f * thirdPerson.rangeMult;
            }
        }
    }

    public void LateUpdate()
    {
        var tiltHorizontal = rewiredPlayer.GetAxis("Tilt Horizontal");
        var tiltVertical = rewiredPlayer.GetAxis("Tilt Vertical");

        var lookAngles = new Vector3(tiltHorizontal, 0f, tiltVertical);
        // Per-axis response curve that keeps the sign: |v|^0.6 lifts small deflections and 0.75
        // caps full ones, so 0.5 becomes about 0.49 and 1 becomes 0.75.
        lookAngles = new Vector3(Mathf.Pow(Mathf.Abs(lookAngles.x), 0.6f) * Mathf.Sign(lookAngles.x) * 0.75f,
            0f,
            Mathf.Pow(Mathf.Abs(lookAngles.z), 0.6f) * Mathf.Sign(lookAngles.z) * 0.75f);

        if (thirdPerson != null)
        {
            var cameraHorizontal = rewiredPlayer.GetAxis("Camera Horizontal");
            var cameraVertical = rewiredPlayer.GetAxis("Camera Vertical");

            var camLookAngles = new Vector3(cameraHorizontal, 0f, cameraVertical);
            // Only the first tracked Lander anchors orbiting and targeting; with none, the camera
            // stick does nothing this frame.
            var landers = TypedObjectTracking<Lander>.Instances;
            if (landers.Count > 0)
            {
                if (!thirdPerson.Freeform)
                {
                    var lander = TypedObjectTracking<Lander>.Instances[0];
                    
                    if (camLookAngles.IsZeroEpsilon())
                    {
                    }
                    else
                    {
                        thirdPerson.transform.RotateAround(lander.transform.position, Vector3.up, camLookAngles.x * orbitRate * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.InputOptionHorizontalSensitivity);
                        var raisevel = camLookAngles.z * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.InputOptionVerticalSensitivity;

                        // The raise offset moves 10 units per second per unit of input in unscaled
                        // time, clamped to ±9; at stick 1 and sensitivity 1 it goes from 0 to 9 in
                        // 0.9 s.
                        thirdPerson.raiseOffset += raisevel * Time.unscaledDeltaTime *10f;
                        thirdPerson.raiseOffset = Mathf.Clamp(thirdPerson.raiseOffset,-9f,9f);
                    }
                }
                else
                {
                    // Freeform has no anchor: the camera stick bends the view along the camera's
                    // up and right axes, and the curved tilt stick moves the camera along its
                    // right and forward axes.
                    thirdPerson.transform.forward += thirdPerson.transform.up * camLookAngles.z * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.FreeCamLookVerticalSensitivity
                    + thirdPerson.transform.right * camLookAngles.x * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.FreeCamLookHorizontalSensitivity;

                    thirdPerson.transform.position += thirdPerson.transform.right * lookAngles.x * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.FreeCamMoveVerticalSensitivity
                        + thirdPerson.transform.forward * lookAngles.z * SingletonMonoBehaviourOnDemand<GameSettings>.Instance.FreeCamMoveHorizontalSensitivity;
                }
            }


            // Cleared every frame and set again only while the target button is held.
            thirdPerson.Targeting = false;


            if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.InputOptionAllowZTarget && rewiredPlayer.GetButton("Camera Target"))
            {
                thirdPerson.Targeting = true;
                landers = TypedObjectTracking<Lander>.Instances;
                // Returning here also skips the tilt pose update at the end of LateUpdate for this
                // frame.
                if (landers.Count == 0)
                    return;

                var lander = TypedObjectTracking<Lander>.Instances[0];
                if (lander.CurrentPassenger == null)
                {
                    // Eases toward a point 10 units behind the lander; the factor is frame time ×
                    // 25, about 0.42 at 60 fps.
                    thirdPerson.transform.position = Vector3.Lerp(thirdPerson.transform.position, lander.transform.position - lander.transform.forward * 10f, Time.unscaledDeltaTime * 25f);
                }
                else
                {
                    Transform target = null;
                    bool foundDir = lander.CurrentPassenger.FindNearestArrowGoal(lander.transform.position, ref target);
                    if (foundDir == false)
                    {
                        thirdPerson.transform.position = Vector3.Lerp(thirdPerson.transform.position, lander.transform.position - lander.transform.forward * 10f, Time.unscaledDeltaTime * 25f);
                    }
                    else
                    {


                        var lookDir = (target.position - lander.transform.position).normalized;

                        // The camera sits 10 units on the far side of the lander from the goal,
                        // looking past the lander toward it; 75 × frame time is 1.25 at 60 fps,
                        // and Vector3.Lerp clamps factors above 1, so the camera lands there at
                        // once.
                        var lookPos = lander.transform.position - lookDir * 10f;
                        thirdPerson.transform.position = Vector3.Lerp(thirdPerson.transform.position, lookPos, Time.unscaledDeltaTime * 75f);
                    }
                }
            }
        }

        // Faces the curved stick direction in the horizontal plane, then pitches about local X by
        // magnitude × pitchAngleLimit: full forward stick gives 0.75 × 75 = 56.25 degrees.
        if (!lookAngles.IsZeroEpsilon())
        {
            transform.rotation = Quaternion.LookRotation(lookAngles, Vector3.up);

            transform.Rotate(new Vector3(lookAngles.magnitude * pitchAngleLimit, 0f, 0f), Space.Self);
        }
        else
        {
            // With the stick centered, the pose eases back to identity, closing about 63% of the
            // remaining angle per second of unscaled time.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.identity, Time.unscaledDeltaTime * 1f);
        }
    }

    /// <summary>
    /// A gamepad has no tracked motion, so all three throw queries return zero.
    /// </summary>
    public override Vector3 GetThrowVelocity()
    {
        return Vector3.zero;
    }

    public override Vector3 GetThrowVelocity(Vector3 pos)
    {
        return Vector3.zero;
    }

    public override Vector3 GetThrowAngularVelocity()
    {
        return Vector3.zero;
    }

    /// <summary>
    /// The numbered buttons, winch and trackpad share one action; the raw trigger is Thruster
    /// beyond half travel; unlisted values report false.
    /// </summary>
    public override bool DeviceGetPress(InputActionButton actionBtn)
    {
        switch (actionBtn)
        {
            case InputActionButton.BTN_MENU:
                return rewiredPlayer.GetButton("Pause");
            case InputActionButton.BTN_ONE:
            case InputActionButton.BTN_TWO:
            case InputActionButton.BTN_THREE:
            case InputActionButton.BTN_FOUR:
            case InputActionButton.BTN_WINCH:
            case InputActionButton.BTN_RAW_TRACKPAD:
                return rewiredPlayer.GetButton("CONTROLLER_START_INPUT");
            case InputActionButton.BTN_RAW_TRIGGER:
                return rewiredPlayer.GetAxis("Thruster") > 0.5f;
            case InputActionButton.BTN_RAW_GRIP:
                return rewiredPlayer.GetButton("Debug_Reset");
        }
        return false;
    }

    public override bool DeviceGetPressDown(InputActionButton actionBtn)
    {
        switch (actionBtn)
        {
            case InputActionButton.BTN_MENU:
                return rewiredPlayer.GetButtonDown("Pause");
            case InputActionButton.BTN_ONE:
            case InputActionButton.BTN_TWO:
            case InputActionButton.BTN_THREE:
            case InputActionButton.BTN_FOUR:
            case InputActionButton.BTN_WINCH:
            case InputActionButton.BTN_RAW_TRACKPAD:
                return rewiredPlayer.GetButtonDown("CONTROLLER_START_INPUT");
            case InputActionButton.BTN_RAW_TRIGGER:
                // Press edge: the previous reading is below 0.1 and the axis rose this frame, so
                // 0.05 to 0.6 reports true but 0.3 to 0.6 does not.
                return rewiredPlayer.GetAxisPrev("Thruster") < 0.1f && rewiredPlayer.GetAxisDelta("Thruster") > 0f;
            case InputActionButton.BTN_RAW_GRIP:
                return rewiredPlayer.GetButtonDown("Debug_Reset");
        }
        return false;
    }

    public override bool DeviceGetPressUp(InputActionButton actionBtn)
    {
        switch (actionBtn)
        {
            case InputActionButton.BTN_MENU:
                return rewiredPlayer.GetButtonUp("Pause");
            case InputActionButton.BTN_ONE:
            case InputActionButton.BTN_TWO:
            case InputActionButton.BTN_THREE:
            case InputActionButton.BTN_FOUR:
            case InputActionButton.BTN_WINCH:
            case InputActionButton.BTN_RAW_TRACKPAD:
                return rewiredPlayer.GetButtonUp("CONTROLLER_START_INPUT");
            case InputActionButton.BTN_RAW_TRIGGER:
                // Release edge: any drop from a previous reading above -0.1, so 0.8 to 0.7 also
                // reports true.
                return rewiredPlayer.GetAxisPrev("Thruster") > -0.1f && rewiredPlayer.GetAxisDelta("Thruster") < 0f;
            case InputActionButton.BTN_RAW_GRIP:
                return rewiredPlayer.GetButtonUp("Debug_Reset");
        }
        return false;
    }

    public override float DeviceGetTriggerValue()
    {
        return rewiredPlayer.GetAxis("Thruster");
    }

    /// <summary>
    /// Uses a threshold of 0.1, lower than the 0.5 used for BTN_RAW_TRIGGER presses.
    /// </summary>
    public override bool DeviceGetHairTrigger()
    {
        return rewiredPlayer.GetAxis("Thruster") > 0.1f;
    }

    /// <summary>
    /// Same edge tests as the BTN_RAW_TRIGGER cases in DeviceGetPressUp and DeviceGetPressDown.
    /// </summary>
    public override bool DeviceGetHairTriggerUp()
    {
        return rewiredPlayer.GetAxisPrev("Thruster") > -0.1f && rewiredPlayer.GetAxisDelta("Thruster") < 0f;
    }

    public override bool DeviceGetHairTriggerDown()
    {
        return rewiredPlayer.GetAxisPrev("Thruster") < 0.1f && rewiredPlayer.GetAxisDelta("Thruster") > 0f;
    }

    /// <summary>
    /// Returns raw stick values, without the curve that LateUpdate applies.
    /// </summary>
    public override Vector2 DeviceGetAxis()
    {
        return new Vector2(rewiredPlayer.GetAxis("Tilt Horizontal"), rewiredPlayer.GetAxis("Tilt Vertical"));
    }

    public override bool DeviceGetAxisTouch()
    {
        return false;
    }

    public override bool DeviceGetAxisTouchDown()
    {
        return false;
    }

    public override bool DeviceGetAxisTouchUp()
    {
        return false;
    }

    public override bool DeviceGetTouch(InputActionButton actionBtn)
    {
        return false;
    }

    public override bool DeviceGetTouchUp(InputActionButton actionBtn)
    {
        return false;
    }

    public override bool DeviceGetTouchDown(InputActionButton actionBtn)
    {
        return false;
    }

    public override bool DeviceIsConnected()
    {
        return true;
    }

    protected override void UpdateHapticFrame(float hapticVal)
    {
        // Only positive values reach Rewired: motor 0 gets the value scaled by HapticIntensity,
        // and the unscaled value is passed as the next argument.
        if (hapticVal > 0f)
            rewiredPlayer.SetVibration(0, hapticVal * HapticIntensity, hapticVal, false);
    }
}
