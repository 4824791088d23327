using UnityEngine;

public class PlayerControllerLanderGamepad : PlayerControllerLander {

    /// <summary>
    /// Subscribes a handler to the bind event; whichever controller the event names binds to the
    /// lander, and every other gamepad controller unbinds from it.
    /// </summary>
    protected override void OnEnable() {
        TypedObjectTracking<PlayerControllerLander>.OnEnable(this);
        input = GetComponent<PlayerControllerInput>();

        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderBindToController += OnLanderBindToController;
    }

    private void OnLanderBindToController(Lander currLander, PlayerControllerLander controller) {
        if (controller == this) {
            OnBindToLander(currLander);
        } else {
            OnUnbindToLander(currLander);
        }
    }

    /// <summary>
    /// Unregisters from type tracking and drops the input reference; the bind-event handler added in
    /// OnEnable is unsubscribed.
    /// </summary>
    protected override void OnDisable() {
        TypedObjectTracking<PlayerControllerLander>.OnDisable(this);
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderBindToController -= OnLanderBindToController;
        input = null;
    }

    public void FixedUpdate() {
        
    }

    public void Update() {

    }

    /// <summary>
    /// Stores the lander so rotation can read its rigidbody velocity.
    /// </summary>
    protected override void OnBindToLander(Lander currLander) {
        Debug.LogFormat("PlayerControllerLanderGamepad.OnBindToLander(): '{0}'", gameObject.name);
        this.lander = currLander;
    }

    protected override void OnUnbindToLander(Lander currLander) {
        Debug.LogFormat("PlayerControllerLanderGamepad.OnUnbindToLander(): '{0}'", gameObject.name);
        this.lander = null;
    }

    /// <summary>
    /// The final rotation is the camera's yaw and tilt applied to the input transform's rotation,
    /// so the stick acts relative to where the player looks.
    /// </summary>
    public override void CalculateTargetRotationFromController(ref Quaternion rotationTarget) {

        Vector3 velocity = this.lander.body.velocity;
        Vector3 controllerDir = velocity.FlattenXZ().SafeNormalize();

        // Expects a Camera under this object's parent; the lookup runs on every call.
        Camera camera = this.transform.parent.GetComponentInChildren<Camera>();
        Vector3 cameraDir = camera.transform.eulerAngles.FlattenY();

        Quaternion result = Quaternion.Euler(cameraDir) * this.input.transform.rotation;
        rotationTarget = result;
    }
}
