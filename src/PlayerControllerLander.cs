/*
 * Ties a player's controller to a lander. When the bind event names this controller, it shows the
 * controller mesh with its original materials and starts a coroutine that turns trigger presses
 * into a ping. It also starts a second coroutine that keeps the UI icon turned like the lander.
 * When the event names any other controller, this one switches to hologram materials and hides its
 * mesh after one second. It computes the lander's target pitch from the controller's orientation
 * using GameSettings values. It lays out its chain of dynamic joints in front of the controller
 * after enabling, then shifts the chain each frame by the controller's local movement. Haptic
 * requests are passed to the sibling PlayerControllerInput.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class PlayerControllerLander : MonoBehaviour
{
  [Header("Gameplay Objects")]
  public Transform tipTransform;

  public DynamicJointsHandler dynamicJoints;

  [Header("Render Objects")]
  public Renderer mesh;

  public GameObject meshObj;

  public TrailRenderer tripTrail;

  /// <summary>
  /// Filled from the mesh on enable and written back on bind. Entry 0 is also the material whose
  /// emission flashes on a ping.
  /// </summary>
  private Material[] materialsOriginal;

  public Material matHologram;

  public Transform TriggerBone;

  [System.NonSerialized]
  public PlayerControllerInput input;

  /// <summary>
  /// The last recorded local position, written by FixedUpdate and by UpdateFixJoints, so each
  /// frame's delta is measured from whichever ran later.
  /// </summary>
  private Vector3 localPosFixedUpdate;

  [System.NonSerialized]
  protected Lander lander;

  public Transform rootUI;

  private Coroutine uiLookAtRoutine;

  private Tween DisableControllerDelayed;

  /// <summary>
  /// The handler is kept in a field so OnDisable removes the same delegate it added, because a
  /// newly written lambda would not match it.
  /// </summary>
  private EventManager.LanderBindToControllerEvent bindHandler;

  protected virtual void OnEnable()
  {
    TypedObjectTracking<PlayerControllerLander>.OnEnable(this);
    this.input = this.GetComponent<PlayerControllerInput>();
    if (this.mesh != null)
    {
      this.materialsOriginal = new Material[this.mesh.materials.Length];
      for (int index = 0; index < this.mesh.materials.Length; ++index)
        this.materialsOriginal[index] = this.mesh.materials[index];
    }
    this.bindHandler = (currLander, controller) =>
        {
            if (controller == this)
                this.OnBindToLander(currLander);
            else
                this.OnUnbindToLander(currLander);
        };
    SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderBindToController += this.bindHandler;
    SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += this.OnGameStateChanged;
    // The joint layout starts a tenth of a second after enabling, and its coroutine then waits one
    // more frame.
    DOVirtual.DelayedCall(0.1f, () => this.SetJointsStablePosition());
  }

  protected virtual void OnDisable()
  {
    TypedObjectTracking<PlayerControllerLander>.OnDisable(this);
    SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderBindToController -= this.bindHandler;
    SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= this.OnGameStateChanged;
  }

  protected virtual void OnBindToLander(Lander currLander)
  {
    Debug.LogFormat("Lander Bound to new controller '{0}'", this.gameObject.name);
    // Completing the pending hide runs its callback at once, so a rebind within the second first
    // hides the mesh and trail. The lines below then show them again, instead of a late hide
    // turning off a bound controller.
    if (this.DisableControllerDelayed != null)
      this.DisableControllerDelayed.Complete();
    this.meshObj.SetActive(true);
    this.lander = currLander;
    if (this.tripTrail != null)
      this.tripTrail.gameObject.SetActive(true);
    // Started by name so that OnUnbindToLander can stop it with the string form of StopCoroutine,
    // which only stops coroutines started by name.
    this.StartCoroutine("DoHandleLanderCommunication");
    if (this.mesh != null)
    {
      // Renderer.materials hands back an array that has to be assigned back for the change to
      // show. Restoring by index relies on the mesh still having as many materials as when
      // OnEnable copied them.
      Material[] materials = this.mesh.materials;
      for (int index = 0; index < materials.Length; ++index)
        materials[index] = this.materialsOriginal[index];
      this.mesh.materials = materials;
    }
    this.uiLookAtRoutine = this.StartCoroutine(this.DoUILookAtPlayer());
  }

  protected virtual void OnUnbindToLander(Lander currLander)
  {
    Debug.LogFormat("Lander unbound to controller '{0}'", this.gameObject.name);
    this.lander = null;
    this.StopCoroutine("DoHandleLanderCommunication");
    if (this.mesh != null) {
      var materials = this.mesh.materials;
      for (var index = 0; index < materials.Length; ++index)
          materials[index] = this.matHologram;
      this.mesh.materials = materials;
    }
    // The hologram look stays visible for one second before the mesh and trail are hidden.
    this.DisableControllerDelayed = DOVirtual.DelayedCall(1f, () =>
    {
      this.meshObj.SetActive(false);
      if (this.tripTrail == null)
        return;
      this.tripTrail.gameObject.SetActive(false);
    });
  }

  public virtual void CalculateTargetRotationFromController(ref Quaternion rotationTarget)
  {
    Vector3 eulerAngles = this.transform.rotation.eulerAngles;
    // Unity reports pitch in [0, 360), so adding the offset can pass 360. The angle is wrapped
    // once and then mapped to a signed range. For example, 350 plus 20 gives 370, which becomes
    // 10, and 300 with no offset becomes -60.
    float angle = eulerAngles.x + SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDeviceRotationXAxisOffset;
    if (angle > 360f)
      angle -= 360f;
    if (angle > 180f)
      angle -= 360f;
    // Negative angles use the backward scale and the rest use the forward scale, and the result is
    // clamped to ±90. For example, -60 with a backward scale of 2 gives -120, which is clamped to
    // -90.
    float scaledAngle = angle * (angle < 0f ? SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDeviceRotationXAxisScaleBackward : SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDeviceRotationXAxisScaleForward);
    float maxLanderRotationAngle = 90f;
    eulerAngles.x = Mathf.Clamp(scaledAngle, -maxLanderRotationAngle, maxLanderRotationAngle);
    // Only pitch is replaced, while yaw and roll come from the controller. Blending by
    // LanderDeviceRotationLerp on each call eases rotationTarget toward the goal instead of
    // snapping to it.
    rotationTarget = Quaternion.Slerp(rotationTarget, Quaternion.Euler(eulerAngles), SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderDeviceRotationLerp);
  }

  public void FixedUpdate()
  {
    // Stores the physics-step position so Update can move the joints by how far the controller
    // went since the last physics step or Update.
    this.localPosFixedUpdate = this.transform.localPosition;
  }

  public virtual void Update()
  {
    // Joints are shifted before the trigger bone is posed, using the movement since the last
    // physics step or frame.
    this.UpdateFixJoints();

      if (this.input != null)
      {
          var controllerTriggerPos = this.input.DeviceGetTriggerValue();
          // A trigger value from 0 to 1 becomes 0 to 6 degrees about the bone's x axis, so a half
          // pull gives 3 degrees.
          var ctrlAngle = Mathf.Lerp(0f, 6, controllerTriggerPos);
          TriggerBone.localRotation = Quaternion.Euler(ctrlAngle, 0f, 0f);

      }
  }

  private IEnumerator DoHandleLanderCommunication()
  {
    // The ping loop only runs when the mesh, the joints handler and a non-null last joint all
    // exist. Otherwise the coroutine ends at once.
    if (this.mesh != null)
    {
      if (this.dynamicJoints != null)
      {
        if (this.dynamicJoints.DynamicJoints.Length != 0)
        {
          GameObject dynamicJoint = this.dynamicJoints.DynamicJoints[this.dynamicJoints.DynamicJoints.Length - 1];
          if (dynamicJoint != null)
          {
            Rigidbody jointRb = dynamicJoint.GetComponent<Rigidbody>();
            Material matBody = this.materialsOriginal[0];
            while (true)
            {
              // During the Finish state the loop keeps running but ignores trigger presses.
              if (SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState == GameState.Finish)
              {
                yield return null;
              }
              else {
                if (this.input && this.input.DeviceGetHairTriggerDown())
                {
                  this.input.DoHapticPulsateShort(0.2f);
                  // Only the last joint in the chain is pushed. VelocityChange adds 50 units per
                  // second along the controller's forward regardless of the joint's mass.
                  jointRb.AddForce(this.transform.forward * 50f, ForceMode.VelocityChange);
                  ParticleManager.PlayEffectAttachTransform("ControllerTipTriggerRingOut", this.tipTransform);

                  // Emission goes to white over 0.1 seconds and back again, as two yoyo loops.
                  matBody.DOColor(Color.white, "_EmissionColor", 0.1f).SetLoops(2, LoopType.Yoyo);
                  this.lander.PlayEffectPingAntenna();
                }
                yield return null;
              }
            }
          }
        }
      }
    }
  }

  private void OnGameStateChanged(GameState oldState, GameState newState)
  {
    // Only the three gameplay states hide the UI and stop the icon routine. Every other state
    // change is ignored.
    if (newState != GameState.Game && newState != GameState.GameHard && newState != GameState.BulletHell)
      return;
    if (this.rootUI != null)
      this.rootUI.gameObject.SetActive(false);
    GameObjectExtension.StopAndNullify(this, ref this.uiLookAtRoutine);
  }

  public void SetJointsStablePosition()
  {
    this.StartCoroutine(this.DoSetJointsStablePosition());
  }

  private IEnumerator DoSetJointsStablePosition()
  {
    // Waits one frame before placing the joints.
    yield return null;
    if (this.dynamicJoints != null)
    {
      // The chain starts 2 units ahead along the controller's forward, with 0.5 between joints, so
      // joint 0 sits at 2 and joint 3 at 3.5.
      Vector3 pos = this.transform.position + this.transform.forward * 2f;
      Vector3 step = this.transform.forward * 0.5f;
      for (int i = 0; i < this.dynamicJoints.DynamicJoints.Length; ++i)
      {
        GameObject dynamicJoint = this.dynamicJoints.DynamicJoints[i];
        if (dynamicJoint != null)
        {
          Rigidbody jointRb = dynamicJoint.GetComponent<Rigidbody>();
          if (jointRb != null)
          {
            // Both the body and its transform are moved, and the body is made kinematic. It is
            // released a frame later, so physics cannot pull the joints back during the move.
            jointRb.position = pos + step * (float) i;
            jointRb.transform.position = pos + step * (float) i;
            jointRb.isKinematic = true;
          }
        }
      }
      yield return null;
      for (int i = 0; i < this.dynamicJoints.DynamicJoints.Length; ++i)
      {
        GameObject dynamicJoint = this.dynamicJoints.DynamicJoints[i];
        if (dynamicJoint != null)
        {
          Rigidbody jointRb = dynamicJoint.GetComponent<Rigidbody>();
          if (jointRb != null)
            jointRb.isKinematic = false;
        }
      }
    }
  }

  private void UpdateFixJoints()
  {
    // Nothing moves while time is almost stopped or when there is no joints handler.
    if (Time.timeScale < 0.001f || this.dynamicJoints == null)
      return;
    // The controller's local movement since the last record is added unchanged to each joint's
    // local position, so a step of 0.1 on x moves every joint 0.1 on its local x.
    Vector3 delta = this.transform.localPosition - this.localPosFixedUpdate;
    this.localPosFixedUpdate = this.transform.localPosition;
    for (int index = 0; index < this.dynamicJoints.DynamicJoints.Length; ++index)
    {
      GameObject dynamicJoint = this.dynamicJoints.DynamicJoints[index];
      if (dynamicJoint != null)
        dynamicJoint.transform.localPosition += delta;
    }
  }

  public void DoHapticPulsate(float value = 1f)
  {
    // Each haptic helper does nothing when no input component was found on enable.
    if (this.input == null)
      return;
    this.input.DoHapticPulsate(value);
  }

  public void DoHapticPulsateLong(float value = 1f)
  {
    if (this.input == null)
      return;
    this.input.DoHapticPulsateLong(value);
  }

  public void DoHapticPulsateShort(float value = 1f)
  {
    if (this.input == null)
      return;
    this.input.DoHapticPulsateShort(value);
  }

  private IEnumerator DoUILookAtPlayer()
  {
    if (this.rootUI == null)
    {
      yield break;
    }
    else
    {
      Transform playerHead = Player.Instance.head;
      Transform iconShip = this.rootUI.transform.Find("Icon");
      if (iconShip == null)
      {
        yield break;
      }
      else
      {
        // The icon copies the lander's rotation every frame until unbinding clears the lander.
        while (this.lander != null)
        {
          iconShip.rotation = this.lander.transform.rotation;
          yield return null;
        }
      }
    }
  }
}
