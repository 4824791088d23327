/*
 * Shows popup messages for stylish deliveries, subscribing to the drop-off event two frames after
 * Start. Each check is independent, so one landing can show several messages.
 */
using UnityEngine;

public class StyleDeliveries : MonoBehaviour
{
    private System.Collections.IEnumerator Start()
    {
        yield return null;
        yield return null;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff += OnDelivery;
    }

    private void OnDelivery(Lander lander, DropoffZone fromZone, DropoffZone toZone)
    {
        if (!SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameOptionDeliveryMessages)
        {
            return;
        }

        // A dot below -0.5 means the lander's up points more than 120 degrees away from world up.
        bool upsideDown = Vector3.Dot(lander.transform.up, Vector3.up) < -0.5f;
        var rigidbody = lander.GetComponent<Rigidbody>();

        if (upsideDown)
        {
            Message(lander, 1.0f, "Daring Delivery!");
        }

        // True when the lander's up is within 60 degrees of the pickup zone's forward axis.
        bool upsideFacingSiloDepo = Vector3.Dot(lander.transform.up, fromZone.transform.forward) > 0.5f;
        if(upsideFacingSiloDepo)
        {
            Message(lander, 2.0f, "Backwards Delivery!");
        }

        // True when moving within 60 degrees of straight down at over 1 unit per second.
        bool fastLand = Vector3.Dot(rigidbody.velocity.normalized, Vector3.down) > 0.5f && rigidbody.velocity.magnitude > 1.0f;
        if(fastLand)
        {
            Message(lander, 3.0f, "Slam Dunk Delivery!");
        }

        // Spin under 1 radian per second counts as smooth.
        bool smoothDelivery = rigidbody.angularVelocity.magnitude < 1.0f;
        if (smoothDelivery)
        {
            Message(lander, 0.0f, "Smooth Delivery!");
        }

        
    }

    private void Message(Lander lander, float offset, string message)
    {
        // Each message type has its own height offset (0 to 3), so simultaneous popups do not
        // stack on each other.
        Vector3 offset3 = Vector3.up * offset;
        Vector3 position = lander.transform.position + offset3;
        GamePopupMessage.Popup(position, message).Lift(2.5f, 1.35f).Timer(1.5f);
    }
}
