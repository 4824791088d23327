/*
 * Bundles the interaction data for an object: delegate slots that other code can assign or invoke
 * with a PlayerControllerInput, a local hold offset position and rotation, and an optional grab
 * point found when the object wakes.
 */
using UnityEngine;

public class InteractiveCore : MonoBehaviour
{
    public delegate void InteractiveEvent(PlayerControllerInput input);

    public InteractiveEvent EventPointStart;
    public InteractiveEvent EventPointEnd;
    public InteractiveEvent EventPointTriggerStart;
    public InteractiveEvent EventTouchStart;
    public InteractiveEvent EventTouchEnd;
    public InteractiveEvent EventTouchTriggerStart;
    public InteractiveEvent EventTouchTriggerEnd;
    public InteractiveEvent EventTouchMenuStart;
    public InteractiveEvent EventTouchMenuEnd;
    public InteractiveEvent EventTouchGrabStart;
    public InteractiveEvent EventTouchGrabEnd;
    public InteractiveEvent EventTouchAxisStart;
    public InteractiveEvent EventTouchAxisEnd;
    public InteractiveEvent EventTouchTouchpadStart;
    public InteractiveEvent EventTouchTouchpadEnd;

    public Vector3 holdOffsetLocalPos = Vector3.zero;
    public Vector3 holdOffsetLocalRot = Vector3.zero;

    public Transform GrabPoint { get; private set; }

    void Awake()
    {
        Transform potentialGrabPoint;
        // Transform.Find with a plain name searches only direct children. When no child is named
        // GrabPoint, Unity's null check fails and GrabPoint stays null.
        if (potentialGrabPoint = transform.Find("GrabPoint"))
            GrabPoint = potentialGrabPoint;
    }

    void Start()
    {
    }

    void Update()
    {
    }
}
